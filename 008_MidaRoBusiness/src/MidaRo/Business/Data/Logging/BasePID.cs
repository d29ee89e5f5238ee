using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// A parameter the dashboard can log: an OBD service 01 PID (SAE J1979), its ID being the PID
    /// number, which is the offset the definitions file (PlatformDefinition.PIDDefinitions) and the
    /// recorded logs (DataLogPID, DataLogEntry) name it by. There is one instance per ID
    /// (GetByID), so PIDs may be compared with ==.
    /// </summary>
    public class BasePID
    {
        private const string Engine = "Engine";
        private const string Temperatures = "Temperatures";
        private const string Vehicle = "Vehicle";
        private const string Fuel = "Fuel";

        /// <summary>
        /// The PIDs the program can read; a platform offers those of its definitions.
        /// </summary>
        private static readonly BasePID[] catalogue =
        {
            new BasePID(0x05, "Coolant temp", "Engine coolant temperature", "°C", "0", 1, d => d[0] - 40.0, Engine, Temperatures),
            new BasePID(0x0B, "MAP", "Intake manifold absolute pressure", "kPa", "0", 1, d => d[0], Engine),
            new BasePID(0x0C, "RPM", "Engine speed", "rpm", "0", 2, d => (d[0] * 256 + d[1]) / 4.0, Engine),
            new BasePID(0x0D, "Speed", "Vehicle speed", "km/h", "0", 1, d => d[0], Vehicle),
            new BasePID(0x0F, "IAT", "Intake air temperature", "°C", "0", 1, d => d[0] - 40.0, Engine, Temperatures),
            new BasePID(0x11, "Throttle", "Throttle position", "%", "0.0", 1, d => d[0] * 100.0 / 255.0, Engine),
            new BasePID(0x24, "AFR", "Air-fuel ratio (sensor 1)", "AFR", "0.00", 4, (d, p) => (d[0] * 256 + d[1]) * 2.0 / 65536.0 * p[StoichiometricRatio], new PIDParametrization(
                "The air-fuel ratio is the measured equivalence ratio times the stoichiometric ratio of the fuel.",
                new[] { new PIDParameter(StoichiometricRatio, "Stoichiometric air-fuel ratio") },
                "Fuel",
                new[]
                {
                    new PIDParametrizationPreset("Gasoline", "Gasoline", true, StoichiometricRatio, 14.7),
                    new PIDParametrizationPreset("E85", "E85", false, StoichiometricRatio, 9.765),
                    new PIDParametrizationPreset("Ethanol", "Ethanol (E100)", false, StoichiometricRatio, 9.0),
                }), Fuel, Engine),
            new BasePID(0x52, "Ethanol", "Ethanol fuel percentage", "%", "0", 1, d => d[0] * 100.0 / 255.0, Fuel),
        };

        private const string StoichiometricRatio = "Stoichiometric";

        private readonly Func<byte[], IDictionary<string, double>, double> decode;
        private readonly string[] pidTypes;
        private readonly string unitName;

        private BasePID(int id, string name, string description, string unit, string stringFormat, int dataLength, Func<byte[], double> decode, params string[] pidTypes)
            : this(id, name, description, unit, stringFormat, dataLength, (d, p) => decode(d), null, pidTypes)
        {
        }

        private BasePID(int id, string name, string description, string unit, string stringFormat, int dataLength, Func<byte[], IDictionary<string, double>, double> decode, PIDParametrization parametrization, params string[] pidTypes)
        {
            this.ID = id;
            this.Name = name;
            this.Description = description;
            this.unitName = unit;
            this.StringFormat = stringFormat;
            this.DataLength = dataLength;
            this.decode = decode;
            this.Parametrization = parametrization;
            this.pidTypes = pidTypes;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The name the definitions file gives the PID.
        /// </summary>
        public string Description { get; private set; }

        public string StringFormat { get; private set; }

        /// <summary>
        /// The categories the dashboard lists the PID under.
        /// </summary>
        public IEnumerable<string> PIDTypes
        {
            get { return this.pidTypes; }
        }

        /// <summary>
        /// The unit the ECU's value is in; logs keep values in it.
        /// </summary>
        public MeasurementUnit Unit
        {
            get { return MeasurementUnit.GetByName(this.unitName); }
        }

        /// <summary>
        /// How many data bytes the ECU answers with.
        /// </summary>
        public int DataLength { get; private set; }

        /// <summary>
        /// The parameters the value is computed with, or null when it needs none.
        /// </summary>
        public PIDParametrization Parametrization { get; private set; }

        /// <summary>
        /// Null for an ID the program cannot read.
        /// </summary>
        internal static BasePID GetByID(int id)
        {
            return catalogue.FirstOrDefault(p => p.ID == id);
        }

        /// <summary>
        /// The value in Unit from the data bytes of the ECU's answer (after the service and PID
        /// echo), computed with the customization's parameter values where it has them, else with
        /// the default preset's.
        /// </summary>
        public double Decode(byte[] data, PIDCustomization customization)
        {
            if (data.Length < this.DataLength)
                throw new FormatException(string.Format("{0}: expected {1} data bytes, got {2}.", this.Description, this.DataLength, data.Length));

            var parameters = new Dictionary<string, double>();
            if (this.Parametrization != null)
            {
                var preset = this.Parametrization.Presets.FirstOrDefault(p => p.IsDefault);
                if (preset != null)
                {
                    foreach (var pair in preset.ParameterValues)
                        parameters[pair.Key] = pair.Value;
                }
                if (customization != null)
                {
                    foreach (var pair in customization.ParameterValues)
                        parameters[pair.Key] = pair.Value;
                }
            }
            return this.decode(data, parameters);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
