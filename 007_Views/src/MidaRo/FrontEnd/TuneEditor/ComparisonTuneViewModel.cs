/*
 * Wraps a local tune so it can be shown as a comparison choice. The tune is set once in the
 * constructor.
 */
using System;
using System.Globalization;
using MidaRo.Business.Data.LocalData;

namespace MidaRo.FrontEnd.TuneEditor
{
    public class ComparisonTuneViewModel
    {
        private LocalTune tune;

        public ComparisonTuneViewModel(LocalTune tune)
        {
            this.Tune = tune;
        }

        public LocalTune Tune
        {
            get { return tune; }
            private set { tune = value; }
        }

        /// <summary>
        /// Name of the tune with the version appended.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Invariant culture keeps the text the same on every locale; for example, name
                // "Base" and version 3 give "Base (3)".
                return String.Format(CultureInfo.InvariantCulture, @"{0} ({1})", Tune.Name, Tune.Version);
            }
        }
    }
}
