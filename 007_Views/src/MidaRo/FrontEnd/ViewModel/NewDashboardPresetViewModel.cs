/*
 * Form for saving the current gauge grid as a new dashboard preset under a name and description.
 * Save builds a DashboardPreset from the form, the current vehicle's platform and the grid's XML,
 * stores it with PresetManager, then sends PresetSavedMessage.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MidaRo.Business.Dashboard;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Vehicles;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class NewDashboardPresetViewModel : FormViewModelBase
    {
        #region Fields

        private string name;
        private string description;
        private RelayCommand saveCommand;
        private PIDGaugeGridViewModel pidGrid;
        #endregion

        #region Constructor

        public NewDashboardPresetViewModel(PIDGaugeGridViewModel pidGrid)
        {
            this.pidGrid = pidGrid;
        }

        #endregion

        #region FormViewModelBase implementation

        protected override IEnumerable<string> RequiredColumns
        {
            // Name is the only required column; IsValid from the base class decides whether the
            // save command can run.
            get { return new[] { "Name" }; }
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return this.name; }
            set { this.Set(ref this.name, value); }
        }
        public string Description
        {
            get { return this.description; }
            set { this.Set(ref this.description, value); }
        }
        #endregion

        #region SaveCommand

        public RelayCommand SaveCommand
        {
            get { return this.saveCommand ?? (this.saveCommand = new RelayCommand(this.Save, () => this.IsValid)); }
        }

        private void Save()
        {
            // The command's can-execute already checks IsValid; this guards direct calls.
            if (!IsValid)
                throw new InvalidOperationException("View model is invalid.");

            var preset = new DashboardPreset();
            preset.Name = this.Name;
            preset.Description = this.Description;
            preset.Platform = VehicleManager.Instance.CurrentVehicle.Platform;
            // SaveToXml also sets the grid's LastPresetName to this name.
            preset.SetPIDGrid(this.pidGrid.SaveToXml(this.Name));
            PresetManager.Instance.AddDashboardPreset(preset);
            // Sent after the preset is added, so recipients of the message can already find it in
            // PresetManager.
            this.MessengerInstance.Send(new PresetSavedMessage());
        }
        #endregion
    }
}
