// Stand-in for SQL Server, for running and testing this project where SQL Server cannot be had.
// A small TDS server on 127.0.0.1:<port> that Mono's System.Data.SqlClient talks to unchanged,
// without TLS. It keeps its data in a fresh in-memory SQLite database (see Engine.cs).
// Usage: dotnet SqlServerStub.dll <port> <schema.sql> [more .sql files]
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: SqlServerStub <port> <schema.sql> [more .sql files]");
            return 2;
        }
        var engine = new Engine();
        foreach (string file in args[1..])
        {
            string error = engine.LoadScript(File.ReadAllText(file));
            if (error != null)
            {
                Console.Error.WriteLine(file + ": " + error);
                return 1;
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SqlServerStub listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, engine).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection: reads its requests and answers each one in turn.</summary>
sealed class Session(TcpClient client, Engine engine)
{
    static long lastTransaction;
    readonly NetworkStream stream = client.GetStream();
    long transaction;

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, payload) = ReadMessage();
                var w = new TdsWriter();
                lock (engine)
                {
                    Handle(type, new TdsReader(payload), w);
                }
                Send(w.ToArray());
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
        {
        }
        finally
        {
            if (transaction != 0)
                lock (engine) engine.Execute("ROLLBACK");
            client.Close();
        }
    }

    void Handle(byte type, TdsReader r, TdsWriter w)
    {
        switch (type)
        {
            case 0x12: // PRELOGIN: version 15.0.2000, encryption not supported, no MARS
                w.Bytes([0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                    15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00]);
                return;
            case 0x10: // LOGIN7: any login is accepted
                w.LoginAck();
                break;
            case 0x01: // SQL batch
                r.SkipAllHeaders();
                engine.RunBatch(r.Chars(r.Remaining / 2), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, false);
                break;
            case 0x03:
                Rpc(r, w);
                break;
            case 0x0E:
                TransactionRequest(r, w);
                break;
            case 0x06: // attention
                w.Done(TdsWriter.DoneToken, 0x20, -1);
                break;
            default:
                w.Error("Unsupported request type 0x" + type.ToString("X2"));
                w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, -1);
                break;
        }
        w.EndDone();
    }

    /// <summary>sp_executesql (procedure id 10) runs its statement; a name calls a kept procedure.</summary>
    void Rpc(TdsReader r, TdsWriter w)
    {
        r.SkipAllHeaders();
        int nameLength = r.UShort();
        // Of the procedures named by id, only sp_executesql is known here; any other id becomes
        // "?" and fails as an unknown procedure.
        string name = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
        r.UShort();
        var positional = new List<object>();
        var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        while (r.Remaining > 0)
        {
            string parameter = r.BVarChar();
            // The parameter status flags are read and ignored, so output parameters are never sent
            // back, unlike SQL Server.
            r.Byte();
            object value = r.TypedValue();
            if (parameter.Length == 0)
                positional.Add(value);
            else
                named[parameter] = value;
        }
        bool ok;
        if (name == "sp_executesql")
        {
            string sql = positional.Count > 0 ? (string)positional[0] : (string)named["@stmt"];
            named.Remove("@stmt");
            named.Remove("@params");
            ok = engine.RunBatch(sql, named, w, true);
        }
        else
        {
            ok = engine.CallProcedure(name, positional, named, w);
        }
        w.ReturnStatus(ok ? 0 : -6);
        w.Done(TdsWriter.DoneProcToken, ok ? 0 : TdsWriter.DoneError, -1);
    }

    /// <summary>Begin, commit and rollback requests of SqlTransaction.</summary>
    void TransactionRequest(TdsReader r, TdsWriter w)
    {
        r.SkipAllHeaders();
        int request = r.UShort();
        string command = request switch { 5 => "BEGIN", 7 => "COMMIT", 8 => "ROLLBACK", _ => null };
        // All sessions share the engine's one SQLite connection, so a transaction begun by one
        // client also takes in other clients' statements, and a BEGIN from a second client while
        // one is open fails; SQL Server keeps each connection's transaction apart.
        string error = command == null ? "Unsupported transaction request " + request : engine.Execute(command);
        if (error != null)
        {
            w.Error(error);
            w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, -1);
            return;
        }
        if (request == 5)
        {
            transaction = Interlocked.Increment(ref lastTransaction);
            w.EnvChange(8, BitConverter.GetBytes(transaction), []);
        }
        else
        {
            w.EnvChange((byte)(request == 7 ? 9 : 10), [], BitConverter.GetBytes(transaction));
            transaction = 0;
        }
        w.Done(TdsWriter.DoneToken, 0, -1);
    }

    (byte, byte[]) ReadMessage()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            stream.ReadExactly(header);
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
            if ((header[1] & 0x01) != 0)
                return (header[0], message.ToArray());
        }
    }

    void Send(byte[] data)
    {
        int offset = 0;
        byte packet = 1;
        do
        {
            int length = Math.Min(4088, data.Length - offset);
            bool last = offset + length == data.Length;
            stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0]);
            stream.Write(data, offset, length);
            offset += length;
        } while (offset < data.Length);
    }
}

