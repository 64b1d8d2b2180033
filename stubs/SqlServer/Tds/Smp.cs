// Stand-in for Microsoft SQL Server (development and tests only): SMP, the session multiplexing
// layer that SqlClient puts under TDS when MultipleActiveResultSets=True (MC-SMP).
using System.Buffers.Binary;
using System.Collections.Concurrent;

namespace SqlServerStandIn.Tds;

/// <summary>Reads SMP packets off the socket and hands each session's data to that session.</summary>
internal sealed class SmpMux(StreamPipe socket, Action<SmpSession> startSession)
{
    public const byte Smid = 0x53, Syn = 0x01, Ack = 0x02, Fin = 0x04, Data = 0x08;
    private const int HeaderSize = 16;
    private readonly Dictionary<ushort, SmpSession> _sessions = new();

    /// <summary>Runs until the socket closes.</summary>
    public void Run()
    {
        var header = new byte[HeaderSize];
        try
        {
            while (socket.TryReadExactly(header, 0, HeaderSize))
            {
                if (header[0] != Smid) throw new InvalidDataException("Not an SMP packet");
                byte flags = header[1];
                ushort sid = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2));
                int length = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                uint seq = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
                uint window = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(12));
                byte[] payload = new byte[length - HeaderSize];
                if (!socket.TryReadExactly(payload, 0, payload.Length)) break;

                if (flags == Syn)
                {
                    var session = new SmpSession(this, sid, window);
                    lock (_sessions) _sessions[sid] = session;
                    startSession(session);
                    continue;
                }
                SmpSession? s;
                lock (_sessions) _sessions.TryGetValue(sid, out s);
                if (s == null) continue;
                s.OnWindow(window);
                if (flags == Data) s.OnData(payload, seq);
                else if (flags == Fin) { lock (_sessions) _sessions.Remove(sid); s.OnFin(); }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            lock (_sessions) { foreach (var s in _sessions.Values) s.OnFin(); _sessions.Clear(); }
        }
    }

    internal void Send(byte flags, ushort sid, uint seq, uint window, byte[]? data, int offset, int count)
    {
        var packet = new byte[HeaderSize + count];
        packet[0] = Smid; packet[1] = flags;
        BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), sid);
        BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(4), packet.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), seq);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), window);
        if (count > 0) Buffer.BlockCopy(data!, offset, packet, HeaderSize, count);
        socket.Write(packet, 0, packet.Length);
    }
}

/// <summary>
/// One SMP session: a TDS channel of its own. Sends respect the peer's window (the highest sequence
/// number it lets us send); our window is advertised in every packet and by ACK when it runs low.
/// </summary>
internal sealed class SmpSession : TdsPipe
{
    private const uint WindowSize = 4;
    private readonly SmpMux _mux;
    private readonly BlockingCollection<byte[]> _incoming = new();
    private byte[] _current = [];
    private int _currentPos;
    private readonly object _gate = new();
    private uint _sendSeq, _peerWindow, _received, _advertised = WindowSize;
    private bool _closed;

    public ushort Id { get; }

    public SmpSession(SmpMux mux, ushort id, uint peerWindow)
    {
        _mux = mux; Id = id; _peerWindow = peerWindow;
    }

    internal void OnWindow(uint window)
    {
        lock (_gate)
        {
            if ((int)(window - _peerWindow) > 0) { _peerWindow = window; Monitor.PulseAll(_gate); }
        }
    }

    internal void OnData(byte[] payload, uint seq)
    {
        _incoming.Add(payload);
        uint ackWindow = 0;
        lock (_gate)
        {
            _received = seq;
            if (!_closed && (int)(_received + WindowSize - _advertised) > WindowSize / 2)
                ackWindow = _advertised = _received + WindowSize;
        }
        if (ackWindow != 0) _mux.Send(SmpMux.Ack, Id, _sendSeq, ackWindow, null, 0, 0);
    }

    internal void OnFin()
    {
        lock (_gate) { _closed = true; Monitor.PulseAll(_gate); }
        _incoming.CompleteAdding();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        while (_currentPos >= _current.Length)
        {
            if (!_incoming.TryTake(out var next, Timeout.Infinite)) return 0;
            _current = next; _currentPos = 0;
        }
        int n = Math.Min(count, _current.Length - _currentPos);
        Buffer.BlockCopy(_current, _currentPos, buffer, offset, n);
        _currentPos += n;
        return n;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        uint seq, window;
        lock (_gate)
        {
            while (!_closed && (int)(_peerWindow - (_sendSeq + 1)) < 0) Monitor.Wait(_gate);
            if (_closed) throw new IOException("SMP session closed");
            seq = ++_sendSeq;
            window = _advertised = _received + WindowSize;
        }
        _mux.Send(SmpMux.Data, Id, seq, window, buffer, offset, count);
    }
}
