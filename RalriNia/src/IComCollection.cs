/*
 * COM collection interface, matched by GUID as an embedded interop type, exposing a count and an
 * enumerator for foreach.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[Guid("744129E0-CBE5-11CE-8350-444553540000")]
[ComImport]
[TypeIdentifier]
public interface IComCollection : IEnumerable
{
	[DispId(1610743808)]
	int Count
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		get;
	}

	/// <summary>
	/// DispId -4 is the standard new-enum member; the custom marshaler wraps the returned
	/// IEnumVARIANT as a .NET IEnumerator.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	[DispId(-4)]
	new IEnumerator GetEnumerator();
}
