/*
 * Loads runways.xml once into static state and answers airport lookups from it. GetAirportNode
 * finds an ICAO element by its id attribute, GetAirport turns such an element into an Airport with
 * its runways, and AirportToString formats one for display. The lookups by ICAO string go through
 * GetAirportNode, which calls Initialize first, so the document and node list are filled on first
 * use and then shared by every later call. If the file is missing, the process is stopped rather
 * than an error being returned.
 */
using BraleLia.FlightData;
using ISO_Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace BraleLia.FlightData
{
    static class XmlHandler
    {
        /// <summary>
        /// Null until Initialize loads the file; Initialize uses it as its already-loaded flag, so
        /// the file is read only once.
        /// </summary>
        static XmlDocument doc;
        static XmlNode firstNode;
        /// <summary>
        /// Every /data/ICAO element in document order; GetAirportNode jumps into it by index.
        /// </summary>
        static XmlNodeList allNodes;

        /// <summary>
        /// Returns the text at path under parentNode, or an empty string when nothing matches or
        /// the selection throws (for example on a null parent), so callers never get null.
        /// </summary>
        static string NodeInner(XmlNode parentNode, string path)
        {
            try
            {
                return parentNode.SelectSingleNode(path)?.InnerText ?? "";
            }
            catch
            {
                return "";
            }
        }

        public static void Initialize()
        {
            if (doc == null)
            {
                // FailFast ends the process at once, so the load below never runs against a
                // missing file.
                if (!File.Exists("runways.xml"))
                {
                    MessageBox.Show("Your runways.xml file is missing or BraleLia can not access it. Please use mkrunways.exe to create runways.xml and plance it in the same folder as BraleLia.exe\r\n\r\nThis is a fatal error. BraleLia will now crash and die in a horrible fire. Please don't be cruel; RTFM."
                        , "Fatal Error: runways.xml missing");
                    Environment.FailFast("BraleLia: runways.xml cannot be found, user didn't RTFM");
                }
                doc = new XmlDocument();
                doc.Load("runways.xml");

                allNodes = doc.SelectNodes("/data/ICAO");
                firstNode = allNodes[0];
            }
        }
        /// <summary>
        /// Contains no await, so the work runs synchronously and the returned task is already
        /// finished when the call returns.
        /// </summary>
        public static async System.Threading.Tasks.Task InitializeAsync()
        {
            Initialize(); // Call the synchronous initialization method
        }

        public static XmlNode GetAirportNode(string icao)
        {
            Initialize();
            // Returns before icao[0] is read, since indexing an empty string would throw.
            if (icao == "")
                return null;

            icao = icao.ToUpper();
            // Estimates a start index by spreading the list over 36 leading characters. For
            // example, with 36000 nodes and "KTEB", the step is 1000 and 'K' - '0' is 27, giving
            // 27000. Letters sit above the digits in character order, so the estimate can pass the
            // end and is clamped on the next line.
            int mid = (icao[0] - '0') * (allNodes.Count / 36);
            if (mid > allNodes.Count - 1) mid = allNodes.Count - 1;
            XmlNode target = allNodes[mid];
            int current = mid;

            // Backs off geometrically until the node's first character is below the wanted one.
            // For example, 27000 becomes 17999 and then 11998. The start only lands before every
            // id with that first character when the ids are sorted; a null node resets the start
            // to the first node.
            while (target.Attributes["id"].Value[0] >= icao[0])
            {
                current = (int)(current / 1.5) - 1;
                target = allNodes[current];
                if (target == null) { target = allNodes[0]; break; }
            }

            // Walks forward through sibling elements until the id matches exactly; running past
            // the last sibling leaves null, which is returned.
            while (target != null && target.Attributes["id"].Value != icao)
            {
                target = target.NextSibling;
            }
            if (target != null && target.Attributes["id"].Value == icao)
                return target;
            else
                return null;
        }

        /// <summary>
        /// Using an XmlNode, retrieve information about the node, or in this case, an airport
        /// </summary>
        /// <param name="ap">An IcaoNode derived from XmlDocument.SelectNodes</param>
        /// <returns>An Airport, or null if empty XmlNode</returns>
        public static Airport GetAirport(XmlNode ap)
        {
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
            if (ap != null)
            {
                string icao = ap.Attributes["id"].Value;
                string name = NodeInner(ap, "./ICAOName");
                string city = NodeInner(ap, "./City");
                string state = NodeInner(ap, "./State");
                string country = NodeInner(ap, "./Country");
                // NodeInner yields "" for a missing element, and float.Parse throws on an empty
                // string. A missing altitude, latitude or longitude therefore throws rather than
                // defaulting.
                float altitude = float.Parse(NodeInner(ap, "./Altitude"), provider);
                float latitude = float.Parse(NodeInner(ap, "./Latitude"), provider);
                float longitude = float.Parse(NodeInner(ap, "./Longitude"), provider);


                List<Runway> runways = new List<Runway>();
                foreach (XmlNode rnw in ap.SelectNodes("./Runway"))
                {
                    string pos = rnw.Attributes["id"].Value;
                    string def = NodeInner(rnw, "./Def");
                    int hdg = (int)float.Parse(NodeInner(rnw, "./Hdg"), provider);
                    int len = (int)float.Parse(NodeInner(rnw, "./Len"), provider);
                    runways.Add(new Runway(hdg, len, pos));
                }

                // Runway lengths are truncated to whole numbers before being stored, since they
                // were cast to int above.
                return new Airport(icao, name, new Coordinate(latitude, longitude), city, country, altitude, runways);
            }
            else return null;
        }

        public static Airport GetAirportByIcao(string icao)
        {
            // Throws on a null icao; an empty string passes through and comes back as null via
            // GetAirportNode and GetAirport.
            icao = icao.ToUpper();
            XmlNode ap = GetAirportNode(icao);
            return GetAirport(ap);
        }

        public static string AirportToString(XmlNode ap, bool longString = false)
        {
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
            if (ap != null)
            {
                string icao = ap.Attributes["id"].Value;
                string name = NodeInner(ap, "./ICAOName");
                string city = NodeInner(ap, "./City");
                string state;
                try
                {
                    state = NodeInner(ap, "./State");
                }
                catch
                {
                    state = "";
                }
                string country = NodeInner(ap, "./Country");
                float altitude = float.Parse(NodeInner(ap, "./Altitude"), provider);
                float latitude = float.Parse(NodeInner(ap, "./Latitude"), provider);
                float longitude = float.Parse(NodeInner(ap, "./Longitude"), provider);

                // For United States airports, the state is shown in the country position.
                if (country == "United States")
                    country = state;

                string shortString = "";
                // Leaves out the city when the name already contains it. An empty city always
                // counts as contained, so it is never printed.
                if (name.Contains(city))
                    shortString = string.Format("{0} ({1}, {2})", icao, name, country);
                else
                    shortString = string.Format("{0} ({1}, {2}, {3})", icao, name, city, country);

                if (!longString)
                    return shortString;
                else
                {
                    string runwayText = "Runways:";
                    List<string> runways = new List<string>();
                    List<string> runwayInfo = new List<string>();
                    foreach (XmlNode rnw in ap.SelectNodes("./Runway"))
                    {
                        string pos = rnw.Attributes["id"].Value;
                        string def = NodeInner(rnw, "./Def");
                        int hdg = (int)float.Parse(NodeInner(rnw, "./Hdg"), provider);
                        int len = (int)float.Parse(NodeInner(rnw, "./Len"), provider);
                        runways.Add(pos);
                        runwayInfo.Add(" (" + len + "ft " + def + ")");
                    }

                    if (runways.Count == 0) runwayText = "No runway information";

                    // Assumes the runway ends are listed with all first ends before their
                    // reciprocals, so only the first half is printed and each opposite end is
                    // derived by adding 18, past 36 counting on from 01. For example "04L" becomes
                    // "04L/22R" and "27" becomes "27/09".
                    int runwayCount = runways.Count / 2;
                    // Integer division drops the last entry when the count is odd.
                    for (int i = 0; i < runwayCount; i++)
                    {
                        string runway = runways[i];
                        string newRunway = " " + runway;
                        // A third character other than L, R or C prints the runway without a
                        // reciprocal end.
                        if (runway.Length > 2)
                            switch (runway[2])
                            {
                                case 'L':
                                    newRunway += "/" + ((int.Parse(runway.Substring(0, 2)) + 17) % 36 + 1).ToString("00") + "R";
                                    break;
                                case 'R':
                                    newRunway += "/" + ((int.Parse(runway.Substring(0, 2)) + 17) % 36 + 1).ToString("00") + "L";
                                    break;
                                case 'C':
                                    newRunway += "/" + ((int.Parse(runway.Substring(0, 2)) + 17) % 36 + 1).ToString("00") + "C";
                                    break;
                                default:
                                    break;
                            }
                        else
                            newRunway += "/" + ((int.Parse(runway.Substring(0, 2)) + 17) % 36 + 1).ToString("00");
                        runwayText = runwayText + newRunway + runwayInfo[i] + ",";
                        runwayText = runwayText.Remove(runwayText.Length - 1);
                    }

                    string altitudeText = "Altitude: " + altitude.ToString() + "ft";
                    string sep = " ++ ";
                    return shortString + sep + runwayText + sep + altitudeText;
                }
            }
            else
                return "Airport could not be found.";
        }
        public static string AirportToString(string icao, bool longString = false)
        {
            XmlNode ap = GetAirportNode(icao);
            return AirportToString(ap, longString);
        }

 
    }
}
