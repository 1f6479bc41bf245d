/*
 * Plain public settings: a row-by-row update flag, plus the application name, user id and on/off
 * switch used for auditing updates.
 */
using System;
using System.Windows.Forms;
using Dalvatro.SYSADEX.Util;
using Dalvatro.SYSADEX.Windows.Forms;
#pragma warning disable 1591

namespace Dalvatro.WinForms
{
    public class WinFormState {
        public Boolean UpdateByRow;

        // Auditing settings

        public string AuditApplicationName;

        public string AuditUserId;

        public Boolean AuditUpdates;
    }
}
