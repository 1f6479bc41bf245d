/*
 * CommonDialog wrapper around one PrinterSetupForm created in the constructor and reused on every
 * showing. ShowDialog reaches RunDialog, which shows the form owned by the given window handle;
 * afterwards the selected properties read the form's current list selection. Reset sets ShowSetup
 * back to true and refills the printer list.
 */
using System;
using System.Windows.Forms;
using Dalvatro.SYSADEX.Windows.Dialogs;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Windows.Forms
{
    [System.ComponentModel.ToolboxItem(true)]
    public class PrinterSetupDialog : CommonDialog
    {
        private bool ibShowSetup;

        private PrinterSetupForm ioSetupForm;

        public PrinterSetupDialog()
        {
            ioSetupForm = new PrinterSetupForm(this);
            Reset();
        }

        /// <summary>
        /// Read only by the form's Configure, so a change takes effect at the next Reset.
        /// </summary>
        public bool ShowSetup
        {
            get { return ibShowSetup; }
            set { ibShowSetup = value; }
        }

        public System.Drawing.Printing.PrinterSettings SelectedPrinterSettings
        {
            get { return ioSetupForm.SelectedSettings.Printer; }
        }

        public System.Drawing.Printing.PageSettings SelectedPageSettings
        {
            get { return ioSetupForm.SelectedSettings.Page; }
        }

        public override void Reset()
        {
            ibShowSetup = true;
            ioSetupForm.Configure();
        }

        protected override void Dispose(bool disposing)
        {
            // The reused form goes with the dialog.
            if (disposing)
                ioSetupForm.Dispose();
            base.Dispose(disposing);
        }

        protected override bool RunDialog(IntPtr aoHandle)
        {
            ioSetupForm.ShowDialog(new Win32Window(aoHandle));
            return ioSetupForm.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Wraps the raw owner handle as IWin32Window, the type Form.ShowDialog takes for its
        /// owner.
        /// </summary>
        private class Win32Window : IWin32Window
        {
            private IntPtr ioOwner = IntPtr.Zero;

            public Win32Window(IntPtr aoOwner)
            {
                ioOwner = aoOwner;
            }

            public IntPtr Handle
            {
                get { return ioOwner; }
            }
        }
    }
}
