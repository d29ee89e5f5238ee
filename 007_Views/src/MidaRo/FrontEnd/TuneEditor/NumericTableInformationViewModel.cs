/*
 * Extends the table information view with the numeric table's value range and value label, shown
 * in the user's current units. The minimum and maximum are wrapped in ConvertedValue objects that
 * carry the table's stored unit, the target unit and the table's format string. CopyDescription
 * puts the description, label, minimum and maximum on the clipboard, one per line.
 */
using System;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Common;
using System.Windows;

namespace MidaRo.FrontEnd.TuneEditor
{
    class NumericTableInformationViewModel : TableInformationViewModel
    {
        #region Private fields

        private NumericTable numericTable;
        private ConvertedValue minValue;
        private ConvertedValue maxValue;

        #endregion

        #region Constructors

        public NumericTableInformationViewModel(NumericTable table, IUIContext uiContext) : base(table, uiContext)
        {
            this.numericTable = table;
            
            MeasurementUnit valueUnit = table.ValueUnits;
            // The target unit is looked up by unit group in the current unit set, so the displayed
            // range follows whichever set is active when the view model is built.
            MeasurementUnit localizedValueUnit = MeasurementUnitSet.Current[valueUnit.Group];
            this.MinValue = new ConvertedValue()
                {
                    OriginalUnit = valueUnit,
                    OriginalValue = table.MinValue,
                    TargetUnit = localizedValueUnit,
                    StringFormat = table.ValueStringFormat
                };
            this.MaxValue = new ConvertedValue()
                {
                    OriginalUnit = valueUnit,
                    OriginalValue = table.MaxValue,
                    TargetUnit = localizedValueUnit,
                    StringFormat = table.ValueStringFormat
                };
        }

        #endregion

        #region Properties

        public ConvertedValue MinValue
        {
            get { return minValue; }
            private set
            {
                minValue = value;
            }
        }

        public ConvertedValue MaxValue
        {
            get { return maxValue; }
            private set
            {
                maxValue = value;
            }
        }

        /// <summary>
        /// Rebuilt on every read, with the localized unit appended in brackets when it is not
        /// empty, for example "Pressure [bar]".
        /// </summary>
        public string ValueLabel
        {
            get
            {
                String valueLabel = numericTable.ValueLabel;

                String localizedUnit = numericTable.ValueUnits.LocalizedUnit.ToString();
                if (!String.IsNullOrEmpty(localizedUnit))
                {
                    valueLabel = valueLabel + " [" + localizedUnit + "]";
                }

                return valueLabel;
            }
        }
        /// <summary>
        /// Returns exactly the same text as ValueLabel.
        /// </summary>
        public string OriginalValueLabel
        {
            get
            {
                return this.ValueLabel;
            }
        }

        public bool VariableAxisSize
        {
            get { return this.numericTable.VariableAxisSize; }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// {1} is the newline, so the text has four lines: the description, the value label, "Min
        /// value: ..." and "Max value: ...". The two ConvertedValue objects are formatted through
        /// their ToString.
        /// </summary>
        protected override void CopyDescription()
        {
            Clipboard.SetText(String.Format(
                "{0}{1}{2}{1}Min value: {3}{1}Max value: {4}",
                this.TableDescription, Environment.NewLine,
                this.ValueLabel, this.MinValue, this.MaxValue));
        }

        #endregion
    }
}
