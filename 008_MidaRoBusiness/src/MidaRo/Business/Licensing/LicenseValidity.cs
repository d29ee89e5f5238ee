namespace MidaRo.Business.Licensing
{
    public enum LicenseValidity
    {
        /// <summary>
        /// No licence that could be verified and is in its validity period.
        /// </summary>
        Invalid,

        Permanent,

        /// <summary>
        /// Valid until ValidTo.
        /// </summary>
        Expiring
    }
}
