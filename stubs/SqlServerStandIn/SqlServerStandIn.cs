// A stand-in for SQL Server, so that the mssqldb module's System.Data.SqlClient has a server to
// talk to where none can be installed. It listens on the loopback address and port given on its
// command line and answers just the TDS messages that client uses: PRELOGIN, LOGIN7 and SQL
// batches. Every statement is run by SQLite (Mono.Data.Sqlite) on one in-memory database that
// lives as long as the program; results go back as column metadata, rows and done counts for
// text, integer and real columns, and a failing statement as an error message, which the client
// raises as SqlException.
//
//     mono SqlServerStandIn.exe 127.0.0.1 14330
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace till.stubs
{
    static class SqlServerStandIn
    {
        const byte Prelogin = 0x12, Login = 0x10, Batch = 0x01, Reply = 0x04;
        static readonly SqliteConnection database = new SqliteConnection("Data Source=:memory:");

        static void Main(string[] args)
        {
            database.Open();
            var listener = new TcpListener(IPAddress.Parse(args[0]), int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("listening on " + listener.LocalEndpoint);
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
                    while (Receive(stream, out byte type, out byte[] message))
                    {
                        if (type == Prelogin) Send(stream, PreloginReply());
                        else if (type == Login) Send(stream, LoginReply());
                        else if (type == Batch) Send(stream, Run(BatchText(message)));
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Reads one message, which may come in several packets; false at the end of the stream.</summary>
        static bool Receive(Stream stream, out byte type, out byte[] message)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadAll(stream, header, 8)) { message = null; return false; }
                type = header[0];
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadAll(stream, data, data.Length)) { message = null; return false; }
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            message = body.ToArray();
            return true;
        }

        static bool ReadAll(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, got; read < count; read += got)
                if ((got = stream.Read(buffer, read, count - read)) == 0) return false;
            return true;
        }

        static void Send(Stream stream, byte[] message)
        {
            const int size = 4096 - 8;
            byte id = 1;
            for (int offset = 0; offset < message.Length || offset == 0; offset += size)
            {
                int length = Math.Min(size, message.Length - offset);
                bool last = offset + length >= message.Length;
                stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 }, 0, 8);
                stream.Write(message, offset, length);
                if (last) break;
            }
        }

        static byte[] PreloginReply()
        {
            // options: version, encryption (not supported), instance (any), thread id (none), MARS (off)
            byte[][] values = { new byte[] { 10, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var reply = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (byte option = 0; option < values.Length; offset += values[option].Length, option++)
                reply.Write(new byte[] { option, (byte)(offset >> 8), (byte)offset, 0, (byte)values[option].Length }, 0, 5);
            reply.WriteByte(0xFF);
            foreach (var value in values) reply.Write(value, 0, value.Length);
            return reply.ToArray();
        }

        static byte[] LoginReply()
        {
            var ack = new Tokens();
            ack.Byte(1).Bytes(0x74, 0x00, 0x00, 0x04).Name("SQLite").Bytes(10, 0, 0, 0);
            return new Tokens().Byte(0xAD).Short(ack.Length).Append(ack).Done(0, 0).ToArray();
        }

        /// <summary>The SQL text after the ALL_HEADERS part of a batch.</summary>
        static string BatchText(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            return Encoding.Unicode.GetString(message, headers, message.Length - headers);
        }

        static byte[] Run(string sql)
        {
            var reply = new Tokens();
            lock (database)
            {
                try
                {
                    using (var command = new SqliteCommand(sql, database))
                    using (var reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            var rows = new List<object[]>();
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                            Results(reply, reader, rows);
                        } while (reader.NextResult());
                        if (reader.FieldCount == 0) reply.Done(0x10, Math.Max(reader.RecordsAffected, 0));
                    }
                }
                catch (SqliteException exception)
                {
                    string text = exception.Message;
                    var error = new Tokens().Int(50000).Byte(1).Byte(16).Short(text.Length).Text(text).Name("standin").Name("").Int(1);
                    reply.Byte(0xAA).Short(error.Length).Append(error).Done(0x02, 0);
                }
            }
            return reply.ToArray();
        }

        enum Kind { Integer, Long, Real, Text }

        /// <summary>Column metadata, the rows and a done count; a column's kind follows its declared type or its values.</summary>
        static void Results(Tokens reply, SqliteDataReader reader, List<object[]> rows)
        {
            var kinds = new Kind[reader.FieldCount];
            reply.Byte(0x81).Short(kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                string declared = (reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
                object sample = rows.Find(row => !(row[i] is DBNull))?[i];
                kinds[i] = declared.Contains("INT") || (declared == "" && sample is long) ? Kind.Integer
                    : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") || (declared == "" && sample is double) ? Kind.Real : Kind.Text;
                // integers go as int, as SQL Server's INT, unless a value needs bigint
                if (kinds[i] == Kind.Integer && rows.Exists(row => !(row[i] is DBNull) && Convert.ToInt64(row[i]) != (int)Convert.ToInt64(row[i])))
                    kinds[i] = Kind.Long;
                reply.Int(0).Short(1);
                if (kinds[i] == Kind.Integer) reply.Bytes(0x26, 4);
                else if (kinds[i] == Kind.Long) reply.Bytes(0x26, 8);
                else if (kinds[i] == Kind.Real) reply.Bytes(0x6D, 8);
                else reply.Byte(0xE7).Short(8000).Bytes(0x09, 0x04, 0xD0, 0x00, 0x34);
                reply.Name(reader.GetName(i));
            }
            foreach (var row in rows)
            {
                reply.Byte(0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    if (row[i] is DBNull) { if (kinds[i] == Kind.Text) reply.Short(0xFFFF); else reply.Byte(0); }
                    else if (kinds[i] == Kind.Integer) reply.Byte(4).Int((int)Convert.ToInt64(row[i]));
                    else if (kinds[i] == Kind.Long) reply.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(row[i])));
                    else if (kinds[i] == Kind.Real) reply.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(row[i])));
                    else
                    {
                        string text = Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture);
                        reply.Short(text.Length * 2).Text(text);
                    }
                }
            }
            reply.Done(0x10, rows.Count);
        }

        /// <summary>A TDS token stream, written little-endian.</summary>
        class Tokens
        {
            readonly MemoryStream data = new MemoryStream();
            public int Length => (int)data.Length;
            public Tokens Bytes(params byte[] bytes) { data.Write(bytes, 0, bytes.Length); return this; }
            public Tokens Byte(int value) => Bytes((byte)value);
            public Tokens Short(int value) => Bytes(BitConverter.GetBytes((ushort)value));
            public Tokens Int(int value) => Bytes(BitConverter.GetBytes(value));
            public Tokens Text(string text) => Bytes(Encoding.Unicode.GetBytes(text));
            public Tokens Name(string text) => Byte(text.Length).Text(text);
            public Tokens Append(Tokens other) => Bytes(other.ToArray());
            public Tokens Done(int status, long count) => Byte(0xFD).Short(status).Short(0).Bytes(BitConverter.GetBytes(count));
            public byte[] ToArray() => data.ToArray();
        }
    }
}
