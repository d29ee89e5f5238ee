using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.TuneCustomizer
{
    /// <summary>
    /// What the user chose in the tune customizer for a vehicle: modification presets, block
    /// modifications, DTCs to disable and launch-control settings. What can be chosen comes from
    /// the vehicle's model definition. Save writes it as XML; Load reads that back.
    /// </summary>
    public class TuneCustomizerProfile
    {
        private const string RootName = "TuneCustomizerProfile";

        private readonly ModificationPreset[] availableModificationPresets;
        private readonly BlockModification[] availableBlockModifications;
        private readonly DTC[] maskableDTCs;

        /// <summary>
        /// An empty profile; without a model nothing can be chosen.
        /// </summary>
        public TuneCustomizerProfile(ModelDefinition model)
        {
            XElement definition = model?.Definition;
            this.availableModificationPresets = definition == null ? new ModificationPreset[0]
                : definition.Elements("modificationPreset").Select(e => new ModificationPreset((string)e.Attribute("title"), (string)e.Attribute("description"))).ToArray();
            this.availableBlockModifications = model?.BlockModifications.ToArray() ?? new BlockModification[0];
            this.maskableDTCs = model?.GetAllMaskableDTCs().ToArray() ?? new DTC[0];
            this.LaunchControlPresent = (bool?)definition?.Attribute("launchControl") ?? false;
            this.MegaSpoolPresent = (bool?)definition?.Attribute("megaSpool") ?? false;
            this.ModificationPresets = new List<ModificationPreset>();
            this.BlockModifications = new List<BlockModification>();
            this.DisabledDTCs = new List<DTC>();
            this.LaunchControlSettings = new LaunchControlSettings();
        }

        public IEnumerable<ModificationPreset> AvailableModificationPresets
        {
            get { return this.availableModificationPresets; }
        }

        public IEnumerable<BlockModification> AvailableBlockModifications
        {
            get { return this.availableBlockModifications; }
        }

        public ICollection<ModificationPreset> ModificationPresets { get; private set; }

        public ICollection<BlockModification> BlockModifications { get; private set; }

        public ICollection<DTC> DisabledDTCs { get; private set; }

        public LaunchControlSettings LaunchControlSettings { get; private set; }

        public bool LaunchControlPresent { get; private set; }

        public bool MegaSpoolPresent { get; private set; }

        public IEnumerable<DTC> GetAllDisabledDTCs()
        {
            return this.DisabledDTCs;
        }

        public void Save(Stream stream)
        {
            var launchControl = new XElement("LaunchControlSettings");
            foreach (PropertyInfo property in typeof(LaunchControlSettings).GetProperties())
                launchControl.SetAttributeValue(property.Name, System.Convert.ToString(property.GetValue(this.LaunchControlSettings), CultureInfo.InvariantCulture));

            new XDocument(new XElement(RootName,
                this.ModificationPresets.Select(p => new XElement("ModificationPreset", new XAttribute("title", p.Title ?? string.Empty), new XAttribute("description", p.Description ?? string.Empty))),
                this.BlockModifications.Select(m => new XElement("BlockModification", new XAttribute("title", m.Title ?? string.Empty), new XAttribute("description", m.Description ?? string.Empty))),
                this.DisabledDTCs.Select(d => new XElement("DisabledDTC", new XAttribute("code", d.Code ?? string.Empty), new XAttribute("description", d.Description ?? string.Empty))),
                launchControl)).Save(stream);
        }

        /// <summary>
        /// A saved profile for the given model (which may be null); saved choices are matched to
        /// the model's by description (DTCs by code).
        /// </summary>
        public static TuneCustomizerProfile Load(Stream stream, ModelDefinition model)
        {
            var profile = new TuneCustomizerProfile(model);
            XElement root = XDocument.Load(stream).Root;
            foreach (XElement e in root.Elements("ModificationPreset"))
            {
                string description = (string)e.Attribute("description");
                profile.ModificationPresets.Add(profile.availableModificationPresets.GetByDescription(description) ?? new ModificationPreset((string)e.Attribute("title"), description));
            }
            foreach (XElement e in root.Elements("BlockModification"))
            {
                string description = (string)e.Attribute("description");
                profile.BlockModifications.Add(profile.availableBlockModifications.GetByDescription(description) ?? new BlockModification((string)e.Attribute("title"), description));
            }
            foreach (XElement e in root.Elements("DisabledDTC"))
            {
                var dtc = new DTC((string)e.Attribute("code"), (string)e.Attribute("description"));
                profile.DisabledDTCs.Add(profile.maskableDTCs.FirstOrDefault(d => d.Equals(dtc)) ?? dtc);
            }
            XElement launchControl = root.Element("LaunchControlSettings");
            if (launchControl != null)
            {
                foreach (PropertyInfo property in typeof(LaunchControlSettings).GetProperties())
                {
                    string value = (string)launchControl.Attribute(property.Name);
                    if (value != null)
                        property.SetValue(profile.LaunchControlSettings, System.Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            return profile;
        }
    }

    /// <summary>
    /// Finding a chosen item by its description, as the tune customizer pairs them.
    /// </summary>
    public static class TuneCustomizerCollections
    {
        /// <summary>
        /// Null when none has that description.
        /// </summary>
        public static ModificationPreset GetByDescription(this IEnumerable<ModificationPreset> presets, string description)
        {
            return presets.FirstOrDefault(p => p.Description == description);
        }

        public static BlockModification GetByDescription(this IEnumerable<BlockModification> modifications, string description)
        {
            return modifications.FirstOrDefault(m => m.Description == description);
        }
    }
}
