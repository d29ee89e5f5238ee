/*
 * Shows a PIDParameter's ID and name and holds a number entered for it.
 */
using GalaSoft.MvvmLight;
using MidaRo.Business.Data.Logging;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class PIDParameterViewModel : ViewModelBase
    {
        #region Fields

        private PIDParameter parameter;

        private double parameterValue;

        #endregion

        #region Constructor

        public PIDParameterViewModel(PIDParameter parameter)
        {
            this.parameter = parameter;
        }

        #endregion

        #region Properties

        public string ID
        {
            get { return this.parameter.ID; }
        }

        public string Name
        {
            get { return this.parameter.Name; }
        }

        public double Value
        {
            get { return this.parameterValue; }
            // Starts at 0 and is kept only here, never written to the parameter; Set raises the
            // change only when the value differs.
            set { this.Set(ref this.parameterValue, value); }
        }

        #endregion
    }
}
