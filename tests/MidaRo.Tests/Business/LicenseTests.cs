using System;
using System.IO;
using System.Linq;
using MidaRo.Business.Licensing;
using Xunit;

namespace MidaRo.Tests.Business
{
    // Shares the data folder and the current settings with the other tests of this collection.
    [Collection("Device environment")]
    public class LicenseTests
    {
        // A licence granting everything, as someone might write it by hand.
        private const string ForgedLicense =
            "<License><FullName>Forger</FullName><TypeName>Pro</TypeName><ID>42</ID><BuildType>Tuner</BuildType>" +
            "<CanFlash>true</CanFlash><CanEditTunes>true</CanEditTunes><UnlimitedFlashing>true</UnlimitedFlashing>" +
            "<Platforms><Platform>MR1</Platform></Platforms><Vehicles><Vehicle Code=\"MR1\" VIN=\"1HGCM82633A004352\" /></Vehicles>{0}</License>";

        private const string JunkSignature =
            "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo><CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />" +
            "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" /><Reference URI=\"\"><Transforms><Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>" +
            "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>AAAAAAAAAAAAAAAAAAAAAAAAAAA=</DigestValue></Reference></SignedInfo><SignatureValue>AAAA</SignatureValue></Signature>";

        private static void AssertUnlicensed(License license)
        {
            Assert.Equal(LicenseValidity.Invalid, license.Validity);
            Assert.False(license.CanFlash);
            Assert.False(license.CanEditTunes);
            Assert.False(license.UnlimitedFlashing);
            Assert.False(license.CanFlashVIN("1HGCM82633A004352"));
            Assert.Empty(license.AllowedPlatforms);
            Assert.False(license.HasAllowedInstalledPlatforms);
            Assert.Empty(license.Vehicles);
            Assert.DoesNotContain("Demo", license.TypeName);
        }

        [Fact]
        public void WithNoLicenceFileTheProgramIsUnlicensed()
        {
            TestDataFolder.Use();

            AssertUnlicensed(License.Current);
        }

        [Theory]
        [InlineData("")]
        [InlineData(JunkSignature)]
        [InlineData("<broken")]
        public void AForgedLicenceFileIsRefused(string signature)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, string.Format(ForgedLicense, signature));
            try
            {
                AssertUnlicensed(License.Load(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
