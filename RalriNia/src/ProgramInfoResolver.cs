/*
 * Resolves details about a program from a command line or file path. ExtractExecutablePath cuts a
 * command line down to a likely executable path, and the other public methods take such a path to
 * produce an icon bitmap and a version/description pair. Each lookup catches its own exceptions
 * and falls back to null, an empty string or the caller's fallback name. When a file has no
 * descriptive version fields, GetVersionAndDescription searches the machine-wide uninstall
 * registry entries through FindUninstallDisplayName.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

public class ProgramInfoResolver
{
    public string ExtractExecutablePath(string commandLine)
    {
        // Null or empty input yields an empty string, never null.
        if (string.IsNullOrEmpty(commandLine))
            return string.Empty;

        // A leading marker means the path runs to the next occurrence of that marker after the
        // first character. The result drops the first character and stops just before the match.
        // If there is no second match, parsing falls through to the heuristics below.
        if (commandLine.StartsWith(""))
        {
            int closingQuote = commandLine.IndexOf("", 1);
            if (closingQuote > 0)
                return commandLine.Substring(1, closingQuote - 1);
        }

        string[] extensions = new string[] { "", "", "", "", "" };
        // Extensions are tried in array order. A match counts only past position zero and only if
        // it ends the string or is followed by a space, so the cut keeps the extension and drops
        // any trailing arguments.
        foreach (string extension in extensions)
        {
            int index = commandLine.IndexOf(extension, StringComparison.OrdinalIgnoreCase);
            if (index > 0)
            {
                int end = index + extension.Length;
                if (end == commandLine.Length || (end < commandLine.Length && commandLine[end] == ' '))
                    return commandLine.Substring(0, end);
            }
        }

        // With no recognised extension, the text before the first argument marker is taken as the
        // path.
        int argumentIndex = commandLine.IndexOf("");
        if (argumentIndex > 0)
            return commandLine.Substring(0, argumentIndex);

        string[] separators = new string[] { "", "", "" };
        // Separators are tried in order, and the first one found past position zero decides the
        // cut.
        foreach (string separator in separators)
        {
            int position = commandLine.IndexOf(separator);
            if (position > 0)
                return commandLine.Substring(0, position);
        }

        // This last branch checks the file system. It tries the text with a suffix appended, then
        // the text before the last separator, then a cut four characters past the first extension
        // match. If none of these succeed, the input is returned unchanged.
        int lastSeparator = commandLine.LastIndexOf("");
        if (lastSeparator > 0)
        {
            string candidate = commandLine;
            if (!candidate.EndsWith("", StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(candidate + ""))
                    return candidate + "";
                candidate = commandLine.Substring(0, lastSeparator);
                if (File.Exists(candidate))
                    return candidate;
                int extensionIndex = commandLine.IndexOf("", StringComparison.OrdinalIgnoreCase);
                if (extensionIndex > 0)
                    return commandLine.Substring(0, extensionIndex + 4);
            }
            else if (File.Exists(candidate))
            {
                return candidate;
            }
        }
        return commandLine;
    }

    public Bitmap LoadIconBitmap(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                // The extracted icon is disposed by the using block, so a separate Bitmap copy is
                // returned for the caller to own.
                using (Icon icon = Icon.ExtractAssociatedIcon(path))
                {
                    if (icon != null)
                        return new Bitmap(icon.ToBitmap());
                }
            }
        }
        catch
        {
        }
        // Both a missing file and any extraction failure yield null.
        return null;
    }

    /// <summary>
    /// Returns (version, description). The description is taken first from FileDescription, then
    /// ProductName, then an uninstall DisplayName. Otherwise the result is an empty version and the
    /// fallback name. When a description is found, the version is ProductVersion as read and may be
    /// null or empty.
    /// </summary>
    public (string, string) GetVersionAndDescription(string path, string fallbackName)
    {
        try
        {
            if (!File.Exists(path))
                return ("", fallbackName);
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
            if (!string.IsNullOrEmpty(info.FileDescription))
                return (info.ProductVersion, info.FileDescription);
            if (!string.IsNullOrEmpty(info.ProductName))
                return (info.ProductVersion, info.ProductName);
            string displayName = FindUninstallDisplayName(path);
            if (!string.IsNullOrEmpty(displayName))
                return (info.ProductVersion, displayName);
        }
        catch
        {
        }
        return ("", fallbackName);
    }

    private string FindUninstallDisplayName(string path)
    {
        try
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            // An entry matches when its icon value ends with the target's file name, compared
            // case-insensitively, after anything from the first comma is dropped and quote
            // characters are trimmed. The first match in enumeration order wins.
            using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(""))
            {
                if (uninstallKey != null)
                {
                    foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        // A per-entry try block keeps one unreadable subkey from stopping the
                        // scan.
                        try
                        {
                            using (RegistryKey entry = uninstallKey.OpenSubKey(subKeyName))
                            {
                                if (entry == null)
                                    continue;
                                string displayName = entry.GetValue("") as string;
                                string displayIcon = entry.GetValue("") as string;
                                if (!string.IsNullOrEmpty(displayIcon) && !string.IsNullOrEmpty(displayName))
                                {
                                    displayIcon = displayIcon.Split(new char[] { ',' })[0].Trim(new char[] { '"' });
                                    if (displayIcon.EndsWith(Path.GetFileName(path), StringComparison.OrdinalIgnoreCase))
                                        return displayName;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // The second location is searched only when the first gives no match, using the same
            // matching rule.
            using (RegistryKey wowUninstallKey = Registry.LocalMachine.OpenSubKey(""))
            {
                if (wowUninstallKey != null)
                {
                    foreach (string subKeyName in wowUninstallKey.GetSubKeyNames())
                    {
                        try
                        {
                            using (RegistryKey entry = wowUninstallKey.OpenSubKey(subKeyName))
                            {
                                if (entry == null)
                                    continue;
                                string displayName = entry.GetValue("") as string;
                                string displayIcon = entry.GetValue("") as string;
                                if (!string.IsNullOrEmpty(displayIcon) && !string.IsNullOrEmpty(displayName))
                                {
                                    displayIcon = displayIcon.Split(new char[] { ',' })[0].Trim(new char[] { '"' });
                                    if (displayIcon.EndsWith(Path.GetFileName(path), StringComparison.OrdinalIgnoreCase))
                                        return displayName;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        catch
        {
        }
        // An empty string means no entry matched or the registry could not be read.
        return string.Empty;
    }
}
