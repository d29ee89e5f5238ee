using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Licensing;
using MidaRo.Business.Vehicles;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A tune file (.tun): an XML document naming the tune, its platform and model, and holding
    /// the model's calibration bytes (base64) in TableData. LocalTune keeps these bytes in the
    /// local database.
    /// </summary>
    public class XmlTune
    {
        private const string RootName = "Tune";

        public XmlTune()
        {
            this.CreatedOn = DateTime.Now;
            this.LastModifiedOn = this.CreatedOn;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Author { get; set; }

        /// <summary>
        /// The platform code (a legacy code in older tunes).
        /// </summary>
        public string Platform { get; set; }

        public string ModelCode { get; set; }

        public decimal Version { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime LastModifiedOn { get; set; }

        /// <summary>
        /// The calibration; null for a tune that still has the model's stock values.
        /// </summary>
        public byte[] TableData { get; set; }

        /// <summary>
        /// Throws InvalidDataException when the stream holds no tune.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            XElement root;
            try
            {
                root = XDocument.Load(stream).Root;
            }
            catch (XmlException ex)
            {
                throw new InvalidDataException("The file is not a tune.", ex);
            }
            if (root == null || root.Name != RootName)
                throw new InvalidDataException("The file is not a tune.");

            this.Name = (string)root.Element("Name");
            this.Description = (string)root.Element("Description");
            this.Author = (string)root.Element("Author");
            this.Platform = (string)root.Element("Platform");
            this.ModelCode = (string)root.Element("ModelCode");
            this.Version = (decimal?)root.Element("Version") ?? 0m;
            this.CreatedOn = (DateTime?)root.Element("CreatedOn") ?? DateTime.Now;
            this.LastModifiedOn = (DateTime?)root.Element("LastModifiedOn") ?? this.CreatedOn;
            string data = (string)root.Element("TableData");
            this.TableData = string.IsNullOrEmpty(data) ? null : Convert.FromBase64String(data);
        }

        public void Save(Stream stream)
        {
            var root = new XElement(RootName,
                new XElement("Name", this.Name),
                new XElement("Description", this.Description),
                new XElement("Author", this.Author),
                new XElement("Platform", this.Platform),
                new XElement("ModelCode", this.ModelCode),
                new XElement("Version", this.Version.ToString(CultureInfo.InvariantCulture)),
                new XElement("CreatedOn", this.CreatedOn),
                new XElement("LastModifiedOn", this.LastModifiedOn),
                new XElement("TableData", this.TableData == null ? null : Convert.ToBase64String(this.TableData)));
            new XDocument(root).Save(stream);
        }

        /// <summary>
        /// The tables of the tune's model with the tune's values, for the tune editor. A tune
        /// without a model code takes the platform's default model. The editor keeps to the
        /// table limits unless the settings allow unsafe values; who may edit and flash is
        /// decided by the callers through the licence.
        /// </summary>
        public EditableTuneData GetEditableData(Vehicle vehicle, UserSettings settings, License license)
        {
            PlatformDefinition platform = PlatformDefinition.GetByCodeOrLegacyCode(this.Platform);
            if (platform == null)
                throw new MidaRorException(string.Format("The platform {0} of this tune is not installed.", this.Platform));

            ModelDefinition model;
            if (this.ModelCode == null)
            {
                ModelDefinitionEntry entry = null;
                foreach (ModelDefinitionEntry candidate in platform.Models)
                {
                    if (entry == null || (candidate.IsDefault && !entry.IsDefault))
                        entry = candidate;
                }
                model = entry?.ModelDefinition;
                this.ModelCode = model?.ModelCode;
            }
            else
            {
                model = platform.GetModelDefinition(this.ModelCode);
            }
            if (model == null)
                throw new MidaRorException(string.Format("The model {0} of this tune is not installed.", this.ModelCode));

            return new EditableTuneData(model, this.TableData, settings);
        }

        internal static XmlTune FromBytes(byte[] bytes)
        {
            var tune = new XmlTune();
            using (var stream = new MemoryStream(bytes))
                tune.LoadFromStream(stream);
            return tune;
        }

        internal byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                this.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
