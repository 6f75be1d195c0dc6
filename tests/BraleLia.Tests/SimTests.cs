using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BraleLia.Tests
{
    /// <summary>
    /// Sim link jobs M1 to M8, through MainForm and the SimConnect stand-in.
    /// </summary>
    public class SimTests : IDisposable
    {
        /// <summary>
        /// 175NM rather than the 162NM of a manual -sf, because the sim's plan file routes through
        /// PVD and MERIT.
        /// </summary>
        const string Plan = "KBOS (General Edward Lawrence Logan Intl, Boston, Massachusetts) to KJFK (John F Kennedy Intl, New York, New York), 175NM";

        public void Dispose()
        {
            File.Delete(Sim.State);
        }

        static Session Linked()
        {
            Sim.Start();
            Session s = new Session(Session.Main);
            Ui.Click(s.Form, "btnConnect");
            WaitForPlan(s, true);
            return s;
        }

        static void WaitForPlan(Session s, bool loaded)
        {
            // Reads the form's private currentFlightplan field on the form's thread; null means no
            // plan is loaded.
            Ui.WaitFor(() => Ui.On(s.Form, () => Ui.Get<object>(s.Form, "currentFlightplan") != null) == loaded, "the plan " + (loaded ? "loads" : "is gone"));
        }

        static string Log(Session s)
        {
            // The debug log's path is the form's logdate value followed by debug.log.
            return File.ReadAllText(Ui.Get<string>(s.Form, "logdate") + "debug.log");
        }

        [Fact]
        public void AutoconnectLinksTheSimAfterChat()
        {
            Sim.Start();
            // With both autoconnect flags, the owner is greeted in chat first and the sim link
            // follows without a click.
            using (Session s = new Session(channel => Program.CreateForm(new[] { channel, Ui.Token, "--autoconnect", "--autoconnect-sim" }), false))
            {
                Assert.StartsWith(Program.Version + " // Go to", s.Owner.Reply());
                Ui.WaitFor(() => Ui.Text(s.Form, "btnConnect") == "Disconnect FSX/P3D", "the sim link");
                Assert.Equal(Color.Green, Ui.On(s.Form, () => Ui.Get<Button>(s.Form, "btnConnect").ForeColor));
                // Items[3] is the tray menu entry that mirrors the sim button's text.
                Assert.Equal("Disconnect FSX/P3D", Ui.On(s.Form, () => Ui.Get<NotifyIcon>(s.Form, "notifyIconStatus").ContextMenuStrip.Items[3].Text));
                WaitForPlan(s, true);
                Assert.Equal(Plan, s.Ask("-fp"));
            }
        }

        [Fact]
        public void WithoutASimTheLinkFailsAndPlansStayManual()
        {
            using (Session s = new Session(Session.Main))
            {
                Ui.Click(s.Form, "btnConnect");
                Assert.Equal("Connect to FSX/P3D", Ui.Text(s.Form, "btnConnect"));
                Assert.Equal(Color.Red, Ui.On(s.Form, () => Ui.Get<Button>(s.Form, "btnConnect").ForeColor));
                Assert.False(Ui.On(s.Form, () => Ui.Get<CheckBox>(s.Form, "chkConnectmode").Checked));
                // After the failed link, manual plans still work.
                Assert.StartsWith("Flight plan set: ", s.Ask("-sf KBOS KJFK"));
            }
        }

        [Fact]
        public void AircraftNamesTheCurrentPlane()
        {
            using (Session s = Linked())
            {
                Assert.Equal("Current plane: Cessna Skyhawk G1000", s.Ask("-ac"));
                // Changing the title in the file makes the next poll fire AircraftLoaded, and
                // -plane is an alias of -ac.
                Sim.Write("Title", "Beechcraft Baron 58");
                Ui.WaitFor(() => s.Ask("-plane") == "Current plane: Beechcraft Baron 58", "the new plane");
            }
        }

        [Fact]
        public void LiveGivesThePlanTheRemainingDistanceAndTheEte()
        {
            // The plan text is extended with the distance still to fly and the time it will take,
            // both from the sim's data.
            using (Session s = Linked())
                Assert.Equal(Plan + ", 95NM remaining (0h 50m)", s.Ask("-live"));
        }

        [Fact]
        public void ReloadRefreshesAndAnnouncesThePlan()
        {
            using (Session s = Linked())
            {
                // The asker gets the confirmation, and the owner is then told about the re-read
                // plan.
                Assert.Equal("Manual SimConnect refresh triggered.", s.Ask("-reload"));
                Assert.Equal("Flightplan has been changed to " + Plan, s.Owner.Reply());
            }
        }

        [Fact]
        public void PlanEventsInTheSimReReadThePlan()
        {
            using (Session s = Linked())
            {
                // The log file is switched on so that the plans the bot skips below leave lines in
                // debug.log.
                Ui.Do(s.Form, () => Ui.Get<CheckBox>(s.Form, "chkLogfile").Checked = true);
                // A new plan path fires FlightPlanActivated, and an empty one fires
                // FlightPlanDeactivated, which clears the plan.
                Sim.Start("sim/KJFK-KTEB.pln");
                Assert.Equal("Flightplan has been changed to KJFK (John F Kennedy Intl, New York, New York) to KTEB (Teterboro, New Jersey), 58NM", s.Owner.Reply());
                Sim.Start("");
                WaitForPlan(s, false);
                Assert.Equal("No flightplan set", s.Ask("-fp"));
                // A mission plan is skipped with a log line, not loaded.
                Sim.Start("missions/Tutorial/Tutorial.PLN");
                Ui.WaitFor(() => Log(s).Contains("Flightplan is a mission or bush trip - aborted parsing"), "the mission is logged");
                // An FS9-style file that is not XML is logged as invalid, and no plan is set.
                File.WriteAllText("unreadable-fs9.pln", "[flightplan]\r\ndeparture_id=KBOS\r\n");
                Sim.Start("unreadable-fs9.pln");
                Ui.WaitFor(() => Log(s).Contains("Flightplan XML is invalid. (FS9 file?) unreadable-fs9.pln"), "the unreadable plan is logged");
                Assert.Equal("No flightplan set", s.Ask("-fp"));
            }
        }

        [Fact]
        public void ManualPlansAreRefusedWhileLinked()
        {
            using (Session s = Linked())
            {
                // While linked, -sf and -cf get no reply and the sim's plan stays in place.
                Assert.Null(s.Ask("-sf KBOS KLGA", 1500));
                Assert.Null(s.Ask("-cf", 1500));
                Assert.Equal("KBOS to KJFK", s.Ask("-codes"));
            }
        }

        [Fact]
        public void SecondClickOrTheSimQuittingClosesTheLink()
        {
            using (Session s = Linked())
            {
                // A second click unlinks the sim and allows manual plans again; a third click
                // links it once more.
                Ui.Click(s.Form, "btnConnect");
                Assert.Equal("Connect to FSX/P3D", Ui.Text(s.Form, "btnConnect"));
                Assert.StartsWith("Flight plan set: ", s.Ask("-sf KBOS KLGA"));
                Ui.Click(s.Form, "btnConnect");
                Assert.Equal("Disconnect FSX/P3D", Ui.Text(s.Form, "btnConnect"));
                File.Delete(Sim.State);
                Ui.WaitFor(() => Ui.Text(s.Form, "btnConnect") == "Connect to FSX/P3D", "the link closes when the sim quits");
                Assert.False(Ui.On(s.Form, () => Ui.Get<CheckBox>(s.Form, "chkConnectmode").Checked));
            }
        }
    }
}
