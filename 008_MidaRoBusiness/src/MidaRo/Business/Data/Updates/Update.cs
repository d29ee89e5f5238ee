using System;
using System.Globalization;
using System.Xml.Linq;

namespace MidaRo.Business.Data.Updates
{
    /// <summary>
    /// A release of the program as the update server's manifest describes it.
    /// </summary>
    public class Update
    {
        internal Update(XElement manifest)
        {
            Version = (string)manifest.Attribute("Version");
            ReleaseDate = DateTime.Parse((string)manifest.Attribute("ReleaseDate"), CultureInfo.InvariantCulture);
            ReleaseNotes = (string)manifest.Element("ReleaseNotes");
            FileName = (string)manifest.Attribute("FileName");
            FileSize = (int?)manifest.Attribute("FileSize") ?? 0;
            IsCritical = (bool?)manifest.Attribute("IsCritical") ?? false;
        }

        public DateTime ReleaseDate { get; private set; }

        public string Version { get; private set; }

        public string ReleaseNotes { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// In bytes.
        /// </summary>
        public int FileSize { get; private set; }

        public bool IsCritical { get; private set; }
    }
}
