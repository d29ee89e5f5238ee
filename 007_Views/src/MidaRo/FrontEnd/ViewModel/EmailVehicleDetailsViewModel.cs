/*
 * Builds a flash-file request for the current vehicle and sends it either to the default mail
 * client or to the clipboard. The constructor assembles a fixed Details block from the current
 * vehicle and the current license, while Recipient and CustomNote are entered by the user. Both
 * commands combine recipient, Details and CustomNote when they run, and both are enabled only
 * while IsValid holds.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight.CommandWpf;
using MidaRo.Business.Licensing;
using MidaRo.Business.Vehicles;

namespace MidaRo.FrontEnd.ViewModel
{
    class EmailVehicleDetailsViewModel : FormViewModelBase
    {
        private string recipient;
        private string customNote;
        private string details;
        private RelayCommand openEmailClientCommand;
        private RelayCommand copyToClipboardCommand;

        public EmailVehicleDetailsViewModel()
        {
            var vehicle = VehicleManager.Instance.CurrentVehicle;
            var license = License.Current;

            // Details is built once at construction, so later changes to the vehicle or license
            // show only in a new instance; every line, including the last, ends with
            // Environment.NewLine.
            details = "VIN: " + vehicle.VIN + Environment.NewLine
                + "ECU Type: " + vehicle.PlatformDefinition.Name + Environment.NewLine
                + "Model Code: " + vehicle.ModelCode + Environment.NewLine
                + "Licensee: " + license.FullName + Environment.NewLine
                + "License Type: " + license.TypeName + Environment.NewLine
                + "License ID: " + license.ID + Environment.NewLine;
        }

        public string Recipient
        {
            get { return recipient; }
            set { Set(ref recipient, value); }
        }

        public string CustomNote
        {
            get { return customNote; }
            set { Set(ref customNote, value); }
        }

        public string Details
        {
            get { return details; }
        }

        public RelayCommand OpenEmailClientCommand
        {
            get
            {
                if (openEmailClientCommand == null)
                    openEmailClientCommand = new RelayCommand(() => OpenEmailClient(), () => IsValid);

                return openEmailClientCommand;
            }
        }

        private void OpenEmailClient()
        {
            // Details already ends with a newline, so adding one more leaves a blank line between
            // the details and the note.
            var text = Details + Environment.NewLine + CustomNote;
            // The body is percent-encoded so that line breaks, '&' and '?' in the details or note do
            // not cut off or split the mailto query, and spaces stay spaces (%20, not '+').
            text = Uri.EscapeDataString(text);
            
            // Process.Start with a mailto URI lets the shell open the registered mail handler; the
            // recipient goes before '?' and the subject is fixed.
            System.Diagnostics.Process.Start($"mailto:{recipient}?subject=Flash File Request&body={text}");
        }

        public RelayCommand CopyToClipboardCommand
        {
            get
            {
                if (copyToClipboardCommand == null)
                    copyToClipboardCommand = new RelayCommand(() => CopyToClipboard(), () => IsValid);

                return copyToClipboardCommand;
            }
        }

        private void CopyToClipboard()
        {
            // Unlike the mail path, this text is not percent-encoded and starts with a 'To:' line
            // so the recipient is kept with the details.
            System.Windows.Clipboard.SetText("To: " + recipient + Environment.NewLine + Details + Environment.NewLine + CustomNote);
        }
    }
}
