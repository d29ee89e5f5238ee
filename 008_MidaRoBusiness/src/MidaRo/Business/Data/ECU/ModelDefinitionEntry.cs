using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MidaRo.Business.Data.ECU
{
    /// <summary>
    /// A calibration of a platform: the engine codes (calibration IDs) that share one model
    /// definition, the last one being the model code.
    /// </summary>
    public class ModelDefinitionEntry
    {
        private readonly string[] engineCodes;

        public ModelDefinitionEntry(XElement modelElement, PlatformDefinition platform)
        {
            this.engineCodes = modelElement.Elements("engineCode").Select(e => e.Value.Trim()).ToArray();
            this.IsDefault = (bool?)modelElement.Attribute("default") ?? false;
            this.ModelDefinition = new ModelDefinition(modelElement, platform, this.engineCodes.Last());
        }

        public IEnumerable<string> EngineCodes
        {
            get { return this.engineCodes; }
        }

        public bool IsDefault { get; private set; }

        public ModelDefinition ModelDefinition { get; private set; }
    }
}
