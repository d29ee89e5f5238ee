/*
 * Extends the platform view model with its calibrations and a text filter over them. Setting
 * Filter recomputes FilteredCalibrations, which notifies bindings, as IsExpanded does.
 * Calibrations and SelectedCalibration change silently, so the filtered list only catches up with
 * a new Calibrations when Filter is set again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.FrontEnd.ViewModel
{
    partial class PlatformWithCalibrationsViewModel : PlatformViewModel
    {
        private IEnumerable<CalibrationViewModel> calibrations;
        private IEnumerable<CalibrationViewModel> filteredCalibrations;
        private CalibrationViewModel selectedCalibration;
        private bool isExpanded;
        private string filter;

        public IEnumerable<CalibrationViewModel> Calibrations
        {
            get
            {
                return this.calibrations;
            }
            private set
            {
                this.calibrations = value;
            }
        }

        public IEnumerable<CalibrationViewModel> FilteredCalibrations
        {
            get
            {
                return this.filteredCalibrations;
            }
            private set
            {
                this.Set(ref this.filteredCalibrations, value);
            }
        }

        public CalibrationViewModel SelectedCalibration
        {
            get
            {
                return this.selectedCalibration;
            }
            private set
            {
                this.selectedCalibration = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                this.Set(ref this.isExpanded, value);
            }
        }

        public string Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                // Filter itself raises no change notification; only FilteredCalibrations does.
                this.filter = value;
                // A null, empty or whitespace filter shows the full list itself. Otherwise a
                // case-insensitive substring test on DisplayText keeps the matches, so filter "ab"
                // keeps "XABY", and ToArray takes that result at once.
                if (string.IsNullOrWhiteSpace(this.filter))
                    this.FilteredCalibrations = this.Calibrations;
                else
                    this.FilteredCalibrations = this.Calibrations.Where(c => c.DisplayText.IndexOf(this.filter,
                        StringComparison.InvariantCultureIgnoreCase) >= 0).ToArray();
            }
        }
    }
}