/// <summary>Reads the client's request payloads (little-endian).</summary>
sealed class TdsReader(byte[] data)
{
    int position;

    public int Remaining => data.Length - position;
    public byte Byte() => data[position++];
    public int UShort() => Byte() | (Byte() << 8);

    public byte[] Bytes(int count)
    {
        byte[] result = data[position..(position + count)];
        position += count;
        return result;
    }

    public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));
    public string BVarChar() => Chars(Byte());

    public void SkipAllHeaders()
    {
        position += BitConverter.ToInt32(data, position);
    }

    /// <summary>A parameter's TYPE_INFO and value, as a value SQLite binds: long, double, string, byte[] or null.</summary>
    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    Byte();
                    int length = Byte();
                    if (length == 0)
                        return null;
                    byte[] b = Bytes(length);
                    return type switch
                    {
                        0x26 => length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                        0x68 => (long)b[0],
                        0x6D => length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                        0x6E => (length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000.0,
                        0x6F => Engine.FormatDate(length == 4
                            ? TdsWriter.BaseDate.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                            : TdsWriter.BaseDate.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0))),
                        _ => new Guid(b).ToString()
                    };
                }
            case 0x6A: case 0x6C:
                {
                    Byte();
                    Byte();
                    int scale = Byte();
                    int length = Byte();
                    if (length == 0)
                        return null;
                    int sign = Byte() == 1 ? 1 : -1;
                    return sign * (double)new BigInteger(Bytes(length - 1), true) / Math.Pow(10, scale);
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int maxLength = UShort();
                    if (type != 0xA5 && type != 0xAD)
                        Bytes(5);
                    byte[] value = maxLength == 0xFFFF ? Plp() : UShort() is int n && n != 0xFFFF ? Bytes(n) : null;
                    if (value == null)
                        return null;
                    return type switch
                    {
                        0xE7 or 0xEF => Encoding.Unicode.GetString(value),
                        0xA7 or 0xAF => Encoding.Latin1.GetString(value),
                        _ => value
                    };
                }
            default:
                throw new NotSupportedException("Unsupported parameter type 0x" + type.ToString("X2"));
        }
    }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(Bytes(8));
        if (total == ulong.MaxValue)
            return null;
        var value = new MemoryStream();
        for (int chunk = BitConverter.ToInt32(Bytes(4)); chunk != 0; chunk = BitConverter.ToInt32(Bytes(4)))
            value.Write(Bytes(chunk));
        return value.ToArray();
    }
}

/// <summary>The kinds of result column, chosen from the declared column types.</summary>
enum Kind { Int16, Int32, Int64, Double, Boolean, DateTime, Bytes, String }

/// <summary>Writes the server's token stream (little-endian).</summary>
sealed class TdsWriter
{
    public const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
    public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    public static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly MemoryStream output = new MemoryStream();
    long lastDone = -1;

    public byte[] ToArray() => output.ToArray();
    public void Bytes(byte[] b) => output.Write(b);
    void Byte(int b) => output.WriteByte((byte)b);
    void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    void Int(int v) => Bytes(BitConverter.GetBytes(v));

