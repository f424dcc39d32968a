using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Exposes a COM collection as IEnumerable. DispId -4 is the standard _NewEnum member, marshalled
/// to an IEnumerator.
/// </summary>
[TypeIdentifier]
[ComImport]
[Guid("744129E0-CBE5-11CE-8350-444553540000")]
public interface IComEnumerable : IEnumerable
{
	[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
	[DispId(-4)]
	[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	IEnumerator CreateComEnumerator();
}
