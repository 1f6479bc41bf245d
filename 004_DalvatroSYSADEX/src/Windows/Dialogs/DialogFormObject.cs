/*
 * Base dialog form with an OK, Cancel and Help button bar under a content panel that subclasses
 * fill. Button clicks go to the virtual OnAccept, OnCancel and OnHelp; loading calls PreOpen then
 * Open, and the first visibility change calls PostOpen once. Subclasses add behaviour by
 * overriding these hooks.
 */
using System;
using System.Windows.Forms;
using Dalvatro.SYSADEX.Windows.Forms;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Windows.Dialogs
{
    public class DialogFormObject : Form
    {
        #region Controles

        protected Panel pnButtons;
        protected Button btnHelp;
        protected Button btnCancel;
        protected Button btnOK;
        protected Panel pnDialog;
        protected Panel pnMain;

        #endregion

        #region Atributos
        private bool ibOpened = false;
        private bool ibCloseOnAccept = true;
        private bool ibCloseOnCancel = true;

        #endregion
    
        public DialogFormObject()
        {
            InitializeComponent();
        }

        public bool CloseOnCancel
        {
            get { return ibCloseOnCancel; }
            set { ibCloseOnCancel = value; }
        }

    
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnButtons = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.pnDialog = new System.Windows.Forms.Panel();
            this.pnMain = new System.Windows.Forms.Panel();
            this.pnButtons.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnButtons
            // 
            this.pnButtons.Controls.Add(this.btnCancel);
            this.pnButtons.Controls.Add(this.btnOK);
            this.pnButtons.Controls.Add(this.btnHelp);
            this.pnButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnButtons.Location = new System.Drawing.Point(0, 200);
            this.pnButtons.Name = "pnButtons";
            this.pnButtons.Size = new System.Drawing.Size(394, 37);
            this.pnButtons.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(159, 7);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(86, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(64, 7);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(86, 25);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(254, 7);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(86, 25);
            this.btnHelp.TabIndex = 2;
            this.btnHelp.Text = "Aj&uda";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // pnDialog
            // 
            this.pnDialog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnDialog.Location = new System.Drawing.Point(0, 0);
            this.pnDialog.Name = "pnDialog";
            this.pnDialog.Size = new System.Drawing.Size(394, 200);
            this.pnDialog.TabIndex = 0;
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.pnDialog);
            this.pnMain.Controls.Add(this.pnButtons);
            this.pnMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnMain.Location = new System.Drawing.Point(0, 0);
            this.pnMain.Name = "pnMain";
            this.pnMain.Size = new System.Drawing.Size(394, 237);
            this.pnMain.TabIndex = 2;
            // 
            // DialogFormObject
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(394, 237);
            this.Controls.Add(this.pnMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogFormObject";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dialog Form";
            this.Load += new System.EventHandler(this.DialogFormObject_Load);
            this.VisibleChanged += new System.EventHandler(this.DialogFormObject_VisibleChanged);
            this.pnButtons.ResumeLayout(false);
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Métodos protegidos

        /// <summary>
        /// Operações que devem ocorrer antes do formulário ser exibido.
        /// </summary>
        protected virtual void PreOpen()
        {
        }

        /// <summary>
        /// Operações executadas na carga do formulário, após PreOpen.
        /// </summary>
        protected virtual void Open()
        {
        }

        /// <summary>
        /// Operações que devem ocorrer após o formulário ser exibido.
        /// </summary>
        protected virtual void PostOpen()
        {
        }

        /// <summary>
        /// Fecha o dialogo pelo botão positivo (OK).
        /// </summary>
        protected bool CloseOnAccept
        {
            get { return ibCloseOnAccept; }
            set { ibCloseOnAccept = value; }
        }


        /// <summary>
        /// Operações que devem ocorrer quando o usuário confirmar o Form.
        /// </summary>
        protected virtual void OnAccept()
        {
            // With CloseOnAccept false the form stays open, so an override must set DialogResult
            // and close the form itself.
            if (ibCloseOnAccept)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Operações que devem ocorrer quando o usuário cancelar o Form
        /// </summary>
        protected virtual void OnCancel()
        {
            // Closes in every case; btnCancel also has DialogResult.Cancel set in the designer,
            // which ends a modal dialog even without this call.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Operações que devem ocorrer quando o usuário solicitar ajuda.
        /// </summary>
        protected virtual void OnHelp()
        {
        }

        #endregion

        #region Eventos

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.OnAccept();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.OnCancel();
        }

        private void DialogFormObject_Load(object sender, EventArgs e)
        {
            // The DesignMode check keeps the hooks from running inside the forms designer; PreOpen
            // always comes before Open.
            if (!this.DesignMode)
            {
                this.PreOpen();
                this.Open();
            }
        }

        private void DialogFormObject_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires when the form hides, so ibOpened limits PostOpen to the
            // first showing.
            if (!ibOpened && !this.DesignMode)
            {
                try
                {
                    // Processes pending messages first so the form can paint before PostOpen runs.
                    Application.DoEvents();
                    this.PostOpen();
                }
                finally
                {
                    // Set in finally, so an exception from PostOpen still prevents a second call.
                    this.ibOpened = true;
                }
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            this.OnHelp();
        }

        #endregion

    }
}
