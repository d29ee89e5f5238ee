using System.IO;
using System.Xml.Linq;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Logging;

namespace MidaRo.Business.Vehicles
{
    /// <summary>
    /// A car the user has identified, stored in the local database (LocalDataContext.Vehicles).
    /// Its tune-customizer profile and PID customizations are kept as the bytes their Save writes,
    /// its dashboard layout as XML text.
    /// </summary>
    public partial class Vehicle
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Notes { get; set; }

        public string VIN { get; set; }

        /// <summary>
        /// The platform code; it stays when the platform has no definition installed.
        /// </summary>
        public string Platform { get; set; }

        public string ModelCode { get; set; }

        /// <summary>
        /// Marks the current vehicle, so the choice survives a restart.
        /// </summary>
        public bool IsActive { get; set; }

        public byte[] TuneCustomizerProfile { get; set; }

        public byte[] PIDCustomizations { get; set; }

        public string DashboardLayout { get; set; }

        /// <summary>
        /// Null when the platform code has no definition.
        /// </summary>
        public PlatformDefinition PlatformDefinition
        {
            get { return PlatformDefinition.GetByCode(this.Platform); }
        }

        public ModelDefinition ModelDefinition
        {
            get { return this.PlatformDefinition?.GetModelDefinition(this.ModelCode); }
        }

        /// <summary>
        /// Null when no layout was saved.
        /// </summary>
        public XElement GetDashboardLayout()
        {
            return string.IsNullOrEmpty(this.DashboardLayout) ? null : XElement.Parse(this.DashboardLayout);
        }

        public void SetDashboardLayout(XElement layout)
        {
            this.DashboardLayout = layout?.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// An empty collection when none were saved.
        /// </summary>
        public PIDCustomizationCollection GetPIDCustomizations()
        {
            if (this.PIDCustomizations == null || this.PIDCustomizations.Length == 0)
                return new PIDCustomizationCollection();
            using (var stream = new MemoryStream(this.PIDCustomizations))
                return PIDCustomizationCollection.Load(stream);
        }

        public void SavePIDCustomizations(PIDCustomizationCollection customizations)
        {
            using (var stream = new MemoryStream())
            {
                customizations.Save(stream);
                this.PIDCustomizations = stream.ToArray();
            }
        }
    }
}
