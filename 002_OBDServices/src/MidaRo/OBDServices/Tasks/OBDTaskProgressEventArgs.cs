/*
 * Carries task progress to event handlers: the current step, the total step count and a writable
 * Cancel flag. Handlers receive the same instance, so the raiser can read back a Cancel set by a
 * handler. CurStep is not checked against TotalSteps.
 */
using System;

namespace MidaRo.OBDServices.Tasks
{
    public class OBDTaskProgressEventArgs : EventArgs
    {
        private int _CurStep;
        private int _TotalSteps;
        private bool _Cancel;

        public int CurStep
        {
            get
            {
                return _CurStep;
            }
            set
            {
                _CurStep = value;
            }
        }

        public int TotalSteps
        {
            get
            {
                return _TotalSteps;
            }
            set
            {
                _TotalSteps = value;
            }
        }

        public bool Cancel
        {
            get
            {
                return _Cancel;
            }
            set
            {
                _Cancel = value;
            }
        }
    }
}
