/*
 * Tracks one PID's live reading for display, together with the lowest and highest reading since
 * the last reset, and raises property-change events as they move. The three ConvertedValue objects
 * are created once and kept for the object's life. Readings change only their OriginalValue, under
 * valueLock, while UpdateCustomization swaps their TargetUnit. After every reading or
 * customization change, CheckAlert compares the shown value with the customization's thresholds,
 * and the HasAlert setter latches HadAlert.
 */
using System.ComponentModel;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// The live values of one PID on the dashboard: current, lowest and highest since the last
    /// reset, shown in the customization's unit (else the user's), and its alert. HasAlert holds
    /// while the shown value is past a threshold the customization sets; HadAlert stays set from
    /// the first alert until ResetAlert.
    /// </summary>
    public class PIDValueSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Guards the three OriginalValue fields so that a reading in AddValue and a clear in
        /// ResetValues cannot interleave. Events are raised only after the lock is released, so
        /// handlers never run while it is held.
        /// </summary>
        private readonly object valueLock = new object();
        private PIDCustomization customization;
        private bool hasAlert;
        private bool hadAlert;

        internal PIDValueSet(BasePID pid, PIDCustomization customization)
        {
            this.PID = pid;
            this.CurrentValue = this.NewValue();
            this.MinValue = this.NewValue();
            this.MaxValue = this.NewValue();
            // This runs last because NewValue leaves TargetUnit unset. It fills in the unit on all
            // three values, and since every value is still NaN, HasAlert stays false.
            this.UpdateCustomization(customization);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BasePID PID { get; private set; }

        internal PIDCustomization Customization
        {
            get { return this.customization; }
        }

        public ConvertedValue CurrentValue { get; private set; }

        public ConvertedValue MinValue { get; private set; }

        public ConvertedValue MaxValue { get; private set; }

        public bool HasAlert
        {
            get { return this.hasAlert; }
            private set
            {
                // Returning early on an unchanged value means listeners see an event only on a
                // real change. Turning the alert on also latches HadAlert.
                if (this.hasAlert == value)
                    return;
                this.hasAlert = value;
                if (value)
                    this.HadAlert = true;
                this.OnPropertyChanged(nameof(this.HasAlert));
            }
        }

        public bool HadAlert
        {
            get { return this.hadAlert; }
            private set
            {
                if (this.hadAlert == value)
                    return;
                this.hadAlert = value;
                this.OnPropertyChanged(nameof(this.HadAlert));
            }
        }

        public void ResetAlert()
        {
            // Copying HasAlert keeps HadAlert set while an alert is still active, so only a past
            // alert is cleared.
            this.HadAlert = this.HasAlert;
        }

        /// <summary>
        /// Forgets all values and alerts.
        /// </summary>
        public void ResetValues()
        {
            lock (this.valueLock)
            {
                this.CurrentValue.OriginalValue = double.NaN;
                this.MinValue.OriginalValue = double.NaN;
                this.MaxValue.OriginalValue = double.NaN;
            }
            this.OnPropertyChanged(nameof(this.MinValue));
            this.OnPropertyChanged(nameof(this.MaxValue));
            this.HasAlert = false;
            this.HadAlert = false;
        }

        /// <summary>
        /// Takes the customization's unit and alerts (null: none).
        /// </summary>
        public void UpdateCustomization(PIDCustomization customization)
        {
            this.customization = customization;
            // Without a customization, the unit is the one the current unit set shows for the
            // PID's group.
            MeasurementUnit unit = customization?.TargetUnit ?? this.PID.Unit.LocalizedUnit;
            foreach (ConvertedValue value in new[] { this.CurrentValue, this.MinValue, this.MaxValue })
                value.TargetUnit = unit;
            this.OnPropertyChanged(nameof(this.CurrentValue));
            this.OnPropertyChanged(nameof(this.MinValue));
            this.OnPropertyChanged(nameof(this.MaxValue));
            // Thresholds are compared with the shown value, so a unit change alone can turn an
            // alert on or off.
            this.CheckAlert();
        }

        /// <summary>
        /// A new reading, in the PID's own unit.
        /// </summary>
        internal void AddValue(double value)
        {
            bool newMin, newMax;
            lock (this.valueLock)
            {
                this.CurrentValue.OriginalValue = value;
                // A NaN minimum or maximum means nothing has been read since construction or
                // ResetValues, so the first reading sets both.
                newMin = double.IsNaN(this.MinValue.OriginalValue) || value < this.MinValue.OriginalValue;
                newMax = double.IsNaN(this.MaxValue.OriginalValue) || value > this.MaxValue.OriginalValue;
                if (newMin)
                    this.MinValue.OriginalValue = value;
                if (newMax)
                    this.MaxValue.OriginalValue = value;
            }
            // CurrentValue needs no event here; its ConvertedValue raises its own OriginalValue
            // and Value changes.
            if (newMin)
                this.OnPropertyChanged(nameof(this.MinValue));
            if (newMax)
                this.OnPropertyChanged(nameof(this.MaxValue));
            this.CheckAlert();
        }

        private void CheckAlert()
        {
            double value = this.CurrentValue.Value;
            var c = this.customization;
            // Value is in the target unit, so thresholds are in that unit too. For example, with a
            // °C PID shown in °F and ExceedsValue 220, a reading of 105 gives (105 + 160/9) /
            // (5/9) = 221, and HasAlert turns on. A NaN value, as before any reading, never
            // alerts.
            this.HasAlert = c != null && !double.IsNaN(value)
                && ((c.AlertWhenExceeds && value > c.ExceedsValue) || (c.AlertWhenFallsBelow && value < c.FallsBelowValue));
        }

        private ConvertedValue NewValue()
        {
            // TargetUnit stays null here, so ConvertedValue shows the original value unconverted
            // until UpdateCustomization sets the unit.
            return new ConvertedValue { OriginalUnit = this.PID.Unit, StringFormat = this.PID.StringFormat, OriginalValue = double.NaN };
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
