using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MidaRo.Business.Data.ECU
{
    /// <summary>
    /// What the definitions file says about one model of a platform: the DTCs the tune may mask,
    /// the block modifications it offers and its tables.
    /// </summary>
    public class ModelDefinition
    {
        private readonly DTC[] maskableDTCs;
        private readonly BlockModification[] blockModifications;
        private readonly TableBase[] tables;

        public ModelDefinition(XElement modelElement, PlatformDefinition platform, string modelCode)
        {
            this.Platform = platform;
            this.ModelCode = modelCode;
            this.Definition = modelElement;
            this.maskableDTCs = modelElement.Elements("dtc").Select(e => new DTC((string)e.Attribute("code"), (string)e.Attribute("description"))).ToArray();
            this.blockModifications = modelElement.Elements("blockModification").Select(e => new BlockModification((string)e.Attribute("title"), (string)e.Attribute("description"))).ToArray();
            this.tables = modelElement.Elements("table").Select(e => new NumericTable(e, this)).ToArray();
        }

        public PlatformDefinition Platform { get; private set; }

        /// <summary>
        /// The model element itself, for what the tune data and the tune customizer read from it.
        /// </summary>
        internal XElement Definition { get; private set; }

        public string ModelCode { get; private set; }

        public IEnumerable<BlockModification> BlockModifications
        {
            get { return this.blockModifications; }
        }

        public IEnumerable<TableBase> Tables
        {
            get { return this.tables; }
        }

        public IEnumerable<DTC> GetAllMaskableDTCs()
        {
            return this.maskableDTCs;
        }
    }
}
