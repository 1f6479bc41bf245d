/*
 * Printer chooser dialog run by PrinterSetupDialog: Configure fills a list with one SetupSettings
 * entry per installed printer and preselects the system default, and the Configure button opens
 * the standard PrintDialog on the selected entry's settings. OK records the chosen index for later
 * cancels, and the owner reads SelectedSettings after the dialog closes. Each SetupSettings pairs
 * a PrinterSettings with a PageSettings built from it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;
using Dalvatro.SYSADEX.Windows.Forms;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Windows.Dialogs
{
    public class PrinterSetupForm : DialogFormObject
    {
        private Button btnSetup;
        private Panel pnTitle;
        private Label lblPrinters;
        private ListBox lbxPrinters;
        private Panel pnPrinters;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private PrintDialog ioPrintSetup;
        /// <summary>
        /// Read by Configure to decide whether the Configure button is visible.
        /// </summary>
        private PrinterSetupDialog ioOwner;

        /// <summary>
        /// List index kept between showings: the default printer's index after Configure, then the
        /// last index accepted with OK.
        /// </summary>
        private int iiSelectedIndex;

        protected PrinterSetupForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        protected internal PrinterSetupForm(PrinterSetupDialog aoOwner)
        {
            InitializeComponent();
            ioOwner = aoOwner;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSetup = new System.Windows.Forms.Button();
            this.pnPrinters = new System.Windows.Forms.Panel();
            this.lbxPrinters = new System.Windows.Forms.ListBox();
            this.pnTitle = new System.Windows.Forms.Panel();
            this.lblPrinters = new System.Windows.Forms.Label();
            this.pnButtons.SuspendLayout();
            this.pnDialog.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.pnPrinters.SuspendLayout();
            this.pnTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnButtons
            // 
            this.pnButtons.Controls.Add(this.btnSetup);
            this.pnButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnButtons.Location = new System.Drawing.Point(258, 0);
            this.pnButtons.Size = new System.Drawing.Size(108, 196);
            this.pnButtons.Controls.SetChildIndex(this.btnSetup, 0);
            this.pnButtons.Controls.SetChildIndex(this.btnHelp, 0);
            this.pnButtons.Controls.SetChildIndex(this.btnOK, 0);
            this.pnButtons.Controls.SetChildIndex(this.btnCancel, 0);
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(12, 84);
            this.btnHelp.Size = new System.Drawing.Size(86, 26);
            this.btnHelp.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(12, 44);
            this.btnCancel.Size = new System.Drawing.Size(86, 26);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(12, 8);
            this.btnOK.Size = new System.Drawing.Size(86, 26);
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // pnDialog
            // 
            this.pnDialog.Controls.Add(this.pnPrinters);
            this.pnDialog.Controls.Add(this.pnTitle);
            this.pnDialog.Size = new System.Drawing.Size(258, 196);
            // 
            // pnMain
            // 
            this.pnMain.Location = new System.Drawing.Point(2, 2);
            this.pnMain.Size = new System.Drawing.Size(366, 196);
            // 
            // btnSetup
            // 
            this.btnSetup.Location = new System.Drawing.Point(12, 164);
            this.btnSetup.Name = "btnSetup";
            this.btnSetup.Size = new System.Drawing.Size(86, 26);
            this.btnSetup.TabIndex = 6;
            this.btnSetup.Text = "&Configurar";
            this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
            // 
            // pnPrinters
            // 
            this.pnPrinters.Controls.Add(this.lbxPrinters);
            this.pnPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnPrinters.Location = new System.Drawing.Point(0, 26);
            this.pnPrinters.Name = "pnPrinters";
            this.pnPrinters.Padding = new System.Windows.Forms.Padding(4);
            this.pnPrinters.Size = new System.Drawing.Size(258, 170);
            this.pnPrinters.TabIndex = 7;
            // 
            // lbxPrinters
            // 
            this.lbxPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxPrinters.Location = new System.Drawing.Point(4, 4);
            this.lbxPrinters.Name = "lbxPrinters";
            this.lbxPrinters.Size = new System.Drawing.Size(250, 160);
            this.lbxPrinters.TabIndex = 7;
            this.lbxPrinters.SelectedIndexChanged += new System.EventHandler(this.lbxPrinters_SelectedIndexChanged);
            // 
            // pnTitle
            // 
            this.pnTitle.Controls.Add(this.lblPrinters);
            this.pnTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnTitle.Location = new System.Drawing.Point(0, 0);
            this.pnTitle.Name = "pnTitle";
            this.pnTitle.Size = new System.Drawing.Size(258, 26);
            this.pnTitle.TabIndex = 8;
            //
            // lblPrinters
            //
            this.lblPrinters.Location = new System.Drawing.Point(8, 6);
            this.lblPrinters.Name = "lblPrinters";
            this.lblPrinters.Size = new System.Drawing.Size(76, 15);
            this.lblPrinters.TabIndex = 1;
            this.lblPrinters.Text = "Impressoras:";
            // 
            // PrinterSetupForm
            // 
            this.ClientSize = new System.Drawing.Size(370, 200);
            this.Name = "PrinterSetupForm";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configurar Impressora";
            this.Load += new System.EventHandler(this.PrinterSetupForm_Load);
            this.pnButtons.ResumeLayout(false);
            this.pnDialog.ResumeLayout(false);
            this.pnMain.ResumeLayout(false);
            this.pnPrinters.ResumeLayout(false);
            this.pnTitle.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Null when nothing is selected, as happens when no printers are installed.
        /// </summary>
        public SetupSettings SelectedSettings
        {
            get { return (SetupSettings)lbxPrinters.SelectedItem; }
        }

        private void PrinterSetupForm_Load(object sender, EventArgs e)
        {

        }

        public void Configure()
        {
            iiSelectedIndex = 0;
            lbxPrinters.Items.Clear();
            // Items are added in the same order as InstalledPrinters, so i is also the list index
            // of the entry just added.
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
            {
                string lsPrinter = PrinterSettings.InstalledPrinters[i] as string;

                SetupSettings loSettings = new SetupSettings(lsPrinter);

                // With no match, index 0 stays, so the first printer is preselected.
                if (loSettings.isDefaultPrinter)
                    iiSelectedIndex = i;

                lbxPrinters.Items.Add(loSettings);
            }

            if (lbxPrinters.Items.Count > 0)
            {
                lbxPrinters.SelectedIndex = iiSelectedIndex;
                btnSetup.Enabled = true;
            }
            else
            {
                btnSetup.Enabled = false;
                btnOK.Enabled = false;
            }

            btnSetup.Visible = ioOwner.ShowSetup;
        }

        private void lbxPrinters_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnSetup.Enabled = lbxPrinters.SelectedIndex >= 0;
        }

        private void btnSetup_Click(object sender, EventArgs e)
        {
            SetupSettings settings = (SetupSettings)lbxPrinters.SelectedItem;

            // The PrintDialog is created once and reused on later clicks, keeping these option
            // settings.
            if (ioPrintSetup == null)
            {
                ioPrintSetup = new PrintDialog();

                ioPrintSetup.AllowSomePages = false;
                ioPrintSetup.AllowSelection = false;
                ioPrintSetup.AllowPrintToFile = false;
                ioPrintSetup.ShowNetwork = true;
            }

            // Points the dialog at the selected entry's own PrinterSettings object, so changes
            // made there stay with that list entry and reach SelectedPrinterSettings.
            ioPrintSetup.PrinterSettings = settings.Printer;
            ioPrintSetup.ShowDialog();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Restores the selection saved at the last OK, so cancelling does not leave a new
            // printer selected; an empty list has none to restore.
            if (lbxPrinters.Items.Count > 0)
                lbxPrinters.SelectedIndex = iiSelectedIndex;
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Both this handler and the base class handler are subscribed to the same Click event; the
        /// base one, added first, runs OnAccept, which sets DialogResult OK and closes, and this
        /// one then records the index.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            iiSelectedIndex = lbxPrinters.SelectedIndex;
            DialogResult = DialogResult.OK;
        }

        public class SetupSettings
        {
            /// <summary>
            /// Created once per process; its PrinterName is the system default printer at that
            /// time, which isDefaultPrinter compares against.
            /// </summary>
            public static readonly PrinterSettings DefaultPrinter = new PrinterSettings();

            public readonly PrinterSettings Printer;
            public readonly PageSettings Page;

            /// <summary>
            /// Page is built from this same Printer object before the printer name is assigned to
            /// it.
            /// </summary>
            public SetupSettings(string asPrinterName)
            {
                Printer = new PrinterSettings();
                Page = new PageSettings(Printer);
                Printer.PrinterName = asPrinterName;
            }

            public bool isDefaultPrinter
            {
                get { return Printer.PrinterName == DefaultPrinter.PrinterName; }
            }

            /// <summary>
            /// The list box shows entries by this text, so each line is the printer name.
            /// </summary>
            public override string ToString()
            {
                return Printer.PrinterName;
            }
        }
    }
}
