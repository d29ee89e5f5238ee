// Stand-in for 32feet.NET's SelectBluetoothDeviceDialog (not served): a plain WinForms picker over
// the devices the InTheHand.Net stand-in reports (INTHEHAND_BLUETOOTH_DEVICES); its caller checks
// for a radio first. Only the members the program uses are here.
using System;
using System.Linq;
using System.Windows.Forms;
using InTheHand.Net.Sockets;

namespace InTheHand.Windows.Forms
{
    public sealed class SelectBluetoothDeviceDialog : CommonDialog
    {
        /// <summary>With the real library this starts the system's add-device wizard; the stand-in lists the devices in range either way.</summary>
        public bool AddNewDeviceWizard { get; set; }

        public override void Reset()
        {
            AddNewDeviceWizard = false;
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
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
                return form.ShowDialog(NativeWindow.FromHandle(hwndOwner)) == DialogResult.OK && list.SelectedItem != null;
            }
        }
    }
}
