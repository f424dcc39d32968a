/*
 * Stores user settings: which cleaner menu groups smart scan covers, a language string and an
 * auto-run flag.
 */
using Shared.Model.Enums;
using System.Collections.Generic;
using System.Reflection;

namespace Shared.Model.Settings
{
    [Obfuscation(Feature = "-rename", ApplyToMembers = true, Exclude = false)]
    public class ProgramSettings
    {
        public Dictionary<EnumCleanerMenu, bool> GroupForSmartScan { get; set; }
        public string Lang { get; set; }
        public bool IsAutoRun { get; set; }
    }
}
