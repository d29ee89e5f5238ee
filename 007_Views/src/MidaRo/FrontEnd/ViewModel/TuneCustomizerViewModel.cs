/*
 * Lets the user edit the current vehicle's tune customizer profile: modification presets, block
 * modifications, disabled DTCs and launch control settings. The constructor reads the profile from
 * VehicleManager and wraps each available preset and block modification in a child view model
 * paired with its active entry, so selection state lives in those children until EndEdit. Most
 * launch control values are read and written straight through to the profile's
 * LaunchControlSettings, but the maximum speed is held in a ConvertedValue. BeginEdit must run
 * before EnableLaunchControl is set. EndEdit copies the selections back, saves the profile and
 * announces the vehicle change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Data.TuneCustomizer;
using MidaRo.Business.Vehicles;
using MidaRo.Infrastructure;

namespace MidaRo.FrontEnd.ViewModel
{
    using Business.Common;
    using System.ComponentModel;
    using GalaSoft.MvvmLight;

    internal class TuneCustomizerViewModel : ViewModelBase, IEditableObject
    {       
        private TuneCustomizerProfile customizerProfile;
        /// <summary>
        /// Created by BeginEdit and used by CancelEdit to restore state; the EnableLaunchControl
        /// setter also reads it, so it must exist before that setter runs.
        /// </summary>
        private EditMemento<TuneCustomizerViewModel> memento;

        private IUIContext uiContext;

        private DTCListViewModel dtcList;
        private IEnumerable<BlockModificationViewModel> blockModifications;
        private IEnumerable<ModificationPresetViewModel> modificationPresets;

        private ConvertedValue maxSpeedForLC;

        public TuneCustomizerViewModel(IUIContext uiContext) : base()
        {
            // The profile comes from the vehicle current at construction; EndEdit saves it back
            // through CurrentVehicle again.
            this.customizerProfile = VehicleManager.Instance.CurrentVehicle.GetTuneCustomizerProfile();

            this.uiContext = uiContext;

            var avbModificationPresets = customizerProfile.AvailableModificationPresets;
            var modPresets = customizerProfile.ModificationPresets;
            // Each available preset is looked up by description among the active presets. The
            // result goes into the child view model with a flag that is set only for the preset
            // whose description equals the VVT-off text.
            ModificationPresets = avbModificationPresets.Select((modeAv) =>
            {
                var activeMode = modPresets.GetByDescription(modeAv.Description);
                return new ModificationPresetViewModel((modeAv, activeMode, Localization.Tune.ModificationPreset_Vvtoff.Equals(modeAv.Description)));
            }).ToArray();

            var avbBlockModifications = customizerProfile.AvailableBlockModifications;
            var blockMods = customizerProfile.BlockModifications;
            BlockModifications = avbBlockModifications.Select((mod) =>
            {
                var activeMod = blockMods.GetByDescription(mod.Description);
                // Block modifications use the same description lookup, but their flag is always
                // false.
                return new BlockModificationViewModel((mod, activeMod, false));
            }).ToArray();

            DTCList = new DTCListViewModel(customizerProfile, VehicleManager.Instance.CurrentVehicle.ModelDefinition, uiContext);

            // The stored speed is in the raw MPH unit, and the target unit comes from
            // MeasurementUnitSet.Current; EndEdit writes only OriginalValue back.
            MaxSpeedForLaunchControl = new ConvertedValue()
            {
                OriginalUnit = MeasurementUnit.RegisteredUnits[Localization.UnitType.Custom_MPH_Raw],
                TargetUnit = MeasurementUnitSet.Current[Localization.UnitType.Custom_MPH],
                OriginalValue = customizerProfile.LaunchControlSettings.MaxSpeedForLaunchControl
            };
        }

        public DTCListViewModel DTCList
        {
            get =>  dtcList;
            private set => dtcList = value;
        }

        public IEnumerable<BlockModificationViewModel> BlockModifications
        {
            get => blockModifications;
            private set => blockModifications = value;
        }

        public bool AnyBlockModificationsAvailable => BlockModifications.Any();

        public IEnumerable<ModificationPresetViewModel> ModificationPresets
        {
            get => modificationPresets;
            private set => modificationPresets = value;
        }

        public bool AnyModificationPresetsAvailable => ModificationPresets.Any();

        public bool LaunchControlPresent => customizerProfile.LaunchControlPresent;

        public bool SpecialFeaturesPresent => AnyBlockModificationsAvailable || LaunchControlPresent;

        public bool MegaSpoolPresent => customizerProfile.MegaSpoolPresent;

        /// <summary>
        /// Opens on tab 0 when there are block modifications or launch control, otherwise on tab 1;
        /// presets and MegaSpool do not affect the choice.
        /// </summary>
        public int InitialTabIndex => SpecialFeaturesPresent ? 0 : 1;

        #region Launch control settings

        public bool EnableLaunchControl
        {
            get => customizerProfile.LaunchControlSettings.EnableLaunchControl;
            set
            {
                // Disabling is always applied. Enabling is applied when the memento is empty or
                // the user confirms the warning; for example, with a non-empty memento and a
                // declined prompt the profile keeps false.
                if (!value || memento.IsEmpty() || this.uiContext.AskForConfirmation(Localization.Tune.TuneCustomizer_Lc_AreYouSure_Msg))
                {
                    customizerProfile.LaunchControlSettings.EnableLaunchControl = value;
                }
                // This is raised even when the change was rejected, so a bound control reads back
                // the unchanged value.
                RaisePropertyChanged(nameof(EnableLaunchControl));
            }
        }

        public float LaunchControlRPMLimit
        {
            get => customizerProfile.LaunchControlSettings.LaunchControlRPMLimit;
            set => customizerProfile.LaunchControlSettings.LaunchControlRPMLimit = value;
        }

        public float NoLiftShiftRPMLimit
        {
            get => customizerProfile.LaunchControlSettings.NoLiftShiftRPMLimit;
            set => customizerProfile.LaunchControlSettings.NoLiftShiftRPMLimit = value;
        }

        public ConvertedValue MaxSpeedForLaunchControl
        {
            get => maxSpeedForLC;
            private set => maxSpeedForLC = value;
        }

        public float MinAPPForLaunchControl
        {
            get => customizerProfile.LaunchControlSettings.MinAPPForLaunchControl;
            set => customizerProfile.LaunchControlSettings.MinAPPForLaunchControl = value;
        }

        #endregion

        #region MegaSpool Launch control settings

        public bool LaunchControlMegaSpoolEnabled
        {
            get => customizerProfile.LaunchControlSettings.LaunchControlMegaSpoolEnabled;
            set
            {
                customizerProfile.LaunchControlSettings.LaunchControlMegaSpoolEnabled = value;
                RaisePropertyChanged(nameof(LaunchControlMegaSpoolEnabled));
            }
        }

        public float LaunchControlMegaSpoolRetard
        {
            get => customizerProfile.LaunchControlSettings.LaunchControlMegaSpoolRetard;
            set => customizerProfile.LaunchControlSettings.LaunchControlMegaSpoolRetard = value;
        }

        public bool NoLiftShiftMegaSpoolEnabled
        {
            get => customizerProfile.LaunchControlSettings.NoLiftShiftMegaSpoolEnabled;
            set
            {
                customizerProfile.LaunchControlSettings.NoLiftShiftMegaSpoolEnabled = value;
                RaisePropertyChanged(nameof(NoLiftShiftMegaSpoolEnabled));
            }
        }

        public float NoLiftShiftMegaSpoolRetard
        {
            get => customizerProfile.LaunchControlSettings.NoLiftShiftMegaSpoolRetard;
            set => customizerProfile.LaunchControlSettings.NoLiftShiftMegaSpoolRetard = value;
        }

        #endregion

        #region IEditableObject

        /// <summary>
        /// Snapshots this view model so that CancelEdit can roll it back.
        /// </summary>
        public void BeginEdit()
        {
            memento = new EditMemento<TuneCustomizerViewModel>(this);
        }

        public void CancelEdit()
        {
            memento.Restore(this);
        }

        public void EndEdit()
        {
            // The preset and block modification lists are cleared and refilled with only the
            // selected entries, so deselecting an item removes it from the profile.
            customizerProfile.ModificationPresets.Clear();
            foreach (var modePreset in ModificationPresets.Where(mp => mp.IsSelected))
            {
                customizerProfile.ModificationPresets.Add(modePreset.ModificationPreset);
            }

            customizerProfile.BlockModifications.Clear();
            foreach (var blockMod in BlockModifications.Where(bm => bm.IsSelected))
            {
                customizerProfile.BlockModifications.Add(blockMod.BlockModification);
            }

            // When the DTC list has no DTCs collection, DisabledDTCs is left as it was instead of
            // being cleared.
            if (DTCList.DTCs != null)
            {
                customizerProfile.DisabledDTCs.Clear();
                foreach (var dtc in DTCList.DTCs.Where(dtc => dtc.IsSelected))
                {
                    customizerProfile.DisabledDTCs.Add(dtc.DTC);
                }
            }

            // Only the raw-unit OriginalValue is persisted, narrowed to float.
            customizerProfile.LaunchControlSettings.MaxSpeedForLaunchControl = (float)MaxSpeedForLaunchControl.OriginalValue;

            // The profile is saved, the vehicle record is updated, and then listeners are notified
            // through the MvvmLight messenger that the vehicle changed.
            VehicleManager.Instance.CurrentVehicle.SaveTuneCustomizerProfile(customizerProfile);
            VehicleManager.Instance.UpdateVehicle(VehicleManager.Instance.CurrentVehicle);

            MessengerInstance.Send(new VehicleChangedMessage());
        }

        #endregion

    }

}
