using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;
using ISO_Classes;


namespace BraleLia.FlightData
{
    /// <summary>
    /// A class to handle a flight plan made up of waypoints
    /// </summary>
    public class Flightplan
    {
        Airport Departure, Destination;
        List<Waypoint> Waypoints = new List<Waypoint>();
        int Distance = 0;

        public Flightplan(Airport departure, Airport destination, List<Waypoint> waypoints = null)
        {
            Departure = departure;
            Destination = destination;
            // With waypoints the distance follows departure, then each waypoint, then destination.
            // Without them it is the great-circle leg only. The cast truncates, so 3453.9 becomes
            // 3453.
            if (waypoints != null)
            {
                Waypoints = waypoints;
                List<Waypoint> waypointList = new List<Waypoint>();
                waypointList.Add(Departure);
                waypointList.AddRange(waypoints);
                waypointList.Add(Destination);
                Distance = (int)Waypoint.GetDistance(waypointList);
            }
            else
                Distance = (int)Departure.GetDistanceTo(Destination);

        }

        /// <summary>
        /// A short string of the flight plan in traditional format
        /// </summary>
        /// <returns>A string like "KTEB to EGLL, distance 3453NM"</returns>
        public override string ToString()
        {
            return String.Format("{0} to {1}, distance {2}NM",
                Departure.ToString(), Destination.ToString(), Distance);
        }

        /// <summary>
        /// A long string of the flightplan, including waypoints
        /// </summary>
        /// <returns>A string in the format of "KTEB to EGLL, distance 3453NM, via waypoint1 waypoint2 waypoint3 ..."</returns>
        public string ToLongString()
        {
            if (Waypoints.Count > 0)
            {
                string wayPointString = "";
                foreach (Waypoint waypoint in Waypoints)
                    wayPointString += " " + waypoint.GetName();

                return String.Format("{0} to {1}, distance {2}NM, via {3}",
                    Departure.ToString(), Destination.ToString(), Distance, wayPointString);
            }
            else
                return this.ToString();
        }

        /// <summary>
        /// A short result, just departure to destination by ICAO code
        /// </summary>
        /// <returns>A string, like "KTEB to EGLL"</returns>
        public string ToShortString()
        {
            return String.Format("{0} to {1}", Departure.GetIcao(), Destination.GetIcao());
        }

        /// <summary>
        /// Get the Departure airport
        /// </summary>
        /// <returns>The Departure Airport object</returns>
        public Airport GetDeparture() { return Departure; }

        /// <summary>
        /// Get the Destination airport
        /// </summary>
        /// <returns>The Destination Airport object</returns>
        public Airport GetDestination() { return Destination; }
    }

    public class FlightplanXml
    {
        Airport Departure, Destination;
        XmlNode DepXml, DestXml;

        /// <summary>
        /// Creates a basic flightplan by airports, with or without waypoints to the destination; all by ICAO codes
        /// </summary>
        /// <param name="departure">The departure airport ICAO</param>
        /// <param name="destination">The destination airport ICAO</param>
        /// <param name="waypoints">Additional waypoints from the departure airport to the destination</param>
        public FlightplanXml(string departure, string destination, List<Waypoint> waypoints = null)
            : this(XmlHandler.GetAirportNode(departure), XmlHandler.GetAirportNode(destination), waypoints)
        {

        }

