using System.Runtime.CompilerServices;
using Microsoft.Win32;

/// <summary>
/// The approval half of the startup scanners: reads an entry's on/off value from the
/// StartupApproved key (Run, Run32 or StartupFolder) under the scanner's own root.
/// </summary>
public partial class StartupApprovalChecker
{
	private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

	private readonly RegistryKey _rootKey;
	private readonly string _approvedKeyPath;

	public StartupApprovalChecker(RegistryKey rootKey, string approvedKeyPath)
	{
		_rootKey = rootKey;
		_approvedKeyPath = approvedKeyPath;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool IsApproved(string name)
	{
		try
		{
			using (RegistryKey registryKey = _rootKey.OpenSubKey(_approvedKeyPath))
			{
				if (registryKey != null)
				{
					byte[] approvalData = registryKey.GetValue(name) as byte[];
					if (approvalData != null && approvalData.Length > 0)
					{
						return approvalData[0] == 2;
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
