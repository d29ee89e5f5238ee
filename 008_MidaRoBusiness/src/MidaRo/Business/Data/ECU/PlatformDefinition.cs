using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MidaRo.Business.Data.ECU
{
    /// <summary>
    /// One ECU platform of the definitions file (Platforms.xml, built into this assembly). The
    /// catalogue is read once, so each code always gives the same instance and callers may compare
    /// definitions with ==.
    /// </summary>
    public class PlatformDefinition
    {
        private const string DefinitionsResourceName = "MidaRo.Business.Data.ECU.Platforms.xml";

        private static PlatformDefinition[] availablePlatforms;

        private readonly ModelDefinitionEntry[] models;
        private readonly PIDDefinition[] pidDefinitions;

        public PlatformDefinition(XElement platformElement)
        {
            this.Code = (string)platformElement.Attribute("code");
            this.LegacyCode = (string)platformElement.Attribute("legacyCode");
            this.Name = (string)platformElement.Attribute("name");
            this.ShowE85Calculator = (bool?)platformElement.Attribute("showE85Calculator") ?? false;
            this.pidDefinitions = platformElement.Elements("pid").Select(e => new PIDDefinition(e)).ToArray();
            this.models = platformElement.Elements("model").Select(e => new ModelDefinitionEntry(e, this)).ToArray();
        }

        public string Code { get; private set; }

        /// <summary>
        /// The code older tunes and logs carry for this platform; null when it never had another.
        /// </summary>
        public string LegacyCode { get; private set; }

        public string Name { get; private set; }

        public bool ShowE85Calculator { get; private set; }

        public IEnumerable<PIDDefinition> PIDDefinitions
        {
            get { return this.pidDefinitions; }
        }

        /// <summary>
        /// The calibrations this platform knows, as the calibration picker lists them.
        /// </summary>
        public IEnumerable<ModelDefinitionEntry> Models
        {
            get { return this.models; }
        }

        /// <summary>
        /// The model whose engine codes hold the given code (any of its calibration IDs); null when
        /// none does.
        /// </summary>
        public ModelDefinition GetModelDefinition(string modelCode)
        {
            return this.models.FirstOrDefault(m => m.EngineCodes.Contains(modelCode))?.ModelDefinition;
        }

        public static IEnumerable<PlatformDefinition> AvailablePlatforms
        {
            get
            {
                if (availablePlatforms == null)
                {
                    using (Stream stream = typeof(PlatformDefinition).Assembly.GetManifestResourceStream(DefinitionsResourceName))
                    {
                        availablePlatforms = XDocument.Load(stream).Root.Elements("platform").Select(e => new PlatformDefinition(e)).ToArray();
                    }
                }
                return availablePlatforms;
            }
        }

        /// <summary>
        /// Null for a null or unknown code.
        /// </summary>
        public static PlatformDefinition GetByCode(string code)
        {
            return AvailablePlatforms.FirstOrDefault(p => p.Code == code);
        }

        /// <summary>
        /// A platform's current code wins over another platform's legacy code.
        /// </summary>
        public static PlatformDefinition GetByCodeOrLegacyCode(string code)
        {
            return GetByCode(code) ?? (code == null ? null : AvailablePlatforms.FirstOrDefault(p => p.LegacyCode == code));
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
