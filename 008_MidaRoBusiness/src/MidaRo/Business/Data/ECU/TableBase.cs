using System.Xml.Linq;

namespace MidaRo.Business.Data.ECU
{
    /// <summary>
    /// A table of a model definition, as the definitions file describes it (a table element).
    /// </summary>
    public class TableBase
    {
        public TableBase(XElement tableElement)
        {
            this.Name = (string)tableElement.Attribute("name");
            this.Description = (string)tableElement.Attribute("description");
            this.FunctionalGroup = (string)tableElement.Attribute("group");
            this.Definition = tableElement;
        }

        /// <summary>
        /// The table element itself, for what the tune data reads from it (Data.Tunes).
        /// </summary>
        internal XElement Definition { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// The group the tune editor lists the table under.
        /// </summary>
        public string FunctionalGroup { get; private set; }
    }
}
