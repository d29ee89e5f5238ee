using System;
using System.Reflection;


namespace MidaRo.FrontEnd.Common
{
    /// <summary>
    /// AssemblyVersionInfo class provides properties for accessing informations like
    /// Product Name,Product version and Product copyright.
    /// </summary>
    class AssemblyVersionInfo
    {
        #region data members

        /// <summary>
        /// current application assembly
        /// </summary>
        Assembly assembly;

        #endregion data members


        /// <summary>
        /// Initializes a new instance of the AssemblyVersionInfo class
        /// </summary>
        public AssemblyVersionInfo()
        {
            // set to current application assemblly object
            this.assembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Product name from the first AssemblyProductAttribute, or an empty string when the
        /// attribute is absent.
        /// </summary>
        public string AssemblyProduct
        {
            get
            {
                // Get a list of attributes for the assembly defined by Product keyword 
                Object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                // check for exist of attributes array & length of attribte list
                if (attributes != null)
                    if (attributes.Length > 0)
                        return ((AssemblyProductAttribute)attributes[0]).Product; // Return the Product defined

                // return empty string
                return string.Empty;
            }
        }

        public string AssemblyVersion
        {
            get
            {
                // Get the version of the assembly
                return assembly.GetName().Version.ToString();
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                // Get a list of attributes for the assembly defined by Copyright keyword
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                // check for exist of attributes array & length of attribte list
                if (attributes != null)
                    if (attributes.Length > 0)
                        return ((AssemblyCopyrightAttribute)attributes[0]).Copyright; // return Copyright info

                // return empty string
                return string.Empty;
            }
        }
    }
}
