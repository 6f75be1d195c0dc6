/*
 * Calls the lookup and parsing helpers directly, with no form or chat connection: XmlHandler's
 * airport search and description, FlightplanXml reading sample .pln files, and Waypoint's distance
 * and position parsing on hand-built coordinates.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using BraleLia.FlightData;
using ISO_Classes;
using Xunit;

namespace BraleLia.Tests
{
    /// <summary>
    /// The airport lookups and plan rules that the chat and sim jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void GetAirportNodeFindsEachIdAndOnlyThose()
        {
            // The search ignores case and returns the node whose id is the upper-case code; near
            // misses such as KBOX and the empty string give null.
            foreach (string icao in new[] { "EDDF", "KBOS", "kjfk", "KTEB" })
                Assert.Equal(icao.ToUpper(), XmlHandler.GetAirportNode(icao).Attributes["id"].Value);
            foreach (string icao in new[] { "ZZZZ", "AAAA", "KBOX", "" })
                Assert.Null(XmlHandler.GetAirportNode(icao));
        }

        [Fact]
        public void AirportToStringPairsEachRunwayWithItsReciprocal()
        {
            // Each runway is written with its reciprocal as 07C/25C, followed by its length in
            // feet and its surface, then the airport's altitude in feet.
            Assert.Equal("EDDF (Frankfurt Main, Germany) ++ Runways: 07C/25C (13123ft CONCRETE) 07L/25R (9240ft CONCRETE) 07R/25L (13123ft CONCRETE) 18/36 (13123ft ASPHALT) ++ Altitude: 364ft",
                XmlHandler.AirportToString("EDDF", true));
        }

        [Fact]
        public void FlightplanXmlReadsThePlanFile()
        {
            string sample = File.ReadAllText("sim/KBOS-KJFK.pln");
            FlightplanXml plan = new FlightplanXml("sim/KBOS-KJFK.pln");
            // The long form lists the enroute waypoints after "via", and the full plan puts the
            // departure and destination around them.
            Assert.EndsWith(", 175NM via  PVD MERIT", plan.ToLongString());
            Assert.Equal(new[] { "KBOS", "PVD", "MERIT", "KJFK" }, plan.GetFullPlan().ConvertAll(w => w.GetIcao()));

            // Removing both ATCWaypoint elements leaves a direct plan: the long and short strings
            // match, the distance drops from 175NM to 162NM, and the full plan holds two entries.
            File.WriteAllText("direct.pln", Regex.Replace(sample, "<ATCWaypoint id=\"(PVD|MERIT)\">.*?</ATCWaypoint>", "", RegexOptions.Singleline));
            plan = new FlightplanXml("direct.pln");
            Assert.Equal(plan.ToString(), plan.ToLongString());
            Assert.EndsWith(", 162NM", plan.ToString());
            Assert.Equal(2, plan.GetFullPlan().Count);

            // With a destination code the airport data lacks, the name and altitude come from the
            // plan file itself, without the city and country part.
            File.WriteAllText("unknown.pln", sample.Replace("KJFK", "KXYZ"));
            plan = new FlightplanXml("unknown.pln");
            Assert.Equal("KXYZ (John F Kennedy Intl)", plan.GetDestination().ToString());
            Assert.Equal(13, plan.GetDestination().GetAltitude());
            Assert.Equal("KBOS to KXYZ", plan.ToShortString());
        }

        [Fact]
        public void RemainingDistanceStartsAtTheNextWaypoint()
        {
            List<Waypoint> plan = new List<Waypoint>
            {
                new Waypoint("AAA", "Start", new Coordinate(0, 0)),
                new Waypoint("", "USR1", new Coordinate(0, 1)),
                new Waypoint("BBB", "End", new Coordinate(0, 2))
            };
            Coordinate plane = new Coordinate(1, 1);
            // From the plane, the path runs to USR1 and then on to BBB, two legs about one degree
            // each, adding up to 120.08NM.
            Assert.Equal(120.08, Waypoint.GetRemainingDistance(plan, "USR1", plane), 2);
            // Naming BBB as the next waypoint skips USR1, leaving only the diagonal of about the
            // square root of two degrees, 84.91NM; an unknown name gives 0.
            Assert.Equal(84.91, Waypoint.GetRemainingDistance(plan, "BBB", plane), 2);
            Assert.Equal(0, Waypoint.GetRemainingDistance(plan, "CCC", plane));
        }

        [Fact]
        public void WorldposToLatLonGivesSouthAndWestAsNegative()
        {
            double latitude, longitude;
            // Degrees, minutes and seconds combine as 33 + 56/60 + 24/3600 = 33.94 and 118 + 24/60
            // + 36/3600 = 118.41, with S and W making them negative.
            Assert.True(Waypoint.WorldposToLatLon("S33° 56' 24.00\",W118° 24' 36.00\",+000125.00", out latitude, out longitude));
            Assert.Equal(-33.94, latitude, 4);
            Assert.Equal(-118.41, longitude, 4);
            Assert.True(Waypoint.WorldposToLatLon("N0° 30' 0.00\",E0° 30' 0.00\",+000000.00", out latitude, out longitude));
            Assert.Equal(0.5, latitude, 6);
            // Here the degrees are zero, so the minus sign has to come from the hemisphere letter:
            // -0.5 would be lost if only the degrees were negated.
            Assert.True(Waypoint.WorldposToLatLon("S0° 30' 0.00\",W0° 30' 0.00\",+000000.00", out latitude, out longitude));
            Assert.Equal(-0.5, longitude, 6);
        }
    }
}
