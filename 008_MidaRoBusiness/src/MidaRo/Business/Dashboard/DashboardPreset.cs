using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Common;

namespace MidaRo.Business.Dashboard
{
    /// <summary>
    /// A named gauge layout for the dashboard (the gauge grid's gaugePresetConfiguration XML) of
    /// one platform. Its file, as SaveToFile writes it, is what PresetManager keeps, imports
    /// (.dbp) and exports.
    /// </summary>
    public class DashboardPreset
    {
        private const string RootName = "DashboardPreset";

        private XElement pidGrid;

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The platform's code, as Vehicle.Platform holds it.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// A preset that came with the program; it cannot be deleted.
        /// </summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// Where PresetManager keeps it; null until it is added.
        /// </summary>
        internal string FileName { get; set; }

        public void SetPIDGrid(XElement grid)
        {
            this.pidGrid = new XElement(grid);
        }

        /// <summary>
        /// A copy of the layout.
        /// </summary>
        public XElement GetPIDGrid()
        {
            return this.pidGrid == null ? null : new XElement(this.pidGrid);
        }

        public void SaveToFile(string fileName)
        {
            new XElement(RootName,
                new XAttribute("name", this.Name ?? string.Empty),
                new XAttribute("description", this.Description ?? string.Empty),
                new XAttribute("platform", this.Platform ?? string.Empty),
                new XAttribute("isSystem", this.IsSystem),
                this.pidGrid).Save(fileName);
        }

        internal static DashboardPreset LoadFromFile(string fileName)
        {
            XElement root = XElement.Load(fileName);
            if (root.Name != RootName || root.Elements().Count() != 1)
                throw new MidaRorException(string.Format("{0} is not a dashboard preset.", fileName));

            var preset = new DashboardPreset
            {
                Name = (string)root.Attribute("name"),
                Description = (string)root.Attribute("description"),
                Platform = (string)root.Attribute("platform"),
                IsSystem = (bool?)root.Attribute("isSystem") ?? false,
                FileName = fileName,
            };
            if (preset.Platform == string.Empty)
                preset.Platform = null;
            preset.SetPIDGrid(root.Elements().Single());
            return preset;
        }
    }
}
