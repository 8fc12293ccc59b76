using System.Threading.Tasks;

namespace LocationCrowdsourcing
{
    /// <summary>
    /// The location crowdsourcing trace, kept in LocalSettings.
    /// </summary>
    public class ActiveLocationTracing
    {
        const string LocationCrowdsourceTraceContainerName = "LocationCrowdsourceTrace";

        public Task Trace()
        {
            return LocationHistoryTracing.AddCurrentPosition(LocationCrowdsourceTraceContainerName);
        }
    }
}
