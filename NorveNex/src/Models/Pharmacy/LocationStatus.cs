using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Pharmacy
{
    /// <summary>
    /// Whether a pharmacy is open now, as its status endpoint reports it: the state and a header such as
    /// "Open until 9:00 PM".
    /// </summary>
    public class LocationStatus : BaseResponse
    {
        public bool? TemporarilyClosed { get; set; }

        public string Header { get; set; }

        public State CurrentState { get; set; }
    }

    public enum State
    {
        Open,
        Closing_Soon,
        Closed
    }
}
