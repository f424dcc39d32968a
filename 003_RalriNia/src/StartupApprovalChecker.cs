using System.Runtime.CompilerServices;
using Shared.Model.Files;
using Microsoft.Win32;

public partial class StartupApprovalChecker : IStartupEntryScanner
{
	private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
	private const string StartupApprovedRunKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool IsApproved(string name)
	{
		try
		{
			using (RegistryKey registryKey = global::Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StartupApprovedRunKey))
			{
				if (registryKey != null)
				{
					byte[] array = registryKey.GetValue(name) as byte[];
					if (array != null && array.Length > 0)
					{
						return array[0] == 2;
					}
				}
				// If the key or the value is missing or empty, the entry is treated as switched
				// on.
				return true;
			}
		}
		catch
		{
			// A read error also treats the entry as switched on, so a failure never hides an entry
			// as switched off.
			return true;
		}
	}
}
