/*
 * Lists the units of one measurement group and keeps the chosen one in step with the shared
 * MeasurementUnitSet and the user settings. The first choice is the unit marked default, else the
 * first unit, else null for an empty group.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class MeasurementUnitGroupViewModel : ViewModelBase
    {
        #region Fields

        private readonly MeasurementUnitGroup unitGroup;
        private readonly UserSettings userSettings;

        private IEnumerable<MeasurementUnitViewModel> units;
        private MeasurementUnitViewModel selectedUnit;

        #endregion

        #region Constructor

        public MeasurementUnitGroupViewModel(MeasurementUnitGroup unitGroup, UserSettings userSettings)
        {
            this.unitGroup = unitGroup;
            this.userSettings = userSettings;
            // Select is lazy, so each enumeration of Units builds new MeasurementUnitViewModel
            // objects; matching the selection still works because their equality goes by the
            // wrapped unit.
            this.Units = unitGroup.Units.Select(u => new MeasurementUnitViewModel(u));

            // Assigned to the field, not the property, so construction neither writes the unit set
            // nor saves settings.
            this.selectedUnit =
                this.Units.FirstOrDefault(u => u.IsDefault) ??
                this.Units.FirstOrDefault();
        }

        #endregion

        #region Properties

        public string GroupName { get { return this.unitGroup.Name; } }

        public IEnumerable<MeasurementUnitViewModel> Units
        {
            get { return this.units; }
            private set { this.units = value; }
        }

        public MeasurementUnitViewModel SelectedUnit
        {
            get { return this.selectedUnit; }
            set
            {
                this.selectedUnit = value;
                MeasurementUnitSet.Current.GroupUnits[this.unitGroup.ID] = this.selectedUnit.MeasurementUnit;
                this.userSettings.SaveSettings(false);
                this.RaisePropertyChanged("SelectedUnit");
            }
        }

        #endregion
    }
}
