/*
 * Runs a small window and tray icon that connect a chat bot to one channel and answer
 * dash-prefixed chat commands about airports, flight plans, charts and METAR weather, with no
 * simulator link. The three-argument constructor starts loading airport data in the background.
 * The chat button or tray menu creates a JtvClient, whose connect, message, error and log events
 * come back to this form. On connect the form waits for that load before it joins the channel.
 * Each incoming message passes a cooldown and IsCommand, then goes to ParseMessage, which reads
 * and replaces the single shared currentFlightplan.
 */
using BraleLia.FlightData;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using TechLifeForum;

namespace BraleLia.Forms
{
    /// <summary>
    /// All state lives in instance fields of this form; only VersionString is static.
    /// </summary>
    public class MainForm_NoSim : Form
    {
        /// <summary>
        /// When true, WriteLog also appends each entry to a file; the log-file check box sets it.
        /// </summary>
        bool debug = false;
        /// <summary>
        /// Fixed once at startup in year-month-day_hour-minute form, so every entry of one run goes
        /// to the same file, named with this prefix followed by "debug.log".
        /// </summary>
        string logdate = DateTime.Now.ToString("yyyyMMdd_HHmm_");
        static string VersionString = Program.Version;

        /// <summary>
        /// Created unstarted. The three-argument constructor starts it, and ChatClient_OnConnected
        /// awaits it, so the channel is joined only after the airport data has loaded. If only the
        /// parameterless constructor runs, the task never starts and that await does not complete.
        /// </summary>
        Task xmlTask = new Task(() => XmlHandler.InitializeAsync().Wait());
        string token;

        /// <summary>
        /// When true, the set-flight and clear-flight commands do nothing, and a manual chat
        /// disconnect also clears the flight plan.
        /// </summary>
        bool ConnectedMode = false;
        /// <summary>
        /// Channel name without the leading '#', lower-cased by the constructor; each send and join
        /// adds the '#'.
        /// </summary>
        string Channel = "";

        /// <summary>
        /// Starts with nine line breaks, so the rolling window in WriteLog begins as empty lines.
        /// </summary>
        string log = "\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n";


        /// <summary>
        /// The one flight plan that all commands share; null means none is set.
        /// </summary>
        FlightplanXml currentFlightplan = null;
        string fplUrl = "";
        /// <summary>
        /// MinValue lets the first command pass the cooldown.
        /// </summary>
        DateTime lastCommand = DateTime.MinValue;
        /// <summary>
        /// Mods skip this cooldown; the value is in whole seconds.
        /// </summary>
        int cmdLimit = 2; //limit command usage to once every 2 second

        /// <summary>
        /// Null whenever the bot is disconnected; the chat button uses that to choose between
        /// connecting and disconnecting.
        /// </summary>
        JtvClient chatClient;

        private System.Windows.Forms.GroupBox grpControls;
        private System.Windows.Forms.Button btnConnectchat;
        private System.Windows.Forms.CheckBox chkLogfile;
        private System.Windows.Forms.CheckBox chkAutoconnect;
        private System.Windows.Forms.NotifyIcon notifyIconStatus;
        private System.Windows.Forms.ContextMenuStrip contextNotifyIcon;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemHeader;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem MenuItemChat;
        private System.Windows.Forms.ToolStripMenuItem MenuItemSimconn;
        private System.ComponentModel.IContainer components = null;

        public MainForm_NoSim()
        {
            InitializeComponent(); 
        }
        /// <summary>
        /// Starts the airport-data load, then records the status text and the user. The user name
        /// becomes the channel to join, and token is later passed to the chat client.
        /// </summary>
        public MainForm_NoSim(string status, string user, string token) : this()
        {
            xmlTask.Start();
            WriteLog(status);
            Channel = user.ToLower();
            this.token = token;
            WriteLog("User: " + Channel);
        }

        private void chkLogfile_CheckedChanged(object sender, EventArgs e)
        {
            // The "disabled" entry is written before debug changes, while file logging is still
            // on, and the "enabled" entry after it, so both switches reach the file.
            if (debug)
                WriteLog("Logging DISABLED " + DateTime.Now.ToString("HH:mm:ss"));
            debug = chkLogfile.Checked;
            if (debug)
                WriteLog("Logging ENABLED " + DateTime.Now.ToString("HH:mm:ss"));
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Replaces the designer title with the product name and version.
            Text = "BraleLia | " + VersionString;
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (chatClient != null)
                {
                    // Sends a parting message and disconnects; Application.Exit in finally runs
                    // even when either call throws.
                    chatClient.Send("disconnecting... DatSheffy", "#" + Channel);
                    chatClient.Disconnect();
                }
            }
            finally
            {
                Application.Exit();
            }
        }

