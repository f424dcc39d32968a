/*
 * Reads one installer property of a product through MsiWrapper and returns null on any nonzero
 * error code.
 */
using System;
using System.Text;

namespace RalriNia.Controller.Uninstaller.MSI
{
    public class MsiTools
    {
        public static string MsiGetProductInfo(Guid productCode, MsiWrapper.INSTALLPROPERTY property)
        {
            var capacity = 512;
            var valueBuilder = new StringBuilder(capacity);
            // The product code is passed in braced ("B") form, and the capacity in characters is
            // passed by reference.
            var error = MsiWrapper.MsiGetProductInfo(productCode.ToString("B"), property.PropertyName, valueBuilder, ref capacity);
            if (error != 0) return null;
            return valueBuilder.ToString();
        }
    }
}
