using System.Reflection;

namespace Shared.Utilities
{
    /// <summary>
    /// Name and version of the running program (the entry assembly, or this one when there is
    /// none, as under a test host).
    /// </summary>
    public static class AssemblyUtility
    {
        private static Assembly Assembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public static string AssemblyName => Assembly.GetName().Name;

        public static string AssemblyVersion => Assembly.GetName().Version.ToString();

        /// <summary>
        /// The product name the assembly declares, else its name.
        /// </summary>
        public static string ApplicationName => Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? AssemblyName;
    }
}
