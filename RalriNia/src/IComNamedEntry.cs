/*
 * COM entry interface, matched by GUID as an embedded interop type, giving an entry's name, path,
 * owning object, folder flag and size through dispatch IDs.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[TypeIdentifier]
[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
[ComImport]
[DefaultMember("Name")]
public interface IComNamedEntry
{
	/// <summary>
	/// DispId 0 is the default member, matching DefaultMember("Name"); it is the only writable
	/// property here, passed in as a BSTR.
	/// </summary>
	[DispId(0)]
	string Name
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		[DispId(0)]
		set;
	}

	[DispId(1610743812)]
	string Path
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743812)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
	}

	[DispId(1610743813)]
	object Owner
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743813)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		get;
	}

	[DispId(1610743815)]
	bool IsFolder
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743815)]
		get;
	}

	[DispId(1610743821)]
	int Size
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743821)]
		get;
	}
}
