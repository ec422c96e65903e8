// Stand-in for the Zalraria app backend and the third-party services it calls: starts the server.
// Usage: dotnet run --project stubs/Server [-- --port N | N] [--seed path/to/seed.json]
using Zalraria.Server;

var port = 5080;
string seed = null;
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
    else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];
    else if (int.TryParse(args[i], out var p)) port = p;
}

var app = ServerHost.Build(port, seed);
Console.WriteLine($"Servidor de prueba de Zalraria en http://127.0.0.1:{port} (Ctrl+C para terminar)");
app.Run();
