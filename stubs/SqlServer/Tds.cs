/*
 * Serializes response tokens into an in-memory buffer. SendTo cuts the buffer into packets and
 * clears it, so one TdsWriter serves a whole session. Session writes the login, error and DONE
 * tokens and the Engine's columns and rows through it.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// The SQL Server types that result columns are sent as, all in their nullable TDS forms.
/// </summary>
public enum ColumnType { TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, DateTime, Date, NVarChar }

public sealed record Column(string Name, ColumnType Type, bool Plp);

/// <summary>
/// Builds a TDS response: tokens written little-endian, then cut into packets.
/// </summary>
public sealed class TdsWriter
{
    // Latin1_General, case-insensitive (LCID 1033): the collation announced at login and on strings.
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    // Day 0 of DATETIME values.
    internal static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

    private readonly MemoryStream _Buffer = new MemoryStream();

    public bool IsEmpty => _Buffer.Length == 0;

    public void Byte(byte value) => _Buffer.WriteByte(value);

    public void Bytes(byte[] value) => _Buffer.Write(value, 0, value.Length);

    public void UShort(int value) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)value); _Buffer.Write(b); }

    public void Int(int value) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, value); _Buffer.Write(b); }

    public void Long(long value) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, value); _Buffer.Write(b); }

    /// <summary>
    /// A string with a one-byte length in characters.
    /// </summary>
    public void BVarChar(string value)
    {
        value ??= "";
        Byte((byte)value.Length);
        Bytes(Encoding.Unicode.GetBytes(value));
    }

    public void UsVarChar(string value)
    {
        UShort(value.Length);
        Bytes(Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// A token whose body starts with its two-byte length.
    /// </summary>
    public void Token(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        Byte(token);
        UShort((int)inner._Buffer.Length);
        inner._Buffer.WriteTo(_Buffer);
    }

    public void EnvChange(byte type, string newValue, string oldValue) => Token(0xE3, w =>
    {
        w.Byte(type);
        w.BVarChar(newValue);
        w.BVarChar(oldValue);
    });

    public void Error(int number, byte state, byte severity, string message, string procedure) => Token(0xAA, w =>
    {
        w.Int(number);
        w.Byte(state);
        w.Byte(severity);
        w.UsVarChar(message);
        w.BVarChar("SQLSTANDIN");
        w.BVarChar(procedure ?? "");
        w.Int(1);
    });

    /// <summary>
    /// DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).
    /// </summary>
    public void Done(byte token, int status, int command, long count)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(count);
    }

    public void ColumnMetadata(IReadOnlyList<Column> columns)
    {
        Byte(0x81);
        UShort(columns.Count);
        foreach (var column in columns)
        {
            Int(0);
            // Every column is sent as nullable with user type 0, whatever the data, where SQL
            // Server flags NOT NULL columns as not nullable.
            UShort(0x0001);
            switch (column.Type)
            {
                case ColumnType.TinyInt: Byte(0x26); Byte(1); break;
                case ColumnType.SmallInt: Byte(0x26); Byte(2); break;
                case ColumnType.Int: Byte(0x26); Byte(4); break;
                case ColumnType.BigInt: Byte(0x26); Byte(8); break;
                case ColumnType.Bit: Byte(0x68); Byte(1); break;
                case ColumnType.Real: Byte(0x6D); Byte(4); break;
                case ColumnType.Float: Byte(0x6D); Byte(8); break;
                case ColumnType.DateTime: Byte(0x6F); Byte(8); break;
                case ColumnType.Date: Byte(0x28); break;
                default: Byte(0xE7); UShort(column.Plp ? 0xFFFF : 8000); Bytes(Collation); break;
            }

            BVarChar(column.Name);
        }
    }

    public void Row(IReadOnlyList<Column> columns, object[] values)
    {
        // Rows always use the plain ROW token, never the null-bitmap row form that SQL Server may
        // send.
        Byte(0xD1);
        for (var i = 0; i < columns.Count; i++)
        {
            Value(columns[i], values[i]);
        }
    }

    private void Value(Column column, object value)
    {
        if (column.Type == ColumnType.NVarChar)
        {
            String(value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture), column.Plp);
            return;
        }

        if (value == null)
        {
            Byte(0);
            return;
        }

        switch (column.Type)
        {
            case ColumnType.TinyInt: Byte(1); Byte((byte)ToLong(value)); break;
            case ColumnType.SmallInt: Byte(2); UShort((short)ToLong(value)); break;
            case ColumnType.Int: Byte(4); Int((int)ToLong(value)); break;
            case ColumnType.BigInt: Byte(8); Long(ToLong(value)); break;
            case ColumnType.Bit: Byte(1); Byte(ToLong(value) != 0 ? (byte)1 : (byte)0); break;
            case ColumnType.Real: Byte(4); Int(BitConverter.SingleToInt32Bits(Convert.ToSingle(value, CultureInfo.InvariantCulture))); break;
            case ColumnType.Float: Byte(8); Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture))); break;
            case ColumnType.DateTime:
                var time = ToDateTime(value);
                Byte(8);
                Int((time.Date - SqlEpoch).Days);
                Int((int)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            case ColumnType.Date:
                var days = ToDateTime(value).Date.Subtract(DateTime.MinValue).Days;
                Byte(3);
                Byte((byte)days);
                Byte((byte)(days >> 8));
                Byte((byte)(days >> 16));
                break;
        }
    }

    private void String(string value, bool plp)
    {
        var bytes = value == null ? null : Encoding.Unicode.GetBytes(value);
        if (!plp)
        {
            UShort(bytes == null ? 0xFFFF : bytes.Length);
            if (bytes != null)
            {
                Bytes(bytes);
            }

            return;
        }

        if (bytes == null)
        {
            Long(-1);
            return;
        }

        Long(bytes.Length);
        if (bytes.Length > 0)
        {
            Int(bytes.Length);
            Bytes(bytes);
        }

        Int(0);
    }

    public static long ToLong(object value) => value switch
    {
        long l => l,
        double d => (long)d,
        string s => long.Parse(s, CultureInfo.InvariantCulture),
        _ => Convert.ToInt64(value, CultureInfo.InvariantCulture)
    };

    public static DateTime ToDateTime(object value) =>
        DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

    /// <summary>
    /// Sends the tokens as packets of type 4 (tabular result), each at most packetSize bytes.
    /// </summary>
    public void SendTo(Stream stream, int packetSize)
    {
        var data = _Buffer.ToArray();
        var offset = 0;
        byte packetId = 1;
        do
        {
            var length = Math.Min(packetSize - 8, data.Length - offset);
            var last = offset + length >= data.Length;
            var header = new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 };
            stream.Write(header, 0, 8);
            stream.Write(data, offset, length);
            offset += length;
        }
        while (offset < data.Length);

        stream.Flush();
        _Buffer.SetLength(0);
    }
}
