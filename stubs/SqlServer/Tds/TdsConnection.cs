// Stand-in for Microsoft SQL Server (development and tests only): one client connection:
// PRELOGIN, LOGIN7, then SQL batches, RPCs, transaction manager requests and attentions, in the
// clear or over MARS (SMP) sessions that share one engine session.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn.Tds;

internal sealed class TdsConnection(TcpClient client, IEngine engine, ushort spid, Action<string>? log)
{
    private static long s_lastTransactionId;
    private static readonly string[] ProcNames =
    [
        "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
        "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql",
        "sp_prepare", "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare",
    ];

    private readonly object _execLock = new(); // one request at a time reaches the engine session
    private IEngineSession? _session;
    private volatile int _packetSize = 4096;
    private string _reportedDatabase = "master";
    private bool _reportedInTransaction;
    private long _transactionId;

    public void Run()
    {
        try
        {
            using var stream = client.GetStream();
            var socket = new StreamPipe(stream);
            var prelogin = TdsMessage.Read(socket);
            if (prelogin == null || prelogin.Type != TdsMessage.PreLogin) return;
            TdsMessage.Write(socket, TdsMessage.Reply, PreLoginReply(prelogin.Data), _packetSize, spid);
            Serve(socket, socket);
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or SocketException) { }
        catch (Exception ex) { log?.Invoke("connection failed: " + ex); }
        finally
        {
            client.Dispose();
            lock (_execLock) { _session?.Dispose(); _session = null; }
        }
    }

    /// <summary>The request loop of one channel; the plain socket hands over to SMP when the client starts it.</summary>
    private void Serve(TdsPipe pipe, StreamPipe? socket)
    {
        while (true)
        {
            if (socket != null && socket.Peek() == SmpMux.Smid)
            {
                new SmpMux(socket, session => StartThread(() => ServeSmpSession(session))).Run();
                return;
            }
            var message = TdsMessage.Read(pipe);
            if (message == null) return;
            int nextPacketSize = _packetSize;
            byte[] reply = Handle(message, ref nextPacketSize);
            TdsMessage.Write(pipe, TdsMessage.Reply, reply, _packetSize, spid);
            _packetSize = nextPacketSize;
        }
    }

