/*
 * Wraps one row of a tune table for the grid, pairing each cell by index with the header value of
 * its column. The first constructor handles a row of a table with a Y axis, whose numeric row
 * header is converted to the localized Y unit. The second turns a whole 2D table into a single row
 * whose header is the value label text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.FrontEnd.TuneEditor
{
    class RowDataViewModel : ViewModelBase
    {
        #region Private fields

        private IList<CellDataViewModel> values;
        private string header;
        private ConvertedValue headerValue;

        #endregion

        #region Contructors

        public RowDataViewModel(RowData rowData, ConvertedValue[] headerValues)
        {
            // headerValues must have at least as many entries as the row has cells, or the index
            // lookup throws.
            this.values = rowData.Values.Select((cd, i) => new CellDataViewModel(cd, headerValues[i])).ToArray();
            // Without a row header, HeaderValue stays null. When a header exists it is cast to
            // NumericCellData, so a header of another type throws InvalidCastException.
            if (rowData.Header != null)
            {
                MeasurementUnit headerUnit = rowData.Table.AxisYUnits;
                this.HeaderValue = new ConvertedValue()
                {
                    OriginalUnit = headerUnit,
                    TargetUnit = headerUnit.LocalizedUnit,
                    StringFormat = rowData.Table.AxisYStringFormat,
                    OriginalValue = ((NumericCellData)rowData.Header).ScaledValue
                };
            }
        }

        public RowDataViewModel(TableData2D tableData2D, ConvertedValue[] headerValues)
        {
            this.values = tableData2D.Values.Select((cd, i) => new CellDataViewModel(cd, headerValues[i])).ToArray();
            String localizedUnit = tableData2D.Table.ValueUnits.LocalizedUnit.ToString();
            // The text is the value label plus the unit in brackets, or the bare label when the
            // localized unit is empty.
            this.Header = tableData2D.Table.ValueLabel + (!String.IsNullOrEmpty(localizedUnit) ? " [" + localizedUnit + "]" : string.Empty);
        }

        #endregion

        #region Public properties

        public IList<CellDataViewModel> Values
        {
            get { return values; }
        }

        public String Header
        {
            get { return header; }
            // MvvmLight's Set raises PropertyChanged when the value changes; false means no
            // messenger broadcast is sent.
            private set { this.Set(ref this.header, value, false); }
        }

        public ConvertedValue HeaderValue
        {
            get { return headerValue; }
            private set { this.Set(ref this.headerValue, value, false); }
        }

        #endregion
    }
}
