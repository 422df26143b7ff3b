// Stands in for the author's trip web service (Service1): answers the SOAP 1.1 calls of the app's service reference
// at the address of src/ServiceReferences.ClientConfig, keeps real-time legs per email address and mails into an outbox folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace TripService
{
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace Contracts = "http://schemas.datacontract.org/2004/07/WPService";
        private static readonly Dictionary<string, List<XElement>> legsByAddress = new Dictionary<string, List<XElement>>();
        private static string outbox;

        public static void Main(string[] args)
        {
            outbox = Path.GetFullPath(args.Length > 0 ? args[0] : "outbox");
            Directory.CreateDirectory(outbox);
            XDocument config = XDocument.Load(typeof(Program).Assembly.GetManifestResourceStream("ServiceReferences.ClientConfig"));
            var address = new Uri((string)config.Descendants("endpoint").First().Attribute("address"));
            var listener = new HttpListener();
            listener.Prefixes.Add(address.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Console.WriteLine("trip service at " + address + ", mail to " + outbox);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement call = XDocument.Load(context.Request.InputStream).Descendants(Soap + "Body").Elements().First();
                object result = Answer(call.Name.LocalName, name => call.Elements().FirstOrDefault(e => e.Name.LocalName == name));
                var response = new XElement(Tempuri + call.Name.LocalName + "Response",
                    result == null ? null : new XElement(Tempuri + call.Name.LocalName + "Result",
                        new XAttribute(XNamespace.Xmlns + "a", Contracts), result));
                byte[] body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", response))).ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        // one operation of the service: its result (null for none)
        private static object Answer(string operation, Func<string, XElement> arg)
        {
            switch (operation)
            {
                case "SimpleTest":
                    Console.WriteLine("SimpleTest " + arg("s").Value);
                    return "alive";
                case "ReceiveTripDatas":
                case "ReceiveTripData":
                    List<XElement> legs = operation == "ReceiveTripData" ? new List<XElement> { arg("leg") } : arg("legs").Elements().ToList();
                    foreach (XElement leg in legs)
                    {
                        string address = Field(leg, "emailaddress");
                        if (!legsByAddress.ContainsKey(address)) legsByAddress[address] = new List<XElement>();
                        legsByAddress[address].Add(leg);
                        Console.WriteLine(operation + " leg " + Field(leg, "legnum") + " of " + address + " at " + Field(leg, "latitude") + "," + Field(leg, "longitude"));
                    }
                    var kept = legs.Select(leg => new XElement(Contracts + "RTReturn", new XElement(Contracts + "legnum", Field(leg, "legnum"))));
                    return operation == "ReceiveTripData" ? (object)kept.Single().Elements() : kept;
                case "DeleteRTRecs":
                    legsByAddress.Remove(arg("emailaddress").Value);
                    Console.WriteLine("DeleteRTRecs " + arg("emailaddress").Value);
                    return null;
                case "SendEmail":
                    Mail(arg("from").Value, arg("to").Value, arg("subject").Value, arg("body").Value);
                    return null;
                case "ProcessTripLocker":
                    return ProcessTripLocker(arg("emailaddress").Value, arg("trip"), arg("tripName").Value,
                        "Distance: " + arg("tripDistance").Value + "\nTime: " + arg("tripTime").Value + "\nAverage speed: " + arg("avgSpeed").Value);
                default:
                    Console.WriteLine("unknown operation " + operation);
                    return null;
            }
        }

        // the trip as KML, one coordinate per leg, mailed to the address
        private static string ProcessTripLocker(string address, XElement trip, string name, string stats)
        {
            List<XElement> legs = trip.Elements().Where(e => e.Name.LocalName == "BreadCrums").Elements().ToList();
            string reason = address.Trim() == "" ? "No email address to send the trip to" : legs.Count == 0 ? "The trip has no legs" : "";
            Console.WriteLine("ProcessTripLocker " + name + " for " + address + ": " + legs.Count + " legs " + (reason == "" ? "mailed" : reason));
            if (reason != "") return reason;
            XNamespace kml = "http://www.opengis.net/kml/2.2";
            var document = new XDocument(new XElement(kml + "kml", new XElement(kml + "Document",
                new XElement(kml + "name", name),
                new XElement(kml + "Placemark", new XElement(kml + "name", name), new XElement(kml + "LineString",
                    new XElement(kml + "coordinates", string.Join(" ", legs.Select(leg =>
                        Field(leg, "longitude") + "," + Field(leg, "latitude") + "," + Field(leg, "altitude")))))))));
            Mail("myTripTracker", address, "Your trip " + name, "Trip: " + name + "\n" + stats + "\n\n--- " + name + ".kml ---\n" + document);
            return "";
        }

        private static string Field(XElement element, string name)
        {
            return element.Elements().First(e => e.Name.LocalName == name).Value;
        }

        private static void Mail(string from, string to, string subject, string body)
        {
            string file = Path.Combine(outbox, "mail-" + (Directory.GetFiles(outbox).Length + 1).ToString("0000", CultureInfo.InvariantCulture) + ".txt");
            File.WriteAllText(file, "From: " + from + "\nTo: " + to + "\nSubject: " + subject + "\n\n" + body + "\n");
            Console.WriteLine("mail to " + to + ": " + subject);
        }
    }
}
