// Stand-in for the back-office server that the app talks to over TCP. It speaks the protocol of
// the app's Server.DoCommandAsync: the System ID echo (an ID its data file does not list gets a
// wrong echo), the command echo, downloads answered "OK" + lines + "!" (or "ND"), and uploads
// answered with their byte count. Its routes are the lines of its data file,
// "RecordType<TAB>fields..." in the layouts that DeliveryPlusDB.AddRecordToDatabase reads, and
// "SystemID<TAB>id" lines for the System IDs it accepts; "{today}" in it stands for the
// current date. Uploads are appended to
// "<data file>.uploads.txt" beside the data file and printed as they arrive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BackOffice
{
    public class BackOfficeServer
    {
        private static readonly string[] ReferenceTypes = { "Control", "Reason", "NoScanReason", "Driver", "ShipType", "Message" };
        private static readonly string[] LinkedTypes = { "Invoice", "DeliveryDocument", "Weight", "PickLabelDetail", "DeliveryLocationLabel" };

        private readonly string _dataFile;
        private readonly TcpListener _listener;
        private readonly object _uploadGate = new object();

        public BackOfficeServer(string dataFile, int port)
        {
            _dataFile = Path.GetFullPath(dataFile);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string UploadFile => _dataFile + ".uploads.txt";

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Stop() => _listener.Stop();

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>The records of the data file as (type, fields).</summary>
        private List<KeyValuePair<string, string[]>> Records()
        {
            var today = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            return File.ReadAllLines(_dataFile).Select(l => l.Replace("{today}", today)).Where(l => l.Contains('\t') && !l.StartsWith("#"))
                .Select(l => new KeyValuePair<string, string[]>(l.Substring(0, l.IndexOf('\t')), l.Substring(l.IndexOf('\t') + 1).Split('\t')))
                .ToList();
        }

        private static string Line(KeyValuePair<string, string[]> r) => r.Key + "\t" + string.Join("\t", r.Value);
        private static string Field(string[] f, int i) => i < f.Length ? f[i] : string.Empty;

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    stream.ReadTimeout = 30000;
                    var idLine = ReadLine(stream);
                    var systemID = idLine.StartsWith("SystemID,") ? idLine.Substring(9).TrimEnd('\n') : null;
                    var known = Records().Where(r => r.Key == "SystemID").Select(r => Field(r.Value, 0)).ToList();
                    if (systemID == null || !known.Contains(systemID))
                    {
                        Write(stream, new string('?', idLine.Length));
                        Log("refused System ID " + (systemID ?? idLine.Trim()));
                        return;
                    }
                    Write(stream, idLine);

                    var commandLine = ReadLine(stream);
                    Write(stream, commandLine);
                    var command = commandLine.Substring(commandLine.IndexOf(',') + 1).TrimEnd('\n');
                    var words = command.Split(' ');
                    switch (words[0])
                    {
                        case "SelectRoute":
                            Answer(stream, command, Records().Where(r => r.Key == "Route" && Field(r.Value, 7) == Field(words, 3)).ToList());
                            break;
                        case "Load":
                            Answer(stream, command, RouteRecords(Field(words, 1), Field(words, 2), Field(words, 3)));
                            break;
                        case "SendRteData":
                            Receive(stream, systemID, command);
                            break;
                        default:
                            Answer(stream, command, new List<KeyValuePair<string, string[]>>());
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log("connection ended: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The route's LoadRoute and stops, the records linked to those stops by their link IDs,
        /// and the reference records; nothing when the route is not on file for that date.
        /// </summary>
        private List<KeyValuePair<string, string[]>> RouteRecords(string route, string company, string date)
        {
            var all = Records();
            var load = all.Where(r => r.Key == "LoadRoute" && Field(r.Value, 1) == route && Field(r.Value, 4) == company && Field(r.Value, 5) == date).ToList();
            if (load.Count == 0)
                return load;
            var stops = all.Where(r => r.Key == "Stop" && Field(r.Value, 9) == route && Field(r.Value, 27) == company && Field(r.Value, 24) == date).ToList();
            var links = new HashSet<string>(stops.SelectMany(s => new[] { Field(s.Value, 20), Field(s.Value, 21), Field(s.Value, 22) })
                .Where(l => l.Length > 0).Select(l => l.ToUpperInvariant()));
            var linked = all.Where(r =>
                (r.Key.StartsWith("InvLine.") && links.Contains(r.Key.Substring(8).ToUpperInvariant())) ||
                (LinkedTypes.Contains(r.Key) && links.Contains(LinkOf(r).ToUpperInvariant())));
            return load.Concat(stops).Concat(linked).Concat(all.Where(r => ReferenceTypes.Contains(r.Key))).ToList();
        }

        private static string LinkOf(KeyValuePair<string, string[]> r)
        {
            switch (r.Key)
            {
                case "Weight": return Field(r.Value, 4);
                case "PickLabelDetail": return Field(r.Value, 5);
                case "DeliveryLocationLabel": return Field(r.Value, 3);
                default: return Field(r.Value, 16);
            }
        }

        private void Answer(NetworkStream stream, string command, List<KeyValuePair<string, string[]>> records)
        {
            if (records.Count == 0)
            {
                Write(stream, "ND");
                Log(command + " -> ND");
                return;
            }
            Write(stream, "OK" + string.Concat(records.Select(r => Line(r) + "\n")) + "!");
            Log(command + " -> OK, " + records.Count + " records");
        }

        /// <summary>
        /// Reads the upload up to its "!", answers its byte count, reads the app's "OK!" or
        /// "Bad!" and keeps the block in the upload file.
        /// </summary>
        private void Receive(NetworkStream stream, string systemID, string command)
        {
            var data = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '!')
                data.WriteByte((byte)b);
            var count = (int)data.Length + 1;
            Write(stream, count + " ");
            var confirm = new StringBuilder();
            while ((b = stream.ReadByte()) != -1 && b != '!')
                confirm.Append((char)b);
            var block = "== " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + " " + systemID + " " + command
                + " (" + count + " bytes, " + confirm + ")\n" + Encoding.UTF8.GetString(data.ToArray()) + "== end\n";
            lock (_uploadGate)
                File.AppendAllText(UploadFile, block);
            Console.Write(block);
        }

        private static string ReadLine(NetworkStream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                line.Append((char)b);
                if (b == '\n') break;
            }
            return line.ToString();
        }

        private static void Write(NetworkStream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static void Log(string text) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
    }
}
