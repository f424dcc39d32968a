using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.InteropServices;
using System.IO;
using System;
using SearchOption = System.IO.SearchOption;


/// <summary>
/// Reads two properties of a file through the Shell.Application COM object, late-bound through
/// dynamic.
/// </summary>
public class ComFileInfoReader
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public (string, string) ReadFileProperties(string path)
	{
		// A missing file returns two empty strings, so callers never get null.
		if (!File.Exists(path))
			return (string.Empty, string.Empty);
		// On a system without the Shell.Application ProgID this is null, and the method returns
		// empty strings.
		Type typeFromProgID = Type.GetTypeFromProgID("Shell.Application");
		if (typeFromProgID == null)
			return (string.Empty, string.Empty);
		try
		{
			dynamic shell = Activator.CreateInstance(typeFromProgID);
			
			dynamic folder = shell.Namespace(path);
			string s1 = folder.T960;
			string s = folder.U0;
			// Both COM objects are released explicitly. Without this they would stay alive until
			// the finalizer runs.
			Marshal.ReleaseComObject(folder);
			Marshal.ReleaseComObject(shell);
			// A null property value is turned into an empty string.
			return (s1 ?? "", s ?? "");
		}
		catch
		{
			// Any COM or binder failure gives empty strings, so one bad file does not stop a scan.
			return (string.Empty, string.Empty);
		}
	}
}
