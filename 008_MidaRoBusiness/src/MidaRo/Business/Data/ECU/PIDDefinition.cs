using System.Globalization;
using System.Xml.Linq;

namespace MidaRo.Business.Data.ECU
{
    /// <summary>
    /// A parameter a platform can log: its offset (the PID number, hex in the definitions file)
    /// and its name.
    /// </summary>
    public class PIDDefinition
    {
        public PIDDefinition(XElement pidElement)
        {
            this.Offset = int.Parse((string)pidElement.Attribute("offset"), NumberStyles.HexNumber);
            this.Name = (string)pidElement.Attribute("name");
        }

        public int Offset { get; private set; }

        public string Name { get; private set; }
    }
}
