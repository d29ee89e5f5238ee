// Stand-in for 32feet.NET's SelectBluetoothDeviceDialog (not served): a plain WinForms picker over
// the devices the InTheHand.Net stand-in reports (INTHEHAND_BLUETOOTH_DEVICES). Without a radio it
// says so and returns Cancel. Only the members the program uses are here.
using System;
using System.Linq;
using System.Windows.Forms;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace InTheHand.Windows.Forms
{
    public sealed class SelectBluetoothDeviceDialog : CommonDialog
    {
        /// <summary>With the real library this starts the system's add-device wizard; the stand-in lists the devices in range either way.</summary>
        public bool AddNewDeviceWizard { get; set; }

        public BluetoothDeviceInfo SelectedDevice { get; private set; }

        public override void Reset()
        {
            AddNewDeviceWizard = false;
            SelectedDevice = null;
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            if (BluetoothRadio.PrimaryRadio == null)
            {
                MessageBox.Show("No Bluetooth radio found.", "Bluetooth", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            BluetoothDeviceInfo[] devices;
            using (var client = new BluetoothClient())
                devices = client.DiscoverDevices(255, true, true, true, false);
            using (var form = new Form { Text = "Select Bluetooth Device", Width = 320, Height = 240, StartPosition = FormStartPosition.CenterParent })
            using (var list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "DeviceName" })
            using (var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK })
            {
                list.Items.AddRange(devices.Cast<object>().ToArray());
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog(NativeWindow.FromHandle(hwndOwner)) != DialogResult.OK || list.SelectedItem == null)
                    return false;
                SelectedDevice = (BluetoothDeviceInfo)list.SelectedItem;
                return true;
            }
        }
    }
}
