using System.Net;

namespace Shared.Utilities
{
    public static class SPMUpgrader
    {
        /// <summary>
        /// Called after a failed request: turns TLS 1.2 on for the next ones, for systems whose
        /// defaults lack it. The caller is not used.
        /// </summary>
        public static void UpgradeServicePointManager(object caller)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
}
