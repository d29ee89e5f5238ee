using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Vehicles;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// A recorded log as the log viewer shows it: one stream of samples per PID, read from the
    /// local database (DataLog, DataLogEntry) or from an XML file, and written to either. Values
    /// are kept in each PID's unit and shown in the units the customizations of the vehicle with
    /// the log's VIN give them.
    /// </summary>
    public class BaseDataLog
    {
        private const string RootName = "DataLog";

        private List<PIDDataStream> data = new List<PIDDataStream>();

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime CreatedOn { get; set; }

        public string VIN { get; set; }

        /// <summary>
        /// The platform's code; a legacy code is read as the platform's current one.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Asked for a platform code when the log's platform is not known; null cancels loading.
        /// </summary>
        public Func<string> UnknownPlatformSelector { get; set; }

        public IEnumerable<PIDDataStream> Data
        {
            get { return this.data; }
        }

        public void LoadFromDB(DataLog dataLog, DataLogEntry[] entries)
        {
            this.Name = dataLog.Name;
            this.Description = dataLog.Description;
            this.CreatedOn = dataLog.CreatedOn;
            this.VIN = dataLog.VIN;
            this.Platform = this.ResolvePlatform(dataLog.Platform);

            var offsets = dataLog.DataLogPIDs.Select(p => p.Offset).Concat(entries.Select(e => e.Offset)).Distinct();
            this.Load(offsets.Select(o => new KeyValuePair<int, IEnumerable<KeyValuePair<double, double>>>(
                o, entries.Where(e => e.Offset == o).Select(e => new KeyValuePair<double, double>(e.Time, e.Value)))));
        }

        /// <summary>
        /// Reads a log that SaveToXml wrote.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            XElement root = XElement.Load(fileName);
            if (root.Name != RootName)
                throw new MidaRorException(string.Format("{0} is not a data log.", fileName));

            this.Name = (string)root.Attribute("name");
            this.Description = (string)root.Attribute("description");
            this.CreatedOn = (DateTime?)root.Attribute("createdOn") ?? DateTime.Now;
            this.VIN = (string)root.Attribute("vin");
            this.Platform = this.ResolvePlatform((string)root.Attribute("platform"));
            this.Load(root.Elements("PID").Select(p => new KeyValuePair<int, IEnumerable<KeyValuePair<double, double>>>(
                (int)p.Attribute("id"),
                p.Elements("Sample").Select(s => new KeyValuePair<double, double>((double)s.Attribute("time"), (double)s.Attribute("value"))))));
        }

        public void SaveToXml(string fileName)
        {
            var root = new XElement(RootName,
                new XAttribute("name", this.Name ?? string.Empty),
                new XAttribute("description", this.Description ?? string.Empty),
                new XAttribute("createdOn", this.CreatedOn),
                new XAttribute("vin", this.VIN ?? string.Empty),
                new XAttribute("platform", this.Platform ?? string.Empty),
                this.data.Select(s => new XElement("PID",
                    new XAttribute("id", s.PID.ID),
                    s.Values.Select(r => new XElement("Sample", new XAttribute("time", r.Time), new XAttribute("value", r.Value.OriginalValue))))));
            root.Save(fileName);
        }

        /// <summary>
        /// Stores the log as a new one in the local database.
        /// </summary>
        public void SaveToDB()
        {
            var dataLog = new DataLog
            {
                Name = this.Name,
                Description = this.Description,
                CreatedOn = this.CreatedOn,
                Platform = this.Platform,
                VIN = this.VIN,
            };
            foreach (PIDDataStream stream in this.data)
                dataLog.DataLogPIDs.Add(new DataLogPID { Offset = stream.PID.ID });

            using (var context = new LocalDataContext())
            {
                context.DataLogs.Add(dataLog);
                context.SaveChanges();
                context.DataLogEntries.AddRange(this.data.SelectMany(s => s.Values.Select(r =>
                    new DataLogEntry { DataLogID = dataLog.ID, Time = r.Time, Offset = s.PID.ID, Value = r.Value.OriginalValue })));
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Reads the PID's customization again from the vehicle with the log's VIN.
        /// </summary>
        public void UpdatePIDCustomizations(BasePID pid)
        {
            PIDCustomizationCollection customizations = this.GetCustomizations();
            foreach (PIDDataStream stream in this.data.Where(s => s.PID == pid))
                stream.PIDCustomization = customizations?.GetForPID(pid);
        }

        private PIDCustomizationCollection GetCustomizations()
        {
            if (string.IsNullOrEmpty(this.VIN))
                return null;
            return VehicleManager.Instance.GetAllVehicles().FirstOrDefault(v => v.VIN == this.VIN)?.GetPIDCustomizations();
        }

        /// <summary>
        /// One stream per known PID, in the order given; samples of PIDs the program does not know
        /// are left out.
        /// </summary>
        private void Load(IEnumerable<KeyValuePair<int, IEnumerable<KeyValuePair<double, double>>>> samplesByPID)
        {
            PIDCustomizationCollection customizations = this.GetCustomizations();
            this.data = samplesByPID
                .Select(p => new { PID = BasePID.GetByID(p.Key), Samples = p.Value })
                .Where(p => p.PID != null)
                .Select(p => new PIDDataStream(p.PID, customizations?.GetForPID(p.PID), p.Samples))
                .ToList();
        }

        private string ResolvePlatform(string code)
        {
            PlatformDefinition platform = PlatformDefinition.GetByCodeOrLegacyCode(code);
            if (platform == null && this.UnknownPlatformSelector != null)
            {
                code = this.UnknownPlatformSelector();
                if (code == null)
                    throw new OperationCanceledException();
                platform = PlatformDefinition.GetByCode(code);
            }
            return platform?.Code ?? code;
        }
    }
}
