/*
 * Presents one tune table cell for editing. Values are converted between the table's value unit
 * and the unit the current MeasurementUnitSet picks for that unit's group. Changes on the cell and
 * on its column header reach the view through weak event subscriptions. A reset command is enabled
 * only while the cell differs from its reference value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Visual;

namespace MidaRo.FrontEnd.TuneEditor
{
    class CellDataViewModel : INotifyPropertyChanged
    {
        CellData cellData;

        MeasurementUnit originalUnit;
        MeasurementUnit targetUnit;

        #region Constructors

        /// <summary>
        /// cellData must be assigned before OwnerTable is read, because OwnerTable goes through it.
        /// The target unit is fixed here and does not follow later changes to the measurement unit
        /// set.
        /// </summary>
        public CellDataViewModel(CellData trackedValue, ConvertedValue columnHeader)
        {
            this.cellData = trackedValue;
            // A weak handler lets this view model be collected even while the cell data lives on.
            WeakEventManager<CellData, PropertyChangedEventArgs>.AddHandler(trackedValue, nameof(trackedValue.PropertyChanged), trackedValue_PropertyChanged);
            originalUnit = this.OwnerTable.ValueUnits;
            targetUnit = MeasurementUnitSet.Current[originalUnit.Group];
            ColumnHeader = columnHeader;

            // The column header is optional; a null header simply gets no subscription.
            if (columnHeader != null)
                WeakEventManager<ConvertedValue, PropertyChangedEventArgs>.AddHandler(columnHeader, nameof(columnHeader.PropertyChanged), columnHeader_PropertyChanged);
        }

        #endregion Constructors

        #region Properties

        public NumericTable OwnerTable
        {
            get { return cellData.OwnerTable; }
        }

        public float ScaledValue
        {
            // The cast means a cell that is not NumericCellData throws InvalidCastException here.
            get { return ((NumericCellData)cellData).ScaledValue; }
            set { ((NumericCellData)cellData).ScaledValue = value; }
        }

        public float ConvertedValue
        {
            get { return ConvertUnit(ScaledValue); }
            // Values typed in the target unit are converted back to the table's unit before being
            // stored.
            set { ScaledValue = ConvertUnitBack(value); }
        }

        public string ConvertedReferenceValue
        {
            get
            {
                string unitStr = this.targetUnit.ToString();
                // The reference value is converted, formatted with the table's ValueStringFormat,
                // then followed by a space and the target unit's text.
                return (ConvertUnit(((NumericCellData)cellData).ScaledReferenceValue)).ToString(OwnerTable.ValueStringFormat) + @" " + unitStr;
            }
        }

        public bool IsModified
        {
            get { return cellData.IsModified; }
        }

        public bool IsDifferentFromReference
        {
            get { return cellData.IsDifferentFromReference; }
        }

        public Brush HeatMapColor
        {
            // The colour is computed from the unconverted scaled value against the table's
            // MinValue and MaxValue.
            get { return HeatMap.GetBrush(ScaledValue, OwnerTable.MinValue, OwnerTable.MaxValue); }
        }
        #endregion Properties

        #region Tooltip
        const string ToolTipHeader = "Original Value: ";

        public string ToolTipText
        {
            get { return ToolTipHeader + ConvertedReferenceValue; }
        }
        #endregion

        #region Column header
        public ConvertedValue ColumnHeader { get; private set; }

        void columnHeader_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ConvertedValue));
        }
        #endregion

        void trackedValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name tells bindings that every property may have changed, so all
            // displayed values refresh.
            OnPropertyChanged(null);
        }

        float ConvertUnit(float originalValue)
        {
            return (float)originalUnit.ConvertValue(originalValue,targetUnit);
        }
        float ConvertUnitBack(float convertedValue)
        {
            return (float)targetUnit.ConvertValue(convertedValue, originalUnit);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first stops a handler removed after the null check from causing
            // a null call.
            var propChanged = PropertyChanged;
            if (propChanged != null)
                propChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Reset cell data

        #region Commands

        private ICommand resetCommand;
        public ICommand ResetCommand
        {
            get
            {
                if (resetCommand == null)
                {
                    // CanExecute follows IsDifferentFromReference, so reset is only offered for
                    // cells that differ from the reference.
                    resetCommand = new ActionCommand(param => Reset(), param => IsDifferentFromReference);
                }
                return resetCommand;
            }
        }

        #endregion Commands

        public void Reset()
        {
            this.cellData.ResetToReference();
        }

        #endregion Reset cell data
    }
}
