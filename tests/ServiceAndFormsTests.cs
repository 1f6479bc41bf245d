/*
 * Drives a timer-based Windows service subclass and several WinForms helpers without a service
 * host. TickService exposes the protected OnStart, OnStop and OnContinue so the test can call them
 * directly, and writes each hook the base class calls into Calls; its ticks come from the timer
 * configured in CreateSettings. The forms test builds a menu that MenuActionManager fills from a
 * resource provider. It then checks a dialog's open sequence, NumericSpin clamping, the printer
 * setup dialog driven from a second thread, and the lookup of database error messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Services;
using Dalvatro.SYSADEX.Windows.Dialogs;
using Dalvatro.SYSADEX.Windows.Forms;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    public class WindowsServiceTests
    {
        private class TickService : WindowsServiceBase
        {
            public readonly List<string> Calls = new List<string>();
            public int Ticks;
            /// <summary>
            /// PauseAt is the tick number on which OnElapsed pauses the service; Ticks is already 1
            /// on the first tick, so the default 0 never pauses.
            /// </summary>
            public int PauseAt;

            public TickService() { ServiceName = "TickService"; }
            public void Start(params string[] args) { OnStart(args); }
            public void Stop() { OnStop(); }
            public void Continue() { OnContinue(); }

            /// <summary>
            /// A 20 ms timer lets several ticks happen within a second; ServiceSettings on its own
            /// has no timer and a 1000 ms interval.
            /// </summary>
            protected override ServiceSettings CreateSettings()
            {
                var settings = new ServiceSettings();
                settings.UseTimer = true;
                settings.TimerInterval = 20;
                return settings;
            }

            protected override void OnStartService(string[] args) { Calls.Add("start " + string.Join(",", args)); }
            protected override void OnElapsed()
            {
                Ticks++;
                if (Ticks == PauseAt) OnPause();
                // The second tick throws; Calls shows that the exception reaches HandleException
                // once and ticking goes on, since the test waits for a third tick.
                if (Ticks == 2) throw new InvalidOperationException("tick failed");
            }
            protected override void OnStopService() { Calls.Add("stop"); }
            protected override void OnFinalizeService() { Calls.Add("finalize"); }
            protected override void HandleException(Exception ex) { Calls.Add("error " + ex.Message); }
        }

        [Fact]
        public void StartsRunsItsTimerAndStops()
        {
            var service = new TickService();
            service.Start("a", "b");
            // AssemblyConfigFile is derived from the test assembly, so it ends in
            // "Tests.dll.config".
            Assert.EndsWith("Tests.dll.config", service.Settings.AssemblyConfigFile);
            // Polls at most 100 times 20 ms, about two seconds, for three ticks.
            for (int i = 0; i < 100 && service.Ticks < 3; i++) Thread.Sleep(20);
            service.Stop();
            int ticks = service.Ticks;
            // The 100 ms wait spans five timer intervals; an unchanged Ticks afterwards shows that
            // Stop halted the timer.
            Thread.Sleep(100);

            Assert.True(ticks >= 3);
            Assert.Equal(ticks, service.Ticks);
            // Besides the start arguments and the tick error, the list shows that OnStop calls
            // OnStopService and then OnFinalizeService.
            Assert.Equal(new[] { "start a,b", "error tick failed", "stop", "finalize" }, service.Calls);

            // Paused while a tick runs, the timer stays stopped until the service continues.
            var paused = new TickService { PauseAt = 1 };
            paused.Start();
            for (int i = 0; i < 100 && paused.Ticks < 1; i++) Thread.Sleep(20);
            // Paused during its first tick, the service must not tick again over 200 ms, ten
            // intervals, until Continue restarts the timer.
            Thread.Sleep(200);
            Assert.Equal(1, paused.Ticks);
            paused.Continue();
            for (int i = 0; i < 100 && paused.Ticks < 3; i++) Thread.Sleep(20);
            paused.Stop();
            Assert.True(paused.Ticks >= 3);
        }
    }

    public class WinFormsTests
    {
        private class Texts : IResourceProvider
        {
            public object GetResource(string asKey) { return GetResource(asKey, null); }
            public object GetResource(string asKey, CultureInfo aoCulture)
            {
                // Only the keys "mnuOpen_text" and "mnuOpen_microHelp" have a resource, so the
                // keys are the item Name plus a suffix; every other key gets null and the manager
                // keeps what the item already has.
                return asKey == "mnuOpen_text" ? "&Abrir" : asKey == "mnuOpen_microHelp" ? "Abre um documento" : null;
            }
        }

        private class OkDialog : DialogFormObject
        {
            public string Steps = "";
            protected override void PreOpen() { Steps += "pre;"; }
            protected override void Open() { Steps += "open;"; }
            /// <summary>
            /// PostOpen clicks OK itself, so ShowDialog returns OK without any user, and Steps
            /// records the order of the three hooks.
            /// </summary>
            protected override void PostOpen() { Steps += "post;"; btnOK.PerformClick(); }
        }

        private class Spin : NumericSpin
        {
            /// <summary>
            /// Leave exposes the protected OnLeave, where the typed text is turned into a value.
            /// </summary>
            public void Leave() { OnLeave(EventArgs.Empty); }
        }

        // Opens the printer setup, acts on its form from another thread and clicks Cancel; what the
        // click throws is thrown here.
        private static DialogResult CancelPrinterSetup(PrinterSetupDialog aoPrinters, Action<Form> aoAct)
        {
            // Set on the closer thread and read after Join, so an exception from the Cancel click
            // is rethrown on the test thread.
            Exception error = null;
            var closer = new Thread(() =>
            {
                Form setup = null;
                // ShowDialog blocks the test thread, so this thread polls the open forms every 50
                // ms, up to 100 times, for the visible printer setup form.
                for (int i = 0; i < 100 && setup == null; i++, Thread.Sleep(50))
                    setup = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is PrinterSetupForm && f.Visible);
                // Invoke runs the action and the click on the thread that owns the form.
                setup.Invoke(new Action(() =>
                {
                    aoAct(setup);
                    try { ((Button)setup.Controls.Find("btnCancel", true)[0]).PerformClick(); }
                    catch (Exception e) { error = e; setup.DialogResult = DialogResult.Abort; }
                }));
            });
            closer.Start();
            DialogResult result = aoPrinters.ShowDialog();
            closer.Join();
            if (error != null) throw error;
            return result;
        }

        [Fact]
        public void MenusDialogsSpinsAndDbMessagesWork()
        {
            var open = new ToolStripMenuItem { Name = "mnuOpen" };
            var save = new ToolStripMenuItem("&Salvar") { Name = "mnuSave" };
            var file = new ToolStripMenuItem("&Arquivo", null, open, save) { Name = "mnuFile" };
            var menu = new MenuStrip();
            menu.Items.Add(file);
            var manager = new MenuActionManager(new Texts(), menu, null, new ToolStripStatusLabel());
            // ProcessMenu sets the open item's text from the provider; the save item has no
            // resource and keeps its text, and its MicroHelp becomes that text without the
            // ampersand.
            manager.ProcessMenu();
            manager.addGroup("documento", open, save);
            // Enable acts on every item of the group, so both items end up disabled.
            manager.Enable("documento", false);

            Assert.Equal("&Abrir", open.Text);
            Assert.Equal("Abre um documento", manager[open].MicroHelp);
            Assert.Equal("Salvar", manager[save].MicroHelp);
            Assert.False(manager[open].Enabled);
            Assert.False(save.Enabled);

            // A split button on the tool bar copies the menu's children; setting it again rebuilds
            // the copies, and its button repeats the chosen child once.
            manager.Enable("documento", true);
            var split = new ToolStripSplitButton();
            int opened = 0;
            open.Click += (s, e) => opened++;
            manager[file].SetItem(split);
            // SetItem is called twice but the split button still holds two items, so the copies
            // are rebuilt rather than appended.
            manager[file].SetItem(split);
            Assert.Equal(2, split.DropDownItems.Count);
            // The button click fires the open item's Click once, which the counter records.
            split.PerformButtonClick();
            Assert.Equal(1, opened);
            // A filter that keeps no child leaves the split button empty.
            manager[file].FilterDropDownItems += (s, e) => { };
            manager[file].SetItem(split);
            Assert.Empty(split.DropDownItems);

            using (var dialog = new OkDialog())
            {
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal("pre;open;post;", dialog.Steps);
            }

            var spin = new Spin { Minimum = 0, Maximum = 100 };
            int changes = 0;
            spin.ValueChanged += (s, e) => changes++;
            // 150 is above Maximum 100; on leaving, the value is clamped to 100 and ValueChanged
            // fires once.
            spin.Text = "150";
            spin.Leave();
            Assert.Equal(100, spin.Value);
            Assert.Equal(1, changes);

            // No printer is installed here: Configure leaves the list empty and disables OK, so the
            // printer setup can only be cancelled.
            var printers = new PrinterSetupDialog();
            // okEnabled starts true and setupEnabled false, so the assertions below prove each
            // value was read from the form.
            bool okEnabled = true, setupEnabled = false;
            // The second call edits the list found by the first, so its assertions rely on the
            // dialog showing the same form both times.
            ListBox list = null;
            Assert.Equal(DialogResult.Cancel, CancelPrinterSetup(printers, setup =>
            {
                okEnabled = setup.Controls.Find("btnOK", true)[0].Enabled;
                list = (ListBox)setup.Controls.Find("lbxPrinters", true)[0];
            }));
            Assert.False(okEnabled);
            // With printers, Cancel returns to the printer selected when it opened.
            Assert.Equal(DialogResult.Cancel, CancelPrinterSetup(printers, setup =>
            {
                list.Items.AddRange(new object[] { "A", "B" });
                // With two printers added and the second selected, Setup is enabled; Cancel then
                // returns the selection to index 0.
                list.SelectedIndex = 1;
                setupEnabled = setup.Controls.Find("btnSetup", true)[0].Enabled;
            }));
            Assert.True(setupEnabled);
            Assert.Equal(0, list.SelectedIndex);

            // Error 547 maps to a fixed message, 3621 takes the name quoted in the server text,
            // and an unknown number returns the first line of the text.
            Assert.Equal("O registro está relacionado a outros registros.", AppMessages.GetDbErrorMessage(547, "conflict"));
            Assert.Equal("O comando foi cancelado na transação 'T1'.", AppMessages.GetDbErrorMessage(3621, "The statement 'T1' has been terminated."));
            Assert.Equal("first line", AppMessages.GetDbErrorMessage(99999, "first line\r\nsecond"));
        }
    }
}
