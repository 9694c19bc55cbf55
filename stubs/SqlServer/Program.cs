// Stand-in for SQL Server, for the machines that have none. It is not SQL Server: it speaks as much
// of TDS 7.4 as Mono's System.Data.SqlClient needs, on 127.0.0.1, and runs the T-SQL that this
// project sends on SQLite, one file per database in its data folder. Nothing is canned: every
// answer is computed from the SQL and the stored data.
//
// Settings: --port N (default 14330), --data FOLDER (default ./data), --sa-password P (default the
// environment variable SQLSTANDIN_SA_PASSWORD).
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            settings[args[i].TrimStart('-')] = args[i + 1];
        }

        var port = int.Parse(settings.GetValueOrDefault("port", "14330"));
        var saPassword = settings.GetValueOrDefault("sa-password", Environment.GetEnvironmentVariable("SQLSTANDIN_SA_PASSWORD"));
        if (string.IsNullOrEmpty(saPassword))
        {
            Console.Error.WriteLine("Set sa's password: --sa-password P or SQLSTANDIN_SA_PASSWORD.");
            Environment.Exit(2);
        }

        var server = new Server(Path.GetFullPath(settings.GetValueOrDefault("data", "data")), saPassword);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1,{port}, data in {server.DataFolder}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(server, client).Run()) { IsBackground = true }.Start();
        }
    }
}
