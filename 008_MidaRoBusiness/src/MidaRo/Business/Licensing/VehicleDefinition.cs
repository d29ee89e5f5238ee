namespace MidaRo.Business.Licensing
{
    /// <summary>
    /// A vehicle a licence allows flashing: its platform code and VIN.
    /// </summary>
    public class VehicleDefinition
    {
        public VehicleDefinition(string code, string vin)
        {
            this.Code = code;
            this.VIN = vin;
        }

        public string Code { get; private set; }

        public string VIN { get; private set; }
    }
}
