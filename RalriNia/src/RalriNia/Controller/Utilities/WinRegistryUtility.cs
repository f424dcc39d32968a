/*
 * Registry helpers used by cleaners. The delete methods work in two modes chosen by the service's
 * garbageResult.IsClearingMode. When clearing, they remove the value or key tree; otherwise they
 * only add a registry-marked GarbageFile to the service, so scan and clean share one path. Other
 * members pull GUIDs out of strings and split a full path such as HKEY_CURRENT_USER\Software\X
 * into a hive and subkey.
 */
using Microsoft.Win32;
using System;
using Shared.Services;
using RalriNia.Model;
using Shared.Model.Enums;

namespace RalriNia.Controller.Utilities
{
    public class WinRegistryUtility
    {
        /// <returns>true if entry exists</returns>
        public bool WinRegistryDelete(RegistryKey hive, GarbageDirectoryService garbageCategoryDirectoryService, string Key, string Value = "")
        {
            // An empty or null Value removes the whole key tree; a non-empty one removes just that
            // value; both return true when the key could be opened.
            bool result = false;

            if (!string.IsNullOrEmpty(Value))
            {
                // Удаляем конкретное значение
                result = DeleteRegistryValue(hive, garbageCategoryDirectoryService, Key, Value);
            }
            else
            {
                // Удаляем ключ
                result = DeleteRegistryKey(hive, garbageCategoryDirectoryService, Key);
            }

            return result;
        }

        private bool DeleteRegistryValue(RegistryKey hive, GarbageDirectoryService garbageCategoryDirectoryService, string keyName, string valueName)
        {
            try
            {
                // Opened writable even in scan mode, so a key the user cannot write ends in the
                // catch as false in both modes.
                using (var regKey = hive.OpenSubKey(keyName, true))
                {
                    if (regKey != null)
                    {
                        if(garbageCategoryDirectoryService.garbageResult.IsClearingMode)
                        {
                            // DeleteValue throws when the value is absent, which the catch turns
                            // into a logged false.
                            regKey.DeleteValue(valueName);
                        }
                        else
                        {
                            // Only the value name is recorded, not the key path it belongs to.
                            var garbageFile = new GarbageFile()
                            {
                                Name = valueName,
                                mode = StatisticsMode.isRegistry
                            };
                            garbageCategoryDirectoryService.AddItem(garbageFile);
                        }
                        return true;
                    }
                    return false;       
                }
            
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error deleting registry value by key " + keyName + " " + valueName);
                return false;
            }
        }

		public bool DeleteRegistryKey(RegistryKey hive, GarbageDirectoryService garbageCategoryDirectoryService, string keyName)
		{
			try
			{
				// Opened read-only just to test existence; the deletion goes through the hive and
				// removes every subkey below keyName too.
				using (var regKey = hive.OpenSubKey(keyName))
				{
					if (regKey != null)
					{
                        if(garbageCategoryDirectoryService.garbageResult.IsClearingMode)
						{
                            hive.DeleteSubKeyTree(keyName);
						}
						else
						{
							var garbageFile = new GarbageFile()
							{
								Name = keyName,
								mode = StatisticsMode.isRegistry
							};
							garbageCategoryDirectoryService.AddItem(garbageFile);
						}
						return true;
					}
					return false;
				}
			}
			catch (Exception ex)
			{
				LoggerService.LogError(ex, "Error deleting registry value " + keyName);
				return false;
			}
		}

        public bool GuidTryParse(string s, out Guid result)
        {
            // Text in none of the three shapes returns false without reaching the Guid
            // constructor.
            const string pattern =
                // a. Guid == 32 hex digits
                "^[A-Fa-f0-9]{32}$|" +
                // b. Guid == 8-4-4-4-12 or {8-4-4-4-12} or (8-4-4-4-12)
                "^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|" +
                // c. Guid == {0x12345678, 0x1234, 0x1234, {0x12, 0x12, 0x12, 0x12, 0x12, 0x12, 0x12}}
                "^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$";
            var regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Compiled);
            result = Guid.Empty;
            if (string.IsNullOrEmpty(s) || !regex.IsMatch(s))
            {
              return false;
            }

            result = new Guid(s);
            return true;
        }

        public bool TryExtractGuid(string source, out Guid result)
        {
            result = Guid.Empty;
            if (string.IsNullOrEmpty(source))
                return false;
            
            // Cuts from the first opening brace or parenthesis through the first closing one, so
            // "Uninstall {…} now" leaves "{…}"; with no closing bracket after it, the text after
            // the opening bracket is kept; with no opening bracket the whole string is tried.
            int GuidStartIndex = source.IndexOfAny(['{', '(']);
            if (GuidStartIndex >= 0)
            {
                int GuidEndIndex = source.IndexOfAny(['}', ')']);
                source = (GuidEndIndex > GuidStartIndex)
                  ? source.Substring(GuidStartIndex, GuidEndIndex - GuidStartIndex + 1)
                  : source.Substring(GuidStartIndex + 1);
            }
            return GuidTryParse(source, out result);
        }

        /// <summary>
        /// Any exception, such as a permission failure, comes back as null, like a missing key; the
        /// caller disposes a returned key.
        /// </summary>
        public RegistryKey OpenSubKeySafe(RegistryKey baseKey, string name, bool writable = false)
        {
            try
            {
                return baseKey.OpenSubKey(name, writable);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool DoesRegistryKeyExist(string fullRegistryPath)
        {
            try
            {
                // No backslash makes both parts empty, so the hive lookup yields null and the
                // result is false; abbreviations such as HKCU are not recognised either.
                string basePath = GetBaseKey(fullRegistryPath);
                string subKeyPath = GetSubKey(fullRegistryPath);

                RegistryKey baseKey = GetBaseKeyFromString(basePath);
                using var registryKey = baseKey?.OpenSubKey(subKeyPath);
                
                return registryKey != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error accessing registry: {ex.Message}");
                return false;
            }
        }
		// Функция для получения базового раздела реестра (например, "HKEY_LOCAL_MACHINE" из "HKEY_LOCAL_MACHINE\SOFTWARE")
		public string GetBaseKey(string fullRegistryPath)
		{
			int slashIndex = fullRegistryPath.IndexOf('\\');
			if (slashIndex == -1) return "";
			return fullRegistryPath.Substring(0, slashIndex);  // Все, что до первого слеша
		}

		// Функция для получения подраздела реестра (например, "Microsoft\Windows" из "SOFTWARE\Microsoft\Windows")
		public string GetSubKey(string fullRegistryPath)
		{
			int slashIndex = fullRegistryPath.IndexOf('\\');
			if (slashIndex == -1) return "";
			return fullRegistryPath.Substring(slashIndex + 1); // Все, что после первого слеша
		}

		// Функция для получения нужного базового раздела реестра из строки (например, "HKEY_LOCAL_MACHINE")
		public RegistryKey GetBaseKeyFromString(string baseKeyName)
		{
			try
			{
				// Upper-casing makes the match case-insensitive; a null name throws inside the try
				// and becomes null.
				string normalizedName = baseKeyName.ToUpper();

				return normalizedName switch
				{
					"HKEY_LOCAL_MACHINE" => Registry.LocalMachine,
					"HKEY_CURRENT_USER" => Registry.CurrentUser,
					"HKEY_CLASSES_ROOT" => Registry.ClassesRoot,
					"HKEY_USERS" => Registry.Users,
					"HKEY_CURRENT_CONFIG" => Registry.CurrentConfig,
					_ => null,
				};
			}
			catch (Exception)
			{
				return null;
			}
		}

	}

}
