/*
 * Wraps business objects for WPF binding through two kinds of view model. One is a searchable
 * checklist of maskable DTCs, where a DTC is ticked when the tune customizer profile already lists
 * it as disabled. The other wraps a dashboard preset and exposes its name, description, gauge
 * parameter names and load, delete and export commands. The DTC list follows the IEditableObject
 * cycle, and BeginEdit must run before a non-blank SearchString is set, because filtering reads
 * the snapshot that BeginEdit builds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MidaRo.Business.Common;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.TuneCustomizer;
using MidaRo.Business.Dashboard;
using MidaRo.Business.Data;
using MidaRo.Business.Data.ECU;

namespace MidaRo.FrontEnd.ViewModel
{



    /// <summary>
    /// Holds a full sorted snapshot of DTCs and publishes a filtered subset through DTCs.
    /// </summary>
    internal class DTCListViewModel : ViewModelBase, IEditableObject
    {
        IUIContext uiContext;
        TuneCustomizerProfile customizerProfile;
        ModelDefinition modelDefinition;

        string searchString;

        /// <summary>
        /// allDtcs is the unfiltered snapshot from BeginEdit, and dtcs is what the view shows.
        /// </summary>
        IEnumerable<DTCViewModel> allDtcs;
        IEnumerable<DTCViewModel> dtcs;

        public DTCListViewModel(TuneCustomizerProfile customizerProfile, ModelDefinition modelDefinition, IUIContext uiContext)
        {
            this.customizerProfile = customizerProfile;
            this.modelDefinition = modelDefinition;
            this.uiContext = uiContext;
        }

        public string SearchString
        {
            get { return searchString; }
            set
            {
                searchString = value;
                FilterDTCs();
            }
        }

        public IEnumerable<DTCViewModel> DTCs
        {
            get { return dtcs; }
            private set { Set(ref dtcs, value); }
        }

        void FilterDTCs()
        {
            // Matching is a case-insensitive substring test on Title, so "p01" matches a title
            // containing "P0100"; a blank or whitespace-only search shows the whole snapshot.
            if (!string.IsNullOrWhiteSpace(searchString))
                DTCs = allDtcs.Where(x => x.Title.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0).ToArray();
            else
                DTCs = allDtcs;
        }

        public void BeginEdit()
        {
            // Sorting uses DTC.ToString, the same text shown as Title, and each entry starts
            // selected only if the profile's DisabledDTCs contains it.
            allDtcs = modelDefinition.GetAllMaskableDTCs().OrderBy(x => x.ToString()).Select(dtc => new DTCViewModel(dtc, customizerProfile.DisabledDTCs.Contains(dtc))).ToArray();
            FilterDTCs();
        }

        public void CancelEdit()
        {
            // Clearing the search first resets DTCs to the snapshot, and the next line then
            // replaces it with null.
            SearchString = null;
            DTCs = null;
        }

        public void EndEdit()
        {
            // Clearing the search restores the full list, and the selection state held in each
            // DTCViewModel is kept.
            SearchString = null;
        }
    }




    /// <summary>
    /// Pairs one DTC with a selection flag; its Title is the DTC's ToString text.
    /// </summary>
    internal class DTCViewModel : ViewModelBase
    {
        DTC dtc;
        bool isSelected;

        public DTCViewModel(DTC dtc,bool selected)
        {
            DTC = dtc;
            IsSelected = selected;
        }

        public DTC DTC
        {
            get { return dtc; }
            private set { dtc = value; }
        }

        public string Title
        {
            get { return DTC.ToString(); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }
    }


    /// <summary>
    /// Presents a dashboard preset in a list and sends messenger requests to open it or announce
    /// changes.
    /// </summary>
    internal class DashboardPresetViewModel : ViewModelBase
    {
        DashboardPreset dashboardPreset;
        IUIContext uiContext;

        ICommand loadCommand;
        ICommand deleteCommand;
        ICommand exportCommand;

        public DashboardPresetViewModel(DashboardPreset dashboardPreset, IUIContext uiContext)
        {
            this.dashboardPreset = dashboardPreset;
            this.uiContext = uiContext;
        }

        public string Name
        {
            get { return dashboardPreset.Name; }
        }

        public string Description
        {
            get { return dashboardPreset.Description; }
        }

        public string ParameterNames
        {
            get
            {
                IEnumerable<XElement> parameters = dashboardPreset.GetPIDGrid().Elements("gauge");
                // Each gauge's pid child is read as an int and resolved to a parameter name; an
                // unknown ID yields a null name. Duplicates are removed, so pids 5, 5 and 3 give
                // two names.
                string[] parameterNames = parameters.Select(parameter => Business.Data.Logging.LoggingManager.GetPIDByID((int)parameter.Element("pid"))?.Name).Distinct().OrderBy(x => x).ToArray();
                return string.Join(", ", parameterNames);
            }
        }

        public ICommand LoadCommand
        {
            // The command is created on first access and cached after that.
            get { return loadCommand ?? (loadCommand = new RelayCommand(Load)); }
        }

        void Load()
        {
            MessengerInstance.Send(new PresetOpenRequestMessage { Preset = dashboardPreset });
        }

        public ICommand DeleteCommand
        {
            // System presets report that they cannot execute deletion.
            get { return deleteCommand ?? (deleteCommand = new RelayCommand(Delete, () => !dashboardPreset.IsSystem)); }
        }

        void Delete()
        {
            // If the user declines, the method returns and nothing is deleted.
            if (!uiContext.AskForConfirmation(Resources.Resources.ConfirmDashboardPresetDeletion))
                return;

            PresetManager.Instance.DeletePreset(dashboardPreset);
            MessengerInstance.Send(new PresetSavedMessage());
        }

        public ICommand ExportCommand
        {
            get { return exportCommand ?? (exportCommand = new RelayCommand(Export)); }
        }

        void Export()
        {
            const string filter = "XML (*.xml)|*.xml|All files (*.*)|*.*";
            // The suggested file name is the preset name made valid plus ".xml", and a null path
            // skips saving.
            string filename = StorageManager.MakeValidFilename(Name) + ".xml";
            string path = uiContext.AskToSaveFile(filter, filename, string.Empty);
            if (path != null)
                dashboardPreset.SaveToFile(path);
        }
    }

}
