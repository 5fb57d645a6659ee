// Stand-in for Microsoft SQL Server (see TdsServer.cs): serves on 127.0.0.1 at the port that the
// first argument gives (14330 when none), with the users of seed.json, until it is stopped.
using SqlServerStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 14330;
using var server = new TdsServer(port, Path.Combine(AppContext.BaseDirectory, "seed.json"));
Console.WriteLine($"SQL Server stand-in listening on {server.Address} (global database {server.Procedures.GlobalDatabase})");
await Task.Delay(Timeout.Infinite);
