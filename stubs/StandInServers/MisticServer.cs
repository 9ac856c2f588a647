// Stand-in for the Mistic SQL Server (see README.md): SQL Server cannot be had here, so this is a
// plain TDS listener that lets the unchanged System.Data.SqlClient code run. It takes a login whose
// user and password fit its settings and runs one stored procedure, GetEventCoordinates, on the
// events of its data file; any other request gets an error.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace StandInServers
{
    internal class MisticServer
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, Rpc = 0x03, DoneToken = 0xFD, DoneProcToken = 0xFE;

        private const ushort DoneError = 0x0002, DoneCount = 0x0010;

        // The columns of GetEventCoordinates' row, as named in the events file.
        private static readonly string[] Columns = { "Latitude", "Longitude" };

        private readonly IConfiguration settings;

        private MisticServer(IConfiguration settings) => this.settings = settings;

        public static void Start(IConfiguration settings)
        {
            var server = new MisticServer(settings);
            var listener = new TcpListener(IPAddress.Loopback, settings.GetValue<int>("Mistic:Port"));
            listener.Start();
            Console.WriteLine($"Mistic TDS stand-in listening on {listener.LocalEndpoint}");
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => server.Serve(client));
                }
            });
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    for (var message = Read(stream, out var type); message != null; message = Read(stream, out type))
                    {
                        var reply = new BinaryWriter(new MemoryStream());
                        if (type == PreLogin)
                            // VERSION 15.0.2000, then ENCRYPTION 0x02: not supported, so no TLS.
                            reply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                        else if (type == Login7)
                            Login(message, reply);
                        else if (type == Rpc)
                            Call(message, reply);
                        else
                            Error(reply, DoneToken, 40000, "The Mistic stand-in runs only stored procedures.");

                        Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void Login(byte[] message, BinaryWriter reply)
        {
            var user = Text(message, BitConverter.ToUInt16(message, 40), BitConverter.ToUInt16(message, 42));

            // The client sends each password byte with its halves swapped and XORed with 0xA5.
            var password = new byte[BitConverter.ToUInt16(message, 46) * 2];
            for (var i = 0; i < password.Length; i++)
            {
                var b = message[BitConverter.ToUInt16(message, 44) + i] ^ 0xA5;
                password[i] = (byte)((b >> 4) | (b << 4));
            }

            if (user != settings["Mistic:Username"] || Encoding.Unicode.GetString(password) != settings["Mistic:Password"])
            {
                Error(reply, DoneToken, 18456, $"Login failed for user '{user}'.");
                return;
            }

            // ENVCHANGE of the collation: SQL_Latin1_General_CP1_CI_AS (sort id 52).
            Token(reply, 0xE3, w => w.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 52, 0 }));
            Token(reply, 0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(w, "Mistic stand-in");
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            Done(reply, DoneToken, 0, 0);
        }

        /// <summary>
        /// GetEventCoordinates(@eventCode nvarchar): one row of latitude and longitude, none for an
        /// unknown event.
        /// </summary>
        private void Call(byte[] message, BinaryWriter reply)
        {
            var position = BitConverter.ToInt32(message, 0);
            var nameLength = BitConverter.ToUInt16(message, position);
            var procedure = nameLength == 0xFFFF ? "#" + BitConverter.ToUInt16(message, position + 2) : Text(message, position + 2, nameLength);
            position += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
            if (!string.Equals(procedure.Trim('[', ']'), "GetEventCoordinates", StringComparison.OrdinalIgnoreCase))
            {
                Error(reply, DoneProcToken, 2812, $"Could not find stored procedure '{procedure}'.");
                return;
            }

            // The parameter: its name, status flags, NVARCHAR type with length and collation, value.
            string parameter = null, eventCode = null;
            if (position < message.Length)
            {
                parameter = Text(message, position + 1, message[position]);
                position += 1 + message[position] * 2 + 1;
                var valueLength = BitConverter.ToUInt16(message, position + 8);
                if (message[position] == 0xE7 && valueLength != 0xFFFF)
                    eventCode = Encoding.Unicode.GetString(message, position + 10, valueLength);
            }

            if (!string.Equals(parameter, "@eventCode", StringComparison.OrdinalIgnoreCase) || eventCode == null)
            {
                Error(reply, DoneProcToken, 201, "Procedure or function 'GetEventCoordinates' expects parameter '@eventCode', which was not supplied.");
                return;
            }

            var events = JsonNode.Parse(File.ReadAllText(Program.DataFile(settings["Mistic:EventsFile"])));
            var found = events[eventCode];
            Console.WriteLine($"Mistic GetEventCoordinates <{eventCode}>: {(found == null ? "no row" : "one row")}");

            // COLMETADATA: two nullable FLTN(8) columns.
            reply.Write((byte)0x81);
            reply.Write((ushort)2);
            foreach (var column in Columns)
            {
                reply.Write(0);
                reply.Write((ushort)0x0001);
                reply.Write(new byte[] { 0x6D, 8 });
                BVarChar(reply, column);
            }

            if (found != null)
            {
                reply.Write((byte)0xD1);
                foreach (var column in Columns)
                {
                    reply.Write((byte)8);
                    reply.Write(found[column].GetValue<double>());
                }
            }

            Done(reply, DoneProcToken, DoneCount, found == null ? 0 : 1);
        }

        private static void Error(BinaryWriter reply, byte doneToken, int number, string text)
        {
            Console.WriteLine($"Mistic error {number}: {text}");
            Token(reply, 0xAA, w =>
            {
                w.Write(number);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)text.Length);
                w.Write(Encoding.Unicode.GetBytes(text));
                BVarChar(w, "Mistic");
                BVarChar(w, "");
                w.Write(1);
            });
            Done(reply, doneToken, DoneError, 0);
        }

        private static void Done(BinaryWriter reply, byte token, ushort status, long rowCount)
        {
            reply.Write(token);
            reply.Write(status);
            reply.Write((ushort)0);
            reply.Write(rowCount);
        }

        /// <summary>
        /// A token with a two-byte length before its body.
        /// </summary>
        private static void Token(BinaryWriter reply, byte token, Action<BinaryWriter> body)
        {
            var content = new BinaryWriter(new MemoryStream());
            body(content);
            var bytes = ((MemoryStream)content.BaseStream).ToArray();
            reply.Write(token);
            reply.Write((ushort)bytes.Length);
            reply.Write(bytes);
        }

        private static void BVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static string Text(byte[] message, int offset, int characters) => Encoding.Unicode.GetString(message, offset, characters * 2);

        /// <summary>
        /// One message: its packets up to the one whose status has the end-of-message bit; null when
        /// the client has closed the connection.
        /// </summary>
        private static byte[] Read(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                    return null;

                type = header[0];
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
            }
            while ((header[1] & 0x01) == 0);

            return message.ToArray();
        }

        /// <summary>
        /// The reply as one tabular-result packet, which is enough for replies this small.
        /// </summary>
        private static void Send(Stream stream, byte[] payload)
        {
            var length = payload.Length + 8;
            stream.Write(new byte[] { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 });
            stream.Write(payload);
        }
    }
}
