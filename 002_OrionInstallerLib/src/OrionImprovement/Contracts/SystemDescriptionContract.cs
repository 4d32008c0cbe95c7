/*
 * Payload that pairs a user id and an install session id with one collected SystemDescription.
 */
using log4net;

namespace OrionInstallerLib.OrionImprovement.Contracts
{
    public class SystemDescriptionContract
    {
        public string userId { get; set; }
        public string installSessionId{ get; set; }
        public SystemDescription systemDescription { get; set; }
    }
}
