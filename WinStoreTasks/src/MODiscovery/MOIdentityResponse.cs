/*
 * Parses the operator identification reply and pulls the operator id out of its settings list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WinStoreTasks.MODiscovery
{
    internal class MOIdentityResponse
    {
        public class Setting
        {
            public string id { get; set; }
            public string value { get; set; }
        }

        public class MobileOperator
        {
            public List<Setting> settings { get; set; }
            /// <summary>
            /// Typed as object so that any JSON shape under ep is accepted without further parsing.
            /// </summary>
            public object ep { get; set; }
        }

        [JsonProperty("MobileOperator")]
        public MobileOperator mo { get; set; }

        public MOIdentityResponse(string input)
        {
            JsonConvert.PopulateObject(input, this);
        }

        public string Moid
        {
            get
            {
                if (mo != null && mo.settings != null)
                {
                    foreach (Setting setting in mo.settings)
                    {
                        // The id must equal MoUniqueId exactly. The first such setting's value is
                        // returned, and null means none was found.
                        if (setting.id == "MoUniqueId")
                        {
                            return setting.value;
                        }
                    }
                }

                return null;
            }
        }
    }
}
