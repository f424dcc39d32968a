using System;
using System.Management;

namespace GALDEVEX_CustomActions
{
    public class OSInfo
    {
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
    }

    public static class WMIUtility
    {
        /// <summary>
        /// Name and version of the running Windows (WMI Win32_OperatingSystem). When WMI fails, error
        /// holds why and Environment.OSVersion gives the values.
        /// </summary>
        public static OSInfo GetOS(out string error)
        {
            error = "";
            try
            {
                return QueryOS();
            }
            catch (Exception e)
            {
                error = e.Message;
                return new OSInfo { Name = Environment.OSVersion.Platform.ToString(), Version = Environment.OSVersion.Version.ToString() };
            }
        }

        // Apart from GetOS, so that a missing System.Management fails inside GetOS's try.
        private static OSInfo QueryOS()
        {
            using var searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem");
            foreach (ManagementObject os in searcher.Get())
                return new OSInfo { Name = os["Caption"]?.ToString() ?? "", Version = os["Version"]?.ToString() ?? "" };
            throw new InvalidOperationException("Win32_OperatingSystem returned nothing");
        }
    }
}
