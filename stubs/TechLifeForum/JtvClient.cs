// Replacement for the outside TechLifeForum chat library (JtvClient), which no registry serves
// here: a small IRC client with only the members that BraleLia calls. It talks to the server
// named by the appSetting ChatServer (host:port). Its events are raised on the thread that
// created it, through that thread's SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace TechLifeForum
{
    public class JtvClient
    {
        readonly string nick;
        readonly string token;
        readonly SynchronizationContext context = SynchronizationContext.Current;
        readonly Dictionary<string, List<string>> mods = new Dictionary<string, List<string>>();
        readonly object sendLock = new object();
        TcpClient connection;
        StreamWriter writer;
        volatile bool closing;

        public event Action OnConnected;
        public event Action<string, string, string> MessageReceived;
        public event Action<Exception> ExceptionThrown;
        public event Action<string> LogEvent;

        public JtvClient(string nick, string token)
        {
            this.nick = nick;
            this.token = token;
        }

        /// <summary>
        /// Connects and logs in in the background; OnConnected follows the server's welcome.
        /// </summary>
        public void Connect()
        {
            new Thread(Run) { IsBackground = true, Name = "JtvClient" }.Start();
        }

        public void Send(string message, string channel)
        {
            SendRaw("PRIVMSG " + channel + " :" + message);
        }

        public void Join(string channel)
        {
            SendRaw("JOIN " + channel);
        }

        public void SendRaw(string line)
        {
            lock (sendLock)
                writer.WriteLine(line);
            Raise(() => LogEvent?.Invoke("> " + line));
        }

        public void Disconnect()
        {
            closing = true;
            try
            {
                SendRaw("QUIT");
            }
            finally
            {
                connection?.Close();
            }
        }

        /// <summary>
        /// The moderators of each channel ("#channel" to their names) as the server reported them.
        /// </summary>
        public Dictionary<string, List<string>> GetMods()
        {
            return mods;
        }

        void Run()
        {
            try
            {
                string[] server = ConfigurationManager.AppSettings["ChatServer"].Split(':');
                connection = new TcpClient(server[0], int.Parse(server[1]));
                StreamReader reader = new StreamReader(connection.GetStream());
                writer = new StreamWriter(connection.GetStream()) { NewLine = "\r\n", AutoFlush = true };
                SendRaw("PASS " + token);
                SendRaw("NICK " + nick);
                SendRaw("USER " + nick + " 0 * :" + nick);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string received = line;
                    Raise(() => LogEvent?.Invoke("< " + received));
                    Handle(line);
                }
                throw new IOException("The chat server closed the connection.");
            }
            catch (Exception ex)
            {
                if (!closing)
                    Raise(() => ExceptionThrown?.Invoke(ex));
            }
        }

        void Handle(string line)
        {
            string prefix = "";
            if (line.StartsWith(":"))
            {
                prefix = line.Substring(1, line.IndexOf(' ') - 1);
                line = line.Substring(line.IndexOf(' ') + 1);
            }
            string trailing = null;
            int trailingStart = line.IndexOf(" :");
            if (trailingStart >= 0)
            {
                trailing = line.Substring(trailingStart + 2);
                line = line.Substring(0, trailingStart);
            }
            string[] words = line.Split(' ');
            string user = prefix.Split('!')[0];
            switch (words[0])
            {
                case "PING":
                    SendRaw("PONG :" + (trailing ?? words[1]));
                    break;
                case "ERROR":
                    throw new IOException(trailing);
                case "001":
                    Raise(() => OnConnected?.Invoke());
                    break;
                case "PRIVMSG":
                    Raise(() => MessageReceived?.Invoke(user, trailing, words[1]));
                    break;
                case "353":
                    foreach (string name in trailing.Split(' '))
                        if (name.StartsWith("@"))
                            SetMod(words[3], name.Substring(1), true);
                    break;
                case "MODE":
                    if (words.Length > 3 && (words[2] == "+o" || words[2] == "-o"))
                        SetMod(words[1], words[3], words[2] == "+o");
                    break;
            }
        }

        void SetMod(string channel, string user, bool isMod)
        {
            // Applied on the client's own thread, where the forms read the list.
            Raise(() =>
            {
                List<string> channelMods;
                if (!mods.TryGetValue(channel.ToLower(), out channelMods))
                    mods[channel.ToLower()] = channelMods = new List<string>();
                channelMods.Remove(user);
                if (isMod)
                    channelMods.Add(user);
            });
        }

        void Raise(Action action)
        {
            if (context != null)
                context.Post(_ => action(), null);
            else
                action();
        }
    }
}