        int Distance = 0;
        List<Waypoint> Waypoints = new List<Waypoint>();
        public FlightplanXml(string szString)
        {
            XmlDocument flightplanFS = new XmlDocument();
            flightplanFS.Load(szString);
            List<Waypoint> wpList = new List<Waypoint>();
            string icaoFrom = flightplanFS.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DepartureID").InnerText;
            string icaoTo = flightplanFS.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DestinationID").InnerText;
            string posFrom = flightplanFS.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DepartureLLA").InnerText;
            string posTo = flightplanFS.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DestinationLLA").InnerText;


            double latitude, longitude;
            Waypoint.WorldposToLatLon(posFrom, out latitude, out longitude);
            Coordinate dcoord = new Coordinate((float)latitude, (float)longitude);
            Waypoint.WorldposToLatLon(posTo, out latitude, out longitude);
            Coordinate acoord = new Coordinate((float)latitude, (float)longitude);

            Departure = Airport.FindFromIcao(icaoFrom);
            Destination = Airport.FindFromIcao(icaoTo);

            DepXml = XmlHandler.GetAirportNode(icaoFrom);
            DestXml = XmlHandler.GetAirportNode(icaoTo);

            // Altitude is the third comma field of the LLA string and is parsed with en-US rules
            // so the decimal point reads the same on any machine culture.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
            // An airport missing from runways.xml is built from the plan file's own name and
            // position so the plan can still load.
            if (Departure == null)
            {
                string name = flightplanFS.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DepartureName").InnerText;
                Departure = new Airport(
                    icaoFrom,
                    name,
                    dcoord,
                    double.Parse(posFrom.Split(',')[2], provider));
            }
            else
                Departure.SetLatLong(dcoord);

            if (Destination == null)
            {
                

                string name = flightplanFS.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/DestinationName").InnerText;

                Destination = new Airport(icaoTo, name, acoord, double.Parse(posTo.Split(',')[2], provider));
            }
            else
                Destination.SetLatLong(acoord);

            foreach (XmlNode FSWaypoint in flightplanFS.SelectNodes("/SimBase.Document/FlightPlan.FlightPlan/ATCWaypoint"))
            {
                string icao;
                // User waypoints have no ICAO ident node, so they get an empty ICAO and only the
                // id attribute as their name.
                if (FSWaypoint.SelectSingleNode("ATCWaypointType").InnerText == "User")
                    icao = "";
                else
                    icao = FSWaypoint.SelectSingleNode("ICAO/ICAOIdent").InnerText;

                string name = FSWaypoint.Attributes["id"].InnerText;
                Waypoint.WorldposToLatLon(FSWaypoint.SelectSingleNode("WorldPosition").InnerText, out latitude, out longitude);
                Coordinate wpcoord = new Coordinate((float)latitude, (float)longitude);

                wpList.Add(new Waypoint(icao, name, wpcoord));
            }

            // Distance is summed over every parsed ATCWaypoint, airports included, before the list
            // is trimmed.
            Distance = (int)Waypoint.GetDistance(wpList);

            // The parsed ATCWaypoint list includes the departure and destination entries, so only
            // the middle ones are kept as waypoints. A plan with 2 or fewer entries has no
            // intermediate waypoints and leaves Waypoints null, which GetFullPlan and ToLongString
            // check for.
            if (wpList.Count > 2)
            {
                Waypoints = wpList;
                Waypoints.RemoveAt(0);
                // Waypoints is the same list as wpList, so after the first RemoveAt its Count is
                // already one less; this index is therefore the last element, the destination.
                Waypoints.RemoveAt(wpList.Count - 1);
            }
            else
                Waypoints = null;
        }

        /// <summary>
        /// Creates a basic flightplan by airports, with or without waypoints to the destination; all by XmlNodes retrieved from a XmlHandler derivative class
        /// </summary>
        /// <param name="departure">The XmlNode of the departure airport</param>
        /// <param name="destination">The XmlNode of the destination airport</param>
        /// <param name="waypoints">Additional waypoints from the departure airport to the destination</param>
        public FlightplanXml(XmlNode departure, XmlNode destination, List<Waypoint> waypoints = null)
        {
            // Either lookup returning null means the ICAO is not in runways.xml; each case throws
            // with its own message.
            if (departure == null && destination == null)
                throw new Exception("Both airports are unknown.");
            else if (departure == null)
                throw new Exception("Departure airport is unknown.");
            else if (destination == null)
                throw new Exception("Destination airport is unknown.");
            DepXml = departure;
            DestXml = destination;

            Departure = XmlHandler.GetAirport(DepXml);
            Destination = XmlHandler.GetAirport(DestXml);

            // Unlike Flightplan, the distance is rounded before the cast, so 3453.6 gives 3454.
            if (waypoints == null)
                Distance = (int)Math.Round(Departure.GetDistanceTo(Destination), 0);
            else
            {
                Waypoints = waypoints;
                List<Waypoint> waypointList = new List<Waypoint>();
                waypointList.Add(Departure);
                waypointList.AddRange(waypoints);
                waypointList.Add(Destination);
                Distance = (int)Math.Round(Waypoint.GetDistance(waypointList), 0);
            }
        }

        /// <summary>
        /// A short string of the flight plan in traditional format
        /// </summary>
        /// <returns>A string like "KTEB to EGLL, 3453NM"</returns>
        public override string ToString()
        {
            string dep = XmlHandler.AirportToString(DepXml);
            string dest = XmlHandler.AirportToString(DestXml);
            return String.Format("{0} to {1}, {2}NM", dep, dest, Distance);
        }

