using System;
using System.Collections.Generic;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Tunes;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.Business.Common
{
    /// <summary>
    /// What the business layer and the view models ask of the user interface: messages, questions,
    /// file choices and the program's windows. DialogService implements it.
    /// </summary>
    public interface IUIContext
    {
        void ShowReleaseNotes(string xmlReleaseNotes);

        void ShowProgressWindow(object viewModel);

        void ShowTuningGuide();

        void ShowInformationMessage(string message);

        void ShowErrorMessage(string message);

        void ShowExceptionMessage(Exception exception);

        /// <summary>
        /// Shows a log that has just been recorded and stored.
        /// </summary>
        void NotifyDataLogged(BaseDataLog currentLog);

        void ShowTuneEditor(LocalTune selectedLocalTune);

        void ShowFlashWindow(XmlTune selectedTune);

        void ShowNewTuneEditor(string platformCode, string modelCode);

        void ShowTuneCustomizerWindow();

        /// <summary>
        /// Lets the user edit the customization of a PID; true when confirmed (a cancel leaves it
        /// as it was).
        /// </summary>
        bool ShowCustomizePIDWindow(PIDCustomization customization);

        IVehicleInterfaceDescription ShowChooseVehicleInterfaceWindow(IVehicleInterfaceEnumeratorFilter requestedFilter = null);

        void StartOBDLinkSXFirmwareUpdate(IVehicleInterfaceDescription target);

        bool AskForConfirmation(string question);

        bool? AskForConfirmationWithCancel(string question);

        string AskToSaveFile(string filter, string defaultFileName, string initialDirectory);

        string AskToSaveFile(string filter, string defaultFileName, string initialDirectory, out int filterIndex);

        string AskToOpenFile(string filter);

        string[] AskToOpenMultipleFiles(string filter);

        string ChoosePlatform(string displayText = null);

        /// <summary>
        /// Lets the user pick one of the given platforms; gives its code.
        /// </summary>
        string ChoosePlatform(IEnumerable<PlatformDefinition> platforms);

        bool ChoosePlatformAndModel(out string platformCode, out string modelCode);
    }
}
