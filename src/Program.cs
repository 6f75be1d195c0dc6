using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BraleLia.Forms;

namespace BraleLia
{
    static class Program
    {
        /// <summary>
        /// The version shown in the title, the greeting and -about, from the assembly's version.
        /// </summary>
        public static readonly string Version = "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: BraleLia.exe CHANNEL TOKEN [--autoconnect] [--autoconnect-sim]");
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateForm(args));
        }

        /// <summary>
        /// MainForm where the SimConnect assembly loads, MainForm_NoSim where it cannot be loaded.
        /// </summary>
        internal static Form CreateForm(string[] args)
        {
            string status;
            try
            {
                status = "SimConnect loaded: " + Assembly.Load("Microsoft.FlightSimulator.SimConnect").FullName;
            }
            catch (Exception ex)
            {
                status = "SimConnect could not be loaded, starting without it: " + ex.Message;
                Console.WriteLine(status);
                return new MainForm_NoSim(status, args[0], args[1]);
            }
            Console.WriteLine(status);
            return CreateMainForm(status, args);
        }

        /// <summary>
        /// Kept apart so that MainForm, which needs SimConnect's types, is only touched where they load.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Form CreateMainForm(string status, string[] args)
        {
            return new MainForm(status, args[0], args[1], args.Contains("--autoconnect"), args.Contains("--autoconnect-sim"));
        }
    }
}
