/*
 * Shows message boxes, modal dialogs and modeless forms. Each is titled with the configured
 * application display name and is owned by the main form from global settings unless the caller
 * passes an owner. GetDbErrorMessage turns a database error code into user text: it looks up a
 * resource string keyed by the code and falls back to the first line of the raw SQL error text.
 * The form helpers build the requested form type by reflection from the given constructor
 * arguments. The public Show overloads all route into one private method that positions the window
 * before showing it.
 */
using System;
using System.Windows.Forms;
using Dalvatro.SYSADEX.Common.Properties;
using System.Drawing;

namespace Dalvatro.SYSADEX.Common
{
    public sealed class AppMessages
    {
        /// <summary>
        /// The private constructor prevents instances; every member is static.
        /// </summary>
        private AppMessages()
        {
        }
        public static string GetDbErrorMessage(int aiErrorCode, string asSqlErrorText)
        {
            string lsMessage;
            // For example, code 3621 looks up the resource "Db3621". A missing key yields null,
            // which the next check treats like an empty string.
            lsMessage = Messages.ResourceManager.GetString("Db" + aiErrorCode.ToString());
            if (string.IsNullOrEmpty(lsMessage))
            {
                // Only the text before the first CRLF is kept. An index of -1 (no line break) or 0
                // (text starting with one) keeps the whole text. asSqlErrorText must not be null
                // here.
                int lnFirstLineLength = asSqlErrorText.IndexOf("\r\n");
                if (lnFirstLineLength > 0)
                    lsMessage = asSqlErrorText.Substring(0, lnFirstLineLength);
                else
                    lsMessage = asSqlErrorText;
            }
            else if (aiErrorCode == 3621)
            {
                // For 3621 the resource string is a format whose {0} is filled with the text
                // between the first two single quotes of the SQL message. For example, "... 'T1'
                // ..." supplies T1.
                int lnIndex = asSqlErrorText.IndexOf("'");
                if (lnIndex >= 0)
                {
                    int lnIndex1 = asSqlErrorText.IndexOf("'", lnIndex + 1);
                    string lsTransName = asSqlErrorText.Substring(lnIndex + 1, lnIndex1 - lnIndex - 1);
                    lsMessage = string.Format(lsMessage, lsTransName);
                }
            }
            return lsMessage;
        }
        public static DialogResult ShowMessage(string asMessage)
        {
            return MessageBox.Show(DefaultForm, asMessage, AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// asMessage is a composite format string, so literal braces in it must be doubled or
        /// string.Format throws.
        /// </summary>
        public static DialogResult ShowMessage(string asMessage, params object[] aoParams)
        {
            return MessageBox.Show(DefaultForm, string.Format(asMessage, aoParams), AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        public static DialogResult ShowMessage(string asMessage, MessageBoxButtons aeButtons, MessageBoxIcon aeIcon)
        {
            return MessageBox.Show(DefaultForm, asMessage, AppSettings.Global.Application.DisplayName, aeButtons, aeIcon);
        }
        public static DialogResult ShowMessage(string asMessage, MessageBoxButtons aeButtons, MessageBoxIcon aeIcon, params object[] aoParams)
        {
            return MessageBox.Show(DefaultForm, string.Format(asMessage, aoParams), AppSettings.Global.Application.DisplayName, aeButtons, aeIcon);
        }
        /// <summary>
        /// This overload uses the Asterisk icon and skips formatting when aoParams is null. Passing
        /// an explicit null therefore shows a message containing braces unchanged.
        /// </summary>
        public static DialogResult ShowMessage(Form aoOwner, string asMessage, params object[] aoParams)
        {
            if (aoParams == null)
                return MessageBox.Show(aoOwner, asMessage, AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            else
                return MessageBox.Show(aoOwner, string.Format(asMessage, aoParams), AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        public static DialogResult ShowQuestion(string asMessage)
        {
            return MessageBox.Show(DefaultForm, asMessage, AppSettings.Global.Application.DisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        public static DialogResult ShowQuestion(string asMessage, params object[] aoParams)
        {
            return MessageBox.Show(DefaultForm, string.Format(asMessage, aoParams), AppSettings.Global.Application.DisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        /// <summary>
        /// The caller chooses the buttons, for example YesNoCancel, while the icon stays Question.
        /// </summary>
        public static DialogResult ShowQuestion(string asMessage, MessageBoxButtons aeButtons, params object[] aoParams)
        {
            return MessageBox.Show(DefaultForm, string.Format(asMessage, aoParams), AppSettings.Global.Application.DisplayName, aeButtons, MessageBoxIcon.Question);
        }
        public static DialogResult ShowException(string asMessage)
        {
            return MessageBox.Show(DefaultForm, asMessage, AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static DialogResult ShowException(string asMessage, object[] aoParams)
        {
            return MessageBox.Show(DefaultForm, string.Format(asMessage, aoParams), AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK ,MessageBoxIcon.Error);
        }
        public static DialogResult ShowException(Exception aoException)
        {
            return MessageBox.Show(DefaultForm, aoException.Message, AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static DialogResult ShowException(Form aoOwner, Exception aoException)
        {
            return MessageBox.Show(aoOwner, aoException.Message, AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// A newline puts the exception text on its own line below the caller's message.
        /// </summary>
        public static DialogResult ShowException(string asMessage, Exception aoException)
        {
            return MessageBox.Show(DefaultForm, asMessage + "\n" + aoException.Message, AppSettings.Global.Application.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static DialogResult ShowDialog(Form aoOwner, Type atForm, object[] aoParams)
        {
            // The form is disposed as soon as the modal dialog closes, so callers get only the
            // DialogResult back. A null aoParams makes Activator use the parameterless
            // constructor.
            using (Form loForm = (Form)Activator.CreateInstance(atForm, aoParams))
                if (aoOwner == null)
                    return loForm.ShowDialog();
                else
                    return loForm.ShowDialog(aoOwner);
        }
        public static DialogResult ShowDialog(Type atForm, object[] aoParams)
        {
            return ShowDialog(DefaultForm, atForm, aoParams);
        }
        public static DialogResult ShowDialog(Form aoOwner, Type atForm)
        {
            // Passing null arguments selects the form's parameterless constructor.
            return ShowDialog(aoOwner, atForm, null);
        }
        public static DialogResult ShowDialog(Type atForm)
        {
            return ShowDialog(DefaultForm, atForm, null);
        }
        public static Form Show(Type atForm)
        {
            return Show(DefaultForm, atForm, true, Point.Empty, null);
        }
        public static Form Show(Type atForm, object[] aoParams)
        {
            return Show(DefaultForm, atForm, true, Point.Empty, aoParams);
        }
        public static Form Show(Type atForm, Point aoLocation, object[] aoParams)
        {
            return Show(DefaultForm, atForm, true, aoLocation, aoParams);
        }
        public static Form Show(Type atForm, bool abCenter, object[] aoParams)
        {
            return Show(DefaultForm, atForm, abCenter, Point.Empty, aoParams);
        }
        public static Form Show(Form aoOwner, Type atForm, bool abCenter, object[] aoParams)
        {
            return Show(aoOwner, atForm, abCenter, Point.Empty, aoParams);
        }
        /// <summary>
        /// Giving a location turns centering off. A location equal to Point.Empty, however, leaves
        /// the form at its own default coordinates.
        /// </summary>
        public static Form Show(Form aoOwner, Type atForm, Point aoLocation, object[] aoParams)
        {
            return Show(aoOwner, atForm, false, aoLocation, aoParams);
        }

        /// <summary>
        /// Owner used by every overload that takes no owner parameter.
        /// </summary>
        private static Form DefaultForm
        {
            get { return AppSettings.Global.Application.MainForm; }
        }

        /// <summary>
        /// Unlike ShowDialog, this method does not dispose the form; the caller gets the live
        /// modeless form and is responsible for it.
        /// </summary>
        private static Form Show(Form aoOwner, Type atForm, bool abCenter, Point aoLocation, object[] aoParams)
        {
            Form loForm;
            loForm = (Form)Activator.CreateInstance(atForm, aoParams);
            // Manual start position is needed so that the Top and Left values set below are
            // honored instead of being overridden.
            loForm.StartPosition = FormStartPosition.Manual;
            // Point.Empty (0,0) means no location was given, so a requested corner of exactly 0,0
            // falls through to centering.
            if (aoLocation != Point.Empty)
            {
                loForm.Top = aoLocation.Y;
                loForm.Left = aoLocation.X;
            }
            else if (abCenter)
            {
                if (aoOwner != null)
                {
                    // Example: an owner at Top 100 with Height 600 and a form of Height 200 gives
                    // Top = 100 + (600 - 200) / 2 = 300.
                    loForm.Top = aoOwner.Top + (aoOwner.Height - loForm.Height) / 2;
                    loForm.Left = aoOwner.Left + (aoOwner.Width - loForm.Width) / 2;
                }
                else
                {
                    // With no owner, the form is centered using only the primary screen's
                    // working-area width and height.
                    Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
                    loForm.Top = (workingArea.Height - loForm.Height) / 2;
                    loForm.Left = (workingArea.Width - loForm.Width) / 2;
                }
            }
            // A null owner shows the form without an owner.
            loForm.Show(aoOwner);
            return loForm;
        }
    }
}
