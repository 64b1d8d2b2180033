// Stand-in for Microsoft SQL Server (development and tests only). Start it with
//   dotnet run --project stubs/SqlServer -- --port 1433 --data <folder> [--verbose]
// It listens on 127.0.0.1 only and runs until it is stopped.
namespace SqlServerStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        int port = 1433;
        string data = Path.Combine(Directory.GetCurrentDirectory(), "sqlserver-data");
        bool verbose = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
                case "--data" when i + 1 < args.Length: data = Path.GetFullPath(args[++i]); break;
                case "--verbose": verbose = true; break;
                default:
                    Console.Error.WriteLine("usage: SqlServerStandIn [--port 1433] [--data <folder>] [--verbose]");
                    return 2;
            }
        }

        using var server = new StandInServer(data, port);
        server.Log = verbose ? m => Console.WriteLine(m) : m => { if (m.Contains("failed")) Console.Error.WriteLine(m); };
        server.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{server.Port} (data: {data})");

        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.Wait();
        return 0;
    }
}
