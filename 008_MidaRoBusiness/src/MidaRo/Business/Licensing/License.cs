using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Licensing
{
    /// <summary>
    /// The user's licence, read from License.xml in the data folder. A licence counts only when
    /// its XML signature verifies against the maker's public key and today lies in its validity
    /// period; anything else (no file, a changed or unsigned file, an expired licence) gives the
    /// unlicensed state, which allows nothing.
    /// </summary>
    public class License
    {
        private const string FileName = "License.xml";

        private static readonly Lazy<License> current = new Lazy<License>(() => Load(Path.Combine(StorageManager.BaseStoragePath, FileName)));

        /// <summary>
        /// The maker's licence-signing public key. It is not part of this source, so no licence
        /// verifies here.
        /// </summary>
        private static readonly RSA makerPublicKey = null;

        private License()
        {
            this.FullName = "Unlicensed";
            this.Company = string.Empty;
            this.TypeName = "Unlicensed";
            this.ID = string.Empty;
            this.BuildType = BuildType.AIO;
            this.Validity = LicenseValidity.Invalid;
            this.AllowedPlatforms = new string[0];
            this.Vehicles = new VehicleDefinition[0];
        }

        public static License Current
        {
            get { return current.Value; }
        }

        public string FullName { get; private set; }

        public string Company { get; private set; }

        public string TypeName { get; private set; }

        public string ID { get; private set; }

        /// <summary>
        /// The licensee as a tune's author: the company if there is one, else the full name.
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(this.Company) ? this.FullName : this.Company; }
        }

        public BuildType BuildType { get; private set; }

        public LicenseValidity Validity { get; private set; }

        public DateTime? ValidFrom { get; private set; }

        public DateTime? ValidTo { get; private set; }

        public bool CanFlash { get; private set; }

        public bool CanEditTunes { get; private set; }

        /// <summary>
        /// Any VIN may be flashed, not only the licence's vehicles.
        /// </summary>
        public bool UnlimitedFlashing { get; private set; }

        /// <summary>
        /// Platform codes the licence names, known to this program or not.
        /// </summary>
        public IEnumerable<string> AllowedPlatforms { get; private set; }

        /// <summary>
        /// The allowed platforms that this program has definitions for.
        /// </summary>
        public IEnumerable<PlatformDefinition> AllowedInstalledPlatforms
        {
            get { return this.AllowedPlatforms.Select(PlatformDefinition.GetByCode).Where(p => p != null).ToArray(); }
        }

        public bool HasAllowedInstalledPlatforms
        {
            get { return this.AllowedInstalledPlatforms.Any(); }
        }

        public IEnumerable<VehicleDefinition> Vehicles { get; private set; }

        public bool CanFlashVIN(string vin)
        {
            return this.CanFlash && (this.UnlimitedFlashing || this.Vehicles.Any(v => v.VIN == vin));
        }

        internal static License Load(string path)
        {
            if (!File.Exists(path))
                return new License();

            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.Load(path);
            }
            catch (XmlException)
            {
                return new License();
            }

            if (!IsSignedByMaker(document))
                return new License();

            License license = FromXml(XElement.Parse(document.OuterXml));
            DateTime now = DateTime.Now;
            if ((license.ValidFrom.HasValue && now < license.ValidFrom.Value) || (license.ValidTo.HasValue && now > license.ValidTo.Value))
                return new License();
            return license;
        }

        private static bool IsSignedByMaker(XmlDocument document)
        {
            XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (makerPublicKey == null || signatures.Count != 1)
                return false;

            var signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)signatures[0]);
            return signedXml.CheckSignature(makerPublicKey);
        }

        /// <summary>
        /// Reads a verified licence: its elements name the licensee, the edition, the validity
        /// period, the rights, and the platforms and vehicles allowed.
        /// </summary>
        private static License FromXml(XElement root)
        {
            var license = new License
            {
                FullName = (string)root.Element("FullName") ?? string.Empty,
                Company = (string)root.Element("Company") ?? string.Empty,
                TypeName = (string)root.Element("TypeName") ?? string.Empty,
                ID = (string)root.Element("ID") ?? string.Empty,
                BuildType = (BuildType)Enum.Parse(typeof(BuildType), (string)root.Element("BuildType")),
                ValidFrom = ReadDate(root.Element("ValidFrom")),
                ValidTo = ReadDate(root.Element("ValidTo")),
                CanFlash = (bool?)root.Element("CanFlash") ?? false,
                CanEditTunes = (bool?)root.Element("CanEditTunes") ?? false,
                UnlimitedFlashing = (bool?)root.Element("UnlimitedFlashing") ?? false,
                AllowedPlatforms = root.Elements("Platforms").Elements("Platform").Select(p => p.Value).ToArray(),
                Vehicles = root.Elements("Vehicles").Elements("Vehicle").Select(v => new VehicleDefinition((string)v.Attribute("Code"), (string)v.Attribute("VIN"))).ToArray()
            };
            license.Validity = license.ValidTo.HasValue ? LicenseValidity.Expiring : LicenseValidity.Permanent;
            return license;
        }

        private static DateTime? ReadDate(XElement element)
        {
            return element == null ? (DateTime?)null : DateTime.Parse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
