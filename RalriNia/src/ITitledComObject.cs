using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;
using System.Reflection;


/// <summary>
/// Type-equivalent COM import. Title is the default member at DispId 0.
/// </summary>
[ComImport]
[TypeIdentifier]
[DefaultMember("Title")]
[Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
public interface ITitledComObject
{
	[DispId(0)]
	string Title
	{
		[DispId(0)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
	}

	/// <summary>
	/// Returns the item collection as an enumerable COM wrapper.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
	[DispId(1610743812)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IComEnumerable GetItemCollection();
}
