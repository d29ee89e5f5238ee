using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// What the user changed about one PID: line colour and unit (null: the defaults), parameter
    /// values and preset, and alerts. Alert thresholds are in the unit the value is shown in.
    /// </summary>
    public partial class PIDCustomization
    {
        private const string ElementName = "PID";

        // The line colour as "#AARRGGBB" text, so that the class loads where WPF does not
        // (LineColor, in its own file, turns it into a brush).
        private string lineColorText;

        /// <summary>
        /// Starts from the parametrization's default preset and its values.
        /// </summary>
        public PIDCustomization(BasePID pid)
        {
            this.PID = pid;
            this.SelectedParametrizationPreset = this.DefaultPreset;
            this.ParameterValues = this.DefaultPreset == null ? new Dictionary<string, double>() : new Dictionary<string, double>(this.DefaultPreset.ParameterValues);
        }

        public BasePID PID { get; private set; }

        /// <summary>
        /// The unit the PID is shown in; null for the unit the user's unit set gives it.
        /// </summary>
        public MeasurementUnit Unit { get; set; }

        /// <summary>
        /// Null when the PID has no parameters.
        /// </summary>
        public PIDParametrization PIDParametrization
        {
            get { return this.PID.Parametrization; }
        }

        /// <summary>
        /// One of PIDParametrization.Presets, or null for values of the user's own.
        /// </summary>
        public PIDParametrizationPreset SelectedParametrizationPreset { get; set; }

        public IDictionary<string, double> ParameterValues { get; set; }

        public bool AlertWhenExceeds { get; set; }

        public double ExceedsValue { get; set; }

        public bool AlertWhenFallsBelow { get; set; }

        public double FallsBelowValue { get; set; }

        public bool PlaySound { get; set; }

        public bool IsAnythingCustomized
        {
            get
            {
                return this.lineColorText != null || this.Unit != null || this.AlertWhenExceeds || this.AlertWhenFallsBelow || this.PlaySound
                    || this.SelectedParametrizationPreset != this.DefaultPreset
                    || !new HashSet<KeyValuePair<string, double>>(this.ParameterValues).SetEquals(this.DefaultPreset?.ParameterValues ?? new Dictionary<string, double>());
            }
        }

        private PIDParametrizationPreset DefaultPreset
        {
            get { return this.PIDParametrization?.Presets.FirstOrDefault(p => p.IsDefault); }
        }

        internal string LineColorText
        {
            get { return this.lineColorText; }
            set
            {
                this.lineColorText = value;
                this.lineColor = null;
            }
        }

        /// <summary>
        /// The unit the PID's values are shown in.
        /// </summary>
        internal MeasurementUnit TargetUnit
        {
            get { return this.Unit ?? this.PID.Unit.LocalizedUnit; }
        }

        internal XElement ToXml()
        {
            var element = new XElement(ElementName,
                new XAttribute("id", this.PID.ID),
                new XAttribute("alertWhenExceeds", this.AlertWhenExceeds),
                new XAttribute("exceedsValue", this.ExceedsValue),
                new XAttribute("alertWhenFallsBelow", this.AlertWhenFallsBelow),
                new XAttribute("fallsBelowValue", this.FallsBelowValue),
                new XAttribute("playSound", this.PlaySound));
            if (this.lineColorText != null)
                element.Add(new XAttribute("lineColor", this.lineColorText));
            if (this.Unit != null)
                element.Add(new XAttribute("unit", this.Unit.Name));
            if (this.SelectedParametrizationPreset != null)
                element.Add(new XAttribute("preset", this.SelectedParametrizationPreset.ID));
            foreach (var pair in this.ParameterValues)
                element.Add(new XElement("Parameter", new XAttribute("id", pair.Key), new XAttribute("value", pair.Value)));
            return element;
        }

        /// <summary>
        /// Null for a PID the program does not know (any more).
        /// </summary>
        internal static PIDCustomization FromXml(XElement element)
        {
            BasePID pid = BasePID.GetByID((int)element.Attribute("id"));
            if (pid == null)
                return null;

            var customization = new PIDCustomization(pid)
            {
                AlertWhenExceeds = (bool)element.Attribute("alertWhenExceeds"),
                ExceedsValue = (double)element.Attribute("exceedsValue"),
                AlertWhenFallsBelow = (bool)element.Attribute("alertWhenFallsBelow"),
                FallsBelowValue = (double)element.Attribute("fallsBelowValue"),
                PlaySound = (bool)element.Attribute("playSound"),
                LineColorText = (string)element.Attribute("lineColor"),
            };
            string unit = (string)element.Attribute("unit");
            if (unit != null)
                customization.Unit = MeasurementUnit.GetByName(unit);
            string preset = (string)element.Attribute("preset");
            customization.SelectedParametrizationPreset = preset == null ? null : pid.Parametrization?.Presets.FirstOrDefault(p => p.ID == preset);
            customization.ParameterValues.Clear();
            foreach (XElement parameter in element.Elements("Parameter"))
                customization.ParameterValues[(string)parameter.Attribute("id")] = (double)parameter.Attribute("value");
            return customization;
        }
    }
}
