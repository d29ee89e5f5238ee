namespace MidaRo.Business.Licensing
{
    /// <summary>
    /// The edition a licence is for.
    /// </summary>
    public enum BuildType
    {
        AIO,
        Limited,
        Sideloaded,
        Tuner,
        GenericLab
    }
}
