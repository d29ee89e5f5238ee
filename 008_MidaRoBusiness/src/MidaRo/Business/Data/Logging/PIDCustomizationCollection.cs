using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// The customizations of a vehicle's PIDs, one per PID; a vehicle keeps the bytes Save writes
    /// (Vehicle.GetPIDCustomizations, SavePIDCustomizations).
    /// </summary>
    public class PIDCustomizationCollection
    {
        private const string RootName = "PIDCustomizations";

        private readonly Dictionary<BasePID, PIDCustomization> customizations = new Dictionary<BasePID, PIDCustomization>();

        public PIDCustomization this[BasePID pid]
        {
            get { return this.GetForPID(pid); }
            set { this.customizations[pid] = value; }
        }

        /// <summary>
        /// Null when the PID has none.
        /// </summary>
        public PIDCustomization GetForPID(BasePID pid)
        {
            PIDCustomization customization;
            return pid != null && this.customizations.TryGetValue(pid, out customization) ? customization : null;
        }

        public void Remove(BasePID pid)
        {
            this.customizations.Remove(pid);
        }

        /// <summary>
        /// Writes the collection as XML.
        /// </summary>
        public void Save(Stream stream)
        {
            new XElement(RootName, this.customizations.Values.OrderBy(c => c.PID.ID).Select(c => c.ToXml())).Save(stream);
        }

        /// <summary>
        /// Reads what Save wrote; customizations of PIDs the program does not know are dropped.
        /// </summary>
        public static PIDCustomizationCollection Load(Stream stream)
        {
            var collection = new PIDCustomizationCollection();
            foreach (XElement element in XElement.Load(stream).Elements())
            {
                PIDCustomization customization = PIDCustomization.FromXml(element);
                if (customization != null)
                    collection[customization.PID] = customization;
            }
            return collection;
        }
    }
}
