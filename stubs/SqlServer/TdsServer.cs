// Stand-in for Microsoft SQL Server, which can't run on these machines and which no registry
// serves. It listens on loopback and speaks the part of TDS 7.4 (the published MS-TDS spec) that the
// real System.Data.SqlClient uses to run stored procedures, with encryption off: PRELOGIN, LOGIN7,
// RPC requests and their answers. The procedures themselves live in Procedures.cs.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsServer : IDisposable
{
    readonly TcpListener listener;

    public Procedures Procedures { get; }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// "127.0.0.1,port", a Data Source that leads back here; port 0 takes a free one.
    /// </summary>
    public string Address => $"127.0.0.1,{Port}";

    public TdsServer(int port, string seedPath)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Procedures = new Procedures(Seed.Load(seedPath), Address);
        _ = AcceptAsync();
    }

    async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception e) when (e is ObjectDisposedException or SocketException) { return; }
            _ = Task.Run(() => new Connection(client, this).Serve());
        }
    }

    public void Dispose() => listener.Stop();
}

/// <summary>
/// One client connection: messages of one or more packets in, answers as tabular results out.
/// </summary>
sealed class Connection(TcpClient client, TdsServer server)
{
    const byte Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
    readonly NetworkStream stream = client.GetStream();
    int packetSize = 4096;
    byte packetId;
    string database = "master";

    public void Serve()
    {
        using (client)
        {
            try
            {
                while (Read() is var (type, payload))
                {
                    Send(type switch
                    {
                        PreLogin => PreLoginAnswer(),
                        Login7 => Login(payload),
                        Rpc => Run(payload),
                        Attention => new Tokens(server.Address).Done(0xFD, 0x20, 0, 0).ToArray(),
                        _ => new Tokens(server.Address).Error(40000, 1, 16, "The stand-in runs stored procedures only.", "")
                            .Done(0xFD, 0x02, 0, 0).ToArray(),
                    });
                    if (type == Login7) packetSize = PacketSize(payload);
                }
            }
            catch (IOException) { }
        }
    }

