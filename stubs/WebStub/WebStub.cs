// Stand-in for the METAR service and the chart site, which can't be had here: a small HTTP
// server on 127.0.0.1 for -metar and -charts. Usage: WebStub.exe PORT METARFILE RUNWAYSXML
//   METAR path (any other path): the raw METAR lines of the asked station from METARFILE, in the
//       service's XML form; none for an unknown station.
//   /airport/ICAO: the airport's page where ICAO is in RUNWAYSXML, else a redirect to /airports.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace WebStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            string[] metars = File.ReadAllLines(args[1]);
            string[] airports = XDocument.Load(args[2]).Root.Elements("ICAO").Select(e => (string)e.Attribute("id")).ToArray();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("WebStub listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string body;
                if (path.StartsWith("/airport/"))
                {
                    string icao = path.Substring("/airport/".Length).ToUpper();
                    if (!airports.Contains(icao))
                    {
                        context.Response.Redirect(new Uri(context.Request.Url, "/airports").ToString());
                        context.Response.Close();
                        continue;
                    }
                    body = "<html><body><h1>" + icao + " charts</h1></body></html>";
                }
                else if (path == "/airports")
                    body = "<html><body><h1>Airports</h1></body></html>";
                else
                {
                    string station = (context.Request.QueryString["stationString"] ?? "").ToUpper();
                    XElement[] found = metars.Where(m => m.StartsWith(station + " "))
                        .Select(m => new XElement("METAR", new XElement("raw_text", m), new XElement("station_id", station))).ToArray();
                    body = new XElement("response", new XElement("data", new XAttribute("num_results", found.Length), found)).ToString();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
