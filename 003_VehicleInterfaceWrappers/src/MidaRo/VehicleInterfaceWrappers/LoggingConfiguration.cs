namespace MidaRo.VehicleInterfaceWrappers
{
    /// <summary>
    /// Where adapter traffic is logged, and optionally how each logged line is encrypted.
    /// </summary>
    public class LoggingConfiguration
    {
        public string LogPath { get; set; }

        public ILogEncryptor LogEncryptor { get; set; }
    }

    public interface ILogEncryptor
    {
        string EncryptText(string text);
    }
}
