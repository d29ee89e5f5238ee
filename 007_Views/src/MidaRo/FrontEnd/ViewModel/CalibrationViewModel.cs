/*
 * Builds one calibration entry from a model definition: the last engine code becomes ModelCode,
 * and the display text adds the other codes and marks the default entry; Last throws on an empty
 * code list.
 */
using GalaSoft.MvvmLight;
using System.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class CalibrationViewModel : ViewModelBase
    {
        public CalibrationViewModel(string platformCode, ModelDefinitionEntry modelEntry)
        {
            PlatformCode = platformCode;
            ModelCode = modelEntry.EngineCodes.Last();
            DisplayText = ModelCode;
            if (modelEntry.EngineCodes.Count() > 1)
            {
                // Example: codes B, C, A give ModelCode A and text "A (B C)", which a default
                // entry extends to "A (B C) (default)".
                DisplayText += " (" + string.Join(" ", modelEntry.EngineCodes.Where(x => x != ModelCode).OrderBy(x => x)) + ")";
            }

            if (modelEntry.IsDefault)
            {
                DisplayText += " (default)";
            }
        }

        public string ModelCode { get; private set; }

        public string PlatformCode { get; private set; }
        public string DisplayText { get; private set; }
    }
}
