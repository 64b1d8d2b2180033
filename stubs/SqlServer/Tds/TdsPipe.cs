// Stand-in for Microsoft SQL Server (development and tests only): the byte channels that carry TDS
// packets (the socket itself, or one MARS/SMP session on it) and TDS message framing.
namespace SqlServerStandIn.Tds;

/// <summary>A channel that carries TDS packets in both directions.</summary>
internal abstract class TdsPipe
{
    /// <summary>Reads up to count bytes; 0 means the channel is closed.</summary>
    public abstract int Read(byte[] buffer, int offset, int count);
    /// <summary>Writes one whole TDS packet.</summary>
    public abstract void Write(byte[] buffer, int offset, int count);

    public bool TryReadExactly(byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            int n = Read(buffer, offset, count);
            if (n == 0) return false;
            offset += n; count -= n;
        }
        return true;
    }
}

/// <summary>The plain socket stream, with one byte of look-ahead (to spot the start of SMP).</summary>
internal sealed class StreamPipe(Stream stream) : TdsPipe
{
    private int _pushedBack = -1;
    private readonly object _writeLock = new();

    public int Peek()
    {
        if (_pushedBack < 0) _pushedBack = stream.ReadByte();
        return _pushedBack;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (count == 0) return 0;
        if (_pushedBack >= 0) { buffer[offset] = (byte)_pushedBack; _pushedBack = -1; return 1; }
        return stream.Read(buffer, offset, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        lock (_writeLock) { stream.Write(buffer, offset, count); stream.Flush(); }
    }
}

/// <summary>One TDS message: the packets of one request up to EOM, joined.</summary>
internal sealed record TdsMessage(byte Type, byte Status, byte[] Data)
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06,
        TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    public const byte StatusEom = 0x01, StatusResetConnection = 0x08, StatusResetConnectionSkipTran = 0x10;

    /// <summary>Reads the next message, or null when the channel closed.</summary>
    public static TdsMessage? Read(TdsPipe pipe)
    {
        var header = new byte[8];
        var data = new MemoryStream();
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            if (!pipe.TryReadExactly(header, 0, 8)) return null;
            int length = (header[2] << 8) | header[3];
            if (length < 8) throw new InvalidDataException("Bad TDS packet length " + length);
            var body = new byte[length - 8];
            if (!pipe.TryReadExactly(body, 0, body.Length)) return null;
            if (first) { type = header[0]; status = header[1]; first = false; }
            data.Write(body);
            if ((header[1] & StatusEom) != 0) return new TdsMessage(type, status, data.ToArray());
        }
    }

    /// <summary>Writes a message split into packets of at most packetSize bytes.</summary>
    public static void Write(TdsPipe pipe, byte type, byte[] data, int packetSize, ushort spid)
    {
        int chunk = packetSize - 8, offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(chunk, data.Length - offset);
            bool last = offset + n >= data.Length;
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = last ? StatusEom : (byte)0;
            packet[2] = (byte)(packet.Length >> 8); packet[3] = (byte)packet.Length;
            packet[4] = (byte)(spid >> 8); packet[5] = (byte)spid;
            packet[6] = packetId++;
            Buffer.BlockCopy(data, offset, packet, 8, n);
            pipe.Write(packet, 0, packet.Length);
            offset += n;
        } while (offset < data.Length);
    }
}
