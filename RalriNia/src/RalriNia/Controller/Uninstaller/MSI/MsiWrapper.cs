using System.Runtime.InteropServices;
using System.Text;

namespace RalriNia.Controller.Uninstaller.MSI
{
    public static class MsiWrapper
    {
        /// <summary>
        /// Returns 0 on success; the length is in characters, without the terminating null.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref int len);

        /// <summary>
        /// A product property name as msi.dll takes it.
        /// </summary>
        public sealed class INSTALLPROPERTY
        {
            public static readonly INSTALLPROPERTY PRODUCTICON = new INSTALLPROPERTY("ProductIcon");

            private INSTALLPROPERTY(string propertyName) { PropertyName = propertyName; }

            public string PropertyName { get; }
        }
    }
}
