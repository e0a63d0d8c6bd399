// Stand-in for SQL Server, which can't be had on these machines: a TDS listener on 127.0.0.1 that
// speaks just enough of the protocol for Mono's SqlClient. PRELOGIN is answered with encryption
// not supported; LOGIN7 is checked against the login and password given on the command line
// (SQL Server authentication only); each SQL batch is printed as received, "SELECT <integer>"
// gets a one-row, one-column int result and any other batch a plain DONE. No T-SQL engine.
//   mono SqlServerStandIn.exe <login> <password> [port]      (port 1433 by default)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        const byte SqlBatch = 0x01, TabularResult = 0x04, Login7 = 0x10, PreLogin = 0x12;

        static string _login, _password;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <login> <password> [port]");
                return 2;
            }
            _login = args[0];
            _password = args[1];
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 2 ? int.Parse(args[2]) : 1433);
            listener.Start();
            Console.WriteLine($"Listening on {listener.LocalEndpoint}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (ReadMessage(stream, out var type, out var data))
                    {
                        // Message types other than PRELOGIN, LOGIN7 and SQL batch are read and
                        // dropped with no reply, where SQL Server answers them, an RPC request for
                        // one.
                        if (type == PreLogin)
                            Send(stream, PreLoginResponse());
                        else if (type == Login7 && !Login(stream, data))
                            return;
                        else if (type == SqlBatch)
                            Batch(stream, data);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>Reads one TDS message, joining its packets up to the one marked end of message.</summary>
        static bool ReadMessage(Stream stream, out byte type, out byte[] data)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header))
                {
                    data = null;
                    return false;
                }
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, body))
                {
                    data = null;
                    return false;
                }
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            data = message.ToArray();
            return true;
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        static void Send(Stream stream, byte[] data)
        {
            // Each reply goes out as a single packet marked end of message, where SQL Server
            // splits replies at the negotiated packet size.
            var packet = new byte[data.Length + 8];
            packet[0] = TabularResult;
            packet[1] = 0x01;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            Buffer.BlockCopy(data, 0, packet, 8, data.Length);
            stream.Write(packet, 0, packet.Length);
        }

        /// <summary>VERSION, ENCRYPTION (not supported), INSTOPT and MARS, each offset from the start.</summary>
        static byte[] PreLoginResponse() => new byte[]
        {
            0x00, 0, 21, 0, 6,
            0x01, 0, 27, 0, 1,
            0x02, 0, 28, 0, 1,
            0x04, 0, 29, 0, 1,
            0xFF,
            15, 0, 0x07, 0xD0, 0, 0,
            0x02,
            0x00,
            0x00
        };

        static bool Login(Stream stream, byte[] data)
        {
            // Only the user name and password fields of LOGIN7 are read; the database and the
            // other fields are ignored, unlike SQL Server.
            var user = LoginString(data, 40);
            var password = LoginString(data, 44, Unscramble);
            var reply = new MemoryStream();
            if (user != _login || password != _password)
            {
                Console.WriteLine($"Login failed for '{user}'");
                Error(reply, 18456, 14, $"Login failed for user '{user}'.");
                Done(reply, 0x0002, 0, 0);
                Send(stream, reply.ToArray());
                return false;
            }
            Console.WriteLine($"Login '{user}'");
            var name = Encoding.Unicode.GetBytes("SqlServerStandIn");
            var ack = new BinaryWriter(reply);
            ack.Write((byte)0xAD);
            ack.Write((short)(10 + name.Length));
            ack.Write((byte)1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Write((byte)(name.Length / 2));
            ack.Write(name);
            ack.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(reply, 0, 0, 0);
            Send(stream, reply.ToArray());
            return true;
        }

        /// <summary>A LOGIN7 string field: its offset and length in characters sit at the given position.</summary>
        static string LoginString(byte[] data, int position, Func<byte, byte> decode = null)
        {
            var offset = BitConverter.ToUInt16(data, position);
            var bytes = new byte[BitConverter.ToUInt16(data, position + 2) * 2];
            Buffer.BlockCopy(data, offset, bytes, 0, bytes.Length);
            if (decode != null)
                for (var i = 0; i < bytes.Length; i++)
                    bytes[i] = decode(bytes[i]);
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>Undoes the password obfuscation: XOR with 0xA5, then swap the two halves of the byte.</summary>
        static byte Unscramble(byte b)
        {
            b ^= 0xA5;
            return (byte)((b << 4) | (b >> 4));
        }

        static void Batch(Stream stream, byte[] data)
        {
            var headers = BitConverter.ToInt32(data, 0);
            var sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
            Console.WriteLine(sql);
            var reply = new MemoryStream();
            var select = Regex.Match(sql, @"^\s*SELECT\s+(-?\d+)\s*;?\s*$", RegexOptions.IgnoreCase);
            if (select.Success)
            {
                var w = new BinaryWriter(reply);
                w.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 0, 0, 0x38, 0 });
                w.Write((byte)0xD1);
                w.Write(int.Parse(select.Groups[1].Value));
                Done(reply, 0x0010, 0xC1, 1);
            }
            else
            {
                Done(reply, 0, 0, 0);
            }
            Send(stream, reply.ToArray());
        }

        static void Done(Stream reply, short status, short command, long rows)
        {
            var w = new BinaryWriter(reply);
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        static void Error(Stream reply, int number, byte severity, string message)
        {
            var text = Encoding.Unicode.GetBytes(message);
            var w = new BinaryWriter(reply);
            w.Write((byte)0xAA);
            w.Write((short)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            w.Write((short)(text.Length / 2));
            w.Write(text);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(0);
        }
    }
}
