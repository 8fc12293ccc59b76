/*
 * Holds the parsed operator configuration reply and looks up its settings by id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WinStoreTasks.MODiscovery
{
    internal class MOConfigurationResponse
    {
        public class Setting
        {
            public string id { get; set; }
            public string value { get; set; }
        }

        public class Ep
        {
            public string id { get; set; }
            public string url { get; set; }
        }

        public class MobileOperator
        {
            public List<Setting> settings { get; set; }
            public Ep ep { get; set; }
        }

        /// <summary>
        /// The JSON key MobileOperator maps onto mo; the nested classes take their keys from their
        /// own property names.
        /// </summary>
        [JsonProperty("MobileOperator")]
        public MobileOperator mo { get; set; }

        public MOConfigurationResponse(string input)
        {
            // Malformed JSON throws here, out of the constructor.
            JsonConvert.PopulateObject(input, this);
        }

        public string FindSetting(string id)
        {
            if (mo != null && mo.settings != null)
            {
                foreach (Setting setting in mo.settings)
                {
                    // The first setting whose id matches exactly wins; null means no match or no
                    // settings list.
                    if (setting.id == id)
                    {
                        return setting.value;
                    }
                }
            }

            return null;
        }
    }
}
