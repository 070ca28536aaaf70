using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Sollaza
{
    /// <summary>
    /// Represents information about a single product.
    /// </summary>
    internal class ProductInformation
    {
        /// <summary>
        /// The Windows Installer Upgrade GUID.
        /// </summary>
        public readonly Guid UpgradeCode;

        /// <summary>
        /// The Windows Installer Product GUID.
        /// </summary>
        public readonly Guid ProductCode;

        /// <summary>
        /// The product's display name.
        /// </summary>
        public readonly string ProductName;

        /// <summary>
        /// The product version.
        /// </summary>
        public readonly string ProductVersion;

        /// <summary>
        /// The product language.
        /// </summary>
        public readonly string ProductLanguage;

        /// <summary>
        /// Path to the icon.
        /// </summary>
        public readonly string IconPath;

        /// <summary>
        /// Returns product information for a given product (based off the upgrade code... since that remains the same)
        /// </summary>
        /// <param name="upgradeCode"></param>
        /// <returns></returns>
        public static ProductInformation FromUpgradeCode(Guid upgradeCode)
        {
            ProductInformation p = new ProductInformation(upgradeCode);
            if (p.ProductCode == Guid.Empty)
                return null;

            return p;
        }

        private ProductInformation(Guid upgradeCode)
        {
            StringBuilder sbProductCode = new StringBuilder(39);

            if (MsiEnumRelatedProducts(upgradeCode.ToString("B"), 0, 0, sbProductCode) != 0)
                return;

            ProductCode = new Guid(sbProductCode.ToString());
            UpgradeCode = upgradeCode;

            int bufLen = 32;
            StringBuilder sb = new StringBuilder(bufLen);
            if (GetProductInfo(sbProductCode.ToString(), "InstalledProductName", sb, ref bufLen) == 0)
                ProductName = sb.ToString();

            bufLen = 32;
            if (GetProductInfo(sbProductCode.ToString(), "VersionString", sb, ref bufLen) == 0)
                ProductVersion = sb.ToString();

            bufLen = 32;
            if (GetProductInfo(sbProductCode.ToString(), "Language", sb, ref bufLen) == 0)
                ProductLanguage = sb.ToString();

            bufLen = 32;
            if (GetProductInfo(sbProductCode.ToString(), "ProductIcon", sb, ref bufLen) == 0)
                IconPath = sb.ToString();
        }

        /// <summary>
        /// MsiGetProductInfo, called again with a buffer of the length it asked for when the value did not fit.
        /// </summary>
        static int GetProductInfo(string product, string property, StringBuilder valueBuf, ref int len)
        {
            int result = MsiGetProductInfo(product, property, valueBuf, ref len);
            // ERROR_MORE_DATA: len now holds the value's length, without the terminating zero.
            if (result == 234)
            {
                valueBuf.EnsureCapacity(++len);
                result = MsiGetProductInfo(product, property, valueBuf, ref len);
            }
            return result;
        }

        #region pInvoke
#pragma warning disable 0612

        /// <summary>
        /// Windows Installer enumerating function that takes the UpgradeCode (and maybe an index) and return the product code.
        /// </summary>
        /// <param name="strUpgradeCode"></param>
        /// <param name="reserved"></param>
        /// <param name="iIndex"></param>
        /// <param name="sbProductCode"></param>
        /// <returns></returns>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern UInt32 MsiEnumRelatedProducts(String strUpgradeCode, Int32 reserved, Int32 iIndex, System.Text.StringBuilder sbProductCode);

        /// <summary>
        /// Windows Installer function for returning properties of a given product.
        /// Use this to get the name of the product.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="property"></param>
        /// <param name="valueBuf"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern Int32 MsiGetProductInfo(String product, String property, [Out] StringBuilder valueBuf, ref Int32 len);

#pragma warning restore
        #endregion
    }
}
