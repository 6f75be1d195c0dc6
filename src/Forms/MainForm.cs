/*
 * Runs a chat bot for one channel and, optionally, links it to a running flight simulator through
 * SimConnect to answer chat commands about the current flight plan and aircraft. The full
 * constructor starts loading airport XML data in the background, and ChatClient_OnConnected waits
 * for that load before it joins the channel. SimConnect signals waiting data with a window
 * message; DefWndProc passes it to ReceiveMessage, which raises the handlers that fill
 * lastAirplaneData and currentFlightplan. Chat messages pass a cooldown and a command filter, then
 * go to ParseMessageConnected when ConnectedMode is set or to ParseMessage otherwise, and both
 * read the same shared plan and aircraft fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using TechLifeForum;
using BraleLia.FlightData;
using BraleLia5;
using Microsoft.FlightSimulator.SimConnect;

namespace BraleLia.Forms
{
	public partial class MainForm : Form
	{
		#region Variables
		/// <summary>
		/// Given to JtvClient as its credential when the chat connection is built in
		/// BtnConnectchat_Click.
		/// </summary>
		private string token;
		/// <summary>
		/// Replaced with a new list each time FlightplanDistance or ParseFlightplan runs.
		/// </summary>
		private List<Waypoint> flightplanWpts = null;
		
		
		/// <summary>
		/// WM_USER (0x0400) plus 2. The SimConnect constructor receives this number as the message
		/// to post, and DefWndProc matches the same number, so the two must stay equal.
		/// </summary>
		private const int WM_USER_SIMCONNECT = 0x0402;
		/// <summary>
		/// A null value means no chat session; BtnConnectchat_Click uses that to decide whether to
		/// connect or disconnect.
		/// </summary>
		JtvClient chatClient;

		#region SimConnectStruct

		/// <summary>
		/// Identifies the data definition built field by field in InitDataRequest and bound to the
		/// AirplaneData struct.
		/// </summary>
		enum DEFINITIONS
		{
			// Data for the airplane
			AirplaneData,
		}

		/// <summary>
		/// Request IDs that SimConnect echoes back in dwRequestID. The handlers cast them back to
		/// this enum and act on REFRESH_FLIGHTPLAN, REFRESH_FLIGHTPLAN_SILENT and REFRESH_AIRPLANE.
		/// </summary>
		enum DATA_REQUESTS
		{
			REQUEST_PLANEDATA,
			REQUEST_FLIGHTPLAN,
			CHAT_FLIGHTPLAN_SHORT,
			CHAT_FLIGHTPLAN_LONG,
			CHAT_ROUTE,
			CHAT_WX,
			CHAT_ETE,
			CHAT_LIVE,
			CHAT_CHARTS,
			CHAT_GENERAL_FLIGHT,
			// Other stuffs
			REFRESH_FLIGHTPLAN,
			REFRESH_FLIGHTPLAN_SILENT,
			REFRESH_AIRPLANE,
		}

		// These are downloaded from the sim.
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		private struct AirplaneData
		{
			/// <summary>
			/// Fields must stay in the same order and types as the AddToDataDefinition calls,
			/// because the marshaller fills the struct byte by byte. Pack = 1 and the 256 and 64
			/// character sizes match STRING256 and STRING64.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string title;
			public double altitude;
			public double groundspeed;
			public double latitude;
			public double longitude;
			/// <summary>
			/// Whole seconds, matching the INT32 "seconds" entries in the definition.
			/// </summary>
			public int gpsete;
			public int gpswpete;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string gpsnextwp;
		};

		/// <summary>
		/// Event IDs passed to SubscribeToSystemEvent; Simconnect_OnRecvEvent casts uEventID back
		/// to this enum.
		/// </summary>
		enum SYSTEM_EVENT
		{
			// SimConnect events
			FLIGHTPLAN_CHANGED,
			FLIGHTPLAN_DISABLED,
			FOURSEC,
			AIRPLANE_CHANGED,
			FLIGHTPLAN_LOADED
		}
		#endregion

		#endregion

		/// <summary>
		/// Read once, when the type is initialized.
		/// </summary>
		static string VersionString = Program.Version;
		/// <summary>
		/// Gates every WriteLog call. Only the log checkbox changes it, so nothing is written until
		/// that box is checked.
		/// </summary>
		bool debug = false;
		/// <summary>
		/// Fixed when the form is created, so every log line of one run goes to a single file named
		/// with this yyyyMMdd_HHmm_ prefix.
		/// </summary>
		string logdate = DateTime.Now.ToString("yyyyMMdd_HHmm_");
		bool autoConnectFs = false;
		/// <summary>
		/// Created unstarted. The five-argument constructor starts it and ChatClient_OnConnected
		/// awaits it, so it must have been started before chat connects.
		/// </summary>
		Task xmlTask = new Task(() => XmlHandler.InitializeAsync().Wait());
		/// <summary>
		/// Mirrors chkConnectmode through its CheckedChanged handler and decides which parser
		/// handles chat commands.
		/// </summary>
		bool ConnectedMode = false;
		string Channel = "";
		/// <summary>
		/// Null means no plan. Set by the SimConnect system-state replies or by the mod -sf
		/// commands, and cleared by -cf or by failed parses.
		/// </summary>
		FlightplanXml currentFlightplan = null;
		string fplUrl = "";
		bool isConnected = false;
		/// <summary>
		/// Written only by FlightplanDistance.
		/// </summary>
		string nextWp = "";
		ISO_Classes.Coordinate planeCoord = new ISO_Classes.Coordinate();
		/// <summary>
		/// Holds zeros and a null title until the first REFRESH_AIRPLANE reply arrives.
		/// </summary>
		AirplaneData lastAirplaneData;
		SimConnect simconnect = null;
		/// <summary>
		/// Starts at MinValue so the very first command always passes the cooldown check.
		/// </summary>
		DateTime lastCommand = DateTime.MinValue;
		int cmdLimit = 2; // chat command cooldown in seconds

		public MainForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Starts the airport XML load before anything else so it can run while chat connects. The
		/// channel name is lowercased to match the lowercased comparisons in IsMod. Auto-connecting
		/// to the sim is deferred: the flag is only stored here and read by ChatClient_OnConnected.
		/// </summary>
		public MainForm(string status, string user, string token, bool autoconnectChat = false, bool autoconnectFs = false) : this()
		{
			xmlTask.Start();
			WriteLog(status);
			this.Channel = user.ToLower();
			this.token = token;
			WriteLog("User: " + Channel);
			tt_tooltip.SetToolTip(chkConnectmode, "Indicates whether SimConnect is working");
			tt_tooltip.SetToolTip(chkLogfile, "Keep a log file, send to Rallerex in case of errors");
			tt_tooltip.SetToolTip(btnConnectchat, "Connect/disconnect to/from chat");
			tt_tooltip.SetToolTip(btnConnect, "Connect to flight sim (SimConnect)");
			if (autoconnectChat)
				BtnConnectchat_Click(this, new EventArgs());
			this.autoConnectFs = autoconnectFs;
		}

		/// <summary>
		/// The order keeps both transitions in the file: "DISABLED" is written while debug is still
		/// true, and "ENABLED" only after debug has become true.
		/// </summary>
		private void chkLogfile_CheckedChanged(object sender, EventArgs e)
		{
			if (debug)
				WriteLog("Logging DISABLED " + DateTime.Now.ToString("HH:mm:ss"));
			debug = chkLogfile.Checked;
			if (debug)
				WriteLog("Logging ENABLED " + DateTime.Now.ToString("HH:mm:ss"));
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			this.Text = "BraleLia | " + VersionString;
		}

		#region Form logic / control events
		
		/// <summary>
		/// Closes the sim link before the chat link. The finally ensures Application.Exit runs even
		/// if Send or Disconnect throws; that exception still propagates afterwards.
		/// </summary>
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				CloseConnection();
				if (chatClient != null)
				{
					chatClient.Send("disconnecting... DatSheffy", "#" + Channel);
					chatClient.Disconnect();
				}
			}
			finally
			{
				Application.Exit();
			}
		}

		/// <summary>
		/// Acts as a toggle, since OpenConnection connects or disconnects depending on whether
		/// simconnect is null. Clearing currentFlightplan lets the new timer keep requesting the
		/// plan until a reply sets it. Each click creates a separate timer.
		/// </summary>
		private void BtnConnect_Click(object sender, EventArgs e)
		{
			currentFlightplan = null;
			// Setting Checked raises ChkConnectmode_CheckedChanged, so ConnectedMode is true
			// before OpenConnection runs; OpenConnection unchecks it again on failure or on
			// disconnect.
			chkConnectmode.Checked = true;
			OpenConnection();
			Timer planTimer = new Timer();
			planTimer.Interval = 4 * 1000; // 4 seconds
			planTimer.Tick += PlanTimer_Tick;
			planTimer.Start();
		}

		/// <summary>
		/// Polls every 4 seconds. It stops its own timer once a plan is set or the sim link is
		/// gone, so after a disconnect the new timer stops on its first tick.
		/// </summary>
		private void PlanTimer_Tick(object sender, EventArgs e)
		{
			if (simconnect != null)
			{
				// The reply arrives in Simconnect_OnRecvSystemState as REFRESH_FLIGHTPLAN, which
				// sets currentFlightplan on success and also announces it in chat.
				if (currentFlightplan == null)
					simconnect.RequestSystemState(DATA_REQUESTS.REFRESH_FLIGHTPLAN, "FlightPlan");
				else
					((Timer)sender).Stop();
			}
			else
				((Timer)sender).Stop();
		}

		/// <summary>
		/// A null chatClient means connect; otherwise the session is torn down. During connecting
		/// the button stays disabled until ChatClient_OnConnected or ChatClient_ExceptionThrown
		/// enables it again.
		/// </summary>
		private void BtnConnectchat_Click(object sender, EventArgs e)
		{
			if (chatClient == null)
			{
				WriteLog("Connecting...");
				btnConnectchat.Enabled = false;
				btnConnectchat.Text = "Connecting...";
				chatClient = new JtvClient("bralelia", token);
				chatClient.OnConnected += ChatClient_OnConnected;
				chatClient.ExceptionThrown += ChatClient_ExceptionThrown;
				chatClient.MessageReceived += ChatClient_MessageReceived;
				chatClient.LogEvent += WriteLog;
				chatClient.Connect();
				// The sim button becomes usable as soon as a connection attempt begins, not when
				// it succeeds.
				btnConnect.Enabled = true;
			}
			else
			{
				WriteLog("Disconnecting...");
				try
				{
					chatClient.Send("disconnecting... DatSheffy", "#" + Channel);
					chatClient.Disconnect();
					WriteLog("RC=0 (clean dc)");
				}
				catch
				{
					WriteLog("RC=1 (dirty dc)");
				}
				finally
				{
					// Runs whether or not Send or Disconnect threw, so the UI and state are always
					// reset.
					chatClient = null;
					btnConnectchat.Enabled = true;
					btnConnect.Enabled = false;
					// With the sim link open, BtnConnect_Click reaches OpenConnection's disconnect
					// branch, so dropping chat also drops the sim link.
					if (ConnectedMode)
						BtnConnect_Click(this, null);
					btnConnectchat.Text = "Connect";
					WriteLog("Disconnected.");
					notifyIconStatus.Icon = Resource1.logo_notok;
					notifyIconStatus.Text = "BraleLia (Not connected)";
				}
			}
		}

		private void ChkConnectmode_CheckedChanged(object sender, EventArgs e)
		{
			ConnectedMode = chkConnectmode.Checked;
		}

		/// <summary>
		/// Lets the tray icon show or hide the form with a left double-click.
		/// </summary>
		private void notifyIconStatus_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (this.Visible)
					this.Hide();
				else
					this.Show();
			}
		}

		/// <summary>
		/// Keeps the tray menu label in step with the chat button, whose text changes between
		/// "Connect", "Connecting..." and "Disconnect".
		/// </summary>
		private void btnConnectchat_TextChanged(object sender, EventArgs e)
		{
			MenuItemChat.Text = btnConnectchat.Text;
		}

		/// <summary>
		/// Keeps the tray menu label in step with the sim button's connect or disconnect text.
		/// </summary>
		private void btnConnect_TextChanged(object sender, EventArgs e)
		{
			MenuItemSimconn.Text = btnConnect.Text;
		}

		private void MenuItemChat_Click(object sender, EventArgs e)
		{
			BtnConnectchat_Click(this, e);
		}

		private void MenuItemSimconn_Click(object sender, EventArgs e)
		{
			BtnConnect_Click(this, e);
		}
		#endregion
		#region SimConnect
		/// <summary>
		/// The path is relative, so the file is created in the process's current directory. IO
		/// errors are not caught here and reach the caller.
		/// </summary>
		public void WriteLog(string s)
		{
			if (debug)
				System.IO.File.AppendAllText(logdate + "debug.log", DateTime.Now.ToString("HH:mm:ss") + " " + s + "\r\n");
		}

		public bool IsConnected()
		{
			return isConnected;
		}

		/// <summary>
		/// Toggles the link. On success it registers all definitions and events before marking the
		/// link as connected. A COMException, typically raised when no sim is running, leaves
		/// simconnect null and unchecks the mode box.
		/// </summary>
		private void OpenConnection()
		{
			if (simconnect == null)
			{
				try
				{
					// the constructor is similar to SimConnect_Open in the native API
					simconnect = new SimConnect("Managed Data Request", this.Handle, WM_USER_SIMCONNECT, null, 0);
					InitDataRequest();
					isConnected = true;
					chkConnectmode.Checked = true;
					ConnectedMode = true;
					DisplayText("Firing up SimConnect");
					btnConnect.Text = "Disconnect FSX/P3D";
					btnConnect.ForeColor = Color.Green;
				}
				catch (COMException ex)
				{
					DisplayText("Unable to connect to FSX/P3D: " + ex.Message);
					chkConnectmode.Checked = false;
					btnConnect.Text = "Connect to FSX/P3D";
					btnConnect.ForeColor = Color.Red;
				}
			}
			else
			{
				DisplayText("Disconnecting");
				CloseConnection();
				chkConnectmode.Checked = false;
				isConnected = false;
			}
		}

		/// <summary>
		/// Can run when already closed: the null check skips Dispose, while the button text and
		/// isConnected are reset either way. Clearing the field afterwards is what makes the next
		/// OpenConnection connect instead of disconnect.
		/// </summary>
		private void CloseConnection()
		{
			btnConnect.Text = "Connect to FSX/P3D";
			btnConnect.ForeColor = this.ForeColor;
			if (simconnect != null)
			{
				// Dispose serves the same purpose as SimConnect_Close()
				simconnect.Dispose();
				simconnect = null;
				DisplayText("Disconnected from FSX/P3D");
			}
			isConnected = false;
		}

		/// <summary>
		/// SimConnect posts WM_USER_SIMCONNECT to this window when data is waiting. ReceiveMessage
		/// then raises the OnRecv handlers on the UI thread, which is why they can touch controls
		/// directly. All other messages go to the base handler.
		/// </summary>
		protected override void DefWndProc(ref Message m)
		{
			if (m.Msg == WM_USER_SIMCONNECT)
			{
				if (simconnect != null)
				{
					simconnect.ReceiveMessage();
				}
			}
			else
			{
				base.DefWndProc(ref m);
			}
		}
		/// <summary>
		/// Event handlers are attached before any request is sent, so replies always find a
		/// handler. The AddToDataDefinition calls build the byte layout in order and must match the
		/// AirplaneData field order.
		/// </summary>
		private void InitDataRequest()
		{
			try
			{
				// Listen to connect and quit msgs
				simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(Simconnect_OnRecvOpen);
				simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(Simconnect_OnRecvQuit);


				// Listen to exceptions
				simconnect.OnRecvException += new SimConnect.RecvExceptionEventHandler(Simconnect_OnRecvException);


				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "Title", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);

				// The sim will make any unit conversions necessary
				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);


				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "Ground Velocity", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);


				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);


				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "GPS ETE", "seconds", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);


				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "GPS WP ETE", "seconds", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

				simconnect.AddToDataDefinition(DEFINITIONS.AirplaneData, "GPS WP NEXT ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

				// IMPORTANT: Register it with the simconnect managed wrapper marshaller
				// If you skip this step, you will only receive a uint in the .dwData field.
				simconnect.RegisterDataDefineStruct<AirplaneData>(DEFINITIONS.AirplaneData);

				// catch a simobject data request
				simconnect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(Simconnect_OnRecvSimobjectDataBytype);

				// System state event for flightplan
				simconnect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(Simconnect_OnRecvSystemState);
				simconnect.OnRecvEvent += new SimConnect.RecvEventEventHandler(Simconnect_OnRecvEvent);
				// The 4-second event drives the periodic aircraft refresh in
				// Simconnect_OnRecvEvent.
				simconnect.SubscribeToSystemEvent(SYSTEM_EVENT.FOURSEC, "4sec");
				// A deactivated plan also triggers a plan request; if that reply cannot be parsed,
				// currentFlightplan becomes null.
				simconnect.SubscribeToSystemEvent(SYSTEM_EVENT.FLIGHTPLAN_DISABLED, "FlightPlanDeactivated");
				simconnect.SubscribeToSystemEvent(SYSTEM_EVENT.FLIGHTPLAN_CHANGED, "FlightPlanActivated");
				// Loading a flight re-reads the plan as well.
				simconnect.SubscribeToSystemEvent(SYSTEM_EVENT.FLIGHTPLAN_LOADED, "FlightLoaded");
				// A change of aircraft triggers an immediate aircraft data refresh.
				simconnect.SubscribeToSystemEvent(SYSTEM_EVENT.AIRPLANE_CHANGED, "AircraftLoaded");

				
			}
			catch (COMException ex)
			{
				DisplayText("Exception! " + ex.Message);
			}
		}
		/// <summary>
		/// Only forwards to WriteLog, so status text is visible only in the log file.
		/// </summary>
		public void DisplayText(string s)
		{
			WriteLog(s);
		}

		/// <summary>
		/// Loads the plan file whose path is in szString, builds waypoints from the ATCWaypoint
		/// nodes, and measures the total route and the part still ahead of the aircraft. Remaining
		/// distance starts at the GPS next-waypoint ident, using the last received aircraft
		/// position. An empty string yields 0 for both distances.
		/// </summary>
		private void FlightplanDistance(SIMCONNECT_RECV_SYSTEM_STATE data, out int outTotalDist, out int outRemainingDist)
		{
			if (data.szString != "")
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(data.szString);

				XmlNodeList nodeListWpt = xmlDoc.DocumentElement.SelectNodes("/SimBase.Document/FlightPlan.FlightPlan/ATCWaypoint");
				flightplanWpts = new List<Waypoint>();

				XmlNode node;
				foreach (XmlNode wptNode in nodeListWpt)
				{
					string wptIcao;
					// User waypoints have no ICAO ident, so they get an empty ICAO.
					if (wptNode.SelectSingleNode("ATCWaypointType").InnerText == "User")
						wptIcao = "";
					else
						wptIcao = wptNode.SelectSingleNode("ICAO/ICAOIdent").InnerText;

					string wptName = wptNode.Attributes["id"].InnerText;
					ISO_Classes.Coordinate wptCoord = new ISO_Classes.Coordinate();
					wptCoord.ParseIsoString(WpTools.CleanupCoordsForParse(wptNode.SelectSingleNode("WorldPosition").InnerText));
					flightplanWpts.Add(new Waypoint(wptIcao, wptName, wptCoord));
				}
				node = xmlDoc.DocumentElement.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DestinationLLA");
				ISO_Classes.Coordinate destCoord = new ISO_Classes.Coordinate();
				destCoord.ParseIsoString(WpTools.CleanupCoordsForParse(node.InnerText));

				// The position is narrowed from double to float for the Coordinate constructor.
				planeCoord = new ISO_Classes.Coordinate((float)lastAirplaneData.latitude, (float)lastAirplaneData.longitude);



				nextWp = lastAirplaneData.gpsnextwp;


				// Casting to int truncates, e.g. 412.9 NM becomes 412.
				outTotalDist = (int)Waypoint.GetDistance(flightplanWpts);
				outRemainingDist = (int)Waypoint.GetRemainingDistance(flightplanWpts, nextWp, planeCoord);
			}
			else
			{
				outTotalDist = 0;
				outRemainingDist = 0;
			}
		}

		/// <summary>
		/// Same waypoint parsing as FlightplanDistance, but the first and last entries are renamed
		/// to the plan's departure and destination names. An empty string throws, and a plan with
		/// no waypoints makes the [0] index throw ArgumentOutOfRangeException. The returned list is
		/// the same object stored in flightplanWpts.
		/// </summary>
		private List<Waypoint> ParseFlightplan(string szString)
		{
			if (szString == "")
				throw new Exception("szString is null");
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(szString);

			XmlNodeList nodeListWpt = xmlDoc.DocumentElement.SelectNodes("/SimBase.Document/FlightPlan.FlightPlan/ATCWaypoint");
			flightplanWpts = new List<Waypoint>();
			foreach (XmlNode wptNode in nodeListWpt)
			{
				string wptIcao;
				if (wptNode.SelectSingleNode("ATCWaypointType").InnerText == "User")
					wptIcao = "";
				else
					wptIcao = wptNode.SelectSingleNode("ICAO/ICAOIdent").InnerText;

				string wptName = wptNode.Attributes["id"].InnerText;
				ISO_Classes.Coordinate wptCoord = new ISO_Classes.Coordinate();
				wptCoord.ParseIsoString(Waypoint.CleanupCoordsForParse(wptNode.SelectSingleNode("WorldPosition").InnerText));
				flightplanWpts.Add(new Waypoint(wptIcao, wptName, wptCoord));
			}
			flightplanWpts[0].Name = xmlDoc.DocumentElement.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DepartureName").InnerText;
			flightplanWpts[flightplanWpts.Count - 1].Name = xmlDoc.DocumentElement.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DestinationName").InnerText;
			return flightplanWpts;
		}

		#region Sim events
		/// <summary>
		/// On open, the plan is requested as REFRESH_FLIGHTPLAN_SILENT, so an existing plan is
		/// loaded without a chat announcement, and aircraft data is fetched right away.
		/// </summary>
		void Simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
		{
			DisplayText("Connected to sim");
			simconnect.RequestSystemState(DATA_REQUESTS.REFRESH_FLIGHTPLAN_SILENT, "FlightPlan");
			simconnect.RequestDataOnSimObjectType(DATA_REQUESTS.REFRESH_AIRPLANE, DEFINITIONS.AirplaneData, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
		}

		/// The case where the user closes the sim
		void Simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
		{
			// Unchecking the box clears ConnectedMode, so chat commands go back to ParseMessage.
			DisplayText("Sim has exited");
			chkConnectmode.Checked = false;
			CloseConnection();
		}

		void Simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
		{
			// Only the numeric exception code is logged; nothing else reacts to it.
			DisplayText("SimConnect exception received: " + data.dwException.ToString());
		}

		/// <summary>
		/// dwData[0] holds a ready AirplaneData only because RegisterDataDefineStruct was called.
		/// Replies with other request IDs are ignored.
		/// </summary>
		void Simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
		{
			if ((DATA_REQUESTS)data.dwRequestID == DATA_REQUESTS.REFRESH_AIRPLANE)
				lastAirplaneData = (AirplaneData)data.dwData[0];
		}

		/// <summary>
		/// Both cases build currentFlightplan from the file path in szString. Only the non-silent
		/// case skips mission paths and announces the new plan in chat.
		/// </summary>
		void Simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE data)
		{
			WriteLog("SystemState recv: " + data.dwRequestID.ToString() + " / " + ((DATA_REQUESTS)data.dwRequestID).ToString());
			switch ((DATA_REQUESTS)data.dwRequestID)
			{
				case DATA_REQUESTS.REFRESH_FLIGHTPLAN:
					try
					{
						// Quotes are stripped, and the first eight characters are compared
						// case-insensitively, so a path beginning with Missions\ matches. A string
						// shorter than eight characters makes Substring throw, which the catch
						// below handles by clearing currentFlightplan.
						if (data.szString.Replace("\"", "").Substring(0, 8).ToLower() == "missions")
						{
							currentFlightplan = null;
							WriteLog("Flightplan is a mission or bush trip - aborted parsing");
							break;
						}
						currentFlightplan = new FlightplanXml(data.szString);
						// The null-conditional skips the announcement when no chat session exists.
						chatClient?.Send("Flightplan has been changed to " + currentFlightplan.ToString(), "#" + Channel);
					}
					catch (Exception ex)
					{
						currentFlightplan = null;
						// Matched by the prefix of the XmlException message raised when the file
						// is not XML.
						if (ex.Message.StartsWith("Data at the root level"))
						{
							WriteLog("Flightplan XML is invalid. (FS9 file?) " + data.szString);
							WriteLog("Try saving the flightplan within the sim under a new name.");
						}
						else
							WriteLog("No flightplan set: : " + ex.Message);
					}
					break;
				case DATA_REQUESTS.REFRESH_FLIGHTPLAN_SILENT:
					try
					{
						currentFlightplan = new FlightplanXml(data.szString);
					}
					catch (Exception ex)
					{
						currentFlightplan = null;
						if (ex.Message.StartsWith("Data at the root level"))
						{
							WriteLog("Flightplan XML is invalid. (FS9 file?) " + data.szString);
							WriteLog("Try saving the flightplan within the sim under a new name.");
						}
						else
							WriteLog("No flightplan set: : " + ex.Message);
					}
					break;
			}
		}

		void Simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
		{
			WriteLog("Event recv: " + recEvent.uEventID.ToString() + " / " + ((SYSTEM_EVENT)recEvent.uEventID).ToString());
			switch ((SYSTEM_EVENT)recEvent.uEventID)
			{
				// Both plan activation and flight loading re-read the plan with the announcing
				// request ID.
				case SYSTEM_EVENT.FLIGHTPLAN_CHANGED:
				case SYSTEM_EVENT.FLIGHTPLAN_LOADED:
					simconnect.RequestSystemState(DATA_REQUESTS.REFRESH_FLIGHTPLAN, "FlightPlan");
					break;
				case SYSTEM_EVENT.FLIGHTPLAN_DISABLED:
					simconnect.RequestSystemState(DATA_REQUESTS.REFRESH_FLIGHTPLAN, "FlightPlan");
					break;
				case SYSTEM_EVENT.FOURSEC:
				// Both the 4-second tick and an aircraft change refresh lastAirplaneData.
				case SYSTEM_EVENT.AIRPLANE_CHANGED:
					simconnect.RequestDataOnSimObjectType(DATA_REQUESTS.REFRESH_AIRPLANE, DEFINITIONS.AirplaneData, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
					break;
			}
		}
		#endregion
		#endregion
		#region Chat events

		/// <summary>
		/// The message box blocks until dismissed; only after that is the client dropped and the
		/// chat UI reset. Disconnect errors are swallowed. The sim link and btnConnect are left
		/// untouched.
		/// </summary>
		private void ChatClient_ExceptionThrown(Exception ex)
		{
			System.Windows.Forms.MessageBox.Show("Error happened in chat client: " + ex.Message + "\r\nCheck if the application has internet access.\r\nPlease copy the error code above and send it to bot@rallerex.example");
			WriteLog("Error happened in chat client: " + ex.Message);
			WriteLog("Please check if the application has internet access.");
			WriteLog("Please copy the error code above and send it to bot@rallerex.example");
			try
			{
				chatClient.Disconnect();
			}
			catch { }
			chatClient = null;
			btnConnectchat.Enabled = true;
			btnConnectchat.Text = "Connect";
			notifyIconStatus.Icon = Resource1.logo_notok;
			notifyIconStatus.Text = "BraleLia (Not connected)";
		}

		/// <summary>
		/// Requests the membership capability before joining. Awaiting xmlTask keeps the bot from
		/// joining, and so from receiving commands, until airport lookups are loaded. The sim
		/// auto-connect runs only after the join and the greeting.
		/// </summary>
		private async void ChatClient_OnConnected()
		{
			WriteLog("Connection ok");
			chatClient.SendRaw("CAP REQ :twitch.tv/membership");
			WriteLog("Waiting for XML handler... Status: " + xmlTask.IsCompleted);
			await xmlTask;
			WriteLog("Done!");
			chatClient.Join("#" + Channel);
			btnConnectchat.Enabled = true;
			btnConnectchat.Text = "Disconnect";
			notifyIconStatus.Icon = Resource1.logo_ok;
			notifyIconStatus.Text = "BraleLia (Connected)";
			chatClient.Send(VersionString + " // Go to bot.rallerex.example for more information", "#" + Channel);
			if (autoConnectFs)
				BtnConnect_Click(this, new EventArgs());
		}

		private void ChatClient_MessageReceived(string User, string Message, string Channel)
		{
			// The cooldown is shared by all users: after an accepted command at second 0, a
			// non-mod command at second 1 is dropped and one at second 3 passes, since 3 > 2. Mods
			// bypass the wait but still reset lastCommand, and only recognised commands update it.
			if (TimeSpan.FromSeconds(cmdLimit) < (DateTime.Now - lastCommand) || IsMod(User))
			{
				if (IsCommand(Message))
				{
					if (ConnectedMode)
						ParseMessageConnected(Message, User, Channel);
					else
						ParseMessage(Message, User, Channel);
					lastCommand = DateTime.Now;
				}
			}
		}
		/// <summary>
		/// Fixed names and the channel owner are matched case-insensitively; the lookup in GetMods
		/// is an exact match. Any exception there, such as a missing channel key or a null client,
		/// counts as not a mod.
		/// </summary>
		bool IsMod(string user)
		{
			if (user.ToLower() == "rallerex" || user.ToLower() == "helper_one" || user.ToLower() == "helper_two")
				return true;
			else if (user.ToLower() == Channel.ToLower())
				return true;
			else
			{
				try
				{
					return chatClient.GetMods()["#" + Channel].Contains(user);
				}
				catch
				{
					return false;
				}
			}
		}
		#region Message Parsing stuff
		/// <summary>
		/// The whole message is lowercased and split on single spaces, so an empty message yields
		/// [""] and matches no case. Mod-only commands are tried first and return; everything else,
		/// from mods or not, falls through to the public switch below.
		/// </summary>
		private void ParseMessage(string Message, string User, string Channel)
		{
			List<string> MessageArray = Message.ToLower().Split(' ').ToList();
			Airport tmpApt;
			XmlNode tmpDeparture;
			XmlNode tmpArrival;
			if (IsMod(User))
			{
				switch (MessageArray[0])
				{
					case "-coords":
						if (MessageArray.Count > 1)
						{
							tmpApt = XmlHandler.GetAirportByIcao(MessageArray[1]);
							if (tmpApt != null)
								chatClient.Send(string.Format("Coords for {0}: Lat {1} Lon {2}", MessageArray[1], tmpApt.Coordinates.Latitude, tmpApt.Coordinates.Longitude), Channel);
						}
						return;
					case "-sf":
					case "-setflight":
					case "-sfp":
					case "-sp":
						if (ConnectedMode)
							return;
						// Two codes build a new plan. One code with an existing plan chains a leg,
						// using the old destination as the new departure; that path sends no reply
						// on success.
						if (MessageArray.Count == 3)
						{
							tmpDeparture = XmlHandler.GetAirportNode(MessageArray[1].ToUpper());
							tmpArrival = XmlHandler.GetAirportNode(MessageArray[2].ToUpper());
							if (tmpDeparture != null && tmpArrival != null)
							{
								currentFlightplan = new FlightplanXml(tmpDeparture, tmpArrival);
								chatClient.Send("Flight plan set: " + currentFlightplan.ToString(), Channel);
							}
							else if (tmpDeparture == null && tmpArrival != null)
								chatClient.Send("Airport " + MessageArray[1] + " is unknown.", Channel);
							else if (tmpDeparture != null && tmpArrival == null)
								chatClient.Send("Airport " + MessageArray[2] + " is unknown.", Channel);
							else
								chatClient.Send("Both airports are unknown.", Channel);
						}
						else if (MessageArray.Count == 2 && currentFlightplan != null)
						{
							tmpArrival = XmlHandler.GetAirportNode(MessageArray[1].ToUpper());
							if (tmpArrival != null)
								currentFlightplan = new FlightplanXml(currentFlightplan.GetDestinationNode(), tmpArrival);
							else
								chatClient.Send("Airport " + MessageArray[1] + " is unknown.", Channel);
						}
						else
							chatClient.Send("Please supply two airport codes.", Channel);
						return;
					case "-cf":
					case "-cfp":
					case "-clearflight":
						if (!ConnectedMode)
						{
							currentFlightplan = null;
							chatClient.Send("Flight plan cleared.", Channel);
						}
						return;
					case "-nbp":
					case "-nightbotpls":
						return;
					case "-getplan":
					case "-dlplan":
						return;
				}
			}
			string tmpIcao;
			switch (MessageArray[0])
			{
				case "-dep":
				case "-departure":
					if (currentFlightplan != null)
						chatClient.Send(XmlHandler.AirportToString(currentFlightplan.GetDepartureNode()), Channel);
					break;
				case "-dest":
				case "-destination":
					if (currentFlightplan != null)
						chatClient.Send(XmlHandler.AirportToString(currentFlightplan.GetDestinationNode()), Channel);
					break;
				case "-f":
				case "-flight":
				case "-flightplan":
				case "-fp":
					if (currentFlightplan != null)
						chatClient.Send(currentFlightplan.ToString(), Channel);
					else
						chatClient.Send("No flightplan set", Channel);
					break;
				case "-fullplan":
				case "-flightlong":
				case "-flightplanlong":
				case "-fpl":
					if (currentFlightplan != null)
						chatClient.Send(currentFlightplan.ToLongString(), Channel);
					else
						chatClient.Send("No flightplan set", Channel);
					break;
				case "-codes":
					if (currentFlightplan != null)
						chatClient.Send(currentFlightplan.ToShortString(), Channel);
					else
						chatClient.Send("No flightplan set", Channel);
					break;
				case "-info":
					if (MessageArray.Count > 1)
					{
						string tmpString = XmlHandler.AirportToString(MessageArray[1]);
						if (tmpString != null)
							chatClient.Send(tmpString, Channel);
						else
							chatClient.Send("Airport " + MessageArray[1].ToUpper() + " not found.", Channel);
					}
					else
						chatClient.Send("Please provide an airport code.", Channel);
					break;
				// With a code, the static lookup is used; without one, both ends of the current
				// plan are looked up. With neither, nothing is sent.
				case "-charts":
					if (MessageArray.Count > 1)
					{
						string url2;
						if (!Airport.GetChartsLink(MessageArray[1], out url2))
							chatClient.Send("Charts for " + MessageArray[1].ToUpper() + " not found", Channel);
						else
							chatClient.Send("Charts for " + MessageArray[1].ToUpper() + ": " + url2, Channel);
					}
					else if (currentFlightplan != null)
					{
						string url1;
						string url2;
						if (!currentFlightplan.GetDeparture().GetChartsLink(out url1))
							url1 = "not found";
						if (!currentFlightplan.GetDestination().GetChartsLink(out url2))
							url2 = "not found";
						chatClient.Send(string.Format("Charts for {0}: {1} / {2}: {3}", currentFlightplan.GetDeparture().GetIcao(), url1, currentFlightplan.GetDestination().GetIcao(), url2), Channel);
					}
					break;
				// Uses the given code, or the plan's destination; with neither, nothing is sent.
				case "-metar":
					if (MessageArray.Count > 1)
						tmpIcao = MessageArray[1].ToUpper();
					else if (currentFlightplan != null)
						tmpIcao = currentFlightplan.GetDestination().GetIcao();
					else
						break;
					// The download runs synchronously on the calling thread. Any failure, such as
					// a network error or a missing raw_text node, produces the failure reply
					// instead.
					try
					{
						WebClient c = new WebClient();
						string data = c.DownloadString(System.Configuration.ConfigurationManager.AppSettings["MetarUrl"] + "?dataSource=metars&requestType=retrieve&format=xml&stationString=" + tmpIcao + "&hoursBeforeNow=1");
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(data);
						string metar = doc.SelectSingleNode("/response/data/METAR/raw_text").InnerText;
						chatClient.Send(metar, Channel);
					}
					catch
					{
						chatClient.Send("Failed to receive METAR for " + tmpIcao, Channel);
					}
					break;
				case "-about":
					chatClient.Send(VersionString + " by Rallerex // Go to bot.rallerex.example for more information", Channel);
					break;
			}

		}

		/// <summary>
		/// Reload and refresh are mod-only and request both the plan and the aircraft data.
		/// Live-data commands are answered here, and every other command falls back to
		/// ParseMessage. Without a sim link, every command gets "Not connected to sim".
		/// </summary>
		private void ParseMessageConnected(string Message, string User, string Channel)
		{
			if (!ConnectedMode)
				ParseMessage(Message, User, Channel);
			else if (simconnect != null)
			{
				if (IsMod(User) && (Message.ToLower() == "-reload" || Message.ToLower() == "-refresh"))
				{
					simconnect.RequestSystemState(DATA_REQUESTS.REFRESH_FLIGHTPLAN, "FlightPlan");
					simconnect.RequestDataOnSimObjectType(DATA_REQUESTS.REFRESH_AIRPLANE, DEFINITIONS.AirplaneData, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
					chatClient.Send("Manual SimConnect refresh triggered.", Channel);
				}
				else
				{
					// Unlike ParseMessage, the message is not lowercased; IsCommand already
					// admitted only exact lowercase tokens.
					switch (Message.Split(' ')[0])
					{
						case "-ac":
						case "-plane":
						case "-airplane":
						case "-aircraft":
							chatClient.Send("Current plane: " + lastAirplaneData.title, Channel);
							break;
						case "-f":
						case "-flight":
						case "-current":
						case "-remaining":
						case "-live":
						case "-eta":
						case "-update":
							if (currentFlightplan != null)
							{
								// Remaining distance is measured over the full plan from the GPS
								// next waypoint and the last aircraft position. ETE shows the hour
								// and minute parts, e.g. gpsete 5430 seconds gives "1h 30m".
								int dist = (int)Waypoint.GetRemainingDistance(currentFlightplan.GetFullPlan(), lastAirplaneData.gpsnextwp, new ISO_Classes.Coordinate((float)lastAirplaneData.latitude, (float)lastAirplaneData.longitude));
								string ete = string.Format("{0}h {1}m", TimeSpan.FromSeconds(lastAirplaneData.gpsete).Hours, TimeSpan.FromSeconds(lastAirplaneData.gpsete).Minutes);
								string message = string.Format("{0}, {1}NM remaining ({2})", currentFlightplan.ToString(), dist, ete);
								chatClient.Send(message, Channel);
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
								chatClient.Send(currentFlightplan.ToLongString(), Channel);
							else
								chatClient.Send("No flightplan set", Channel);
							break;
						default:
							ParseMessage(Message, User, Channel);
							break;
					}
				}
			}
			else
				chatClient.Send("Not connected to sim", Channel);
		}
		#endregion
		/// <summary>
		/// Exact, case-sensitive match on the first space-separated token. Only messages that pass
		/// here reach the parsers and update lastCommand.
		/// </summary>
		public bool IsCommand(string Message)
		{
			switch (Message.Split(' ')[0])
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
				case "-reload":
				case "-refresh":
					return true;
				default:
					return false;
			}
		}

		#endregion

		/// <summary>
		/// Attached to the tooltip's Popup event in the designer; it does nothing, so tooltips
		/// appear unchanged.
		/// </summary>
		private void tt_tooltip_Popup(object sender, PopupEventArgs e)
		{

		}
	
		/// <summary>
		/// Wired to the checkbox that the designer creates hidden and disabled; it performs no
		/// action.
		/// </summary>
		private void chkAutoconnect_CheckedChanged(object sender, EventArgs e)
		{
		}
	}
}
