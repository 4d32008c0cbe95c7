/*
 * Plain data holder pairing a user id and install session id with an array of OipEvent steps.
 */
namespace OrionInstallerLib.OrionImprovement.Contracts
{
    public class EventsContract
    {
        public string userId { get; set; }
        public string installSessionId { get; set; }
        public OipEvent[] steps { get; set; }
    }
}
