// Stand-in for Microsoft SQL Server: a small TDS 7.4 listener that serves the site's SqlClient
// (Mono System.Data.SqlClient) over TDS and runs the stored procedures it calls on MariaDB
// (CALL proc(...), parameters matched by name), sending every result set back as TDS tokens.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

static class Program
{
    static string mariaCs;
    static int nextSpid = 51;

    static void Main(string[] args)
    {
        int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TDS_PORT") ?? "1433");
        mariaCs = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("MARIADB_CONNECTION")
            ?? "Server=127.0.0.1;Port=3306;User ID=root;Database=TimeAttendance;AllowUserVariables=true";
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            var session = new Session(client, mariaCs, Interlocked.Increment(ref nextSpid));
            Task.Factory.StartNew(session.Run, TaskCreationOptions.LongRunning);
        }
    }
}

class Session
{
    // Declared parameters (name, mode) per "database.procedure".
    static readonly ConcurrentDictionary<string, List<(string Name, string Mode)>> ProcParams = new(StringComparer.OrdinalIgnoreCase);
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string baseCs;
    readonly int spid;
    MySqlConnection my;
    string database;
    int packetSize = 4096;

    public Session(TcpClient c, string cs, int spid) { client = c; stream = c.GetStream(); baseCs = cs; this.spid = spid; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var msg = ReadMessage();
                if (msg == null) break;
                var (type, data) = msg.Value;
                var w = new TdsWriter();
                switch (type)
                {
                    case 18: PreLogin(w); break;
                    case 16: Login(data, w); break;
                    case 3: Rpc(data, w); break;
                    // Only PRELOGIN (18), LOGIN7 (16) and RPC (3) messages are served. Any other
                    // message, including a plain SQL batch or an attention signal, gets error
                    // 50000 here. SQL Server runs batches and answers attention by cancelling the
                    // request.
                    default: w.Error(50000, $"Unsupported TDS message type {type}.", ""); w.Done(0xFD, 0x02, 0); break;
                }
                Send(w.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { my?.Dispose(); client.Dispose(); }
    }

    (byte, byte[])? ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExact(header, 8)) return null;
            int len = (header[2] << 8) | header[3];
            var chunk = new byte[len - 8];
            if (!ReadExact(chunk, chunk.Length)) return null;
            body.Write(chunk);
            if ((header[1] & 0x01) != 0) return (header[0], body.ToArray()); // EOM; RESETCONNECTION (0x08) ignored
        }
    }

    bool ReadExact(byte[] buf, int count)
    {
        for (int got = 0; got < count;)
        {
            int n = stream.Read(buf, got, count - got);
            if (n == 0) return false;
            got += n;
        }
        return true;
    }

    void Send(byte[] payload)
    {
        int max = packetSize - 8, id = 1;
        for (int off = 0; off < payload.Length || off == 0; off += max, id++)
        {
            int n = Math.Min(max, payload.Length - off);
            bool last = off + n >= payload.Length;
            var packet = new byte[n + 8];
            packet[0] = 4; packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
            packet[4] = (byte)(spid >> 8); packet[5] = (byte)spid; packet[6] = (byte)id;
            Array.Copy(payload, off, packet, 8, n);
            stream.Write(packet);
            if (last) break;
        }
    }

    static void PreLogin(TdsWriter w)
    {
        // Options: VERSION (6 bytes), ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT = 0, MARS = 0; then the terminator.
        byte[] types = { 0, 1, 2, 4 }, lens = { 6, 1, 1, 1 };
        int offset = types.Length * 5 + 1;
        for (int i = 0; i < types.Length; i++)
        {
            w.B.Write(types[i]); w.BE16(offset); w.BE16(lens[i]);
            offset += lens[i];
        }
        w.B.Write((byte)0xFF);
        w.B.Write(new byte[] { 16, 0, 0x03, 0xE8, 0, 0, 2, 0, 0 });
    }

    void Login(byte[] d, TdsWriter w)
    {
        packetSize = BitConverter.ToInt32(d, 8);
        if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
        // Login reads only the packet size and the database name. The user name and password in
        // the packet are never checked, unlike SQL Server, which authenticates every login.
        int dbOff = BitConverter.ToUInt16(d, 68), dbLen = BitConverter.ToUInt16(d, 70);
        database = dbLen > 0 ? Encoding.Unicode.GetString(d, dbOff, dbLen * 2) : new MySqlConnectionStringBuilder(baseCs).Database;
        const string prog = "Microsoft SQL Server";
        w.B.Write((byte)0xAD); w.B.Write((ushort)(10 + prog.Length * 2));
        w.B.Write((byte)1); w.B.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.BVarChar(prog); w.B.Write(new byte[] { 16, 0, 0x03, 0xE8 });
        w.EnvChange(1, database, "master");
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.B.Write((byte)0xE3); w.B.Write((ushort)8); w.B.Write((byte)7); w.B.Write((byte)5); w.B.Write(Collation); w.B.Write((byte)0);
        w.Done(0xFD, 0, 0);
    }

    MySqlConnection Db()
    {
        if (my != null && my.State == System.Data.ConnectionState.Open) return my;
        my?.Dispose();
        var cs = new MySqlConnectionStringBuilder(baseCs);
        if (!string.IsNullOrEmpty(database)) cs.Database = database;
        my = new MySqlConnection(cs.ConnectionString);
        my.Open();
        return my;
    }

    static int SkipAllHeaders(byte[] d) => BitConverter.ToInt32(d, 0);

    void Rpc(byte[] d, TdsWriter w)
    {
        var r = new TdsReader(d, SkipAllHeaders(d));
        int nameLen = r.U16();
        string proc = r.Unicode(nameLen);
        r.U16(); // option flags
        var passed = new List<(string Name, object Value)>();
        string shortName = proc.Split('.')[^1].Trim('[', ']');
        try
        {
            while (r.Pos < d.Length && d[r.Pos] != 0x80 && d[r.Pos] != 0xFF)
            {
                string name = r.Unicode(r.U8()).TrimStart('@');
                r.U8(); // status flags
                passed.Add((name, r.Value()));
            }
            using var cmd = new MySqlCommand { Connection = Db() };
            var declared = Declared(shortName);
            var args = new List<string>();
            for (int i = 0; i < declared.Count; i++)
            {
                var (pn, mode) = declared[i];
                // Output parameters are bound to MariaDB user variables that are never read back.
                // No RETURNVALUE token is sent, so the client's output parameters stay unset,
                // whereas SQL Server returns their values after the call.
                if (mode != "IN") { args.Add("@_out" + i); continue; }
                // A declared input that the client did not pass is sent as NULL, and a passed
                // parameter that matches no declared one is silently dropped. SQL Server instead
                // uses the parameter's default, or fails when the parameter has none or the name
                // is unknown.
                int k = passed.FindIndex(p => p.Name.Equals(pn, StringComparison.OrdinalIgnoreCase));
                if (k < 0 && pn.StartsWith("p_", StringComparison.OrdinalIgnoreCase))
                    k = passed.FindIndex(p => p.Name.Equals(pn.Substring(2), StringComparison.OrdinalIgnoreCase));
                args.Add("?");
                cmd.Parameters.Add(new MySqlParameter { Value = k < 0 ? DBNull.Value : passed[k].Value });
            }
            cmd.CommandText = $"CALL `{shortName.Replace("`", "``")}`({string.Join(", ", args)})";
            Execute(cmd, w);
        }
        catch (Exception e)
        {
            ProcParams.TryRemove(database + "." + shortName, out _);
            w.Reset();
            WriteError(e, w, proc);
        }
    }

    List<(string Name, string Mode)> Declared(string proc) => ProcParams.GetOrAdd(database + "." + proc, _ =>
    {
        using var cmd = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS " +
            "WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 " +
            "ORDER BY ORDINAL_POSITION", Db());
        cmd.Parameters.AddWithValue("@n", proc);
        using var rd = cmd.ExecuteReader();
        var list = new List<(string, string)>();
        while (rd.Read()) list.Add((rd.GetString(0), rd.GetString(1)));
        return list;
    });

    // Runs the command; each result set becomes COLMETADATA, ROWs and DONEINPROC; ends with RETURNSTATUS + DONEPROC.
    static void Execute(MySqlCommand cmd, TdsWriter w)
    {
        using var rd = cmd.ExecuteReader();
        bool any = false;
        do
        {
            if (rd.FieldCount == 0) continue;
            any = true;
            var cols = rd.GetColumnSchema();
            var kinds = cols.Select(ColumnKind).ToArray();
            w.B.Write((byte)0x81); w.B.Write((ushort)cols.Count);
            for (int i = 0; i < cols.Count; i++)
            {
                w.B.Write(0u); w.B.Write((ushort)0x0001); // user type, flags: nullable
                // Every string column is described as nvarchar(max), whatever its length in
                // MariaDB. Every decimal column gets precision 38. SQL Server reports each
                // column's declared type, length and precision.
                switch (kinds[i])
                {
                    case 'i': w.B.Write((byte)0x26); w.B.Write((byte)4); break;
                    case 'l': w.B.Write((byte)0x26); w.B.Write((byte)8); break;
                    case 'b': w.B.Write((byte)0x68); w.B.Write((byte)1); break;
                    case 'f': w.B.Write((byte)0x6D); w.B.Write((byte)8); break;
                    case 't': w.B.Write((byte)0x6F); w.B.Write((byte)8); break;
                    case 'd': w.B.Write((byte)0x6A); w.B.Write((byte)17); w.B.Write((byte)38); w.B.Write((byte)Math.Min(cols[i].NumericScale ?? 0, 38)); break;
                    case 'y': w.B.Write((byte)0xA5); w.B.Write((ushort)0xFFFF); break;
                    default: w.B.Write((byte)0xE7); w.B.Write((ushort)0xFFFF); w.B.Write(Collation); break;
                }
                w.BVarChar(cols[i].ColumnName);
            }
            long rows = 0;
            while (rd.Read())
            {
                w.B.Write((byte)0xD1);
                for (int i = 0; i < cols.Count; i++) w.Cell(kinds[i], rd.IsDBNull(i) ? null : rd.GetValue(i), cols[i].NumericScale ?? 0);
                rows++;
            }
            w.Done(0xFF, 0x11, rows);
        } while (rd.NextResult());
        rd.Close();
        // The return status is always 0. SQL Server sends the value the procedure returned.
        w.B.Write((byte)0x79); w.B.Write(0);
        w.Done(0xFE, any ? 0 : 0x10, any ? 0 : Math.Max(rd.RecordsAffected, 0));
    }

    static char ColumnKind(System.Data.Common.DbColumn c)
    {
        var t = c.DataType;
        if (t == typeof(bool) || (c is MySqlDbColumn { ProviderType: MySqlDbType.Bit } && c.ColumnSize == 1)) return 'b';
        if (t == typeof(int) || t == typeof(short) || t == typeof(sbyte) || t == typeof(byte) || t == typeof(ushort)) return 'i';
        if (t == typeof(long) || t == typeof(uint) || t == typeof(ulong)) return 'l';
        if (t == typeof(decimal)) return 'd';
        if (t == typeof(double) || t == typeof(float)) return 'f';
        if (t == typeof(DateTime)) return 't';
        if (t == typeof(byte[])) return 'y';
        return 's';
    }

    void WriteError(Exception e, TdsWriter w, string proc)
    {
        int number = 50000;
        string message = e.Message;
        if (e is MySqlException me)
        {
            // Only MariaDB's missing-procedure error is mapped to a SQL Server number (2812).
            // Every other failure goes out as 50000 with MariaDB's text, at severity 16 and state
            // 1, rather than the number and severity SQL Server would raise.
            if (me.Number == 1305 && message.StartsWith("PROCEDURE "))
            {
                number = 2812;
                string missing = message.Substring(10).Replace(" does not exist", "");
                message = $"Could not find stored procedure '{missing.Split('.')[^1]}'.";
            }
        }
        Console.Error.WriteLine($"[{proc}] {message}");
        w.Error(number, message, proc);
        w.Done(0xFE, 0x02, 0);
    }
}

