namespace ET9300Utilities.ApplicationHandler
{
    using System;
    using System.Reflection;

    /// <summary>
    /// specifies AssemblyInfo with GetExecutingAssembly()
    /// </summary>
    public class AssemblyInfo
    {
        /// <summary>
        /// gets the version of the executing assembly
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                // Reads the assembly version (major.minor.build.revision), not the file version,
                // despite the variable name.
                Version asFileVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return asFileVersion.ToString();
            }
        }
        /// <summary>
        /// gets the product of the executing assembly
        /// </summary>
        public static string AssemblyProduct
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // An assembly without a product attribute yields an empty string rather than
                // throwing.
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
    }
}
