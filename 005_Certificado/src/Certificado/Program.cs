using System;
using System.Windows.Forms;
using Certificado.Windows;

namespace Certificado
{
    public static class Program
    {
        /// <summary>
        /// Opens the main window, which runs the local SignalR hub while it is open.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
