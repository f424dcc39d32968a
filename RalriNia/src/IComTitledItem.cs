/*
 * COM interface, matched by GUID, whose default Title property names the object and whose
 * GetCollection returns its entries as an IComCollection interface pointer.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[TypeIdentifier]
[Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
[DefaultMember("Title")]
[ComImport]
public interface IComTitledItem
{
	[DispId(0)]
	string Title
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
	}

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610743812)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IComCollection GetCollection();
}
