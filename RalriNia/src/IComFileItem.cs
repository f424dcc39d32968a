using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;
using System.Reflection;



/// <summary>
/// Type-equivalent COM import of a file item. Name is the default member at DispId 0 and can be
/// both read and set.
/// </summary>
[ComImport]
[DefaultMember("Name")]
[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
[TypeIdentifier]
public interface IComFileItem
{
	string Name
	{
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
		[DispId(0)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		set;
	}

	[DispId(1610743812)]
	string ItemPath
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1610743812)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
	}

	/// <summary>
	/// Returned as an IDispatch object, so reading it needs late binding.
	/// </summary>
	[DispId(1610743813)]
	object ItemData
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1610743813)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		get;
	}

	[DispId(1610743815)]
	bool IsFolder
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1610743815)]
		get;
	}

	/// <summary>
	/// The value is a 32-bit int, so sizes beyond int.MaxValue cannot be shown.
	/// </summary>
	[DispId(1610743821)]
	int Size
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1610743821)]
		get;
	}
}
