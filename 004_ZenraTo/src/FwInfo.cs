using System;
using Cyreza.CyrezaLib;

namespace ZenraTo
{
    /// <summary>
    /// What the device reports about its user firmware.
    /// </summary>
    public class FwInfo
    {
        public Version24 Version { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string Designator { get; set; }
        public string Description { get; set; }

        public FwInfo()
        {
            Version = new Version24();
        }
    }
}