class TdsReader(byte[] d, int pos)
{
    public int Pos = pos;
    public byte U8() => d[Pos++];
    public int U16() { Pos += 2; return BitConverter.ToUInt16(d, Pos - 2); }
    public byte[] Bytes(int n) { var b = d.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    static readonly DateTime Base1900 = new(1900, 1, 1);

    // Reads TYPE_INFO and the value of one RPC parameter: the types SqlClient sends for the site's
    // int, DateTime and string (or DBNull) values.
    public object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: case 0x6F:                                     // INTN, DATETIMEN
            {
                U8(); int len = U8();
                if (len == 0) return DBNull.Value;
                var b = Bytes(len);
                if (type == 0x6F) return Base1900.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
                return len == 4 ? (object)BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
            }
            case 0xE7:                                                // NVARCHAR
            {
                int max = U16();
                Bytes(5);
                byte[] b;
                if (max == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(Bytes(8));
                    if (total == ulong.MaxValue) return DBNull.Value;
                    var ms = new MemoryStream();
                    for (int n; (n = BitConverter.ToInt32(Bytes(4))) != 0;) ms.Write(Bytes(n));
                    b = ms.ToArray();
                }
                else
                {
                    int len = U16();
                    if (len == 0xFFFF) return DBNull.Value;
                    b = Bytes(len);
                }
                return Encoding.Unicode.GetString(b);
            }
            default: throw new NotSupportedException($"Unsupported parameter type 0x{type:X2}.");
        }
    }
}

