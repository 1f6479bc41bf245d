/*
 * Open and save dialogs that can be shown from any thread. Each ShowDialog runs the Windows Forms
 * dialog on a new STA thread, which those dialogs need, and blocks the caller until the dialog
 * closes. Settings go in through the shared base properties, and the chosen path comes back in
 * FilePath. ForegroundWindow makes the owner whatever window is in front when the dialog opens.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Utils.Dlg
{
    #region CLASS CFileDlgBase ----------------------------------------------------- 
    /// <summary>
    /// Holds the dialog settings; null or empty ones are left at the dialog defaults. The base
    /// ShowDialog shows nothing and returns Cancel.
    /// </summary>
    public class CFileDlgBase
    {
        #region PROPERTIES -------------------------------------------------------- 
        public string FilePath { get; set; } = null;
        public bool DialogSuccess { get; set; } = false;
        public string Filter { get; set; } = null;
        public string DefaultExt { get; set; } = null;
        public string Title { get; set; } = null;
        public string InitialDirectory { get; set; } = null;
        public Point StartupLocation { get; set; }
        #endregion

        public virtual DialogResult ShowDialog()
        { return DialogResult.Cancel; }
    }
    #endregion


    #region CLASS ForegroundWindow ------------------------------------------------- 
    internal class ForegroundWindow : IWin32Window
    {
        #region WIN32 API ---------------------------------------------------------
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern System.IntPtr GetForegroundWindow();
        #endregion WIN32 API

        #region PROPERTIES --------------------------------------------------------
        static ForegroundWindow currentWindow;
        /// <summary>
        /// Lazily created single instance that holds no state of its own.
        /// </summary>
        public static ForegroundWindow CurrentWindow
        {
            get
            {
                if (currentWindow == null)
                    currentWindow = new ForegroundWindow();
                return currentWindow;
            }
        }
        /// <summary>
        /// Read on every access rather than cached, so the owner is the window in front at the
        /// moment the dialog asks.
        /// </summary>
        public System.IntPtr Handle
        { get { return GetForegroundWindow(); } }
        #endregion
    }
    #endregion


    #region CLASS CFileOpenDlgThreadApartmentSafe ---------------------------------- 
    public class CFileOpenDlgThreadApartmentSafe : CFileDlgBase
    {
        public override DialogResult ShowDialog()
        {
            // Written by the dialog thread and read after Join. It stays Cancel if the dialog
            // never ran.
            DialogResult dlgRes = DialogResult.Cancel;
            System.Threading.Thread thread =
                new System.Threading.Thread(() =>
                {
                    OpenFileDialog dlg = new OpenFileDialog()
                    {
                        Multiselect = false,
                        RestoreDirectory = true
                    };
                    // A preset FilePath becomes the initial file name. It is replaced only on OK,
                    // so Cancel keeps the old value.
                    if (!string.IsNullOrEmpty(FilePath))
                        dlg.FileName = FilePath;
                    if (!string.IsNullOrEmpty(Filter))
                        dlg.Filter = Filter;
                    if (!string.IsNullOrEmpty(DefaultExt))
                        dlg.DefaultExt = DefaultExt;
                    if (!string.IsNullOrEmpty(Title))
                        dlg.Title = Title;
                    if (!string.IsNullOrEmpty(InitialDirectory))
                        dlg.InitialDirectory = InitialDirectory;

                    dlgRes = dlg.ShowDialog(ForegroundWindow.CurrentWindow);

                    if (dlgRes == DialogResult.OK)
                        FilePath = dlg.FileName;
                    dlg.Dispose();
                });
            try
            {
                // The apartment must be set before Start. Join then blocks the caller until the
                // dialog closes.
                thread.TrySetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                while (!thread.IsAlive)
                    System.Threading.Thread.Sleep(1);
                System.Threading.Thread.Sleep(1);
                thread.Join();

                // True whenever the thread started and joined, even if the user cancelled, so the
                // returned DialogResult is what tells OK from Cancel.
                DialogSuccess = true;
            }
            catch (System.Exception)
            { DialogSuccess = false; }

            return dlgRes;
        }
    }
    #endregion


    #region CLASS CFileSaveDlgThreadApartmentSafe ---------------------------------- 
    public class CFileSaveDlgThreadApartmentSafe : CFileDlgBase
    {     
        /// <summary>
        /// Same flow as the open dialog, but with a SaveFileDialog and no Multiselect; on OK,
        /// FilePath gets the name the user typed or picked.
        /// </summary>
        public override DialogResult ShowDialog()
        {
            DialogResult dlgRes = DialogResult.Cancel;
            System.Threading.Thread thread =
                new System.Threading.Thread(() =>
                {
                    SaveFileDialog dlg = new SaveFileDialog()
                    {
                        RestoreDirectory = true
                    };
                    if (!string.IsNullOrEmpty(FilePath))
                        dlg.FileName = FilePath;
                    if (!string.IsNullOrEmpty(Filter))
                        dlg.Filter = Filter;
                    if (!string.IsNullOrEmpty(DefaultExt))
                        dlg.DefaultExt = DefaultExt;
                    if (!string.IsNullOrEmpty(Title))
                        dlg.Title = Title;
                    if (!string.IsNullOrEmpty(InitialDirectory))
                        dlg.InitialDirectory = InitialDirectory;
                                       
                    dlgRes = dlg.ShowDialog(ForegroundWindow.CurrentWindow);

                    if (dlgRes == DialogResult.OK)
                        FilePath = dlg.FileName;
                    dlg.Dispose();
                });
            try
            {
                thread.TrySetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                while (!thread.IsAlive)
                    System.Threading.Thread.Sleep(1);
                System.Threading.Thread.Sleep(1);
                thread.Join();

                DialogSuccess = true;
            }
            catch (System.Exception)
            { DialogSuccess = false; }

            return dlgRes;
        }
    }
    #endregion
}
