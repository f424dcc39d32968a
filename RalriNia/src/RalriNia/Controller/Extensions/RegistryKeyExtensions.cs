/*
 * Registry helpers that take the last path segment of a key and read a value as normalized text,
 * returning null instead of throwing.
 */
using System;
using System.Security;
using Microsoft.Win32;

namespace RalriNia.Controller.Extensions
{
    public static class RegistryKeyExtensions
    {
        public static string GetKeyName(this RegistryKey key)
        {
            // Example: HKEY_LOCAL_MACHINE\Software\Foo yields Foo. A name with no backslash is
            // returned whole, because LastIndexOf gives -1.
            return key.Name.Substring(key.Name.LastIndexOf('\\') + 1);
        }

        public static string GetStringSafe(this RegistryKey key, string valueName)
        {
            try
            {
                var result = key.GetValue(valueName, null, RegistryValueOptions.None)?.ToString();

                // A null or empty value is returned as it is, without normalization.
                if (String.IsNullOrEmpty(result)) return result;

                // Everything from the first NUL character onward is dropped before normalization.
                var index = result.IndexOf('\0');
                if (index >= 0)
                    result = result.Substring(0, index);

                return result.SafeNormalize();
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (SecurityException)
            {
                return null;
            }
            catch (Exception ex)
            {
                Shared.Services.LoggerService.LogError(ex, "Error processing get value from Windows regedit");
                return null;
            }
        }
    }
}
