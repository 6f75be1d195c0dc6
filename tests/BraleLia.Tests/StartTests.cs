/*
 * Checks how the program starts, shows its windows and shuts down. Some tests build a form inside
 * the test process and reach its private controls and fields by name. Others run BraleLia.exe
 * under mono in a temporary working folder through Run, read its standard output, and find or
 * press keys in its windows with xdotool through XdoTool. The sim-link test always deletes
 * Sim.State afterwards, whether it passes or fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BraleLia.Forms;
using Xunit;

namespace BraleLia.Tests
{
    /// <summary>
    /// Start and window jobs S1 to S6.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartOpensTheMainFormWithItsTrayIcon()
        {
            // "streamer" and Ui.Token are the same two arguments that Run passes on the command
            // line.
            Form form = Ui.Start(() => Program.CreateForm(new[] { "streamer", Ui.Token }));
            Assert.IsType<MainForm>(form);
            Assert.Equal("BraleLia | " + Program.Version, Ui.On(form, () => form.Text));
            NotifyIcon tray = Ui.Get<NotifyIcon>(form, "notifyIconStatus");
            Assert.True(Ui.On(form, () => tray.Visible && tray.Icon != null && tray.ContextMenuStrip.Items.Count == 4));
            // The test waits for xmlTask to complete before it closes the form, so the runways.xml
            // load has finished first.
            Ui.WaitFor(() => Ui.Get<Task>(form, "xmlTask").IsCompleted, "runways.xml loads");
            Ui.Do(form, form.Close);
        }

        [Fact]
        public void StartWithoutSimConnectOpensTheNoSimForm()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bralelia-nosim");
            Directory.CreateDirectory(folder);
            // Copies every file from the test output directory except the SimConnect assembly, so
            // the copied exe starts without it. The true flag overwrites files left by an earlier
            // run.
            foreach (string file in Directory.GetFiles(Environment.CurrentDirectory))
                if (!file.EndsWith("Microsoft.FlightSimulator.SimConnect.dll"))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            using (Process program = Run(folder, Path.Combine(folder, "BraleLia.exe")))
            {
                try
                {
                    Assert.StartsWith("SimConnect could not be loaded", program.StandardOutput.ReadLine());
                    // The pattern anchors the exact title, and [|] matches a literal bar. --sync
                    // makes xdotool wait until such a window exists, and the 20-second timeout in
                    // XdoTool ends the wait with empty output if none appears.
                    Assert.NotEqual("", XdoTool("search --sync --name \"^BraleLia [|] " + Program.Version + "$\""));
                }
                finally
                {
                    // Kill runs in finally, so the child process never outlives the test, even
                    // when an assertion fails.
                    program.Kill();
                }
            }
        }

        [Fact]
        public void StartWithoutRunwaysShowsTheFatalErrorAndEnds()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bralelia-norunways");
            Directory.CreateDirectory(folder);
            // Runs the built exe with the empty temp folder as its working directory, so that
            // folder holds no runways.xml.
            using (Process program = Run(folder, Path.Combine(Environment.CurrentDirectory, "BraleLia.exe")))
            {
                string window = XdoTool("search --sync --name \"^Fatal Error: runways.xml missing$\"").Trim();
                // Presses Return on the error window up to 20 times, one second apart. The test
                // therefore gives up after about 20 seconds instead of hanging.
                for (int i = 0; i < 20 && !program.HasExited; i++)
                {
                    XdoTool("key --window " + window + " Return");
                    program.WaitForExit(1000);
                }
                Assert.True(program.HasExited, "the process ends");
                // A non-zero exit code tells the fatal path apart from a normal exit.
                Assert.NotEqual(0, program.ExitCode);
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void KeepLogFileWritesTheLogWhileChecked(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                string log = Ui.Get<string>(s.Form, "logdate") + "debug.log";
                // Records the current log length, so only text appended during this test is
                // checked. A missing file counts as length 0.
                int start = File.Exists(log) ? File.ReadAllText(log).Length : 0;
                Func<string> written = () => File.ReadAllText(log).Substring(start);
                Ui.Do(s.Form, () => Ui.Get<CheckBox>(s.Form, "chkLogfile").Checked = true);
                Assert.StartsWith(Program.Version + " by Rallerex", s.Ask("-about"));
                string reply = "> PRIVMSG #" + s.Channel + " :" + Program.Version + " by Rallerex";
                // Polls up to 100 times at 100 ms, about 10 seconds, for the reply line to reach
                // the file.
                for (int i = 0; i < 100 && !written().Contains(reply); i++)
                    Thread.Sleep(100);
                Assert.Contains(reply, written());
                Ui.Do(s.Form, () => Ui.Get<CheckBox>(s.Form, "chkLogfile").Checked = false);
                // -codes is sent after logging is turned off, and the checks below expect "No
                // flightplan set" to be absent from the log.
                s.Ask("-codes");
                Thread.Sleep(500);
                Ui.Do(s.Form, () => { });
                Assert.Contains("Logging ENABLED", written());
                Assert.Contains("Logging DISABLED", written());
                Assert.DoesNotContain("No flightplan set", written());
            }
        }

        [Fact]
        public void TrayIconTogglesTheWindowAndItsMenuMirrorsTheButtons()
        {
            using (Session s = new Session(Session.Main, false))
            {
                NotifyIcon tray = Ui.Get<NotifyIcon>(s.Form, "notifyIconStatus");
                // OnMouseDoubleClick is non-public, so it is reached by reflection to raise a
                // double-click without a real mouse.
                MethodInfo doubleClick = typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // Each double-click toggles visibility. The expected order, hidden then shown,
                // requires the form to be visible before the first click.
                foreach (bool visible in new[] { false, true })
                {
                    Ui.Do(s.Form, () => doubleClick.Invoke(tray, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) }));
                    Assert.Equal(visible, Ui.On(s.Form, () => s.Form.Visible));
                }
                // Clicks the tray menu item at index 2, then expects a version reply and the
                // item's text to read "Disconnect".
                Ui.Do(s.Form, () => tray.ContextMenuStrip.Items[2].PerformClick());
                Assert.StartsWith(Program.Version + " // Go to", s.Owner.Reply());
                Assert.Equal("Disconnect", Ui.On(s.Form, () => tray.ContextMenuStrip.Items[2].Text));
            }
        }

        [Fact]
        public void ClosingSaysGoodbyeClosesTheSimLinkAndExits()
        {
            Sim.Start();
            try
            {
                using (Session s = new Session(Session.Main))
                {
                    Ui.Click(s.Form, "btnConnect");
                    Ui.WaitFor(() => Ui.On(s.Form, () => Ui.Get<object>(s.Form, "simconnect")) != null, "the sim link");
                    Ui.Do(s.Form, s.Form.Close);
                    Assert.Equal("disconnecting... DatSheffy", s.Owner.Reply());
                    Ui.WaitFor(() => s.Form.IsDisposed, "the window is gone");
                    // Reading simconnect after the window is disposed confirms the field was
                    // cleared on close.
                    Assert.Null(Ui.Get<object>(s.Form, "simconnect"));
                }
            }
            finally
            {
                // Sim.State is deleted even when the test fails, so later runs start without it.
                File.Delete(Sim.State);
            }
        }

        static Process Run(string folder, string exe)
        {
            // The exe path is quoted so spaces in the path survive. Standard output is redirected
            // so tests can read the program's first line.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" streamer " + Ui.Token)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            return Process.Start(start);
        }

        static string XdoTool(string arguments)
        {
            // Runs xdotool under timeout with 20 seconds, so a --sync search that never matches
            // ends instead of blocking the test.
            ProcessStartInfo start = new ProcessStartInfo("timeout", "20 xdotool " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process xdotool = Process.Start(start))
            {
                // Reads all output before WaitForExit, which avoids a deadlock when the pipe
                // buffer fills.
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }
    }
}
