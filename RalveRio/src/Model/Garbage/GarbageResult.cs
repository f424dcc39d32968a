/*
 * Holds a list of GarbageFile items, a progress bar and a numeric field, with a mode fixed at
 * construction that the two properties test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace RalveRio.Model.Garbage;

public class GarbageResult
{
	private GaldeVexMode _db;

	public List<GarbageFile> garbageItems;

	public double countOnePercent;

	public ProgressBar progressBar;

	public bool IsAnalizeMode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// Boxes the mode from Module.au and compares it with Equals on the stored mode.
			return _db.Equals((object)(GaldeVexMode)Module.au<int>(1164280318));
		}
	}

	public bool IsClearingMode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _db.Equals((object)(GaldeVexMode)Module.at<int>(-607233377));
		}
	}

	public GarbageResult(GaldeVexMode b)
	{
		// Nothing else in this class assigns _db.
		_db = b;
	}
}
