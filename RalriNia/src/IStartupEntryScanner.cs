using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Microsoft.Win32;
using RalriNia.View.Pages;
using RalriNia.View.Base;
using Shared.Model.Files;

/// <summary>
/// Each scanner adds the names it reports to seen, so that later scanners can skip them.
/// </summary>
public interface IStartupEntryScanner
{
	IEnumerable<StartupEntry> EnumerateStartupEntries(HashSet<string> seen);
}
