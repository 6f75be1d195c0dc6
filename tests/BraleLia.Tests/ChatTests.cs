/*
 * Runs each chat command through a live session in both forms, MainForm and MainForm_NoSim, and
 * compares the bot's exact reply text. Most tests open a Session for the form named in the theory
 * row, send a command with s.Ask and check what comes back; Ask with a short wait in milliseconds
 * returning null is how a test asserts that the bot stayed silent. Where the forms answer
 * differently, the theory row carries the part that differs, such as the runway list only NoSim
 * appends or the site in the about line. Replies meant for the channel owner are read with
 * s.Owner.Reply.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BraleLia.Tests
{
    /// <summary>
    /// Chat jobs C1 to C4 and the chat commands K1 to K11, in both forms.
    /// </summary>
    public class ChatTests
    {
        /// <summary>
        /// Full airport descriptions as the bot prints them, reused to build the expected plan,
        /// info and departure replies.
        /// </summary>
        const string Bos = "KBOS (General Edward Lawrence Logan Intl, Boston, Massachusetts)";
        const string Jfk = "KJFK (John F Kennedy Intl, New York, New York)";

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void ConnectJoinsTheChannelAndGreets(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // The session is expected to be connected already, since the button offers
                // Disconnect and the tray text says Connected.
                Assert.Equal("Disconnect", Ui.Text(s.Form, "btnConnectchat"));
                Assert.Equal("BraleLia (Connected)", Ui.On(s.Form, () => Ui.Get<NotifyIcon>(s.Form, "notifyIconStatus").Text));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void DisconnectSaysGoodbyeAndResets(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // Clicking while connected disconnects: the owner receives the goodbye, the button
                // and tray go back to their unconnected text, and the private chatClient field is
                // cleared.
                Ui.Click(s.Form, "btnConnectchat");
                Assert.Equal("disconnecting... DatSheffy", s.Owner.Reply());
                Assert.Equal("Connect", Ui.Text(s.Form, "btnConnectchat"));
                Assert.Equal("BraleLia (Not connected)", Ui.On(s.Form, () => Ui.Get<NotifyIcon>(s.Form, "notifyIconStatus").Text));
                Assert.Null(Ui.On(s.Form, () => Ui.Get<object>(s.Form, "chatClient")));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void AWrongTokenShowsTheErrorAndResets(string form)
        {
            // Both factories take the channel from the Session and log in with a token the server
            // rejects.
            Func<string, Form> create = form == "MainForm"
                ? (Func<string, Form>)(channel => Program.CreateForm(new[] { channel, "wrongtoken" }))
                : channel => new Forms.MainForm_NoSim("test", channel, "wrongtoken");
            // With false the test clicks Connect itself, so the failing login starts from the
            // click.
            using (Session s = new Session(create, false))
            {
                Ui.Click(s.Form, "btnConnectchat");
                Form errorBox = null;
                // The login fails on the chat client's background thread and is reported later, so
                // the message box is polled for until it opens.
                Ui.WaitFor(() => (errorBox = Ui.On(s.Form, FindErrorBox)) != null, "the error box");
                Ui.Do(errorBox, errorBox.Close);
                // Only after the box is closed does the test wait for the button to read Connect
                // again and be enabled for another try.
                Ui.WaitFor(() => Ui.Text(s.Form, "btnConnectchat") == "Connect", "the form resets");
                Assert.True(Ui.On(s.Form, () => Ui.Get<Button>(s.Form, "btnConnectchat").Enabled));
            }
        }

        /// <summary>
        /// Matches open forms by type name alone, on the form's thread through the caller's Ui.On;
        /// null while no such box is open.
        /// </summary>
        static Form FindErrorBox()
        {
            foreach (Form open in Application.OpenForms)
                if (open.GetType().Name == "MessageBoxForm")
                    return open;
            return null;
        }

        /// <summary>
        /// Each row names a user the form counts as a moderator without any chat MODE, and a second
        /// mod is made a channel operator through MODE, which the chat client records in its mod
        /// list.
        /// </summary>
        [Theory, InlineData("MainForm", "helper_one"), InlineData("NoSim", "moderatorone")]
        public void CommandsAreThrottledButNotForMods(string form, string listedMod)
        {
            using (Session s = new Session(Session.Of(form)))
            using (Viewer viewer = new Viewer("viewer" + s.Channel, s.Channel))
            using (Viewer chatMod = new Viewer("mod" + s.Channel, s.Channel))
            using (Viewer listed = new Viewer(listedMod, s.Channel))
            {
                s.Owner.Send("MODE #" + s.Channel + " +o mod" + s.Channel);
                // Waits until the MODE line reaches the mod's own connection before going on.
                Assert.NotNull(chatMod.Next(" MODE ", 5000));
                // Gives the bot's connection time to take in the same MODE before the mod asks.
                Thread.Sleep(500);
                // A viewer's second -about within 1.5 seconds is ignored, while the chat mod, the
                // listed mod and the owner are all answered right after it.
                Assert.NotNull(viewer.Ask("-about"));
                Assert.Null(viewer.Ask("-about", 1500));
                Assert.NotNull(chatMod.Ask("-about"));
                Assert.NotNull(listed.Ask("-about"));
                Assert.NotNull(s.Ask("-about"));
                // After 2.1 seconds the viewer is answered again, so the cooldown is over by then.
                Thread.Sleep(2100);
                Assert.NotNull(viewer.Ask("-about"));
                Thread.Sleep(2100);
                // Even past the cooldown a viewer's -sf gets no answer, so setting a plan is kept
                // from plain viewers.
                Assert.Null(viewer.Ask("-sf KBOS KJFK", 1500));
            }
        }

        [Theory, InlineData("MainForm", ""), InlineData("NoSim", " ++ Runways: 04L/22R (7861ft ASPHALT) 04R/22L (10005ft ASPHALT) 09/27 (7001ft ASPHALT) 14/32 (5000ft ASPHALT) 15L/33R (2557ft ASPHALT) 15R/33L (10083ft ASPHALT) ++ Altitude: 20ft")]
        public void InfoDescribesTheAirport(string form, string runways)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // Codes are accepted in lower case, and the reply always gives the upper-case code
                // and full name.
                Assert.Equal(Bos + runways, s.Ask("-info kbos"));
                Assert.Equal("Airport could not be found.", s.Ask("-info zzzz"));
                Assert.Equal("Please provide an airport code.", s.Ask("-info"));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void SetFlightSetsAndChainsPlans(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // The direct plan between the two airports measures 162NM.
                Assert.Equal("Flight plan set: " + Bos + " to " + Jfk + ", 162NM", s.Ask("-sf KBOS KJFK"));
                // One code chains a leg from the current destination, KJFK to KTEB, 18NM, and gets
                // no reply of its own; -fp then shows the new leg.
                Assert.Null(s.Ask("-sf KTEB", 1500));
                Assert.Equal(Jfk + " to KTEB (Teterboro, New Jersey), 18NM", s.Ask("-fp"));
                // Unknown codes are echoed back in lower case, and two unknown codes get a reply
                // of their own.
                Assert.Equal("Airport zzzz is unknown.", s.Ask("-sf ZZZZ KJFK"));
                Assert.Equal("Airport zzzz is unknown.", s.Ask("-sf KBOS ZZZZ"));
                Assert.Equal("Both airports are unknown.", s.Ask("-sf ZZZZ YYYY"));
                // A single unknown code is rejected the same way as in a pair, rather than being
                // chained.
                Assert.Equal("Airport zzzz is unknown.", s.Ask("-sf ZZZZ"));
                Assert.Equal("Please supply two airport codes.", s.Ask("-sf"));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void PlanCommandsAnswerFromThePlan(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // Before any plan, all three commands give the same fixed answer.
                foreach (string command in new[] { "-fp", "-fullplan", "-codes" })
                    Assert.Equal("No flightplan set", s.Ask(command));
                s.Ask("-sf KBOS KJFK");
                Assert.Equal(Bos + " to " + Jfk + ", 162NM", s.Ask("-fp"));
                Assert.Equal(Bos + " to " + Jfk + ", 162NM", s.Ask("-fullplan"));
                Assert.Equal("KBOS to KJFK", s.Ask("-codes"));
            }
        }

        [Theory, InlineData("MainForm", false), InlineData("NoSim", true)]
        public void DepartureAndDestinationDescribeThePlansAirports(string form, bool withRunways)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // Unlike -fp, -dep stays silent when no plan is set.
                Assert.Null(s.Ask("-dep", 1500));
                s.Ask("-sf KBOS KJFK");
                // -departure and -dest are aliases of the same lookups; only NoSim appends the
                // destination's runways.
                string departure = s.Ask("-departure"), destination = s.Ask("-dest");
                Assert.StartsWith(Bos, departure);
                Assert.StartsWith(Jfk, destination);
                Assert.Equal(withRunways, destination.Contains(" ++ Runways: 04L/22R (12079ft ASPHALT)"));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void ClearFlightClearsThePlan(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                s.Ask("-sf KBOS KJFK");
                Assert.Equal("Flight plan cleared.", s.Ask("-cf"));
                Assert.Equal("No flightplan set", s.Ask("-fp"));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void CoordsGivesTheAirportsPosition(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // The reply echoes the code in lower case; an unknown code gets no reply at all.
                Assert.Equal("Coords for kjfk: Lat 40.63975 Lon -73.77892", s.Ask("-coords KJFK"));
                Assert.Null(s.Ask("-coords ZZZZ", 1500));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void ChartsLinksTheAirportsCharts(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // A single code appears in the link in lower case, while with a plan and no code
                // both of the plan's airports are linked in upper case.
                Assert.Equal("Charts for KBOS: http://127.0.0.1:8089/airport/kbos", s.Ask("-charts KBOS"));
                Assert.Equal("Charts for ZZZZ not found", s.Ask("-charts ZZZZ"));
                s.Ask("-sf KBOS KJFK");
                Assert.Equal("Charts for KBOS: http://127.0.0.1:8089/airport/KBOS / KJFK: http://127.0.0.1:8089/airport/KJFK", s.Ask("-charts"));
            }
        }

        [Theory, InlineData("MainForm"), InlineData("NoSim")]
        public void MetarGivesTheStationsReport(string form)
        {
            using (Session s = new Session(Session.Of(form)))
            {
                // Only the station and report time at the start are checked; with a plan and no
                // code, the destination's report is given.
                Assert.StartsWith("KBOS 141654Z ", s.Ask("-metar kbos"));
                Assert.Equal("Failed to receive METAR for ZZZZ", s.Ask("-metar ZZZZ"));
                s.Ask("-sf KBOS KJFK");
                Assert.StartsWith("KJFK 141651Z ", s.Ask("-metar"));
            }
        }

        [Theory, InlineData("MainForm", "bot.rallerex.example"), InlineData("NoSim", "chatbot.example")]
        public void AboutGivesTheVersion(string form, string site)
        {
            using (Session s = new Session(Session.Of(form)))
                Assert.Equal(Program.Version + " by Rallerex // Go to " + site + " for more information", s.Ask("-about"));
        }
    }
}
