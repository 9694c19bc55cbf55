/*
 * Serves one TDS client connection. Each request is read whole from its packets and handled by its
 * type. The tokens written to one TdsWriter, by the handlers and by the Engine through the
 * IResultSink methods, are sent after each request. Batches and RPCs use the Engine that a
 * successful login creates, and a failed login ends the loop.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// One client connection: PRELOGIN, LOGIN7, then SQL batches and RPCs until the client leaves.
/// </summary>
public sealed class Session : IResultSink
{
    private readonly Server _Server;
    private readonly TcpClient _Client;
    private readonly NetworkStream _Stream;
    private readonly TdsWriter _Out = new TdsWriter();
    private Engine _Engine;
    private string _LoginDatabase;
    private int _PacketSize = 4096;
    private bool _InProcedure;
    private bool _Failed;

    public Session(Server server, TcpClient client)
    {
        _Server = server;
        _Client = client;
        _Stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = ReadMessage();
                if ((status & 0x08) != 0 && _Engine != null)
                {
                    _Engine.Reset(_LoginDatabase);
                }

                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(data)) return; break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    // An attention is answered at once with DONE and the attention bit, since each
                    // request runs to its end before the next message is read. SQL Server would
                    // cancel a running request instead.
                    case 0x06: _Out.Done(0xFD, 0x20, 0, 0); break;
                    default: Error(0, 1, 16, $"Unsupported request type {type}."); _Out.Done(0xFD, 0x02, 0, 0); break;
                }

                _Out.SendTo(_Stream, _PacketSize);
            }
        }
        catch (EndOfStreamException)
        {
        }
        catch (IOException)
        {
        }
        finally
        {
            _Engine?.Dispose();
            _Client.Dispose();
        }
    }

    private (byte Type, byte Status, byte[] Data) ReadMessage()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        var first = true;
        while (true)
        {
            _Stream.ReadExactly(header, 0, 8);
            if (first)
            {
                type = header[0];
                status = header[1];
                first = false;
            }

            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            _Stream.ReadExactly(body, 0, body.Length);
            message.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0)
            {
                return (type, status, message.ToArray());
            }
        }
    }

    /// <summary>
    /// VERSION, ENCRYPTION not supported (2), INSTOPT, THREADID and MARS off.
    /// </summary>
    private void PreLogin()
    {
        // Encryption is announced as not supported, so a client that demands it fails at prelogin,
        // where SQL Server can offer TLS.
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 10, 50, 0, 0, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, new byte[4]),
            (4, new byte[] { 0 })
        };
        var offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            _Out.Byte(token);
            _Out.Byte((byte)(offset >> 8));
            _Out.Byte((byte)offset);
            _Out.Byte((byte)(data.Length >> 8));
            _Out.Byte((byte)data.Length);
            offset += data.Length;
        }

        _Out.Byte(0xFF);
        foreach (var (_, data) in options)
        {
            _Out.Bytes(data);
        }
    }

    private bool Login(byte[] data)
    {
        string Field(int at) => Encoding.Unicode.GetString(data, U16(data, at), U16(data, at + 2) * 2);

        _PacketSize = Math.Clamp(BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8)), 512, 32767);
        var user = Field(40);
        var password = new byte[U16(data, 46) * 2];
        for (var i = 0; i < password.Length; i++)
        {
            var b = data[U16(data, 44) + i] ^ 0xA5;
            password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }

        var database = Field(68);
        _LoginDatabase = string.IsNullOrEmpty(database) ? Server.Master : database;
        if (!_Server.CheckLogin(user, Encoding.Unicode.GetString(password)))
        {
            Error(18456, 1, 14, $"Login failed for user '{user}'.");
            _Out.Done(0xFD, 0x02, 0, 0);
            _Out.SendTo(_Stream, _PacketSize);
            return false;
        }

        if (!_Server.DatabaseExists(_LoginDatabase))
        {
            Error(4060, 1, 11, $"Cannot open database \"{_LoginDatabase}\" requested by the login. The login failed.");
            _Out.Done(0xFD, 0x02, 0, 0);
            _Out.SendTo(_Stream, _PacketSize);
            return false;
        }

        _Engine = new Engine(_Server, this);
        _Engine.Reset(_LoginDatabase);
        _Out.EnvChange(1, _LoginDatabase, Server.Master);
        _Out.Token(0xE3, w =>
        {
            w.Byte(7);
            w.Byte((byte)TdsWriter.Collation.Length);
            w.Bytes(TdsWriter.Collation);
            w.Byte(0);
        });
        _Out.EnvChange(4, _PacketSize.ToString(CultureInfo.InvariantCulture), "4096");
        _Out.Token(0xAD, w =>
        {
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.BVarChar("Microsoft SQL Server");
            w.Bytes(new byte[] { 10, 50, 0, 0 });
        });
        _Out.Done(0xFD, 0, 0, 0);
        return true;
    }

    private void Batch(byte[] data)
    {
        // The ALL_HEADERS block is skipped by its total length and never read, so a transaction
        // descriptor in it has no effect, as it would on SQL Server.
        var headers = BinaryPrimitives.ReadInt32LittleEndian(data);
        var sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
        _InProcedure = false;
        _Failed = false;
        _Engine.ExecuteBatch(sql, new Dictionary<string, object>());
        _Out.Done(0xFD, _Failed ? 0x02 : 0, 0, 0);
    }

    /// <summary>
    /// A procedure call by name, or sp_executesql (proc id 10) with the statement and its
    /// declarations as its first two parameters.
    /// </summary>
    private void Rpc(byte[] data)
    {
        var reader = new RpcReader(data, BinaryPrimitives.ReadInt32LittleEndian(data));
        var nameLength = reader.U16();
        string procedure = null;
        var procId = 0;
        if (nameLength == 0xFFFF)
        {
            procId = reader.U16();
        }
        else
        {
            procedure = reader.Chars(nameLength);
        }

        reader.U16();
        var arguments = new List<(string Name, object Value)>();
        while (!reader.End)
        {
            arguments.Add(reader.Parameter());
        }

        _InProcedure = true;
        _Failed = false;
        var status = 0;
        if (procId == 10 || string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // The declarations string in the second argument is not parsed. Variable names come
            // from the RPC parameters themselves, lowercased.
            var variables = arguments.Skip(2).ToDictionary(a => a.Name.ToLowerInvariant(), a => a.Value);
            _Engine.ExecuteBatch((string)arguments[0].Value, variables);
        }
        else if (procedure != null)
        {
            status = _Engine.ExecuteProcedure(procedure, arguments);
        }
        else
        {
            Error(2812, 1, 16, $"Procedure id {procId} is not supported.");
        }

        _Out.Byte(0x79);
        _Out.Int(status);
        _Out.Done(0xFE, _Failed ? 0x02 : 0, 0, 0);
    }

    private static int U16(byte[] data, int at) => BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at));

    public void Columns(IReadOnlyList<Column> columns) => _Out.ColumnMetadata(columns);

    public void Row(IReadOnlyList<Column> columns, object[] values) => _Out.Row(columns, values);

    public void Done(bool select, long count) =>
        _Out.Done(_InProcedure ? (byte)0xFF : (byte)0xFD, 0x11, select ? 0xC1 : 0, count);

    public void Error(int number, byte state, byte severity, string message, string procedure = null)
    {
        _Failed |= severity > 10;
        _Out.Error(number, state, severity, message, procedure);
    }

    public void DatabaseChanged(string newDatabase, string oldDatabase) => _Out.EnvChange(1, newDatabase, oldDatabase);
}

/// <summary>
/// Reads RPC parameters: name, status, TYPE_INFO and value, for the types SqlClient sends.
/// </summary>
public sealed class RpcReader
{
    private readonly byte[] _Data;
    private int _At;

    public RpcReader(byte[] data, int at)
    {
        _Data = data;
        _At = at;
    }

    public bool End => _At >= _Data.Length || _Data[_At] == 0xFF || _Data[_At] == 0x80;

    public int U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(_Data.AsSpan(_At)); _At += 2; return v; }

    private byte U8() => _Data[_At++];

    private byte[] Take(int count) { var v = _Data.AsSpan(_At, count).ToArray(); _At += count; return v; }

    public string Chars(int count) => Encoding.Unicode.GetString(Take(count * 2));

    public (string Name, object Value) Parameter()
    {
        var name = Chars(U8());
        // The status byte, which marks output parameters, is read and dropped, so no output values
        // are returned.
        U8();
        var type = U8();
        switch (type)
        {
            case 0x26: U8(); return (name, Integer(Take(U8())));
            case 0x30: return (name, (long)U8());
            case 0x34: return (name, Integer(Take(2)));
            case 0x38: return (name, Integer(Take(4)));
            case 0x7F: return (name, Integer(Take(8)));
            case 0x68: U8(); var bit = Take(U8()); return (name, bit.Length == 0 ? null : (object)(long)bit[0]);
            case 0x32: return (name, (long)U8());
            case 0x6D:
                U8();
                var real = Take(U8());
                return (name, real.Length == 0 ? null : real.Length == 4 ? BitConverter.ToSingle(real) : (object)BitConverter.ToDouble(real));
            case 0x6F: U8(); return (name, DateTimeValue(Take(U8())));
            case 0x28: return (name, DateValue(Take(U8())));
            case 0x6A:
            case 0x6C:
                U8();
                U8();
                var scale = U8();
                var number = Take(U8());
                if (number.Length == 0) return (name, null);
                // Decimal and numeric values become double, so digits beyond double precision are
                // lost.
                var magnitude = new System.Numerics.BigInteger(number.AsSpan(1), isUnsigned: true);
                var value = (double)magnitude / Math.Pow(10, scale) * (number[0] == 1 ? 1 : -1);
                return (name, value);
            case 0xE7:
            case 0xEF:
            case 0xA7:
            case 0xAF:
                var unicode = type == 0xE7 || type == 0xEF;
                var maxLength = U16();
                // The five collation bytes are skipped, and non-Unicode text is read as Latin1
                // whatever collation the client sent.
                Take(5);
                var bytes = maxLength == 0xFFFF ? Plp() : Short();
                return (name, bytes == null ? null : unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes));
            case 0xA5:
            case 0xAD:
                var binaryMax = U16();
                return (name, binaryMax == 0xFFFF ? Plp() : Short());
            default:
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported.");
        }
    }

    private byte[] Short()
    {
        var length = U16();
        return length == 0xFFFF ? null : Take(length);
    }

    private byte[] Plp()
    {
        var total = BinaryPrimitives.ReadUInt64LittleEndian(_Data.AsSpan(_At));
        _At += 8;
        if (total == ulong.MaxValue)
        {
            return null;
        }

        var value = new MemoryStream();
        int chunk;
        while ((chunk = BinaryPrimitives.ReadInt32LittleEndian(_Data.AsSpan(_At))) != 0)
        {
            _At += 4;
            value.Write(Take(chunk));
        }

        _At += 4;
        return value.ToArray();
    }

    private static object Integer(byte[] value) => value.Length switch
    {
        0 => null,
        1 => (long)value[0],
        2 => (long)BinaryPrimitives.ReadInt16LittleEndian(value),
        4 => (long)BinaryPrimitives.ReadInt32LittleEndian(value),
        _ => BinaryPrimitives.ReadInt64LittleEndian(value)
    };

    private static object DateTimeValue(byte[] value)
    {
        if (value.Length == 0)
        {
            return null;
        }

        var time = value.Length == 4
            ? TdsWriter.SqlEpoch.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(value)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(value.AsSpan(2)))
            : TdsWriter.SqlEpoch.AddDays(BinaryPrimitives.ReadInt32LittleEndian(value))
                .AddMilliseconds(Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(value.AsSpan(4)) * 10 / 3.0));
        return Engine.Text(time);
    }

    private static object DateValue(byte[] value) =>
        value.Length == 0 ? null : Engine.Text(DateTime.MinValue.AddDays(value[0] | value[1] << 8 | value[2] << 16));
}
