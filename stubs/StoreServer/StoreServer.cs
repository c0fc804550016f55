// Stand-in for the store server that the price checker asks over TCP in XML transactions. It
// answers each request from StoreData.xml, the data file beside it, on 127.0.0.1.
// Start: mono StoreServer.exe [port], 4242 by default.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StoreServer
{
    public static class Program
    {
        private const string END = "</Transaction>";
        private static readonly string[] ProductTexts = { "LINE_CODE", "ITEM_CODE", "DESCR1", "DESCR2", "UPC", "UPC_PKG_UNIT", "PKG_DESCR1", "PKG_DESCR2" };
        private static readonly string[] ProductNumbers = { "UPC_PKG_QTY", "KIT", "CLI_NO", "QTY_STOCK" };

        /// <summary>Serves each connection on a thread of its own, until the process ends.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4242;
            XElement data = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreData.xml"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Console.WriteLine("Store server not started on 127.0.0.1:" + port + ": " + ex.Message);
                return;
            }
            Console.WriteLine("Store server listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(delegate () { Serve(client, data); });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Sends ACK-CONNECT first, then answers every request, each ending with </Transaction>.
        /// </summary>
        private static void Serve(TcpClient client, XElement data)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    Write(stream, Answer("ACK-CONNECT", null));
                    string received = "";
                    byte[] buffer = new byte[8192];
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received += Encoding.UTF8.GetString(buffer, 0, count);
                        int end;
                        while ((end = received.IndexOf(END, StringComparison.Ordinal)) >= 0)
                        {
                            string answer = Handle(received.Substring(0, end + END.Length), data);
                            received = received.Substring(end + END.Length);
                            if (answer != null)
                                Write(stream, answer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Connection ended: " + ex.Message);
                }
            }
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Answer(string type, object result)
        {
            XElement transaction = new XElement("Transaction", new XElement("Header", new XElement("Type", type)));
            if (result != null)
                transaction.Add(new XElement("Result", result));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n" + transaction.ToString(SaveOptions.DisableFormatting);
        }

        private static string Handle(string request, XElement data)
        {
            XElement transaction = XDocument.Parse(request.Trim()).Root;
            XElement header = transaction.Element("Header");
            XElement info = transaction.Element("Info") ?? new XElement("Info");
            string type = (string)header.Element("Type");
            string gunNo = (string)header.Element("GUN_NO");
            string userName = (string)header.Element("UserName");
            Console.WriteLine(type + " from scanner " + gunNo + ", user " + userName);
            XElement user = Find(data, "User", "UserName", userName);

            switch (type)
            {
                case "SCAN_INFO":
                    XElement scanner = Find(data, "Scanner", "GUN_NO", gunNo) ?? new XElement("Scanner", new XAttribute("STORE_NO", 0));
                    return Answer(type + "-RESP", new object[] {
                        Value(scanner, "STORE_NO"), Value(scanner, "DESC_1"), Value(scanner, "DESC_2"),
                        new XElement("Options", Value(scanner, "LANDAVEL_Database"), Value(scanner, "External_Database")) });
                case "LOGIN":
                    int result = user == null ? 1
                        : (string)user.Attribute("Password") != (string)info.Element("Password") ? 2
                        : (string)user.Attribute("StoreAccess") != "1" ? 3 : 0;
                    return Answer(type + "-RESP", new object[] {
                        new XElement("LoginResult", result), new XElement("LNG", user == null ? "1" : (string)user.Attribute("LNG")) });
                case "STORE_ACCESS":
                    XElement store = Find(data, "Store", "STORE_NO", (string)info.Element("STORE_NO"));
                    return Answer(type + "-RESP", new XElement("ACCESS", store == null ? "0" : (string)store.Attribute("ACCESS")));
                case "USER_ACCESS":
                    string module = (string)info.Element("OBJ_SEC");
                    XElement access = user == null ? null : Find(user, "Module", "OBJ_SEC", module);
                    return Answer(type + "-RESP", new object[] {
                        new XElement("ACCESS", access == null ? "0" : (string)access.Attribute("ACCESS")),
                        new XElement("ACCESS_MOD", module), new XElement("OBJ_SEC_VERIFIED", module) });
                case "PRODUCT_PRICE":
                    return Answer(type + "-RESP", ProductPrice(data, (string)info.Element("UPC_SCAN"), (string)info.Element("STORE_NO")));
                case "LOG_GUN_INFO":
                    Console.WriteLine("LOG_GUN_INFO severity " + (string)info.Element("Severity") + ": " + (string)info.Element("Comments"));
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The store's product whose UPC or pack UPC is the scanned code. An unknown code gives the
        /// same elements with PRICE 0 and empty texts.
        /// </summary>
        private static object[] ProductPrice(XElement data, string upcScan, string storeNo)
        {
            XElement product = data.Elements("Product").FirstOrDefault(p => (string)p.Attribute("STORE_NO") == storeNo
                && ((string)p.Attribute("UPC") == upcScan || (string)p.Attribute("UPC_PKG") == upcScan));
            double price = product == null ? 0 : double.Parse((string)product.Attribute("PRICE"), CultureInfo.InvariantCulture);
            // The price checker reads PRICE with the culture of its machine, which is this one.
            return ProductTexts.Select(name => new XElement(name, product == null ? "" : (string)product.Attribute(name)))
                .Concat(ProductNumbers.Select(name => new XElement(name, product == null ? "0" : (string)product.Attribute(name))))
                .Concat(new[] { new XElement("PRICE", price.ToString(CultureInfo.CurrentCulture)),
                    new XElement("UPC_PKG_SCAN", upcScan), new XElement("STORE_NO", storeNo) })
                .ToArray();
        }

        private static XElement Find(XElement parent, string element, string key, string value)
        {
            return parent.Elements(element).FirstOrDefault(e => (string)e.Attribute(key) == value);
        }

        private static XElement Value(XElement source, string name)
        {
            return new XElement(name, (string)source.Attribute(name) ?? "");
        }
    }
}
