using System.Reflection;

namespace Syromex.Forms
{
    /// <summary>
    /// The program's own path and names, read from its assembly.
    /// </summary>
    public static class SimpleApplication
    {
        private static readonly Assembly Program = typeof(SimpleApplication).Assembly;

        public static string ExecutablePath
        {
            get { return Program.Location; }
        }

        public static string CompanyName
        {
            get
            {
                var attribute = (AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(Program, typeof(AssemblyCompanyAttribute));
                return attribute != null && attribute.Company.Length > 0 ? attribute.Company : ProductName;
            }
        }

        public static string ProductName
        {
            get
            {
                var attribute = (AssemblyProductAttribute)System.Attribute.GetCustomAttribute(Program, typeof(AssemblyProductAttribute));
                return attribute != null && attribute.Product.Length > 0 ? attribute.Product : Program.GetName().Name;
            }
        }

        public static string ProductVersion
        {
            get { return Program.GetName().Version.ToString(); }
        }
    }
}
