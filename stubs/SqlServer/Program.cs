// Stand-in for SQL Server, not the real server: it speaks the few TDS messages that SqlClient sends
// for DbDataAdapter.FillSchema and runs each select on an in-memory SQLite database made from a
// schema script. It answers column metadata only, never rows. Usage: SqlServer <port> <schema.sql>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Program
    {
        private static SqliteConnection database;

        public static void Main(string[] args)
        {
            database = new SqliteConnection("Data Source=:memory:");
            database.Open();
            SqliteCommand schema = database.CreateCommand();
            schema.CommandText = File.ReadAllText(args[1]);
            schema.ExecuteNonQuery();

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(delegate() { Serve(client); });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                MemoryStream message = new MemoryStream();
                byte[] header = new byte[8];
                while (ReadFully(stream, header))
                {
                    byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                    if (!ReadFully(stream, payload))
                    {
                        return;
                    }
                    message.Write(payload, 0, payload.Length);
                    if ((header[1] & 0x01) == 0)
                    {
                        continue;
                    }
                    MemoryStream answer = new MemoryStream();
                    if (header[0] == 0x12)
                    {
                        // VERSION and ENCRYPTION (not supported) options, then their data.
                        answer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                    }
                    else if (header[0] == 0x10)
                    {
                        byte[] program = Encoding.Unicode.GetBytes("SqlServer");
                        // Any login gets a login acknowledgement without the user or password
                        // being checked, unlike SQL Server, which authenticates the login first.
                        answer.WriteByte(0xAD);
                        WriteShort(answer, 10 + program.Length);
                        answer.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(program.Length / 2) });
                        answer.Write(program);
                        answer.Write(new byte[] { 1, 0, 0, 0 });
                        WriteDone(answer, 0x0000);
                    }
                    else if (header[0] == 0x01)
                    {
                        byte[] batch = message.ToArray();
                        int headersLength = BitConverter.ToInt32(batch, 0);
                        Answer(Encoding.Unicode.GetString(batch, headersLength, batch.Length - headersLength), answer);
                    }
                    else
                    {
                        WriteDone(answer, 0x0000);
                    }
                    byte[] body = answer.ToArray();
                    byte[] packet = new byte[] { 0x04, 0x01, (byte)((body.Length + 8) >> 8), (byte)(body.Length + 8), 0, 0, 1, 0 };
                    stream.Write(packet, 0, packet.Length);
                    stream.Write(body, 0, body.Length);
                    message.SetLength(0);
                }
            }
        }

        private static void Answer(string batch, MemoryStream answer)
        {
            string sql = Regex.Replace(batch, @"SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;", "", RegexOptions.IgnoreCase).Trim();
            if (sql.Length == 0)
            {
                WriteDone(answer, 0x0000);
                return;
            }
            try
            {
                lock (database)
                {
                    SqliteCommand command = database.CreateCommand();
                    command.CommandText = sql;
                    // The text runs as SQLite SQL, so T-SQL that SQLite does not know fails here
                    // even where SQL Server would accept it.
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        answer.WriteByte(0x81);
                        WriteShort(answer, reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            answer.Write(new byte[] { 0, 0, 0, 0, 0x09, 0 });
                            answer.Write(TypeInfo(reader.GetDataTypeName(i)));
                            WriteText(answer, reader.GetName(i), false);
                        }
                    }
                }
                WriteDone(answer, 0x0010);
            }
            catch (SqliteException e)
            {
                MemoryStream error = new MemoryStream();
                // Every SQLite failure is reported with the same fixed error number and SQLite's
                // message, unlike SQL Server, which gives each error its own number.
                error.Write(BitConverter.GetBytes(50000));
                error.Write(new byte[] { 1, 16 });
                WriteText(error, e.Message, true);
                WriteText(error, "SqlServer", false);
                WriteText(error, "", false);
                error.Write(new byte[] { 1, 0, 0, 0 });
                answer.WriteByte(0xAA);
                WriteShort(answer, (int)error.Length);
                error.WriteTo(answer);
                WriteDone(answer, 0x0002);
            }
        }

        private static byte[] TypeInfo(string declaredType)
        {
            switch (declaredType.ToUpperInvariant())
            {
                case "INT":
                    return new byte[] { 0x26, 4 };
                case "BIGINT":
                    return new byte[] { 0x26, 8 };
                case "BIT":
                    return new byte[] { 0x68, 1 };
                case "DATETIME":
                    return new byte[] { 0x6F, 8 };
                case "DECIMAL":
                case "NUMERIC":
                case "MONEY":
                    return new byte[] { 0x6A, 17, 38, 4 };
                case "FLOAT":
                case "REAL":
                    return new byte[] { 0x6D, 8 };
                default:
                    return new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 };
            }
        }

        private static void WriteDone(MemoryStream answer, int status)
        {
            answer.WriteByte(0xFD);
            WriteShort(answer, status);
            answer.Write(new byte[10]);
        }

        private static void WriteShort(MemoryStream answer, int value)
        {
            answer.WriteByte((byte)value);
            answer.WriteByte((byte)(value >> 8));
        }

        private static void WriteText(MemoryStream answer, string text, bool longCount)
        {
            if (longCount)
            {
                WriteShort(answer, text.Length);
            }
            else
            {
                answer.WriteByte((byte)text.Length);
            }
            answer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static bool ReadFully(NetworkStream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }
    }
}
