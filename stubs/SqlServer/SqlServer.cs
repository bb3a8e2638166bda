// Stand-in for SQL Server, for trying and testing the program: it answers System.Data.SqlClient with
// the part of TDS that the program's calls use (no TLS, any login) and runs the SQL on SQLite.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

public static class SqlServer
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Main(string[] args)
    {
        Start(args[0], 1433, args[1..]);
        Console.WriteLine("Listening on 127.0.0.1:1433");
        Thread.Sleep(Timeout.Infinite);
    }

    // Runs the scripts on the database file, then serves it on the port (0: any free one) and returns the port.
    public static int Start(string file, int port, params string[] scripts)
    {
        using (var db = Open(file))
            foreach (var script in scripts)
                new SqliteCommand(File.ReadAllText(script), db).ExecuteNonQuery();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client, file));
            }
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static SqliteConnection Open(string file)
    {
        var db = new SqliteConnection($"Data Source={file};Pooling=False");
        db.Open();
        var attach = new SqliteCommand("ATTACH @file AS dbo", db);
        attach.Parameters.AddWithValue("@file", file);
        attach.ExecuteNonQuery();
        return db;
    }

    static void Serve(TcpClient client, string file)
    {
        using var stream = client.GetStream();
        using var db = Open(file);
        var header = new byte[8];
        while (true)
        {
            var message = new MemoryStream();
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8) return;
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
            } while ((header[1] & 1) == 0);
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            var r = new BinaryReader(message);
            message.Position = 0;
            switch (header[0])
            {
                case 0x12: w.Write((byte)0xFF); break;
                case 0x10:
                    w.Write((byte)0xE3); w.Write((short)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
                    w.Write(new byte[] { 0xAD, 0, 0, 1, 0x74, 0, 0, 4, 0, 1, 0, 0, 0 });
                    Done(w, 0, 0);
                    break;
                case 0x01:
                    r.ReadBytes(r.ReadInt32() - 4);
                    Run(w, new SqliteCommand(Encoding.Unicode.GetString(r.ReadBytes((int)message.Length)), db));
                    break;
                case 0x03:
                    r.ReadBytes(r.ReadInt32() - 4 + 6);
                    var cmd = new SqliteCommand(null, db);
                    // Only the first RPC argument becomes the SQL and the second is skipped. Every
                    // later value is read as Unicode text, or as null, whatever type the client
                    // sent it as, whereas SQL Server types each parameter by its declaration.
                    for (int i = 0; message.Position < message.Length; i++)
                    {
                        var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                        r.ReadBytes(2 + 2 + 5);
                        int length = r.ReadUInt16();
                        object value = length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
                        if (i == 0) cmd.CommandText = (string)value;
                        else if (i > 1) cmd.Parameters.AddWithValue(name, value);
                    }
                    Run(w, cmd);
                    break;
            }
            var bytes = reply.ToArray();
            for (int at = 0; at < bytes.Length; at += 4088)
            {
                int size = Math.Min(4088, bytes.Length - at);
                stream.Write(new byte[] { 4, (byte)(at + size == bytes.Length ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 });
                stream.Write(bytes, at, size);
            }
        }
    }

    static void Done(BinaryWriter w, short status, long rows)
    {
        w.Write((byte)0xFD); w.Write(status); w.Write((short)0); w.Write(rows);
    }

    static void Text(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    // Sends each result set with one type a column: int, bigint, float or nvarchar(max), then the rows affected.
    static void Run(BinaryWriter w, SqliteCommand cmd)
    {
        try
        {
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var rows = new List<object[]>();
                var types = new int[reader.FieldCount];
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                    for (int c = 0; c < row.Length; c++)
                        types[c] = Math.Max(types[c], row[c] switch
                        {
                            long l => l == (int)l ? 0 : 1,
                            double => 2,
                            DBNull => 0,
                            _ => 3,
                        });
                }
                w.Write((byte)0x81); w.Write((short)types.Length);
                for (int c = 0; c < types.Length; c++)
                {
                    w.Write(0); w.Write((short)1);
                    if (types[c] == 3) { w.Write((byte)0xE7); w.Write((short)-1); w.Write(Collation); }
                    else w.Write(new byte[] { types[c] == 2 ? (byte)0x6D : (byte)0x26, types[c] == 0 ? (byte)4 : (byte)8 });
                    Text(w, reader.GetName(c));
                }
                foreach (var row in rows)
                {
                    w.Write((byte)0xD1);
                    for (int c = 0; c < row.Length; c++)
                    {
                        var value = row[c];
                        if (types[c] == 3)
                        {
                            var bytes = value is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value));
                            w.Write(bytes == null ? -1L : bytes.Length);
                            if (bytes?.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                            if (bytes != null) w.Write(0);
                        }
                        else if (value is DBNull) w.Write((byte)0);
                        else if (types[c] == 0) { w.Write((byte)4); w.Write((int)(long)value); }
                        else if (types[c] == 1) { w.Write((byte)8); w.Write((long)value); }
                        else { w.Write((byte)8); w.Write(Convert.ToDouble(value)); }
                    }
                }
            } while (reader.NextResult());
            Done(w, 0x10, reader.RecordsAffected);
        }
        catch (SqliteException e)
        {
            // Every SQLite error goes out with the same fixed values ahead of its message,
            // whatever the error, whereas SQL Server sends each error's own number and severity.
            w.Write((byte)0xAA); w.Write((short)0); w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((short)e.Message.Length); w.Write(Encoding.Unicode.GetBytes(e.Message));
            w.Write((short)0); w.Write(0);
            Done(w, 2, 0);
        }
    }
}
