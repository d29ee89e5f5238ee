namespace MidaRo.Business.Data.ECU
{
    /// <summary>
    /// A diagnostic trouble code. Two DTCs with the same code are equal, so a code read back from
    /// a saved profile matches the definition's.
    /// </summary>
    public class DTC
    {
        public DTC(string code, string description)
        {
            this.Code = code;
            this.Description = description;
        }

        public string Code { get; private set; }

        public string Description { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is DTC other && other.Code == this.Code;
        }

        public override int GetHashCode()
        {
            return this.Code?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return this.Code + " " + this.Description;
        }
    }
}
