// Stand-in for Microsoft.FlightSimulator.SimConnect, the managed library of the flight simulator,
// a host program that can't be had here. It plays the sim from a plain key=value state file named
// by the appSetting SimConnectState: the datum names of the data definitions, plus FlightPlan, the
// path of the .PLN file loaded in the sim. No setting or no file means no sim running. Only the
// members that BraleLia calls are here.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.FlightSimulator.SimConnect
{
    public enum SIMCONNECT_DATATYPE
    {
        INT32,
        FLOAT64,
        STRING64,
        STRING256
    }

    public enum SIMCONNECT_SIMOBJECT_TYPE
    {
        USER
    }

    public class SIMCONNECT_RECV
    {
    }

    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
    {
    }

    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        public uint dwException;
    }

    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
    {
        public uint uEventID;
    }

    public class SIMCONNECT_RECV_SYSTEM_STATE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public string szString;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public object[] dwData;
    }

    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_UNUSED = uint.MaxValue;

        public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
        public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
        public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
        public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);
        public delegate void RecvSystemStateEventHandler(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE data);
        public delegate void RecvEventEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT data);

        public event RecvOpenEventHandler OnRecvOpen;
        public event RecvQuitEventHandler OnRecvQuit;
        public event RecvExceptionEventHandler OnRecvException;
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;
        public event RecvSystemStateEventHandler OnRecvSystemState;
        public event RecvEventEventHandler OnRecvEvent;

        static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        readonly string stateFile;
        readonly IntPtr hWnd;
        readonly uint userEventWin32;
        readonly Queue<Action> replies = new Queue<Action>();
        readonly Dictionary<uint, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>> definitions = new Dictionary<uint, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>>();
        readonly Dictionary<uint, Type> structs = new Dictionary<uint, Type>();
        readonly Dictionary<string, uint> systemEvents = new Dictionary<string, uint>();
        readonly System.Threading.Timer poll;
        string title, flightPlan;
        int polls;
        volatile bool closed;

        /// <summary>
        /// szName, hEventHandle and ConfigIndex are ignored in this stub; the real SimConnect takes
        /// szName as the client's name and signals hEventHandle when messages wait.
        /// </summary>
        public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
        {
            stateFile = ConfigurationManager.AppSettings["SimConnectState"];
            if (stateFile == null || !File.Exists(stateFile))
                throw new COMException("No flight simulator is running.", unchecked((int)0x80004005));
            this.hWnd = hWnd;
            userEventWin32 = UserEventWin32;
            Dictionary<string, string> state = ReadState();
            state.TryGetValue("Title", out title);
            state.TryGetValue("FlightPlan", out flightPlan);
            Post(() => OnRecvOpen?.Invoke(this, new SIMCONNECT_RECV_OPEN()));
            poll = new System.Threading.Timer(Poll, null, 1000, Timeout.Infinite);
        }

        /// <summary>
        /// UnitsName, fEpsilon and DatumID are ignored here, so values come back exactly as written
        /// in the state file; the real library converts each datum to the units named and, with an
        /// epsilon, sends only changes larger than it.
        /// </summary>
        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
            uint id = Convert.ToUInt32(DefineID);
            if (!definitions.ContainsKey(id))
                definitions[id] = new List<KeyValuePair<string, SIMCONNECT_DATATYPE>>();
            definitions[id].Add(new KeyValuePair<string, SIMCONNECT_DATATYPE>(DatumName, DatumType));
        }

        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
            structs[Convert.ToUInt32(dwID)] = typeof(T);
        }

        public void SubscribeToSystemEvent(Enum EventID, string SystemEventName)
        {
            systemEvents[SystemEventName] = Convert.ToUInt32(EventID);
        }

        /// <summary>
        /// Answers with the value of the state file's key of that name; "" where it has none.
        /// </summary>
        public void RequestSystemState(Enum RequestID, string szState)
        {
            string value;
            ReadState().TryGetValue(szState, out value);
            SIMCONNECT_RECV_SYSTEM_STATE reply = new SIMCONNECT_RECV_SYSTEM_STATE { dwRequestID = Convert.ToUInt32(RequestID), szString = value ?? "" };
            Post(() => OnRecvSystemState?.Invoke(this, reply));
        }

        /// <summary>
        /// Lays out the state file's values in the order and types of the data definition, as the
        /// sim sends them, and marshals them into the struct registered for it.
        /// </summary>
        public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            uint id = Convert.ToUInt32(DefineID);
            Dictionary<string, string> state = ReadState();
            List<byte> bytes = new List<byte>();
            foreach (KeyValuePair<string, SIMCONNECT_DATATYPE> datum in definitions[id])
            {
                string value;
                state.TryGetValue(datum.Key, out value);
                value = value ?? "";
                double number = 0;
                if (datum.Value == SIMCONNECT_DATATYPE.INT32 || datum.Value == SIMCONNECT_DATATYPE.FLOAT64)
                    double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                switch (datum.Value)
                {
                    case SIMCONNECT_DATATYPE.INT32:
                        bytes.AddRange(BitConverter.GetBytes((int)number));
                        break;
                    case SIMCONNECT_DATATYPE.FLOAT64:
                        bytes.AddRange(BitConverter.GetBytes(number));
                        break;
                    default:
                        byte[] text = new byte[datum.Value == SIMCONNECT_DATATYPE.STRING64 ? 64 : 256];
                        byte[] encoded = Encoding.Default.GetBytes(value);
                        Array.Copy(encoded, text, Math.Min(encoded.Length, text.Length - 1));
                        bytes.AddRange(text);
                        break;
                }
            }
            IntPtr buffer = Marshal.AllocHGlobal(bytes.Count);
            object data;
            try
            {
                Marshal.Copy(bytes.ToArray(), 0, buffer, bytes.Count);
                data = Marshal.PtrToStructure(buffer, structs[id]);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE reply = new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE { dwRequestID = Convert.ToUInt32(RequestID), dwData = new[] { data } };
            Post(() => OnRecvSimobjectDataBytype?.Invoke(this, reply));
        }

        /// <summary>
        /// Raises the queued replies; the window calls it on the message that Post sends it.
        /// </summary>
        public void ReceiveMessage()
        {
            while (true)
            {
                Action reply;
                lock (replies)
                {
                    if (closed || replies.Count == 0)
                        return;
                    reply = replies.Dequeue();
                }
                reply();
            }
        }

        /// <summary>
        /// Only stops the poll timer and further posting here; the real Dispose closes the
        /// connection to the sim.
        /// </summary>
        public void Dispose()
        {
            closed = true;
            poll.Dispose();
        }

        Dictionary<string, string> ReadState()
        {
            Dictionary<string, string> state = new Dictionary<string, string>();
            try
            {
                foreach (string line in File.ReadAllLines(stateFile).Where(l => l.Contains("=") && !l.StartsWith("#")))
                    state[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            catch (IOException)
            {
            }
            return state;
        }

        /// <summary>
        /// Queues a reply and tells the window with its user message, as the sim does; Mono has no
        /// user32, so the message goes through Windows Forms itself.
        /// </summary>
        void Post(Action reply)
        {
            if (closed)
                return;
            lock (replies)
                replies.Enqueue(reply);
            Control window = Control.FromHandle(hWnd);
            if (window != null)
                window.BeginInvoke((MethodInvoker)delegate
                {
                    WndProc.Invoke(window, new object[] { Message.Create(hWnd, (int)userEventWin32, IntPtr.Zero, IntPtr.Zero) });
                });
        }

        /// <summary>
        /// Re-reads the state file about once a second and fires the subscribed system events; the
        /// file gone is the sim quitting.
        /// </summary>
        void Poll(object unused)
        {
            if (closed)
                return;
            if (!File.Exists(stateFile))
            {
                Post(() => OnRecvQuit?.Invoke(this, new SIMCONNECT_RECV()));
                return;
            }
            Dictionary<string, string> state = ReadState();
            string newTitle, newFlightPlan;
            state.TryGetValue("Title", out newTitle);
            state.TryGetValue("FlightPlan", out newFlightPlan);
            if (++polls % 4 == 0)
                Fire("4sec");
            if (newTitle != title)
                Fire("AircraftLoaded");
            if (newFlightPlan != flightPlan && string.IsNullOrEmpty(newFlightPlan))
                Fire("FlightPlanDeactivated");
            else if (newFlightPlan != flightPlan)
                Fire("FlightPlanActivated");
            title = newTitle;
            flightPlan = newFlightPlan;
            try
            {
                poll.Change(1000, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        void Fire(string systemEvent)
        {
            uint id;
            if (systemEvents.TryGetValue(systemEvent, out id))
                Post(() => OnRecvEvent?.Invoke(this, new SIMCONNECT_RECV_EVENT { uEventID = id }));
        }
    }
}