class TdsWriter
{
    readonly MemoryStream ms = new();
    public readonly BinaryWriter B;
    static readonly DateTime Base1900 = new(1900, 1, 1);

    public TdsWriter() { B = new BinaryWriter(ms, Encoding.Unicode); }
    public byte[] ToArray() { B.Flush(); return ms.ToArray(); }
    public void Reset() { B.Flush(); ms.SetLength(0); }
    public void BE16(int v) { B.Write((byte)(v >> 8)); B.Write((byte)v); }
    public void BVarChar(string s) { B.Write((byte)s.Length); B.Write(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, int status, long rows) { B.Write(token); B.Write((ushort)status); B.Write((ushort)0); B.Write(rows); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        B.Write((byte)0xE3); B.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
        B.Write(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void Error(int number, string message, string proc)
    {
        const string server = "TimeAttendance";
        if (message.Length > 4000) message = message.Substring(0, 4000);
        B.Write((byte)0xAA); B.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + proc.Length * 2 + 4));
        B.Write(number); B.Write((byte)1); B.Write((byte)16);
        B.Write((ushort)message.Length); B.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(server); BVarChar(proc); B.Write(1);
    }

    // One ROW value for a column of the given kind (see Session.ColumnKind).
    public void Cell(char kind, object v, int scale)
    {
        switch (kind)
        {
            case 'i': if (v == null) B.Write((byte)0); else { B.Write((byte)4); B.Write(Convert.ToInt32(v)); } break;
            case 'l': if (v == null) B.Write((byte)0); else { B.Write((byte)8); B.Write(v is ulong u ? unchecked((long)u) : Convert.ToInt64(v)); } break;
            case 'b': if (v == null) B.Write((byte)0); else { B.Write((byte)1); B.Write(Convert.ToBoolean(v)); } break;
            case 'f': if (v == null) B.Write((byte)0); else { B.Write((byte)8); B.Write(Convert.ToDouble(v)); } break;
            case 't':
                if (v == null) { B.Write((byte)0); break; }
                var dt = (DateTime)v;
                int days = (dt.Date - Base1900).Days;
                long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / 10000.0 * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                B.Write((byte)8); B.Write(days); B.Write((uint)ticks);
                break;
            case 'd':
                if (v == null) { B.Write((byte)0); break; }
                decimal d = Convert.ToDecimal(v);
                int[] bits = decimal.GetBits(d);
                int ds = (bits[3] >> 16) & 0xFF;
                var m = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                m = ds <= scale ? m * BigInteger.Pow(10, scale - ds) : m / BigInteger.Pow(10, ds - scale);
                var mag = new byte[16];
                m.TryWriteBytes(mag, out _, isUnsigned: true);
                B.Write((byte)17); B.Write((byte)(d < 0 ? 0 : 1)); B.Write(mag);
                break;
            case 'y': Plp(v == null ? null : (byte[])v); break;
            default:
                string s = v switch
                {
                    null => null,
                    TimeSpan ts => $"{(int)ts.TotalHours:00}:{ts.Minutes:00}:{ts.Seconds:00}",
                    IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
                    _ => v.ToString(),
                };
                Plp(s == null ? null : Encoding.Unicode.GetBytes(s));
                break;
        }
    }

    void Plp(byte[] b)
    {
        if (b == null) { B.Write(ulong.MaxValue); return; }
        B.Write((ulong)b.Length);
        if (b.Length > 0) { B.Write(b.Length); B.Write(b); }
        B.Write(0);
    }
}
