/*
 * Reads one Windows Installer product property for a product code through MsiNative, returning its
 * text, or null whenever the call reports failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Shared.Services;

public class ProductNameHelper
{
    public static string GetProductName(Guid productCode, MsiNative.ProductHandleInfo info)
    {
        var length = 1024;
        var buffer = new StringBuilder(length);
        var result = MsiNative.GetProductInfo(productCode.ToString("B"), info.Property, buffer, ref length);
        return result != 0 ? null : buffer.ToString();
    }
}
