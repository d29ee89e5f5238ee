/*
 * Lists the vehicle interfaces that pass a filter, keeps the user's saved choice selected and
 * writes the chosen one back to the user settings. The constructor fills the list and then looks
 * up the saved interface. Refresh syncs the list with the current interfaces: from the refresh
 * command, after a Bluetooth device is added, and from an optional timed loop. Save is gated on
 * the form being valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using InTheHand.Net.Bluetooth;
using InTheHand.Windows.Forms;
using System.Windows.Forms;
using MidaRo.Business.Common;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.FrontEnd.Common;
using MidaRo.Resources;
using System.Collections.ObjectModel;

namespace MidaRo.FrontEnd.Settings
{
    class ChooseVehicleInterfaceViewModel : FormViewModelBase
    {
        /// <summary>
        /// Used to show error messages, such as when there is no Bluetooth radio.
        /// </summary>
        IUIContext uiContext;
        /// <summary>
        /// Decides which interfaces are listed; when the constructor gets null it uses
        /// AllVehicleInterfacesFilter.
        /// </summary>
        IVehicleInterfaceEnumeratorFilter filter;
        #region Properties
        public ObservableCollection<VehicleInterfaceViewModel> VehicleInterfaces
        {
            get { return vehicleInterfaces; }
            private set { Set(ref vehicleInterfaces, value); }
        }

        public VehicleInterfaceViewModel SelectedInterface
        {
            get { return selectedInterface; }
            set { Set(ref selectedInterface, value); }
        }

        /// <summary>
        /// Reports SelectedInterface as the only required column to the base form view model, which
        /// ties the selection to IsValid.
        /// </summary>
        protected override IEnumerable<string> RequiredColumns
        {
            get
            {
                return new[] { nameof(SelectedInterface) };
            }
        }
        #endregion

        public ObservableCollection<VehicleInterfaceViewModel> vehicleInterfaces;
        public VehicleInterfaceViewModel selectedInterface;

        public ChooseVehicleInterfaceViewModel(IUIContext uiContext, IVehicleInterfaceEnumeratorFilter filter)
        {
            this.uiContext = uiContext;
            this.filter = filter ?? new AllVehicleInterfacesFilter();

            VehicleInterfaces = new ObservableCollection<VehicleInterfaceViewModel>();
            // The list must be filled before the saved setting is matched. FirstOrDefault leaves
            // the selection null if the saved interface is not present or is filtered out.
            Refresh();

            if (UserSettings.Current.HardwareInterface != null)
            {
                SelectedInterface = VehicleInterfaces.FirstOrDefault(vi => vi.VehicleInterfaceDescription.Equals(UserSettings.Current.HardwareInterface));
            }
        }

        #region Refresh
        private ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new ActionCommand(arg => Refresh());
                }
                return refreshCommand;
            }
        }

        /// <summary>
        /// Syncs in place rather than replacing the collection, so existing items, and with them
        /// the current selection, stay the same objects. Contains relies on
        /// VehicleInterfaceViewModel.Equals, which compares the wrapped descriptions.
        /// </summary>
        void Refresh()
        {
            var vis = from vi in VehicleInterfaceManager.GetAllInterfaces()
                      where filter.IsSuitableForFriendlyVehicleInterface(vi)
                      select new VehicleInterfaceViewModel(vi);

            // ToArray takes a snapshot first, because removing from the collection while
            // enumerating it would throw.
            foreach (var item in VehicleInterfaces.Where(vi => !vis.Contains(vi)).ToArray())
            {
                VehicleInterfaces.Remove(item);
            }

            foreach (var item in vis.Where(vi => !VehicleInterfaces.Contains(vi)).ToArray())
            {
                VehicleInterfaces.Add(item);
            }
        }
        #endregion

        #region Add Bluetooth Device
        private ICommand addBluetoothDeviceCommand;
        public ICommand AddBluetoothDeviceCommand
        {
            get
            {
                if (addBluetoothDeviceCommand == null)
                {
                    // The command parameter is cast with "as", so any parameter that is not an
                    // IWin32Window gives a null owner.
                    addBluetoothDeviceCommand = new ActionCommand(owner => AddBluetoothDevice(owner as IWin32Window));
                }
                return addBluetoothDeviceCommand;
            }
        }

        void AddBluetoothDevice(IWin32Window owner)
        {
            if (BluetoothRadio.PrimaryRadio == null)
            {
                uiContext.ShowErrorMessage(Strings.BT_Error_NoBluetoothRadio);
                return;
            }

            // The list is only refreshed when the wizard dialog returns OK; a cancelled dialog
            // changes nothing.
            if (new SelectBluetoothDeviceDialog { AddNewDeviceWizard = true }.ShowDialog(owner) == DialogResult.OK)
            {
                Refresh();
            }
        }
        #endregion

        #region Refresh Loop
        /// <summary>
        /// Refreshes every 3000 ms until the token is cancelled. A cancel during the delay makes
        /// Task.Delay throw TaskCanceledException, so the task ends cancelled rather than normally.
        /// </summary>
        public async Task StartAutoRefreshAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(3000, token);
                Refresh();
            }
        }
        #endregion

        #region Save command

        private RelayCommand saveCommand;
        public RelayCommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    // CanExecute follows IsValid, so the bound button is disabled while the form
                    // is invalid.
                    saveCommand = new RelayCommand(Save, () => IsValid);
                }
                return saveCommand;
            }
        }

        void Save()
        {
            if (!IsValid) throw new MidaRorException("Form should be valid because of the Can execute check.");

            // With no selection the saved interface is cleared to null, then the settings are
            // persisted.
            if(SelectedInterface != null)
                UserSettings.Current.HardwareInterface = SelectedInterface.VehicleInterfaceDescription;
            else
                UserSettings.Current.HardwareInterface = null;

            UserSettings.Current.SaveSettings();
        }

        #endregion

    }
}
