using System.Collections.Generic;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// The parameters a PID's value is computed with, and the presets of values the user may pick
    /// from (PIDCustomization keeps the choice).
    /// </summary>
    public class PIDParametrization
    {
        public PIDParametrization(string parameterDescription, IEnumerable<PIDParameter> parameters, string presetDescription, IEnumerable<PIDParametrizationPreset> presets)
        {
            this.ParameterDescription = parameterDescription;
            this.Parameters = parameters;
            this.PresetDescription = presetDescription;
            this.Presets = presets;
        }

        public string ParameterDescription { get; private set; }

        public IEnumerable<PIDParameter> Parameters { get; private set; }

        public string PresetDescription { get; private set; }

        public IEnumerable<PIDParametrizationPreset> Presets { get; private set; }
    }

    /// <summary>
    /// One parameter of a PID's computation.
    /// </summary>
    public class PIDParameter
    {
        public PIDParameter(string id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Named values for a PID's parameters, by parameter ID.
    /// </summary>
    public class PIDParametrizationPreset
    {
        public PIDParametrizationPreset(string id, string name, bool isDefault, string parameterID, double value)
        {
            this.ID = id;
            this.Name = name;
            this.IsDefault = isDefault;
            this.ParameterValues = new Dictionary<string, double> { { parameterID, value } };
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public bool IsDefault { get; private set; }

        public IDictionary<string, double> ParameterValues { get; private set; }
    }
}