        /// <summary>
        /// A short result, just departure to destination by ICAO code
        /// </summary>
        /// <returns>A string, like "KTEB to EGLL"</returns>
        public string ToShortString()
        {
            return String.Format("{0} to {1}", Departure.GetIcao(), Destination.GetIcao());
        }

        /// <summary>
        /// A long string of the flightplan, including waypoints
        /// </summary>
        /// <returns>A string in the format of "KTEB to EGLL, distance 3453NM, via waypoint1 waypoint2 waypoint3 ..."</returns>
        public string ToLongString()
        {
            if (Waypoints != null && Waypoints.Count > 0)
            {
                string wayPointString = "";
                foreach (Waypoint waypoint in Waypoints)
                    wayPointString += " " + waypoint.GetName();

                // ToString already supplies a leading "dep to dest, NNNNM", and each waypoint name
                // carries a leading space.
                return String.Format("{0} via {1}",
                    this.ToString(), wayPointString);
            }
            else
                return this.ToString();
        }

        /// <summary>
        /// Get the Departure airport
        /// </summary>
        /// <returns>The Departure Airport object</returns>
        public Airport GetDeparture() { return Departure; }

        /// <summary>
        /// Get the Destination airport
        /// </summary>
        /// <returns>The Destination Airport object</returns>
        public Airport GetDestination() { return Destination; }

        /// <summary>
        /// Get the full plan complete with waypoints
        /// </summary>
        /// <returns>The full plan complete with waypoints</returns>
        public List<Waypoint> GetFullPlan()
        {
            // Returns a new list each call; departure and destination are always the first and
            // last entries, even when there are no waypoints.
            List<Waypoint> returnList = new List<Waypoint>();
            returnList.Add(Departure);
            if (Waypoints != null)
                returnList.AddRange(Waypoints);
            returnList.Add(Destination);
            return returnList;
        }

        /// <summary>
        /// To get the Departure XmlNode
        /// </summary>
        /// <returns>the Departure XmlNode</returns>
        public XmlNode GetDepartureNode() { return DepXml; }

        /// <summary>
        /// To get the Destination XmlNode
        /// </summary>
        /// <returns>the Destination XmlNode</returns>
        public XmlNode GetDestinationNode() { return DestXml; }
    }

    /// <summary>
    /// A basic Waypoints class
    /// </summary>
    /// <remarks>
    /// Needs ICAO, Name, and WorldPosition at minimum
    /// </remarks>
    public class Waypoint
    {
        public string Name;
        public string Icao;
        public Coordinate Coordinates;

        public Waypoint(string icao, string name, Coordinate coordinates)
        {
            Icao = icao;
            Name = name;
            Coordinates = coordinates;
        }

        public string GetName()
        {
            return Name;
        }

        public string GetIcao()
        {
            return Icao;
        }

        public Coordinate GetCoordinates()
        {
            return Coordinates;
        }

        /// <summary>
        /// gets the distance to a waypoint class
        /// </summary>
        /// <param name="waypoint">The Waypoint to calc distance to</param>
        /// <returns>The distance in Nacitcal Miles</returns>
        public double GetDistanceTo(Waypoint waypoint)
        {
            return WpTools.GetDistance(this, waypoint);
        }

        /// <summary>
        /// gets the distance between two waypoints
        /// </summary>
        /// <param name="wp1">The first Waypoint</param>
        /// <param name="wp2">The second Waypoint</param>
        /// <returns>The distance in Nacitcal Miles</returns>
        static public double GetDistance(Waypoint wp1, Waypoint wp2)
        {
            return wp1.Coordinates.DistanceNM(wp2.Coordinates);
        }

        /// <summary>
        /// gets the distance of a waypoint sequence
        /// </summary>
        /// <param name="waypoints">the waypoint array</param>
        /// <returns>The distance in Nacitcal Miles</returns>
        static public double GetDistance(List<Waypoint> waypoints)
        {
            double returnValue = 0;
            // Sums the leg lengths between consecutive points. An empty or single-entry list gives
            // 0.
            for (int i = 0; i < waypoints.Count - 1; i++)
                returnValue += waypoints[i].Coordinates.DistanceNM(waypoints[i + 1].Coordinates);

            return returnValue;
        }

