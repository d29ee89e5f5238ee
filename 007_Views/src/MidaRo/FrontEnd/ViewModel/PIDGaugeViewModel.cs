using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.FrontEnd.ViewModel
{
    /// <summary>
    /// One gauge cell. Its values are read live from a PIDValueSet.
    /// </summary>
    internal class PIDGaugeViewModel : ViewModelBase
    {
        #region Fields

        private PIDValueSet valueSet;
        private PIDViewModel pidViewModel;
        private ICommand resetAlertCommand;

        #endregion

        #region Constructor

        public PIDGaugeViewModel(PIDValueSet pidValueSet)
        {
            this.valueSet = pidValueSet;
            this.PIDViewModel = new PIDViewModel(pidValueSet.PID);

            // Value-set change events are turned into this view model's notifications.
            pidValueSet.PropertyChanged += pidValueSet_PropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public, so the gauge's value, unit and alerts bind through the value set, which
        /// notifies their changes.
        /// </summary>
        public PIDValueSet ValueSet
        {
            get { return this.valueSet; }
        }

        /// <summary>
        /// CurrentValue, HasAlert and HadAlert are read at get time; their changes are forwarded
        /// below.
        /// </summary>
        public ConvertedValue CurrentValue
        {
            get { return this.ValueSet.CurrentValue; }
        }

        public ConvertedValue MinValue
        {
            get { return this.ValueSet.MinValue; }
        }

        public ConvertedValue MaxValue
        {
            get { return this.ValueSet.MaxValue; }
        }

        public bool HasAlert
        {
            get { return this.ValueSet.HasAlert; }
        }

        public bool HadAlert
        {
            get { return this.ValueSet.HadAlert; }
        }

        public PIDViewModel PIDViewModel
        {
            get { return this.pidViewModel; }
            private set { this.pidViewModel = value; }
        }

        private void pidValueSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The value and alert changes are re-raised. All other property names are ignored.
            switch (e.PropertyName)
            {
                case "MinValue":
                    this.RaisePropertyChanged("MinValue");
                    return;
                case "MaxValue":
                    this.RaisePropertyChanged("MaxValue");
                    return;
                case "CurrentValue":
                case "HasAlert":
                case "HadAlert":
                    this.RaisePropertyChanged(e.PropertyName);
                    return;
            }
        }

        public ICommand ResetAlertCommand
        {
            get
            {
                if (this.resetAlertCommand == null)
                    this.resetAlertCommand = new RelayCommand(this.ResetAlert);

                return this.resetAlertCommand;
            }
        }

        private void ResetAlert()
        {
            // Only delegates. The value set's HasAlert and HadAlert changes are re-raised here.
            this.valueSet.ResetAlert();
        }
        #endregion
    }
}