    /// <summary>
    /// A whole message: packets of one type until the one whose status has end-of-message.
    /// </summary>
    (byte, byte[])? Read()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        byte type = 0;
        do
        {
            if (!Fill(header)) return null;
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!Fill(body)) return null;
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (type, message.ToArray());
    }

    bool Fill(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    void Send(byte[] payload)
    {
        var room = packetSize - 8;
        for (var at = 0; at == 0 || at < payload.Length; at += room)
        {
            var length = Math.Min(room, payload.Length - at);
            var last = at + length >= payload.Length;
            stream.Write([TabularResult, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 51, ++packetId, 0]);
            stream.Write(payload, at, length);
        }
    }

    /// <summary>
    /// VERSION, ENCRYPTION (not supported, so nothing is encrypted), INSTOPT, THREADID and MARS.
    /// </summary>
    static byte[] PreLoginAnswer()
    {
        byte[][] options = [[16, 0, 0, 0, 0, 0], [0x02], [0x00], [], [0x00]];
        var answer = new List<byte>();
        var offset = options.Length * 5 + 1;
        for (var i = 0; i < options.Length; i++)
        {
            answer.AddRange([(byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
            offset += options[i].Length;
        }
        answer.Add(0xFF);
        foreach (var option in options) answer.AddRange(option);
        return answer.ToArray();
    }

    /// <summary>
    /// Takes the login's database (Initial Catalog) and accepts the login, whoever it names.
    /// </summary>
    byte[] Login(byte[] login)
    {
        var name = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
        if (name != "") database = name;
        return new Tokens(server.Address)
            .EnvChange(1, database, "master")
            .EnvChange(7, Tokens.Collation)
            .LoginAck()
            .EnvChange(4, PacketSize(login).ToString(), "4096")
            .Done(0xFD, 0, 0, 0)
            .ToArray();
    }

    /// <summary>
    /// The packet size that the login asks for, within what TDS allows.
    /// </summary>
    static int PacketSize(byte[] login) => Math.Clamp(BitConverter.ToInt32(login, 8), 512, 32767);

    byte[] Run(byte[] request)
    {
        var reader = new RequestReader(request);
        var (procedure, parameters) = reader.Rpc();
        var answer = new Tokens(server.Address);
        try
        {
            server.Procedures.Run(database, procedure, parameters, answer);
            return answer.ReturnStatus(0).Done(0xFE, 0, 0, 0).ToArray();
        }
        catch (Exception e)
        {
            var error = e as SqlError ?? new SqlError(50000, e.Message);
            return new Tokens(server.Address).Error(error.Number, error.State, 16, error.Message, error.Number == 2812 ? "" : procedure)
                .Done(0xFE, 0x02, 0, 0).ToArray();
        }
    }
}

/// <summary>
/// An error that reaches the client as an ERROR token, and from there as a SqlException.
/// </summary>
public sealed class SqlError(int number, string message, byte state = 1) : Exception(message)
{
    public int Number { get; } = number;
    public byte State { get; } = state;
}

/// <summary>
/// Reads an RPC request: ALL_HEADERS, the procedure's name, then named parameters, each with its
/// TYPE_INFO and value.
/// </summary>
sealed class RequestReader(byte[] data)
{
    int at;

    public (string, Dictionary<string, object>) Rpc()
    {
        at = BitConverter.ToInt32(data, 0);
        var nameLength = UInt16();
        if (nameLength == 0xFFFF) throw new NotSupportedException("procedures by id");
        var name = Chars(nameLength);
        at += 2;
        var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        while (at < data.Length)
        {
            var parameter = Chars(data[at++]).TrimStart('@');
            at++;
            parameters[parameter] = Value();
        }
        return (name, parameters);
    }

    object Value()
    {
        var type = data[at++];
        switch (type)
        {
            case 0x26: // INTN
            case 0x68: // BITN
            case 0x6F: // DATETIMN
                {
                    at++;
                    var value = Bytes(data[at++]);
                    if (value.Length == 0) return null;
                    return type switch
                    {
                        0x68 => value[0] != 0,
                        0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(value))
                            .AddTicks(BitConverter.ToUInt32(value, 4) * 100000L / 3),
                        _ => value.Length switch
                        {
                            1 => value[0],
                            2 => BitConverter.ToInt16(value),
                            4 => BitConverter.ToInt32(value),
                            _ => (object)BitConverter.ToInt64(value),
                        },
                    };
                }
            case 0x29: // TIMEN: the scale, then 3 to 5 bytes of 10^-scale seconds
                {
                    var scale = data[at++];
                    var value = Bytes(data[at++]);
                    if (value.Length == 0) return null;
                    long units = 0;
                    for (var i = value.Length - 1; i >= 0; i--) units = units << 8 | value[i];
                    for (var i = scale; i < 7; i++) units *= 10;
                    return TimeSpan.FromTicks(units);
                }
            case 0xE7: // NVARCHAR, with its maximum length and collation
            case 0xEF: // NCHAR
                {
                    var maxLength = UInt16();
                    at += 5;
                    if (maxLength == 0xFFFF) return Plp();
                    var length = UInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(length));
                }
            default:
                throw new NotSupportedException($"TDS type 0x{type:X2}");
        }
    }

    /// <summary>
    /// nvarchar(max): the total length (all ones for null), then chunks up to one of length 0.
    /// </summary>
    string Plp()
    {
        if (BitConverter.ToUInt64(Bytes(8)) == ulong.MaxValue) return null;
        var text = new MemoryStream();
        for (int length; (length = BitConverter.ToInt32(Bytes(4))) > 0;) text.Write(Bytes(length));
        return Encoding.Unicode.GetString(text.ToArray());
    }

    int UInt16() => BitConverter.ToUInt16(Bytes(2));

    string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));

    byte[] Bytes(int count)
    {
        var bytes = data.AsSpan(at, count).ToArray();
        at += count;
        return bytes;
    }
}

/// <summary>
/// Writes the token stream of an answer.
/// </summary>
public sealed class Tokens(string serverName)
{
    /// <summary>
    /// SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case-insensitive, sort id 52.
    /// </summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    readonly MemoryStream stream = new();

    public byte[] ToArray() => stream.ToArray();

