// Stand-in for Microsoft SQL Server (development and tests only): listens on 127.0.0.1, speaks TDS
// to Microsoft.Data.SqlClient and hands the T-SQL to the engine (Engine/, on SQLite).
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn;

/// <summary>
/// The SQL Server stand-in. <c>new StandInServer(folder).Start()</c>, then connect with
/// <see cref="ConnectionString"/>. Port 0 picks a free loopback port.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly IEngine _engine;
    private readonly bool _ownsEngine;
    private readonly int _requestedPort;
    private readonly Dictionary<TcpClient, Thread> _clients = new();
    private TcpListener? _listener;
    private int _nextSpid = 51;

    /// <summary>Serves the given engine.</summary>
    public StandInServer(IEngine engine, int port = 0)
    {
        _engine = engine;
        _requestedPort = port;
    }

    /// <summary>Serves the engine of this assembly over the databases in dataFolder (one SQLite file each).</summary>
    public StandInServer(string dataFolder, int port = 0) : this(CreateEngine(dataFolder), port) => _ownsEngine = true;

    /// <summary>The port listened on (known after Start).</summary>
    public int Port { get; private set; }

    /// <summary>Called with each batch and RPC received, and with failures; null for silence.</summary>
    public Action<string>? Log { get; set; }

    /// <summary>A connection string for SqlClient, as the program uses them (MARS on, no encryption).</summary>
    public string ConnectionString(string database = "master") =>
        $"Server=127.0.0.1,{Port};Database={database};User ID=sa;Password=StandIn1!;Encrypt=False;TrustServerCertificate=True;MultipleActiveResultSets=True";

    public void Start()
    {
        _listener = new TcpListener(IPAddress.Loopback, _requestedPort);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        new Thread(AcceptLoop) { IsBackground = true, Name = "sqlserver-standin-accept" }.Start();
    }

    private void AcceptLoop()
    {
        var listener = _listener!;
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException or InvalidOperationException) { return; }
            client.NoDelay = true;
            var connection = new TdsConnection(client, _engine, (ushort)Interlocked.Increment(ref _nextSpid), Log);
            var thread = new Thread(() =>
            {
                connection.Run();
                lock (_clients) _clients.Remove(client);
            }) { IsBackground = true };
            lock (_clients) _clients[client] = thread;
            thread.Start();
        }
    }

    /// <summary>Stops listening, closes every connection and waits (briefly) for them to end.</summary>
    public void Stop()
    {
        _listener?.Stop();
        List<Thread> threads;
        lock (_clients)
        {
            threads = [.. _clients.Values];
            foreach (var c in _clients.Keys) c.Dispose();
        }
        foreach (var t in threads) t.Join(TimeSpan.FromSeconds(5));
    }

    public void Dispose()
    {
        Stop();
        if (_ownsEngine) (_engine as IDisposable)?.Dispose();
    }

    private static IEngine CreateEngine(string dataFolder)
    {
        Directory.CreateDirectory(dataFolder);
        return new SqlEngine(dataFolder);
    }
}