        private void BtnConnect_Click(object sender, EventArgs e)
        {
            // Only clears the flight plan. Both the tray's SimConnect item and a disconnect in
            // connected mode come here.
            currentFlightplan = null;
        }

        private void BtnConnectchat_Click(object sender, EventArgs e)
        {
            // Toggles: with no client it starts a connection, otherwise it tears the current one
            // down.
            if (chatClient == null)
            {
                WriteLog("Connecting...");
                // The button stays disabled until ChatClient_OnConnected or
                // ChatClient_ExceptionThrown enables it again, so a second click cannot start a
                // parallel connection.
                btnConnectchat.Enabled = false;
                btnConnectchat.Text = "Connecting...";
                chatClient = new JtvClient("bralelia", token);
                chatClient.OnConnected += ChatClient_OnConnected;
                chatClient.ExceptionThrown += ChatClient_ExceptionThrown;
                chatClient.MessageReceived += ChatClient_MessageReceived;
                chatClient.LogEvent += WriteLog;
                chatClient.Connect();
            }
            else
            {
                WriteLog("Disconnecting...");
                // Any exception from the farewell or from Disconnect is caught and logged as a
                // dirty disconnect; the finally block resets the client, button and tray icon
                // either way.
                try
                {
                    chatClient.Send("disconnecting... DatSheffy", "#" + Channel);
                    chatClient.Disconnect();
                    WriteLog("RC=0 (clean dc)");
                }
                catch { WriteLog("RC=1 (dirty dc)"); }
                finally
                {
                    chatClient = null;
                    btnConnectchat.Enabled = true;
                    if (ConnectedMode)
                        BtnConnect_Click(this, null);
                    btnConnectchat.Text = "Connect";
                    WriteLog("Disconnected.");
                    notifyIconStatus.Icon = BraleLia5.Resource1.logo_notok;
                    notifyIconStatus.Text = "BraleLia (Not connected)";
                }
            }
        }

