using System.Globalization;
using System.Xml.Linq;

namespace MidaRo.Business.Data.TuneDB
{
    /// <summary>
    /// A tune listed by the online tune database.
    /// </summary>
    public class Tune
    {
        internal Tune(XElement element)
        {
            Id = (int)element.Attribute("Id");
            Name = (string)element.Attribute("Name");
            Description = (string)element.Attribute("Description");
            Author = (string)element.Attribute("Author");
            Platform = (string)element.Attribute("Platform");
            decimal version;
            decimal.TryParse((string)element.Attribute("Version"), NumberStyles.Number, CultureInfo.InvariantCulture, out version);
            Version = version;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Author { get; private set; }

        public string Platform { get; private set; }

        public decimal Version { get; private set; }
    }
}
