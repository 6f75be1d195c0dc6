/*
 * Drives the program's forms from tests through one shared STA thread, and talks to the local chat
 * server as a channel user over raw IRC lines. Ui takes form factories from a blocking queue and
 * runs each in turn; its helpers cross onto that thread through Invoke. Viewer reads server lines
 * on a background thread into a queue that Next, Reply and Ask consume. Session joins the owner
 * before opening the form, so the bot finds them when it connects. Sim edits the sim's key=value
 * state file, writing a new copy and renaming it over the old one.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BraleLia.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraleLia.Tests
{
    /// <summary>
    /// The program's forms, driven as a user drives them. Mono's Windows Forms posts to every
    /// SynchronizationContext through the first UI thread, so all forms run on that one thread,
    /// one after another; a run that the last form's Application.Exit ends at once is started again.
    /// </summary>
    static class Ui
    {
        public const string Token = "localtoken";
        /// <summary>
        /// Filled by Start and drained only by the UI thread, so forms are created and run in the
        /// order they were queued.
        /// </summary>
        static readonly BlockingCollection<Func<Form>> forms = new BlockingCollection<Func<Form>>();

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Func<Form> create in forms.GetConsumingEnumerable())
                {
                    try
                    {
                        Form form = create();
                        // The form loop ends only once the form is really closed and disposed, not
                        // when a run merely returns.
                        while (!form.IsDisposed)
                        {
                            // Each run that ends puts back a plain context, which posts to the pool.
                            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                            Application.Run(form);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed factory is printed and the thread moves on to the next form, so
                        // the waiting Start times out rather than the thread dying.
                        Console.WriteLine(ex);
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public static Form Start(Func<Form> create)
        {
            Form form = null;
            ManualResetEventSlim shown = new ManualResetEventSlim();
            forms.Add(() =>
            {
                // Runs on the UI thread; the Shown event sets the signal, so the test thread reads
                // form only after it has been assigned.
                form = create();
                form.Shown += (s, e) => shown.Set();
                return form;
            });
            // Twenty seconds before the test fails, which also covers a factory that threw.
            Assert.True(shown.Wait(20000), "the form opens");
            return form;
        }

        public static T Get<T>(Form form, string field)
        {
            // Reads a private instance field by name, so a wrong name fails with an exception
            // rather than returning null.
            return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static T On<T>(Form form, Func<T> read)
        {
            // Invoke runs read on the form's thread and blocks until it returns, handing back an
            // object, hence the cast.
            return (T)form.Invoke(read);
        }

        public static void Click(Form form, string control)
        {
            form.Invoke((Action)(() => Get<Button>(form, control).PerformClick()));
        }

        public static void Do(Form form, Action action)
        {
            form.Invoke(action);
        }

        public static string Text(Form form, string control)
        {
            return On(form, () => Get<Control>(form, control).Text);
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            // Polls every 100 ms; the final check after the deadline lets a condition met at the
            // last moment still pass.
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(100);
            Assert.True(condition(), what);
        }
    }

    /// <summary>
    /// A viewer in the chat channel on the local chat server.
    /// </summary>
    sealed class Viewer : IDisposable
    {
        readonly TcpClient connection = new TcpClient("127.0.0.1", 6667);
        readonly StreamWriter writer;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        public readonly string Channel;

        public Viewer(string nick, string channel)
        {
            Channel = "#" + channel;
            writer = new StreamWriter(connection.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            StreamReader reader = new StreamReader(connection.GetStream());
            new Thread(() =>
            {
                try
                {
                    string line;
                    // PINGs are answered here and never queued, e.g. "PING :x" becomes "PONG :x",
                    // which keeps the connection alive.
                    while ((line = reader.ReadLine()) != null)
                        if (line.StartsWith("PING"))
                            Send("PONG" + line.Substring(4));
                        else
                            lines.Add(line);
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
            Send("PASS " + Ui.Token);
            Send("NICK " + nick);
            Send("USER " + nick + " 0 * :" + nick);
            Send("JOIN " + Channel);
            // Numeric 366 ends the names list the server sends after JOIN, so the viewer is in the
            // channel once it arrives.
            Assert.NotNull(Next(" 366 ", 10000));
        }

        public void Send(string line)
        {
            writer.WriteLine(line);
        }

        public string Next(string part, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            string line;
            // The wait is recomputed from the deadline on each take, and Math.Max keeps it at zero
            // or above; lines that don't match are dropped.
            while (lines.TryTake(out line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                if (line.Contains(part))
                    return line;
            return null;
        }

        /// <summary>
        /// The text of the bot's next message in the channel, or null where none comes in time.
        /// </summary>
        public string Reply(int milliseconds = 10000)
        {
            string line = Next(" PRIVMSG " + Channel + " :", milliseconds);
            // Messages from other nicks are skipped, each skip waiting up to the full timeout
            // again.
            while (line != null && !line.StartsWith(":bralelia!"))
                line = Next(" PRIVMSG " + Channel + " :", milliseconds);
            // Takes the text after the first " :", e.g. ":bralelia!u@h PRIVMSG #ch :hi" gives
            // "hi".
            return line == null ? null : line.Substring(line.IndexOf(" :") + 2);
        }

        /// <summary>
        /// Says a command in the channel and returns the bot's reply, past what came before.
        /// </summary>
        public string Ask(string command, int milliseconds = 10000)
        {
            string old;
            // Empties the queue first, so an older message can't be taken for the answer.
            while (lines.TryTake(out old))
            {
            }
            Send("PRIVMSG " + Channel + " :" + command);
            return Reply(milliseconds);
        }

        public void Dispose()
        {
            connection.Close();
        }
    }

    /// <summary>
    /// A form of the program with its channel's owner in the chat, who joins first.
    /// </summary>
    sealed class Session : IDisposable
    {
        public static readonly Func<string, Form> Main = channel => Program.CreateForm(new[] { channel, Ui.Token });
        public static readonly Func<string, Form> NoSim = channel => new MainForm_NoSim("test", channel, Ui.Token);
        /// <summary>
        /// "ch" plus ten hex digits gives each session its own channel.
        /// </summary>
        public readonly string Channel = "ch" + Guid.NewGuid().ToString("N").Substring(0, 10);
        public readonly Viewer Owner;
        public readonly Form Form;

        public Session(Func<string, Form> create, bool connect = true)
        {
            // The owner's nick is the channel name, and they join before the form exists.
            Owner = new Viewer(Channel, Channel);
            Form = Ui.Start(() => create(Channel));
            if (connect)
            {
                Ui.Click(Form, "btnConnectchat");
                // The bot's greeting after connecting begins with the program's version.
                Assert.StartsWith(Program.Version + " // Go to", Owner.Reply());
            }
        }

        public static Func<string, Form> Of(string form)
        {
            // Any name other than "MainForm" gives the form without the sim.
            return form == "MainForm" ? Main : NoSim;
        }

        public string Ask(string command, int milliseconds = 10000)
        {
            return Owner.Ask(command, milliseconds);
        }

        /// <summary>
        /// Closes the form and waits until the bot has left the chat server.
        /// </summary>
        public void Dispose()
        {
            if (!Form.IsDisposed)
                Form.Invoke((Action)Form.Close);
            // ISON's 303 reply lists online nicks after the colon, so a line ending in ":" means
            // bralelia is gone; each poll waits up to a second for the reply.
            Ui.WaitFor(() =>
            {
                Owner.Send("ISON bralelia");
                string ison = Owner.Next(" 303 ", 1000);
                return ison != null && ison.EndsWith(":");
            }, "the bot has left the chat");
            Owner.Dispose();
        }
    }

    /// <summary>
    /// The sim's state file (appSetting SimConnectState) from the sample in stubs/sim.
    /// </summary>
    static class Sim
    {
        public const string State = "simstate.txt";

        [DllImport("libc")]
        static extern int rename(string from, string to);

        public static void Write(string key, string value)
        {
            // The first write starts from the sample file; later writes edit the current state. A
            // key that isn't already present is not added.
            string[] lines = File.ReadAllLines(File.Exists(State) ? State : "sim/simstate.txt");
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].StartsWith(key + "="))
                    lines[i] = key + "=" + value;
            File.WriteAllLines(State + ".new", lines);
            // The file is written under another name and then renamed over State, so a reader sees
            // either the old file or the new one whole.
            rename(State + ".new", State);
        }

        public static void Start(string plan = "sim/KBOS-KJFK.pln")
        {
            // Setting FlightPlan to a plan file is all it takes to start a flight.
            Write("FlightPlan", plan);
        }
    }
}
