/*
 * Holds a fixed columns-by-rows grid of gauge view models and the name of the preset the grid last
 * came from. Changing a cell through the indexer resets that name to "Data log" unless
 * ignoreChanges is set. SaveToXml writes the occupied cells as XML, and LoadFromXML hands each
 * in-range gauge back to the dashboard view model to place.
 */
using System.Xml.Linq;
using GalaSoft.MvvmLight;
using MidaRo.Business.Data.Logging;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class PIDGaugeGridViewModel : ViewModelBase
    {
        private const string CustomString = "Data log";

        #region Fields

        private bool ignoreChanges;
        string lastPresetName = CustomString;
        private PIDGaugeViewModel[,] gaugeArray;

        #endregion

        #region Constructor

        public PIDGaugeGridViewModel(int columns, int rows)
        {
            this.gaugeArray = new PIDGaugeViewModel[columns, rows];
        }

        #endregion

        #region Properties

        public string LastPresetName
        {
            get { return this.lastPresetName; }
            set { Set(ref this.lastPresetName, value); }
        }

        public PIDGaugeViewModel this[int x, int y]
        {
            get { return this.gaugeArray[x, y]; }
            set
            {
                this.gaugeArray[x, y] = value;
                if (!ignoreChanges)
                    this.LastPresetName = CustomString;
                // "Item[]" is the name WPF bindings watch for indexer changes, so every bound cell
                // reads again.
                this.RaisePropertyChanged("Item[]");
            }
        }

        #endregion
        /// <summary>
        /// GetUpperBound is zero-based: a grid built with 4 columns has upper bound 3, giving 4.
        /// </summary>
        public int ColumnCount { get { return this.gaugeArray.GetUpperBound(0) + 1; } }

        public int RowCount { get { return this.gaugeArray.GetUpperBound(1) + 1; } }
        #region Methods

        public void LoadFromXML(XElement element, string presetName, DashboardViewModel dashboardViewModel)
        {
            foreach (XElement gauge in element.Descendants("gauge"))
            {
                var pid = LoggingManager.GetPIDByID((int)gauge.Element("pid"));
                int x = (int)gauge.Element("x");
                int y = (int)gauge.Element("y");

                // Skip gauges saved with a negative position in the configuration.
                if ( (x >= 0) && (y >= 0) )
                {
                    // Positions outside the grid are skipped, and cells not named in the XML are
                    // left as they are.
                    if (x < this.ColumnCount && y >= 0 && y < this.RowCount)
                        dashboardViewModel.AddGauge(x, y, pid);
                }
            }

            // Set last, after the loop; a null name gives "Data log".
            this.LastPresetName = presetName ?? CustomString;
        }

        public XElement SaveToXml(string presetName)
        {
            XElement element = new XElement("gaugePresetConfiguration",
                new XAttribute("gridWidth", this.ColumnCount),
                new XAttribute("gridHeight", this.RowCount));

            for (int x = 0; x < this.ColumnCount; x++)
            {
                for (int y = 0; y < this.RowCount; y++)
                {
                    var gauge = this[x, y];
                    if (gauge != null)
                    {
                        // A gauge with PID ID 7 at column 1, row 2 becomes
                        // <gauge><pid>7</pid><x>1</x><y>2</y></gauge>; empty cells write nothing.
                        element.Add(new XElement("gauge",
                            new XElement("pid", gauge.PIDViewModel.PID.ID),
                            new XElement("x", x),
                            new XElement("y", y)
                            ));
                    }
                }
            }
            this.LastPresetName = presetName;

            return element;
        }

        #endregion
    }
}
