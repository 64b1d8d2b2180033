// Stand-in for Microsoft SQL Server (development and tests only): little-endian readers and writers
// for the TDS data streams.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn.Tds;

/// <summary>Reads the fields of a client message.</summary>
internal sealed class TdsReader(byte[] data, int position = 0)
{
    public int Position { get; set; } = position;
    public bool AtEnd => Position >= data.Length;
    public int Remaining => data.Length - Position;

    public byte U8() => data[Position++];
    public byte PeekU8() => data[Position];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }
    public short I16() => (short)U16();
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public ulong U64() => (ulong)I64();
    public byte[] Bytes(int n) { var v = data.AsSpan(Position, n).ToArray(); Position += n; return v; }
    public string Ucs2(int chars) { var v = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return v; }
    public string BVarChar() => Ucs2(U8());
    public string UsVarChar() => Ucs2(U16());

    /// <summary>Skips ALL_HEADERS (SQLBatch, RPC and transaction manager requests start with it).</summary>
    public void SkipAllHeaders()
    {
        // The headers are skipped unread, so the transaction descriptor they carry has no effect
        // here, while SQL Server uses it to tie the request to the session's transaction.
        int total = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position));
        Position += total;
    }
}

/// <summary>Builds a server token stream.</summary>
internal sealed class TdsWriter
{
    private readonly MemoryStream _ms = new();

    public int Length => (int)_ms.Length;
    public byte[] ToArray() => _ms.ToArray();

    public void U8(byte v) => _ms.WriteByte(v);
    public void U16(ushort v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, v); _ms.Write(b); }
    public void I16(short v) => U16((ushort)v);
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); _ms.Write(b); }
    public void U32(uint v) => I32((int)v);
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); _ms.Write(b); }
    public void U64(ulong v) => I64((long)v);
    public void Bytes(ReadOnlySpan<byte> v) => _ms.Write(v);
    public void Ucs2(string s) => _ms.Write(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { U8((byte)s.Length); Ucs2(s); }
    public void UsVarChar(string s) { U16((ushort)s.Length); Ucs2(s); }
    public void BVarByte(ReadOnlySpan<byte> v) { U8((byte)v.Length); Bytes(v); }

    /// <summary>Reserves a USHORT length, returns a position for <see cref="EndLength"/>.</summary>
    public int BeginLength() { int p = Length; U16(0); return p; }
    public void EndLength(int position)
    {
        long end = _ms.Position;
        _ms.Position = position;
        U16((ushort)(end - position - 2));
        _ms.Position = end;
    }
}