    private void ServeSmpSession(SmpSession session)
    {
        try { Serve(session, null); }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or SocketException) { }
        catch (Exception ex) { log?.Invoke($"SMP session {session.Id} failed: {ex}"); }
    }

    private static void StartThread(Action action) => new Thread(() => action()) { IsBackground = true }.Start();

    // ------------------------------------------------------------------ dispatch

    private byte[] Handle(TdsMessage m, ref int nextPacketSize)
    {
        var w = new TdsWriter();
        try
        {
            switch (m.Type)
            {
                case TdsMessage.Login7: Login(m.Data, w, ref nextPacketSize); break;
                // An attention only gets its acknowledging DONE, and no request is cancelled. SQL
                // Server stops the running request. Here the loop reads the attention only after
                // the previous reply on that channel has been written, so nothing is still running
                // on that channel.
                case TdsMessage.Attention: Tokens.DoneToken(w, Tokens.Done, Tokens.DoneAttn, 0, 0); break;
                case TdsMessage.SqlBatch or TdsMessage.Rpc or TdsMessage.TransactionManager:
                    lock (_execLock)
                    {
                        var session = _session ?? throw new InvalidOperationException("Request before LOGIN7");
                        if ((m.Status & (TdsMessage.StatusResetConnection | TdsMessage.StatusResetConnectionSkipTran)) != 0)
                        {
                            session.Reset();
                            Tokens.EnvChange(w, Tokens.EnvResetAck, "", "");
                            _reportedInTransaction = session.TransactionCount > 0;
                            _reportedDatabase = session.Database;
                        }
                        if (m.Type == TdsMessage.SqlBatch) Batch(session, m.Data, w);
                        else if (m.Type == TdsMessage.Rpc) Rpc(session, m.Data, w);
                        else TransactionManager(session, m.Data, w);
                    }
                    break;
                default: throw new NotSupportedException($"TDS message type 0x{m.Type:X2}");
            }
        }
        catch (Exception ex) when (ex is not IOException)
        {
            log?.Invoke("request failed: " + ex);
            w = new TdsWriter();
            Tokens.Message(w, new Message(50000, 1, 16, "SQL Server stand-in: " + ex.Message));
            Tokens.DoneToken(w, Tokens.Done, Tokens.DoneError, 0, 0);
        }
        return w.ToArray();
    }

    // ------------------------------------------------------------------ PRELOGIN and LOGIN7

    private static byte[] PreLoginReply(byte[] request)
    {
        bool mars = false;
        for (int i = 0; i < request.Length && request[i] != 0xFF; i += 5)
        {
            int offset = request[i + 1] << 8 | request[i + 2], length = request[i + 3] << 8 | request[i + 4];
            if (request[i] == 0x04 && length > 0) mars = request[offset] != 0;
        }
        (byte Token, byte[] Value)[] options =
        [
            (0x00, [16, 0, 0x03, 0xE8, 0, 0]), // VERSION 16.0.1000.0
            (0x01, [0x02]),                    // ENCRYPTION: NOT_SUP, the client talks in the clear
            (0x02, [0x00]),                    // INSTOPT
            (0x04, [mars ? (byte)1 : (byte)0]),// MARS echo
        ];
        var reply = new List<byte>();
        int dataOffset = options.Length * 5 + 1;
        var data = new List<byte>();
        foreach (var (token, value) in options)
        {
            int at = dataOffset + data.Count;
            reply.AddRange([token, (byte)(at >> 8), (byte)at, (byte)(value.Length >> 8), (byte)value.Length]);
            data.AddRange(value);
        }
        reply.Add(0xFF);
        reply.AddRange(data);
        return [.. reply];
    }

    private void Login(byte[] data, TdsWriter w, ref int nextPacketSize)
    {
        string Field(int at) => Encoding.Unicode.GetString(data,
            BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at)), BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at + 2)) * 2);
        // Only the database and the packet size are read from LOGIN7. The user name and password
        // are never checked, so any credentials log in, whereas SQL Server rejects a login it
        // cannot authenticate.
        string database = Field(68);
        int requested = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
        try
        {
            lock (_execLock) { _session?.Dispose(); _session = engine.OpenSession(database.Length == 0 ? null : database); }
        }
        catch (Exception ex)
        {
            log?.Invoke("login failed: " + ex.Message);
            Tokens.Message(w, new Message(4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed."));
            Tokens.DoneToken(w, Tokens.Done, Tokens.DoneError, 0, 0);
            return;
        }
        nextPacketSize = Math.Clamp(requested == 0 ? 4096 : requested, 512, 32767);
        _reportedDatabase = _session.Database;
        Tokens.EnvChange(w, Tokens.EnvDatabase, _session.Database, "master");
        Tokens.EnvChangeBytes(w, Tokens.EnvCollation, TdsTypes.Collation, []);
        Tokens.LoginAck(w);
        Tokens.EnvChange(w, Tokens.EnvPacketSize, nextPacketSize.ToString(), _packetSize.ToString());
        Tokens.DoneToken(w, Tokens.Done, Tokens.DoneFinal, 0, 0);
    }

    // ------------------------------------------------------------------ requests

    private void Batch(IEngineSession session, byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        string sql = r.Ucs2(r.Remaining / 2);
        log?.Invoke("batch: " + sql);
        var items = session.ExecuteBatch(sql);
        ReportEnvironment(session, w, rollback: HasError(items) || sql.Contains("ROLLBACK", StringComparison.OrdinalIgnoreCase));
        // Every reply ends with a final DONE: a batch of DDL only yields no items at all, and an
        // empty reply leaves the client waiting for the rest of it.
        bool error = false, afterRows = false;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] is StatementDone done)
            {
                WriteDone(w, Tokens.Done, done, i == items.Count - 1 ? Tokens.DoneFinal : Tokens.DoneMore, error, afterRows);
                error = afterRows = false;
            }
            else WriteItem(w, items[i], ref error, ref afterRows, null, null);
        }
        if (items.Count == 0 || items[^1] is not StatementDone)
            Tokens.DoneToken(w, Tokens.Done, error ? Tokens.DoneError : Tokens.DoneFinal, 0, 0);
    }

    private void Rpc(IEngineSession session, byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        var calls = new List<(string Name, List<RpcParameter> Parameters)>();
        while (!r.AtEnd)
        {
            ushort nameLength = r.U16();
            string name = nameLength == 0xFFFF ? ProcNameOf(r.U16()) : r.Ucs2(nameLength);
            r.U16(); // option flags
            var parameters = new List<RpcParameter>();
            while (!r.AtEnd && r.PeekU8() is not (0xFF or 0xFE))
            {
                string paramName = r.BVarChar();
                byte status = r.U8();
                var type = TdsTypes.ReadTypeInfo(r);
                var value = TdsTypes.ReadValue(r, type);
                parameters.Add(new RpcParameter(paramName, type.Type, value, (status & 0x01) != 0, (status & 0x02) != 0));
            }
            if (!r.AtEnd) r.U8(); // batch separator
            calls.Add((name, parameters));
        }
        for (int c = 0; c < calls.Count; c++)
        {
            var (name, parameters) = calls[c];
            log?.Invoke($"rpc: {name} " + string.Join(", ", parameters.Select(p => $"{p.Name}={Describe(p.Value)}")));
            var items = session.ExecuteRpc(name, parameters);
            ReportEnvironment(session, w, rollback: HasError(items));
            bool error = false, afterRows = false, anyError = false;
            ReturnStatus? status = null;
            var outputs = new List<OutputValue>();
            foreach (var item in items)
            {
                if (item is StatementDone done)
                {
                    WriteDone(w, Tokens.DoneInProc, done, Tokens.DoneMore, error, afterRows);
                    error = afterRows = false;
                }
                else WriteItem(w, item, ref error, ref afterRows, s => status = s, outputs.Add);
                anyError |= error;
            }
            Tokens.ReturnStatus(w, status?.Value ?? 0);
            foreach (var o in outputs)
            {
                string bare = o.Name.TrimStart('@');
                int ordinal = parameters.FindIndex(p => p.Name.TrimStart('@').Equals(bare, StringComparison.OrdinalIgnoreCase));
                Tokens.ReturnValue(w, (ushort)Math.Max(ordinal, 0), o.Name, o.Type, o.Value);
            }
            ushort flags = (ushort)((c < calls.Count - 1 ? Tokens.DoneMore : 0) | (anyError ? Tokens.DoneError : 0));
            Tokens.DoneToken(w, Tokens.DoneProc, flags, 0, 0);
        }
    }

    private void TransactionManager(IEngineSession session, byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        ushort request = r.U16();
        IReadOnlyList<ResultItem> items = [];
        switch (request)
        {
            case 5: session.BeginTransaction(); break;           // TM_BEGIN_XACT
            case 7: session.CommitTransaction(); break;          // TM_COMMIT_XACT
            case 8:                                              // TM_ROLLBACK_XACT (to a savepoint when named)
            {
                string name = r.AtEnd ? "" : r.BVarChar();
                if (name.Length > 0) items = session.ExecuteBatch($"ROLLBACK TRANSACTION [{name}]");
                else session.RollbackTransaction();
                break;
            }
            case 9: items = session.ExecuteBatch($"SAVE TRANSACTION [{r.BVarChar()}]"); break; // TM_SAVE_XACT
            // Other requests, such as the ones for distributed transactions, come back as error
            // 50000 here, while SQL Server serves them.
            default: throw new NotSupportedException($"Transaction manager request {request}");
        }
        ReportEnvironment(session, w, rollback: request == 8);
        bool error = false, afterRows = false;
        foreach (var item in items)
            if (item is Message) WriteItem(w, item, ref error, ref afterRows, null, null);
        Tokens.DoneToken(w, Tokens.Done, error ? Tokens.DoneError : Tokens.DoneFinal, 0, 0);
    }

    // ------------------------------------------------------------------ token helpers

    private static void WriteItem(TdsWriter w, ResultItem item, ref bool error,
        ref bool afterRows, Action<ReturnStatus>? onStatus, Action<OutputValue>? onOutput)
    {
        switch (item)
        {
            case ResultSet rs when rs.Columns.Count > 0: Tokens.ResultSet(w, rs); afterRows = true; break;
            case Message msg: Tokens.Message(w, msg); error |= msg.Class > 10; break;
            case ReturnStatus s when onStatus != null: onStatus(s); break;
            case ReturnStatus s: Tokens.ReturnStatus(w, s.Value); break;
            case OutputValue o when onOutput != null: onOutput(o); break;
            case OutputValue o: Tokens.ReturnValue(w, 0, o.Name, o.Type, o.Value); break;
        }
    }

    /// <summary>A statement's DONE: a count after a result set is a SELECT's and is not added to the rows affected.</summary>
    private static void WriteDone(TdsWriter w, byte token, StatementDone done, ushort more, bool error, bool afterRows)
    {
        ushort status = (ushort)(more | (done.RowCount.HasValue ? Tokens.DoneCount : 0) | (error ? Tokens.DoneError : 0));
        ushort cmd = afterRows ? Tokens.CmdSelect : done.RowCount.HasValue ? Tokens.CmdInsert : (ushort)0;
        Tokens.DoneToken(w, token, status, cmd, done.RowCount ?? 0);
    }

    /// <summary>ENVCHANGE for a transaction begun or ended and for a changed database, as SqlClient tracks them.</summary>
    private void ReportEnvironment(IEngineSession session, TdsWriter w, bool rollback)
    {
        bool inTransaction = session.TransactionCount > 0;
        if (inTransaction && !_reportedInTransaction)
        {
            _transactionId = Interlocked.Increment(ref s_lastTransactionId);
            Tokens.EnvChangeBytes(w, Tokens.EnvBeginTran, BitConverter.GetBytes(_transactionId), []);
        }
        else if (!inTransaction && _reportedInTransaction)
        {
            Tokens.EnvChangeBytes(w, rollback ? Tokens.EnvRollbackTran : Tokens.EnvCommitTran, [], BitConverter.GetBytes(_transactionId));
        }
        _reportedInTransaction = inTransaction;
        if (!string.Equals(session.Database, _reportedDatabase, StringComparison.Ordinal))
        {
            Tokens.EnvChange(w, Tokens.EnvDatabase, session.Database, _reportedDatabase);
            _reportedDatabase = session.Database;
        }
    }

    private static bool HasError(IReadOnlyList<ResultItem> items) => items.Any(i => i is Message { Class: > 10 });

    private static string ProcNameOf(ushort id) =>
        id < ProcNames.Length && id > 0 ? ProcNames[id] : throw new NotSupportedException($"RPC proc id {id}");

    private static string Describe(object? v) => v switch
    {
        null => "NULL",
        string s => s.Length > 200 ? $"'{s[..200]}...'" : $"'{s}'",
        TableValue t => $"<{t.TypeName}: {t.Rows.Count} rows>",
        byte[] b => $"0x{Convert.ToHexString(b.AsSpan(0, Math.Min(b.Length, 32)))}",
        _ => v.ToString() ?? "",
    };
}