    void Text(string s, bool wide)
    {
        if (wide) UShort(s.Length); else Byte(s.Length);
        Bytes(Encoding.Unicode.GetBytes(s));
    }

    public void LoginAck()
    {
        const string name = "SqlServerStub";
        Byte(0xAD);
        UShort(10 + name.Length * 2);
        Bytes([0x01, 0x74, 0x00, 0x00, 0x04]);
        Text(name, false);
        Bytes([15, 0, 0x07, 0xD0]);
        EnvChange(7, Collation, []);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UShort(3 + newValue.Length + oldValue.Length);
        Byte(type);
        Byte(newValue.Length);
        Bytes(newValue);
        Byte(oldValue.Length);
        Bytes(oldValue);
    }

    /// <summary>Every DONE is written with DONE_MORE; EndDone clears it on the last one. A result set's
    /// DONE names the SELECT command (0xC1), so its rows do not count as rows affected.</summary>
    public void Done(byte token, int status, long count, int command = 0)
    {
        Byte(token);
        lastDone = output.Position;
        UShort(status | DoneMore | (count >= 0 ? DoneCount : 0));
        UShort(command);
        Bytes(BitConverter.GetBytes(Math.Max(count, 0)));
    }

    public void EndDone()
    {
        if (lastDone < 0)
        {
            Done(DoneToken, 0, -1);
        }
        output.GetBuffer()[lastDone] &= unchecked((byte)~DoneMore);
    }

    public void Error(string message)
    {
        Byte(0xAA);
        UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4);
        // Every error carries number 50000, state 1 and severity 16, so SqlException.Number never
        // shows the error numbers SQL Server would give.
        Int(50000);
        Byte(1);
        Byte(16);
        Text(message, true);
        Byte(0);
        Byte(0);
        Int(1);
    }

    public void ReturnStatus(int status)
    {
        Byte(0x79);
        Int(status);
    }

    public void ColMetadata(string[] names, Kind[] kinds)
    {
        Byte(0x81);
        UShort(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            Int(0);
            // Every column is marked nullable, and text and binary columns are sent as max-length
            // nvarchar and varbinary whatever their declared size.
            UShort(0x0001);
            switch (kinds[i])
            {
                case Kind.Int16: Bytes([0x26, 2]); break;
                case Kind.Int32: Bytes([0x26, 4]); break;
                case Kind.Int64: Bytes([0x26, 8]); break;
                case Kind.Double: Bytes([0x6D, 8]); break;
                case Kind.Boolean: Bytes([0x68, 1]); break;
                case Kind.DateTime: Bytes([0x6F, 8]); break;
                case Kind.Bytes: Bytes([0xA5, 0xFF, 0xFF]); break;
                default: Bytes([0xE7, 0xFF, 0xFF]); Bytes(Collation); break;
            }
            Text(names[i], false);
        }
    }

    /// <summary>One row of values already converted to their column's kind (null for NULL).</summary>
    public void Row(Kind[] kinds, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < kinds.Length; i++)
        {
            object v = values[i];
            if (v == null)
            {
                if (kinds[i] == Kind.Bytes || kinds[i] == Kind.String)
                    Bytes(BitConverter.GetBytes(ulong.MaxValue));
                else
                    Byte(0);
                continue;
            }
            switch (v)
            {
                case short s: Byte(2); UShort(s); break;
                case int n: Byte(4); Int(n); break;
                case long l: Byte(8); Bytes(BitConverter.GetBytes(l)); break;
                case double d: Byte(8); Bytes(BitConverter.GetBytes(d)); break;
                case bool b: Byte(1); Byte(b ? 1 : 0); break;
                case DateTime t:
                    Byte(8);
                    Int((t.Date - BaseDate).Days);
                    Bytes(BitConverter.GetBytes((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3)));
                    break;
                default:
                    byte[] data = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    Bytes(BitConverter.GetBytes((ulong)data.Length));
                    if (data.Length > 0)
                    {
                        Int(data.Length);
                        Bytes(data);
                    }
                    Int(0);
                    break;
            }
        }
    }
}