        /// <summary> 
        /// gets the remaining distance of a waypoint sequence from the current waypoint
        /// </summary>
        /// <param name="waypoints">the waypoint array</param>
        /// <param name="currentWp">the name of the current waypoint (we need this to find out our position in the list)</param>
        /// <param name="planecoord">the current plane coordinates</param>
        static public double GetRemainingDistance(List<Waypoint> waypoints, string currentWp, Coordinate planecoord)
        {
            double returnValue = 0;
            int i = 0;
            // Matches the current waypoint by ICAO or by name, so a user waypoint with an empty
            // ICAO can still be found by its name.
            while (i < waypoints.Count && waypoints[i].Icao != currentWp && waypoints[i].Name != currentWp)
                i++;

            // If the current waypoint is not found, i equals Count, both steps are skipped, and 0
            // is returned.
            if (i < waypoints.Count)
                returnValue += planecoord.DistanceNM(waypoints[i].Coordinates);
            // From the current waypoint, adds each remaining leg up to the final entry.
            for (; i < waypoints.Count - 1; i++)
                returnValue += waypoints[i].Coordinates.DistanceNM(waypoints[i + 1].Coordinates);

            return returnValue;
        }

        /// <summary>
        ///  a function to bring those f**ced up coordinates into a proper world coordinate, used for the parseXML funciton
        /// </summary>
        /// <param name="worldposition">The worldlatlon worldposition string</param>
        /// <returns>a proper world coordinate</returns>
        static public string CleanupCoordsForParse(string worldposition)
        {
            string lat = worldposition.Split(',')[0];
            string lon = worldposition.Split(',')[1];

            //convert lat
            string[] latparts = lat.Replace("N", "+").Replace("S", "-").Replace("°", "").Replace("'", "").Replace("\"", "").Split(' ');
            // Pads each part to a fixed width so the concatenated result has a fixed layout:
            // degrees with sign to 3 characters (for example "+6" becomes "+06"), minutes to 2
            // characters, and seconds to 2 integer digits.
            if (latparts[0].Length < 3)//e.g. 60
                latparts[0] = latparts[0].Insert(1, "0");
            if (latparts[1].Length < 2)//e.g. 1
                latparts[1] = latparts[1].Insert(0, "0");
            if (latparts[2].Length < 5 && latparts[2].Split('.')[0].Length < 2)//e.g. 4.89
                latparts[2] = latparts[2].Insert(0, "0");
            if (latparts[2].Split('.')[0].Length < 2)//e.g. 4.9
                latparts[2] = latparts[2].Insert(0, "0");

            lat = latparts[0] + latparts[1] + latparts[2] + "00";

            //convert lon
            string[] lonparts = lon.Replace("E", "+").Replace("W", "-").Replace("°", "").Replace("'", "").Replace("\"", "").Split(' ');
            // Longitude degrees with sign are padded to 4 characters: "+1" becomes "+001" and
            // "+45" becomes "+045".
            if (lonparts[0].Length < 3)//e.g. 1
                lonparts[0] = lonparts[0].Insert(1, "00");
            else if (lonparts[0].Length < 4)//e.g. 45
                lonparts[0] = lonparts[0].Insert(1, "0");
            if (lonparts[1].Length < 2)//e.g. 1
                lonparts[1] = lonparts[1].Insert(0, "0");
            if (lonparts[2].Length < 5 && lonparts[2].Split('.')[0].Length < 2)//e.g. 4.89
                lonparts[2] = lonparts[2].Insert(0, "0");
            if (lonparts[2].Split('.')[0].Length < 2)//e.g. 4.9
                lonparts[2] = lonparts[2].Insert(0, "0");

            lon = lonparts[0] + lonparts[1] + lonparts[2] + "00";

            // The result is signed latitude then signed longitude with no separator, each with
            // "00" appended, ending in "/".
            return lat + lon + "/";
        }

