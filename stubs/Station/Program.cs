// Starts the stand-in for the station (see StationServer.cs):
//   dotnet run --project stubs/Station -- [port] [dataFolder]
using StationStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 19336;
var dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");

var server = new StationServer(port, dataFolder);
server.Start();
Console.WriteLine($"Station stand-in listening on 127.0.0.1:{server.Port}, serving {Path.GetFullPath(dataFolder)}");
await Task.Delay(Timeout.Infinite);