    /// <summary>
    /// A result set: its columns take the type of their first value (int, bit, else nvarchar,
    /// nvarchar(max) when a value is longer than 4000 characters), then DONEINPROC with the count.
    /// </summary>
    public Tokens Select(string[] columns, IList<object[]> rows)
    {
        var types = columns.Select((_, i) => rows.Select(row => row[i]).FirstOrDefault(v => v != null) switch
        {
            int => (byte)0x26,
            bool => (byte)0x68,
            _ => (byte)0xE7,
        }).ToArray();
        var plp = columns.Select((_, i) => rows.Any(row => row[i] is string s && s.Length > 4000)).ToArray();
        Byte(0x81).UInt16(columns.Length);
        for (var i = 0; i < columns.Length; i++)
        {
            Int32(0).UInt16(1).Byte(types[i]);
            if (types[i] == 0xE7) UInt16(plp[i] ? 0xFFFF : 8000).Bytes(Collation);
            else Byte((byte)(types[i] == 0x26 ? 4 : 1));
            BVarChar(columns[i]);
        }
        foreach (var row in rows)
        {
            Byte(0xD1);
            for (var i = 0; i < columns.Length; i++)
            {
                switch (row[i])
                {
                    case int n: Byte(4).Int32(n); break;
                    case bool b: Byte(1).Byte((byte)(b ? 1 : 0)); break;
                    case null when types[i] != 0xE7: Byte(0); break;
                    case null when plp[i]: Int64(-1); break;
                    case null: UInt16(0xFFFF); break;
                    default:
                        var text = Encoding.Unicode.GetBytes(row[i].ToString());
                        if (!plp[i]) UInt16(text.Length).Bytes(text);
                        else
                        {
                            Int64(text.Length);
                            if (text.Length > 0) Int32(text.Length).Bytes(text);
                            Int32(0);
                        }
                        break;
                }
            }
        }
        return Done(0xFF, 0x11, 0xC1, rows.Count);
    }

    /// <summary>
    /// The count of rows that a statement changed, as an INSERT's DONEINPROC gives it.
    /// </summary>
    public Tokens Count(int rows) => Done(0xFF, 0x11, 0xC3, rows);

    public Tokens Done(byte token, int status, int command, long rows) =>
        Byte(token).UInt16(status).UInt16(command).Int64(rows);

    public Tokens ReturnStatus(int value) => Byte(0x79).Int32(value);

    public Tokens Error(int number, byte state, byte severity, string message, string procedure) =>
        Sized(0xAA, new Tokens(serverName).Int32(number).Byte(state).Byte(severity)
            .UInt16(message.Length).Chars(message).BVarChar(serverName).BVarChar(procedure).Int32(1));

    public Tokens EnvChange(byte type, string newValue, string oldValue) =>
        Sized(0xE3, new Tokens(serverName).Byte(type).BVarChar(newValue).BVarChar(oldValue));

    public Tokens EnvChange(byte type, byte[] newValue) =>
        Sized(0xE3, new Tokens(serverName).Byte(type).Byte((byte)newValue.Length).Bytes(newValue).Byte(0));

    /// <summary>
    /// SQL interface, TDS 7.4, and a program name and version of this stand-in.
    /// </summary>
    public Tokens LoginAck() =>
        Sized(0xAD, new Tokens(serverName).Byte(1).Bytes([0x74, 0, 0, 4]).BVarChar("SQL Server stand-in").Bytes([16, 0, 0, 0]));

    Tokens Sized(byte token, Tokens body) => Byte(token).UInt16((int)body.stream.Length).Bytes(body.ToArray());

    Tokens BVarChar(string text) => Byte((byte)text.Length).Chars(text);

    Tokens Chars(string text) => Bytes(Encoding.Unicode.GetBytes(text));

    Tokens Byte(byte value) => Bytes([value]);

    Tokens UInt16(int value) => Bytes(BitConverter.GetBytes((ushort)value));

    Tokens Int32(int value) => Bytes(BitConverter.GetBytes(value));

    Tokens Int64(long value) => Bytes(BitConverter.GetBytes(value));

    Tokens Bytes(byte[] bytes)
    {
        stream.Write(bytes);
        return this;
    }
}