        static public bool WorldposToLatLon(string worldpos, out double lat, out double lon)
        {
            lat = lon = 0;
            try
            {
                // Removes the degree, minute and second marks and the N/E letters, then turns S/W
                // into a minus sign so southern and western values come out negative.
                Regex patternHemi = new Regex(@"[°""'NE]");
                Regex patternPos = new Regex(@"[SW]");
                string newFormat = patternHemi.Replace(worldpos, "");
                newFormat = patternPos.Replace(newFormat, "-");
                string[] latlon = newFormat.Split(',');

                for (int i = 0; i <= 1; i++)
                {
                    string[] geo = latlon[i].Split(' ');
                    Int32 dd;// degree lat/lon

                    dd = Int32.Parse(geo[0]);
                    float mm = float.Parse(geo[1], System.Globalization.CultureInfo.InvariantCulture);
                    double ss = Double.Parse(geo[2], System.Globalization.CultureInfo.InvariantCulture);

                    double geoPos_d = 0;
                    // On a negative value the minutes and seconds are subtracted, so that for
                    // example -33 30 0 gives -33.5 rather than -32.5.
                    if (!geo[0].StartsWith("-"))
                    {
                        // Example: 40 30 36 gives 40 + 0.5 + 0.01 = 40.51 degrees.
                        geoPos_d = dd + (mm / 60.0f) + (ss / 3600);
                    }
                    else
                    {
                        geoPos_d = dd - (mm / 60.0f) - (ss / 3600);
                    }

                    if (i == 0)
                        lat = geoPos_d;
                    else
                        lon = geoPos_d;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Airport class, inherits from Waypoint class
    /// </summary>
    /// <remarks>
    /// Created from a Waypoint class. Required Icao, Name, Coordinates, and Runways
    /// </remarks>
    public class Airport : Waypoint
    {
        double Altitude = 0;
        string City = "";
        string Country = "";
        List<Runway> Runways = new List<Runway>();

        public Airport(string icao, string name, Coordinate coordinates)
            : base(icao, name, coordinates)
        {
            Icao = icao;
            Name = name;
            Coordinates = coordinates;
        }

        public Airport(string icao, string name, Coordinate coordinates, string city, string country, double altitude = 0, List<Runway> runways = null)
            : this(icao, name, coordinates, altitude)
        {
            City = city;
            Country = country;
            if (runways != null)
                Runways = runways;
        }

        public Airport(string icao, string name, Coordinate coordinates, double altitude)
            : base(icao, name, coordinates)
        {
            Altitude = altitude;
        }
        public Airport(string icao, string name, Coordinate coordinates, double altitude, List<Runway> runways)
            : this(icao, name, coordinates, altitude)
        {
            Runways = runways;
        }

        /// <summary>
        /// adds a single runway to the runway collection
        /// </summary>
        /// <param name="runway">Runway object</param>
        public void AddRunway(Runway runway)
        {
            Runways.Add(runway);
        }

        /// <summary>
        /// Returns all runways
        /// </summary>
        /// <returns>a list of runways</returns>
        public List<Runway> GetRunways() { return Runways; }

        /// <summary>
        /// Returns a list of runways by a heading
        /// </summary>
        /// <param name="heading">integer 0-359 heading</param>
        /// <param name="runways">A list of runways by reference</param>
        /// <param name="variation">integer +- heading range</param>
        /// <returns>Number of runways available based on heading and variation</returns>
        public int GetRunways(int heading, out List<Runway> runways, int variation = 0, bool includeWater = false)
        {
            int count = 0;
            runways = new List<Runway>();
            foreach (Runway runway in Runways)
            {
                // Water runways are skipped unless includeWater is set. A runway is counted once
                // if either of its ends falls within heading plus or minus variation.
                if (runway.IsWater() && !includeWater)
                    continue;
                else if (runway.GetHeading() >= heading - variation && runway.GetHeading() <= heading + variation)
                {
                    runways.Add(runway);
                    count++;
                }
                else if (runway.GetInverseHeading() >= heading - variation && runway.GetInverseHeading() <= heading + variation)
                {
                    runways.Add(runway);
                    count++;
                }
            }


            return count;
        }

        /// <summary>
        /// Returns the altitude in feet
        /// </summary>
        /// <returns>Double altitude in feet</returns>
        public double GetAltitude() { return Altitude; }

        public string GetCity()
        {
            return City;
        }

        public string GetCountry()
        {
            return Country;
        }

        public override string ToString()
        {
            // The city and country form is preferred, then the name, then the bare ICAO.
            if (City != "" && Country != "")
                return Icao + " (" + City + ", " + Country + ")";
            else
            if (Name != "")
                return Icao + " (" + Name + ")";
            else
                return Icao;
        }

        public static Airport FindFromIcao(string icao)
        {
            return XmlHandler.GetAirportByIcao(icao);
        }

        /// <summary>
        /// Sets the coordinates of the airport
        /// </summary>
        /// <param name="position">lat and lon coordinates</param>
        public void SetLatLong(Coordinate position)
        {
            Coordinates = position;
        }

        public bool GetChartsLink(out string link)
        {
            return Airport.GetChartsLink(Icao, out link);
        }

        /// <summary>
        /// Requests the chart page and uses the final URI after any redirects. A redirect to the
        /// /airports path counts as not found, and any web error returns false with an empty link.
        /// </summary>
        public static bool GetChartsLink(string icao, out string link)
        {
            link = "";
            try
            {
                WebRequest request = WebRequest.Create
                (System.Configuration.ConfigurationManager.AppSettings["ChartsUrl"] + "/airport/" + icao);
                // The response is closed, or its connection stays taken and later requests wait.
                using (WebResponse response = request.GetResponse())
                {
                    if (response.ResponseUri.AbsolutePath.ToString() == "/airports")
                        return false;
                    link = response.ResponseUri.ToString();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    public class Runway
    {
        int Heading;
        double Length;
        string Pos = "";
        bool isWater = false;

        public Runway(int heading, double length)
        {
            Heading = heading;
            Length = length;
        }

        public Runway(int heading, double length, string pos)
            : this(heading, length)
        {
            Pos = pos;
        }

        public int GetHeading() { return Heading; }
        /// <summary>
        /// Gives the heading of the opposite end, always in the range 0 to 359; for example 270
        /// gives 90 and 90 gives 270.
        /// </summary>
        public int GetInverseHeading() { return (Heading + 180 >= 360 ? Heading - 180 : Heading + 180); }
        internal bool IsWater() { return isWater; }
    }


    public static class WpTools
    {
        static public double GetDistance(Waypoint wp1, Waypoint wp2)
        {
            return wp1.Coordinates.DistanceNM(wp2.Coordinates);
        }

        static public double GetDistance(List<Waypoint> waypoints)
        {
            double returnValue = 0;
            for (int i = 0; i < waypoints.Count - 1; i++)
                returnValue += waypoints[i].Coordinates.DistanceNM(waypoints[i + 1].Coordinates);

            return returnValue;
        }

        /// <summary>
        /// Get remaining distance from the plane to the current waypoint and on along the rest of the sequence
        /// </summary>
        static public double GetRemainingDistance(List<Waypoint> waypoints, string currentWp, Coordinate planecoord)
        {
            double returnValue = 0;
            int i = 0;
            // Unlike Waypoint.GetRemainingDistance, this matches by Name only.
            while (i < waypoints.Count && waypoints[i].Name != currentWp)
                i++;

            if (i < waypoints.Count)
                returnValue += planecoord.DistanceNM(waypoints[i].Coordinates);
            for (; i < waypoints.Count - 1; i++)
                returnValue += waypoints[i].Coordinates.DistanceNM(waypoints[i + 1].Coordinates);

            return returnValue;
        }

        /// <summary>
        ///  a function to bring those f**ced up coordinates into a proper world coordinate
        /// </summary>
        /// <param name="worldposition">The MSFS worldlat lon usually XML only</param>
        /// <returns>a correct world coordinate</returns>
        static public string CleanupCoordsForParse(string worldposition)
        {
            string lat = worldposition.Split(',')[0];
            string lon = worldposition.Split(',')[1];

            //convert lat
            string[] latparts = lat.Replace("N", "+").Replace("S", "-").Replace("°", "").Replace("'", "").Replace("\"", "").Split(' ');
            if (latparts[0].Length < 3)//e.g. 60
                latparts[0] = latparts[0].Insert(1, "0");
            if (latparts[1].Length < 2)//e.g. 1
                latparts[1] = latparts[1].Insert(0, "0");
            if (latparts[2].Length < 5 && latparts[2].Split('.')[0].Length < 2)//e.g. 4.89
                latparts[2] = latparts[2].Insert(0, "0");

            // Unlike the Waypoint version, there is no padding of seconds that have a single
            // integer digit.
            lat = latparts[0] + latparts[1] + latparts[2] + "00";

            //convert lon
            string[] lonparts = lon.Replace("E", "+").Replace("W", "-").Replace("°", "").Replace("'", "").Replace("\"", "").Split(' ');
            if (lonparts[0].Length < 3)//e.g. 1
                lonparts[0] = lonparts[0].Insert(1, "00");
            else if (lonparts[0].Length < 4)//e.g. 45
                lonparts[0] = lonparts[0].Insert(1, "0");
            if (lonparts[1].Length < 2)//e.g. 1
                lonparts[1] = lonparts[1].Insert(0, "0");
            if (lonparts[2].Length < 5 && lonparts[2].Split('.')[0].Length < 2)//e.g. 4.89
                lonparts[2] = lonparts[2].Insert(0, "0");

            lon = lonparts[0] + lonparts[1] + lonparts[2] + "00";

            return lat + lon + "/";
        }
    }
}
