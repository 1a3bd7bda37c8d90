// Stand-in for SQL Server, not the real server: it listens on 127.0.0.1, speaks the part of TDS 7.4 that
// Mono's System.Data.SqlClient uses, and hands every statement on to a SQLite database.
// Usage: SqlServer <port, 0 for a free one> <database file>; it prints the port it listens on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    static void Main(string[] args)
    {
        using (var db = new SqliteConnection("Data Source=" + args[1]))
        {
            db.Open();
            var create = db.CreateCommand();
            create.CommandText = "create table if not exists __procedures (name text primary key, body text)";
            create.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            var session = new Session(listener.AcceptTcpClient(), args[1]);
            new Thread(session.Serve) { IsBackground = true }.Start();
        }
    }
}

class Session
{
    const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    /// <summary>
    /// Every transaction is given this same descriptor, 1, where SQL Server hands out a distinct
    /// descriptor for each transaction.
    /// </summary>
    static readonly byte[] TransactionId = BitConverter.GetBytes(1L);
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly SqliteConnection db;
    readonly MemoryStream output = new MemoryStream();
    readonly BinaryWriter w;

    public Session(TcpClient client, string database)
    {
        this.client = client;
        net = client.GetStream();
        db = new SqliteConnection("Data Source=" + database);
        db.Open();
        w = new BinaryWriter(output);
    }

    public void Serve()
    {
        using (client)
        using (db)
        {
            try
            {
                while (true)
                {
                    byte type = Receive(out byte[] message);
                    var r = new BinaryReader(new MemoryStream(message));
                    if (type == 0x01 || type == 0x03 || type == 0x0E)
                        r.BaseStream.Position = r.ReadInt32(); // ALL_HEADERS
                    try
                    {
                        if (type == 0x12) w.Write(new byte[] { 0x01, 0, 6, 0, 1, 0xFF, 0x02 }); // PRELOGIN: encryption not supported
                        else if (type == 0x10) Login();
                        else if (type == 0x01) Batch(Text(r.ReadBytes(message.Length)));
                        else if (type == 0x03) Rpc(r);
                        else if (type == 0x0E) Transaction(r.ReadUInt16());
                        else if (type == 0x06) Done(0xFD, 0x20, 0, 0); // attention
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        output.SetLength(0);
                        // Every failure is reported as error 50000, state 1, class 16 with the
                        // exception's message, where SQL Server sends the number of the actual
                        // error.
                        Token(0xAA, t =>
                        {
                            t.Write(50000); t.Write((byte)1); t.Write((byte)16);
                            t.Write((ushort)e.Message.Length); t.Write(Bytes(e.Message));
                            t.Write((byte)0); t.Write((byte)0); t.Write(1);
                        });
                        Done(0xFD, 0x02, 0, 0);
                    }
                    Send();
                }
            }
            catch (IOException) { }
        }
    }