        private void notifyIconStatus_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a left double-click toggles the window; the tray context menu stays on the
            // other button.
            if (e.Button == MouseButtons.Left)
            {
                if (this.Visible) Hide(); else Show();

            }
        }

        private void btnConnectchat_TextChanged(object sender, EventArgs e)
        {
            // Keeps the tray menu's chat item showing the same Connect/Connecting/Disconnect text
            // as the button.
            MenuItemChat.Text = btnConnectchat.Text;
        }

        private void btnConnect_TextChanged(object sender, EventArgs e)
        {
            // The text is copied from the chat button.
            MenuItemSimconn.Text = btnConnectchat.Text;
        }

        private void MenuItemChat_Click(object sender, EventArgs e)
        {
            // Same toggle as the button, so the bot can connect or disconnect from the tray while
            // the window is hidden.
            BtnConnectchat_Click(this, e);
        }

        private void MenuItemSimconn_Click(object sender, EventArgs e)
        {
            BtnConnect_Click(this, e);
        }

        public void WriteLog(string s)
        {
            // Rolling log: each call cuts the text up to and including the carriage return of the
            // first line break, which drops the oldest line, then appends a line break and the new
            // entry. If there is no line break, IndexOf gives -1 and nothing is cut.
            log = log.Substring(log.IndexOf("\r\n") + 1);
            log = log + "\r\n" + s;
            // The file line gets a time-of-day stamp; the in-memory entry does not.
            if (debug) File.AppendAllText(logdate + "debug.log", DateTime.Now.ToString("HH:mm:ss") + " " + s + "\r\n");
        }

        private void ChatClient_ExceptionThrown(Exception ex)
        {
            // The message box is modal, so logging and the reset below wait until it is dismissed.
            MessageBox.Show("Error happened in chat client: " + ex.Message + "\r\nCheck if the application has internet access.\r\nPlease copy the error code above and send it to support@chatbot.example");
            WriteLog("Error happened in chat client: " + ex.Message);
            WriteLog("Please check if the application has internet access.");
            WriteLog("Please copy the error code above and send it to support@chatbot.example");
            // Disconnect may itself fail on a broken connection, so its errors are ignored. The
            // state below is reset the same way as a manual disconnect, but no parting message is
            // sent.
            try
            {
                chatClient.Disconnect();
            }
            catch { }
            chatClient = null;
            btnConnectchat.Enabled = true;
            btnConnectchat.Text = "Connect";
            notifyIconStatus.Icon = BraleLia5.Resource1.logo_notok;
            notifyIconStatus.Text = "BraleLia (Not connected)";
        }

        private async void ChatClient_OnConnected()
        {
            WriteLog("Connection ok");
            // Requests the Twitch IRC membership capability before joining the channel.
            chatClient.SendRaw("CAP REQ :twitch.tv/membership");
            WriteLog("Waiting for XML handler... Status: " + xmlTask.IsCompleted.ToString());
            // Joining waits for the airport data, so no command that looks up airports is read
            // before the data is loaded; the button stays disabled while waiting.
            await xmlTask;
            WriteLog("Done!");

            chatClient.Join("#" + Channel);
            btnConnectchat.Enabled = true;
            btnConnectchat.Text = "Disconnect";
            notifyIconStatus.Icon = BraleLia5.Resource1.logo_ok;
            notifyIconStatus.Text = "BraleLia (Connected)";

            chatClient.Send(VersionString + " // Go to chatbot.example for more information",
                "#" + Channel);
        }

        private void ChatClient_MessageReceived(string User, string Message, string Channel)
        {
            // Passes when more than cmdLimit seconds have gone by since the last parsed command,
            // or when the sender is a mod. Example: with the last command at t=10 s, a non-mod
            // message at t=11.5 s is dropped and one at t=12.5 s passes. Only parsed commands
            // reset the timer, so ordinary chat does not delay the next command.
            if (TimeSpan.FromSeconds(cmdLimit) < DateTime.Now - lastCommand || IsMod(User))
            {
                if (IsCommand(Message))
                {
                    ParseMessage(Message, User, Channel);
                    lastCommand = DateTime.Now;
                }
            }
        }

        private bool IsMod(string user)
        {
            // Returns true for a fixed list of names, compared in lower case, and for the channel
            // owner; otherwise it asks the client's mod list for this channel.
            if (user.ToLower() == "rallerex" ||
                user.ToLower() == "moderatorone" ||
                user.ToLower() == "moderatortwo")
                return true;
            else if (user.ToLower() == Channel.ToLower())
                return true;
            else
            {
                try
                {
                    // Any failure, such as no entry for the channel, counts as not a mod.
                    return chatClient.GetMods()["#" + Channel].Contains(user);
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Runs the mod-only switch first, then the public switch. A mod case that ends in break
        /// also runs the public switch with the same word; one that returns does not.
        /// </summary>
        private void ParseMessage(string Message, string User, string Channel)
        {
            // Lower-cased and split on single spaces. A double space produces an empty argument
            // and changes args.Length, so "-sf eddf  egll" has four parts and gets the "two
            // airport codes" reply.
            string[] args = Message.ToLower().Split(' ');
            if (IsMod(User))
                switch (args[0])
                {
                    case "-coords":
                    if (args.Length > 1)
                    {
                            // The code is passed in lower case as typed; nothing is sent when the
                            // airport is not found.
                            var airport = XmlHandler.GetAirportByIcao(args[1]);
                            if (airport != null)
                                chatClient.Send(string.Format("Coords for {0}: Lat {1} Lon {2}", args[1], airport.Coordinates.Latitude, airport.Coordinates.Longitude), Channel);
                        }
                        break;
                    case "-sf":
                    case "-setflight":
                    case "-sfp":
                    case "-sp":
                        // In connected mode the message ends here and never reaches the public
                        // switch.
                        if (ConnectedMode) return;
                        // Two codes build a new plan; one code with an existing plan makes the old
                        // destination the new departure. Example: with a plan from EDDF to EGLL,
                        // "-sf lfpg" gives EGLL to LFPG, and no confirmation is sent.
                        if (args.Length == 3)
                        {
                            XmlNode dep = XmlHandler.GetAirportNode(args[1].ToUpper());
                            XmlNode dest = XmlHandler.GetAirportNode(args[2].ToUpper());
                            if (dep != null && dest != null)
                            {
                                currentFlightplan = new FlightplanXml(dep, dest);
                                chatClient.Send("Flight plan set: " + currentFlightplan.ToString(), Channel);
                            }
                            else if (dep == null && dest != null)
                            {
                                chatClient.Send("Airport " + args[1] + " is unknown.", Channel);
                            }
                            else if (dep != null && dest == null)
                            {
                                chatClient.Send("Airport " + args[2] + " is unknown.", Channel);
                            }
                            else
                            {
                                chatClient.Send("Both airports are unknown.", Channel);
                            }
                        }
                        else if (args.Length == 2 && currentFlightplan != null)
                        {
                            XmlNode dest = XmlHandler.GetAirportNode(args[1].ToUpper());
                            if (dest != null)
                            {
                                currentFlightplan = new FlightplanXml(currentFlightplan.GetDestinationNode(), dest);
                            }
                            else
                            {
                                chatClient.Send("Airport " + args[1] + " is unknown.", Channel);
                            }
                        }
                        else
                            chatClient.Send("Please supply two airport codes.", Channel);
                        break;
                    case "-cf":
                    case "-cfp":
                    case "-clearflight":
                        // Does nothing in connected mode; otherwise it clears the plan and
                        // confirms.
                        if (!ConnectedMode)
                        {
                            currentFlightplan = null;
                            chatClient.Send("Flight plan cleared.", Channel);
                        }
                        break;
                    case "-nbp":
                    case "-nightbotpls":
                        // Accepted for mods, but neither this switch nor the public one acts on
                        // it.
                        break;
                    // Returning here means that for mods these words never reach the public
                    // switch.
                    case "-getplan":
                    case "-dlplan":
                        return;
                }
            // Runs for every sender, mods included. When no plan is set, -f, -fpl and -codes reply
            // "No flightplan set", while -dep and -dest stay silent.
            switch (args[0])
            {
                case "-dep":
                case "-departure":
                    if (currentFlightplan != null)
                    {
                        chatClient.Send(XmlHandler.AirportToString(currentFlightplan.GetDepartureNode(), true), Channel);
                    }
                    break;
                case "-dest":
                case "-destination":
                    if (currentFlightplan != null)
                    {
                        chatClient.Send(XmlHandler.AirportToString(currentFlightplan.GetDestinationNode(), true), Channel);
                    }
                    break;
                case "-f":
                case "-flight":
                case "-flightplan":
                case "-fp":
                    if (currentFlightplan != null)
                    {
                        chatClient.Send(currentFlightplan.ToString(), Channel);
                    }
                    else
                    {
                        chatClient.Send("No flightplan set", Channel);
                    }
                    break;
                case "-fullplan":
                case "-flightlong":
                case "-flightplanlong":
                case "-fpl":
                    if (currentFlightplan != null)
                    {
                        chatClient.Send(currentFlightplan.ToLongString(), Channel);
                    }
                    else
                    {
                        chatClient.Send("No flightplan set", Channel);
                    }
                    break;
                case "-codes":
                    if (currentFlightplan != null)
                        chatClient.Send(currentFlightplan.ToShortString(), Channel);
                    else
                        chatClient.Send("No flightplan set", Channel);
                    break;
                case "-info":
                    if (args.Length > 1)
                    {
                        // The lower-cased code goes to XmlHandler; a null result means unknown,
                        // and the reply shows the code in upper case.
                        string info = XmlHandler.AirportToString(args[1], true);
                        if (info != null)
                        {
                            chatClient.Send(info, Channel);
                        }
                        else
                        {
                            chatClient.Send("Airport " + args[1].ToUpper() + " not found.", Channel);
                        }
                    }
                    else
                    {
                        chatClient.Send("Please provide an airport code.", Channel);
                    }
                        break;
                case "-charts":
                    if (args.Length > 1)
                    {
                        string url;

                        // With a code, only that airport is looked up. Without one, the links for
                        // both ends of the current plan are sent, each replaced by "not found"
                        // when missing. With neither a code nor a plan, nothing is sent.
                        if (!Airport.GetChartsLink(args[1], out url))
                            chatClient.Send("Charts for " + args[1].ToUpper() + " not found", Channel);
                        else
                            chatClient.Send("Charts for " + args[1].ToUpper() + ": " + url, Channel);
                    }
                    else if (currentFlightplan != null)
                    {
                        string depUrl, destUrl;
                        if (!currentFlightplan.GetDeparture().GetChartsLink(out depUrl))
                            depUrl = "not found";
                        if (!currentFlightplan.GetDestination().GetChartsLink(out destUrl))
                            destUrl = "not found";
                        chatClient.Send("Charts for " + currentFlightplan.GetDeparture().GetIcao() +
                            ": " + depUrl + " / " + currentFlightplan.GetDestination().GetIcao() +
                            ": " + destUrl, Channel);
                    }
                        break;
                    case "-metar":
                    // The station is the given code or, without one, the plan's destination; with
                    // neither, the command is ignored without a reply.
                    string icao;
                        if (args.Length > 1)
                            icao = args[1].ToUpper();
                        else if (currentFlightplan != null)
                            icao = currentFlightplan.GetDestination().GetIcao();
                        else
                            break;
                        try
                        {
                            using (WebClient wc = new WebClient())
                            {
                            // The base address comes from the MetarUrl app setting, and the query
                            // asks for METARs from the last hour as XML. The download runs
                            // synchronously inside the message handler.
                            string xmlstring = wc.DownloadString(System.Configuration.ConfigurationManager.AppSettings["MetarUrl"] + "?dataSource=metars&requestType=retrieve&format=xml&stationString=" + icao + "&hoursBeforeNow=1");

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xmlstring);

                            // Takes the first METAR's raw text. If the response has none,
                            // SelectSingleNode returns null and the exception from InnerText lands
                            // in the catch below.
                            string metarRaw = doc.SelectSingleNode("/response/data/METAR/raw_text").InnerText;
                            chatClient.Send(metarRaw, Channel);
                            }
                        }
                        catch
                        {
                            // Every failure, whether network, XML parsing or a missing node, gives
                            // the same reply.
                            chatClient.Send("Failed to receive METAR for " + icao, Channel);
                        }
                        break;
                    case "-about":
                        chatClient.Send(VersionString + " by Rallerex // Go to chatbot.example for more information", Channel);
                        break;
            }
        }
        /// <summary>
        /// Decides if an IRC message is a command
        /// </summary>
        public bool IsCommand(string Message)
        {
            // Compared as typed, without lower-casing, so "-FP" is not a command even though
            // ParseMessage would lower-case it. A true result also resets the cooldown in
            // ChatClient_MessageReceived, even for words ParseMessage has no case for; those then
            // get no reply.
            string[] args = Message.Split(' ');
            switch (args[0])
            {
                case "-about":
                case "-ac":
                case "-airplane":
                case "-aircraft":

                case "-f":
                case "-sf":
                case "-setflight":
                case "-sfp":
                case "-sp":
                case "-coords":
                case "-cf":
                case "-cfp":
                case "-clearflight":
                case "-nbp":
                case "-nightbotpls":
                case "-flightplan":
                case "-fp":
                case "-fullplan":
                case "-flightlong":
                case "-flightplanlong":
                case "-fpl":
                    return true;
                case "-info":
                case "-charts":
                case "-plane":
                case "-eta":
                case "-flight":
                case "-current":
                case "-information":
                case "-remaining":
                case "-live":
                case "-update":
                case "-codes":
                case "-dest":
                case "-destination":
                case "-departure":
                case "-dep":
                case "-metar":
                        return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the tray icon and its menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. The chat button and the tray menu items are wired here; the
        /// auto-connect box is created hidden and disabled, and the SimConnect menu item calls
        /// BtnConnect_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm_NoSim));
            this.grpControls = new System.Windows.Forms.GroupBox();
            this.chkLogfile = new System.Windows.Forms.CheckBox();
            this.chkAutoconnect = new System.Windows.Forms.CheckBox();
            this.btnConnectchat = new System.Windows.Forms.Button();
            this.notifyIconStatus = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextNotifyIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemHeader = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.MenuItemChat = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemSimconn = new System.Windows.Forms.ToolStripMenuItem();
            this.grpControls.SuspendLayout();
            this.contextNotifyIcon.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpControls
            // 
            this.grpControls.BackColor = System.Drawing.Color.WhiteSmoke;
            this.grpControls.Controls.Add(this.chkLogfile);
            this.grpControls.Controls.Add(this.chkAutoconnect);
            this.grpControls.Controls.Add(this.btnConnectchat);
            this.grpControls.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.grpControls.Location = new System.Drawing.Point(0, 0);
            this.grpControls.Margin = new System.Windows.Forms.Padding(2);
            this.grpControls.Name = "grpControls";
            this.grpControls.Padding = new System.Windows.Forms.Padding(2);
            this.grpControls.Size = new System.Drawing.Size(216, 100);
            this.grpControls.TabIndex = 3;
            this.grpControls.TabStop = false;
            this.grpControls.Text = "Controls";
            // 
            // chkLogfile
            // 
            this.chkLogfile.AutoSize = true;
            this.chkLogfile.Location = new System.Drawing.Point(5, 53);
            this.chkLogfile.Name = "chkLogfile";
            this.chkLogfile.Size = new System.Drawing.Size(84, 17);
            this.chkLogfile.TabIndex = 4;
            this.chkLogfile.Text = "Keep log file";
            this.chkLogfile.UseVisualStyleBackColor = true;
            this.chkLogfile.CheckedChanged += new System.EventHandler(this.chkLogfile_CheckedChanged);
            // 
            // chkAutoconnect
            // 
            this.chkAutoconnect.AutoCheck = false;
            this.chkAutoconnect.AutoSize = true;
            this.chkAutoconnect.Enabled = false;
            this.chkAutoconnect.Location = new System.Drawing.Point(5, 76);
            this.chkAutoconnect.Name = "chkAutoconnect";
            this.chkAutoconnect.Size = new System.Drawing.Size(114, 17);
            this.chkAutoconnect.TabIndex = 3;
            this.chkAutoconnect.Text = "Chat auto connect";
            this.chkAutoconnect.UseVisualStyleBackColor = true;
            this.chkAutoconnect.Visible = false;
            // 
            // btnConnectchat
            // 
            this.btnConnectchat.Location = new System.Drawing.Point(3, 18);
            this.btnConnectchat.Name = "btnConnectchat";
            this.btnConnectchat.Size = new System.Drawing.Size(201, 29);
            this.btnConnectchat.TabIndex = 0;
            this.btnConnectchat.Text = "Connect to chat";
            this.btnConnectchat.UseVisualStyleBackColor = true;
            this.btnConnectchat.TextChanged += new System.EventHandler(this.btnConnectchat_TextChanged);
            this.btnConnectchat.Click += new System.EventHandler(this.BtnConnectchat_Click);
            // 
            // notifyIconStatus
            // 
            this.notifyIconStatus.ContextMenuStrip = this.contextNotifyIcon;
            this.notifyIconStatus.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconStatus.Icon")));
            this.notifyIconStatus.Text = "BraleLia";
            this.notifyIconStatus.Visible = true;
            this.notifyIconStatus.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIconStatus_MouseDoubleClick);
            // 
            // contextNotifyIcon
            // 
            this.contextNotifyIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemHeader,
            this.toolStripSeparator1,
            this.MenuItemChat,
            this.MenuItemSimconn});
            this.contextNotifyIcon.Name = "contextNotifyIcon";
            this.contextNotifyIcon.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.contextNotifyIcon.Size = new System.Drawing.Size(172, 76);
            this.contextNotifyIcon.Text = "Menu";
            // 
            // toolStripMenuItemHeader
            // 
            this.toolStripMenuItemHeader.Enabled = false;
            this.toolStripMenuItemHeader.Name = "toolStripMenuItemHeader";
            this.toolStripMenuItemHeader.Size = new System.Drawing.Size(171, 22);
            this.toolStripMenuItemHeader.Text = "BraleLia";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(168, 6);
            // 
            // MenuItemChat
            // 
            this.MenuItemChat.Name = "MenuItemChat";
            this.MenuItemChat.Size = new System.Drawing.Size(171, 22);
            this.MenuItemChat.Text = "Connect Chat";
            this.MenuItemChat.Click += new System.EventHandler(this.MenuItemChat_Click);
            // 
            // MenuItemSimconn
            // 
            this.MenuItemSimconn.Name = "MenuItemSimconn";
            this.MenuItemSimconn.Size = new System.Drawing.Size(171, 22);
            this.MenuItemSimconn.Text = "Open SimConnect";
            this.MenuItemSimconn.Click += new System.EventHandler(this.MenuItemSimconn_Click);

            // 
            // MainForm_NoSim
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(207, 99);
            this.Controls.Add(this.grpControls);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "MainForm_NoSim";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "BraleLia (No SimConnect)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.grpControls.ResumeLayout(false);
            this.grpControls.PerformLayout();
            this.contextNotifyIcon.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
