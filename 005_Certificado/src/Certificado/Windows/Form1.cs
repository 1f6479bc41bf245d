using System;
using System.Windows.Forms;
using Certificado.SelfHostedToken;
using Utils.Dlg;

namespace Certificado.Windows
{
    /// <summary>
    /// The main window: starts the SignalR hub when it loads and stops it when it closes; the hub
    /// opens its file dialogs through it.
    /// </summary>
    public class Form1 : Form
    {
        public const string HubAddress = "http://localhost:8090";

        private readonly SignalRServiceToken ioService = new SignalRServiceToken();

        public Form1()
        {
            Instance = this;
            Text = "Certificado";
            ClientSize = new System.Drawing.Size(520, 150);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Controls.Add(new Label { Text = "Certificado - versão " + AppInfo.Version, Left = 12, Top = 12, Width = 496, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) });
            Controls.Add(new Label { Text = "Serviço de assinatura ativo em " + HubAddress, Left = 12, Top = 40, Width = 496 });
            Controls.Add(new Label { Text = AppInfo.CopyRightInfo, Left = 12, Top = 72, Width = 496, Height = 60 });
        }

        public static Form1 Instance { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ioService.OnStart(null);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            ioService.OnStop();
            ioService.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Asks the user for a file in the open-file dialog; null when the dialog is cancelled. The
        /// window's own thread waits for the dialog, so that only the dialog's thread reads X events
        /// under Mono.
        /// </summary>
        public string GetFile()
        {
            if (InvokeRequired)
                return (string)Invoke(new Func<string>(GetFile));
            var dialog = new CFileOpenDlgThreadApartmentSafe();
            return dialog.ShowDialog() == DialogResult.OK ? dialog.FilePath : null;
        }
    }
}