    byte Receive(out byte[] message)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            net.ReadExactly(header);
            var data = new byte[(header[2] << 8 | header[3]) - 8];
            net.ReadExactly(data);
            body.Write(data);
        } while ((header[1] & 0x01) == 0);
        message = body.ToArray();
        return header[0];
    }

    void Send()
    {
        byte[] data = output.ToArray();
        output.SetLength(0);
        int at = 0;
        do
        {
            int n = Math.Min(8000 - 8, data.Length - at);
            net.Write(new byte[] { 0x04, (byte)(at + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
            net.Write(data, at, n);
            at += n;
        } while (at < data.Length);
    }

    /// <summary>
    /// The login packet is never read, so any user name and password are accepted, where SQL Server
    /// checks them.
    /// </summary>
    void Login()
    {
        Token(0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
        Token(0xAD, t =>
        {
            t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 0x04 });
            t.Write((byte)"SqlServer stand-in".Length); t.Write(Bytes("SqlServer stand-in"));
            t.Write(new byte[] { 1, 0, 0, 0 });
        });
        Done(0xFD, 0, 0, 0);
    }

    void Transaction(int request)
    {
        Execute(request == 5 ? "begin" : request == 7 ? "commit" : "rollback", new List<SqliteParameter>(), -1);
        Token(0xE3, t =>
        {
            t.Write((byte)(request == 5 ? 8 : request == 7 ? 9 : 10));
            if (request != 5) t.Write((byte)0);
            t.Write((byte)8); t.Write(TransactionId);
            if (request == 5) t.Write((byte)0);
        });
        Done(0xFD, 0, 0, 0);
    }

    void Batch(string sql)
    {
        var parameters = new List<SqliteParameter>();
        // A create procedure batch only stores the text after as, keyed by its name in lower case
        // without brackets or dbo., and runs nothing, where SQL Server parses and compiles the
        // procedure.
        var procedure = Regex.Match(sql, @"^\s*create\s+proc(edure)?\s+([\w.\[\]]+).*?\bas\b(.*)$", Options);
        if (procedure.Success)
        {
            sql = "insert into __procedures (name, body) values (@name, @body)";
            parameters.Add(new SqliteParameter("@name", Name(procedure.Groups[2].Value)));
            parameters.Add(new SqliteParameter("@body", procedure.Groups[3].Value));
        }
        Execute(sql, parameters, 0xFD);
    }

    void Rpc(BinaryReader r)
    {
        int length = r.ReadUInt16();
        string name = length == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Text(r.ReadBytes(2 * length));
        r.ReadUInt16(); // option flags
        var parameters = new List<SqliteParameter>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string parameter = Text(r.ReadBytes(2 * r.ReadByte()));
            r.ReadByte(); // status
            if (parameter != "" && parameters.Exists(p => string.Equals(p.ParameterName, parameter, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("Parameter '" + parameter + "' was supplied multiple times.");
            parameters.Add(new SqliteParameter(parameter.StartsWith("@") ? parameter : "@" + parameter, Value(r) ?? DBNull.Value));
        }
        string sql;
        if (name == "sp_executesql")
        {
            sql = (string)parameters[0].Value;
            parameters.RemoveRange(0, 2);
        }
        else
        {
            var find = db.CreateCommand();
            find.CommandText = "select body from __procedures where name = @name";
            find.Parameters.AddWithValue("@name", Name(name));
            sql = find.ExecuteScalar() as string ?? throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
        }
        Execute(sql, parameters, 0xFF);
        // Every call reports return status 0 whatever the body does, where SQL Server sends the
        // procedure's own return value.
        w.Write((byte)0x79); w.Write(0);
        Done(0xFE, 0, 0, 0);
    }

    static object Value(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type == 0x26 || type == 0x6D || type == 0x68 || type == 0x6F)
        {
            r.ReadByte();
            int n = r.ReadByte();
            if (n == 0) return null;
            byte[] b = r.ReadBytes(n);
            var day = new DateTime(1900, 1, 1);
            if (type == 0x6D) return n == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            if (type == 0x6F) return n == 4 ? day.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                : day.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
            return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b) : n == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
        }
        if (type == 0xE7)
        {
            int max = r.ReadUInt16();
            r.ReadBytes(5);
            if (max != 0xFFFF)
            {
                int length = r.ReadUInt16();
                return length == 0xFFFF ? null : Text(r.ReadBytes(length));
            }
            if (r.ReadInt64() == -1) return null;
            var chunks = new MemoryStream();
            for (int k; (k = r.ReadInt32()) > 0;) chunks.Write(r.ReadBytes(k));
            return Text(chunks.ToArray());
        }
        if (type == 0x63)
        {
            r.ReadBytes(4 + 5);
            int length = r.ReadInt32();
            return length == -1 ? null : Text(r.ReadBytes(length));
        }
        // Any parameter type not read above ends the request with this error, where SQL Server
        // accepts every type it defines.
        throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
    }

    // Runs T-SQL on SQLite and writes its result sets; done is the DONE token to end each with (-1: write nothing).
    void Execute(string sql, List<SqliteParameter> parameters, int done)
    {
        var command = db.CreateCommand();
        command.CommandText = Translate(sql);
        command.Parameters.AddRange(parameters);
        using (var reader = command.ExecuteReader())
        {
            do
                if (reader.FieldCount > 0 && done >= 0) Results(reader, (byte)done);
            while (reader.NextResult());
            if (done < 0) return;
            int more = done == 0xFF ? 0x01 : 0;
            switch (Regex.Match(sql, @"^\s*(\w*)").Groups[1].Value.ToLowerInvariant())
            {
                case "insert": Done((byte)done, 0x10 | more, 0xC3, reader.RecordsAffected); break;
                case "update": Done((byte)done, 0x10 | more, 0xC5, reader.RecordsAffected); break;
                case "delete": Done((byte)done, 0x10 | more, 0xC4, reader.RecordsAffected); break;
                default: Done((byte)done, more, 0, 0); break;
            }
        }
    }

    /// <summary>
    /// Only these three rewrites are made, so other T-SQL that SQLite does not understand fails
    /// here, where SQL Server would run it.
    /// </summary>
    static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", Options);
        sql = Regex.Replace(sql, @"\bscope_identity\s*\(\s*\)", "last_insert_rowid()", Options);
        return Regex.Replace(sql, @"^(\s*insert\b.*?\bvalues\b.*\))\s*(?=select\b)", "$1; ", Options);
    }

    void Results(SqliteDataReader reader, byte done)
    {
        var rows = new List<object[]>();
        var types = new byte[reader.FieldCount];
        var plp = new bool[reader.FieldCount]; // text over 4000 characters goes as nvarchar(max)
        Array.Fill(types, (byte)0x26);
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
            for (int c = 0; c < row.Length; c++)
                if (row[c] is double && types[c] == 0x26) types[c] = 0x6D;
                else if (!(row[c] is long || row[c] is double || row[c] is DBNull))
                {
                    types[c] = 0xE7;
                    plp[c] |= row[c] is string text && text.Length > 4000;
                }
        }
        w.Write((byte)0x81); w.Write((ushort)types.Length);
        for (int c = 0; c < types.Length; c++)
        {
            // Every column is described as an 8-byte integer, an 8-byte float or nvarchar,
            // whatever the table declares, so an int column reads back as Int64, unlike SQL
            // Server.
            w.Write(0); w.Write((ushort)0x0009); w.Write(types[c]);
            if (types[c] == 0xE7) { w.Write((ushort)(plp[c] ? 0xFFFF : 8000)); w.Write(Collation); }
            else w.Write((byte)8);
            string name = reader.GetName(c);
            w.Write((byte)name.Length); w.Write(Bytes(name));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int c = 0; c < row.Length; c++)
                if (types[c] == 0xE7)
                {
                    byte[] text = row[c] is DBNull ? null : Bytes(Convert.ToString(row[c], System.Globalization.CultureInfo.InvariantCulture));
                    if (!plp[c])
                    {
                        w.Write((ushort)(text == null ? 0xFFFF : text.Length));
                        if (text != null) w.Write(text);
                    }
                    else if (text == null) w.Write(-1L);
                    else
                    {
                        w.Write((long)text.Length);
                        if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
                        w.Write(0); // the last chunk
                    }
                }
                else if (row[c] is DBNull) w.Write((byte)0);
                else if (types[c] == 0x26) { w.Write((byte)8); w.Write((long)row[c]); }
                else { w.Write((byte)8); w.Write(Convert.ToDouble(row[c])); }
        }
        Done(done, 0x11, 0xC1, rows.Count);
    }

    static string Name(string procedure) =>
        Regex.Replace(procedure.Replace("[", "").Replace("]", ""), @"^dbo\.", "", Options).ToLowerInvariant();

    void Done(byte token, int status, int command, long count)
    {
        w.Write(token); w.Write((ushort)status); w.Write((ushort)command); w.Write(count);
    }

    void Token(byte token, Action<BinaryWriter> body)
    {
        var data = new MemoryStream();
        body(new BinaryWriter(data));
        w.Write(token); w.Write((ushort)data.Length); w.Write(data.ToArray());
    }

    static byte[] Bytes(string text) => Encoding.Unicode.GetBytes(text);
    static string Text(byte[] bytes) => Encoding.Unicode.GetString(bytes);
}
