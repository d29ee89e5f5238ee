using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Tunes;
using MidaRo.Infrastructure;
using MidaRo.OBDServices;
using MidaRo.OBDServices.Managers;
using MidaRo.OBDServices.Tasks;

namespace MidaRo.Business.Install
{
    /// <summary>
    /// Where a model's calibration and the customizer profile lie in the ECU and how the ECU is
    /// unlocked: the model's calibration address and size (Platforms.xml) and its platform's entry
    /// in Firmware.xml (built into this assembly).
    /// </summary>
    internal sealed class FirmwareLayout
    {
        private const string ResourceName = "MidaRo.Business.Install.Firmware.xml";

        private static XElement[] platforms;

        private readonly XElement element;

        private FirmwareLayout(XElement element, ModelLayout model)
        {
            this.element = element;
            this.Calibration = new ROMRegion((uint)model.CalibrationAddress, (uint)model.CalibrationSize);
            this.Profile = new ROMRegion(element.Element("Region"));
        }

        /// <summary>
        /// Null when the model has no calibration or its platform no entry.
        /// </summary>
        public static FirmwareLayout For(ModelDefinition model)
        {
            if (platforms == null)
            {
                using (Stream stream = typeof(FirmwareLayout).Assembly.GetManifestResourceStream(ResourceName))
                {
                    platforms = XDocument.Load(stream).Root.Elements("platform").ToArray();
                }
            }
            var modelLayout = new ModelLayout(model);
            XElement platform = platforms.FirstOrDefault(p => (string)p.Attribute("code") == model.Platform.Code);
            return platform == null || modelLayout.CalibrationSize == 0 ? null : new FirmwareLayout(platform, modelLayout);
        }

        /// <summary>
        /// Offset and size of the calibration (no data).
        /// </summary>
        public ROMRegion Calibration { get; private set; }

        public ROMRegion Profile { get; private set; }

        public byte[] Identifier
        {
            get { return ((string)this.element.Attribute("identifier")).ToByteArrayHex(); }
        }

        public ReadFirmwareDefinition CreateReadDefinition()
        {
            var regions = new ROMRegionList(new XElement("Regions"));
            regions.Add(this.Calibration);
            regions.Add(this.Profile);
            return new ReadFirmwareDefinition
            {
                Regions = regions,
                SecurityLevel = SecurityLevel.Level1,
                SecurityKey = (string)this.element.Attribute("readKey")
            };
        }

        public WriteFirmwareDefinition CreateWriteDefinition(ROMRegionList regions)
        {
            return new WriteFirmwareDefinition
            {
                Regions = regions,
                SecurityLevel = (SecurityLevel)Enum.Parse(typeof(SecurityLevel), (string)this.element.Attribute("level")),
                SecurityKey = (string)this.element.Attribute("key")
            };
        }

        public GetOriginDefinition CreateOriginDefinition()
        {
            return new GetOriginDefinition
            {
                ReadSecurityKey = (string)this.element.Attribute("readKey"),
                SecurityKey = (string)this.element.Attribute("key"),
                VTIdentifierOffset = this.Profile.Offset,
                VTExpectedIdentifier = this.Identifier
            };
        }
    }
}
