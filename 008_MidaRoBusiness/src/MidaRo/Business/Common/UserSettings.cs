using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MidaRo.Business.Data.Measurement;
using MidaRo.Infrastructure;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.Business.Common
{
    /// <summary>
    /// The user's settings, kept as Settings.xml in the data folder. Setting a property changes
    /// only this object; SaveSettings writes the file and, unless told not to, tells listeners
    /// that everything changed. A new instance starts from the defaults and reads the file.
    /// </summary>
    public class UserSettings : INotifyPropertyChanged
    {
        private const string FileName = "Settings.xml";

        private static readonly Lazy<UserSettings> current = new Lazy<UserSettings>(() => new UserSettings());

        private MeasurementUnitSet customUnitSet;

        public UserSettings()
        {
            this.LoadDefaultSettings();
            string path = SettingsFilePath;
            if (File.Exists(path))
                this.Load(XElement.Load(path));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loaded from the data folder on first use.
        /// </summary>
        public static UserSettings Current
        {
            get { return current.Value; }
        }

        public string LastPlatformCode { get; set; }

        /// <summary>
        /// The adapter to talk to the vehicle through; null until one is chosen. It is kept in the
        /// file through its own IXmlPersistable form.
        /// </summary>
        public IVehicleInterfaceDescription HardwareInterface { get; set; }

        public MeasurementUnitSet.UnitSetType MeasurementUnitSetType { get; set; }

        public bool LogCommunications { get; set; }

        public bool CurrentCarFilter { get; set; }

        public bool AutosaveLogs { get; set; }

        public bool LogViewerAutoScroll { get; set; }

        /// <summary>
        /// Seconds the log viewer's cursor moves per step.
        /// </summary>
        public double LogViewerStepDelta { get; set; }

        public ListDisplayType LocalTunesDisplayType { get; set; }

        public double EasyFlashLocalTunesAreaHeight { get; set; }

        public string LocalTunesGridLayout { get; set; }

        public bool FirstRun { get; set; }

        public bool AllowUnsafeValuesInTuneEditor { get; set; }

        public string TranslationLanguage { get; set; }

        public string TuneEditorLayout { get; set; }

        /// <summary>
        /// The unit set that MeasurementUnitSetType names; the Custom one is the user's.
        /// </summary>
        internal MeasurementUnitSet UnitSet
        {
            get
            {
                switch (this.MeasurementUnitSetType)
                {
                    case MeasurementUnitSet.UnitSetType.US:
                        return MeasurementUnitSet.US;
                    case MeasurementUnitSet.UnitSetType.Custom:
                        return this.customUnitSet;
                    default:
                        return MeasurementUnitSet.Metric;
                }
            }
        }

        private static string SettingsFilePath
        {
            get { return Path.Combine(StorageManager.BaseStoragePath, FileName); }
        }

        /// <summary>
        /// The settings kept in the file by their property names: strings, numbers, flags, enums.
        /// </summary>
        private static PropertyInfo[] StoredProperties
        {
            get
            {
                return typeof(UserSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive || p.PropertyType.IsEnum))
                    .ToArray();
            }
        }

        /// <summary>
        /// Sets every setting back to its default; the file is left as it is.
        /// </summary>
        public void LoadDefaultSettings()
        {
            this.LastPlatformCode = null;
            this.HardwareInterface = null;
            this.MeasurementUnitSetType = MeasurementUnitSet.UnitSetType.Metric;
            this.customUnitSet = MeasurementUnitSet.CopyOf(MeasurementUnitSet.Metric);
            this.LogCommunications = false;
            this.CurrentCarFilter = false;
            this.AutosaveLogs = true;
            this.LogViewerAutoScroll = true;
            this.LogViewerStepDelta = 0.1;
            this.LocalTunesDisplayType = ListDisplayType.List;
            this.EasyFlashLocalTunesAreaHeight = 200.0;
            this.LocalTunesGridLayout = null;
            this.FirstRun = true;
            this.AllowUnsafeValuesInTuneEditor = false;
            this.TranslationLanguage = null;
            this.TuneEditorLayout = null;
        }

        /// <summary>
        /// Writes the settings file. With notify set, listeners hear that every property changed.
        /// </summary>
        public void SaveSettings(bool notify = true)
        {
            var root = new XElement("UserSettings");
            foreach (PropertyInfo property in StoredProperties)
            {
                object value = property.GetValue(this);
                if (value != null)
                    root.Add(new XElement(property.Name, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }

            root.Add(new XElement("CustomUnits",
                this.customUnitSet.GroupUnits.Select(pair => new XElement("Unit", new XAttribute("Group", pair.Key), pair.Value.Name))));

            var persistable = this.HardwareInterface as IXmlPersistable;
            if (persistable != null)
            {
                var element = new XElement("HardwareInterface", new XAttribute("Type", this.HardwareInterface.GetType().FullName));
                persistable.SaveToXml(element);
                root.Add(element);
            }

            root.Save(SettingsFilePath);

            if (notify)
                this.OnPropertyChanged(string.Empty);
        }

        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Load(XElement root)
        {
            foreach (PropertyInfo property in StoredProperties)
            {
                XElement element = root.Element(property.Name);
                if (element == null)
                    continue;
                object value = property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, element.Value)
                    : Convert.ChangeType(element.Value, property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(this, value);
            }

            // Each description type of the interface assembly reads itself back from its element.
            XElement hardwareInterface = root.Element("HardwareInterface");
            Type descriptionType = hardwareInterface == null ? null : typeof(IVehicleInterfaceDescription).Assembly.GetType((string)hardwareInterface.Attribute("Type"));
            if (descriptionType != null)
                this.HardwareInterface = (IVehicleInterfaceDescription)Activator.CreateInstance(descriptionType, hardwareInterface);

            // A group or unit this version no longer knows keeps its default.
            foreach (XElement unit in root.Elements("CustomUnits").Elements("Unit"))
            {
                MeasurementUnitGroup group = MeasurementUnitGroup.GetByID((string)unit.Attribute("Group"));
                MeasurementUnit measurementUnit = group?.Units.FirstOrDefault(u => u.Name == unit.Value);
                if (measurementUnit != null)
                    this.customUnitSet.GroupUnits[group.ID] = measurementUnit;
            }
        }
    }
}
