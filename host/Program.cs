// The host: starts the app as the Android head does (optionally against the server stand-in,
// --server URL or ZALRARIA_SERVER), prints the screen, then runs typed commands from standard
// input, one a line, printing the screen after each; ends on quit or end of input with OnSleep.
using System;
using Zalraria.Platform;

var server = Environment.GetEnvironmentVariable("ZALRARIA_SERVER");
for (int i = 0; i < args.Length - 1; i++)
    if (args[i] == "--server") server = args[i + 1];

Console.WriteLine($"Zalraria {(string.IsNullOrEmpty(server) ? "(sin servidor local)" : "→ " + server)}. Comandos: {Driver.Commands}");
var driver = AppHost.Start(server);
Console.Write(driver.Render());
string line;
while (!driver.Quit && (line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#")) continue;
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    Console.Write(driver.Run(line));
}
AppHost.Sleep();
