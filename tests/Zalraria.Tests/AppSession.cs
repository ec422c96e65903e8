using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Xunit;
using Zalraria.Server;

namespace Zalraria.Tests
{
    /// <summary>
    /// One app from its start: the server stand-in in this process (port 0, fresh seed) and the host
    /// in a process of its own with an empty data folder, driven by the commands a person types.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public WebApplication Server { get; }
        public ServerState State { get; }
        public string Screen { get; private set; }
        Process _host;
        readonly string _data = Directory.CreateTempSubdirectory("zalraria-test").FullName;

        /// <param name="appVersion">The installed app's version (ZALRARIA_APP_VERSION), if not the default.</param>
        public AppSession(string appVersion = null)
        {
            Server = ServerHost.Build(0);
            Server.StartAsync().GetAwaiter().GetResult();
            State = Server.State();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Zalraria.sln"))) root = Path.GetDirectoryName(root);
            var dll = Directory.GetFiles(Path.Combine(root, "host", "bin"), "Zalraria.Host.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
            var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --server {Server.Urls.First()}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.Environment["ZALRARIA_DATA"] = _data;
            if (appVersion != null) start.Environment["ZALRARIA_APP_VERSION"] = appVersion;
            _host = Process.Start(start);
            _host.StandardInput.WriteLine("wait 0");
            Screen = ReadUntil("> wait 0");
        }

        /// <summary>A cold start: the host quits and a new one starts on the same data folder.</summary>
        public string Restart()
        {
            _host.StandardInput.WriteLine("quit");
            _host.WaitForExit(20000);
            _host = Process.Start(_host.StartInfo);
            _host.StandardInput.WriteLine("wait 0");
            return Screen = ReadUntil("> wait 0");
        }

        /// <summary>Runs one typed command and returns the screen it leaves.</summary>
        public string Run(string command)
        {
            // "wait 0" after each command marks where that command's screen ends.
            _host.StandardInput.WriteLine(command);
            _host.StandardInput.WriteLine("wait 0");
            ReadUntil("> " + command);
            Screen = ReadUntil("> wait 0");
            return Screen;
        }

        /// <summary>Signs the seeded user in by SMS code; returns the screen "Iniciar sesión" leaves (the update prompt).</summary>
        public string SignIn()
        {
            Run("tap Ingresa tu celular");
            Run("type Número 5512345678");
            Run("tap Siguiente");
            Run("type \"4 dígitos\" " + SmsCode("5512345678"));
            return Run("tap Iniciar sesión");
        }

        public string SmsCode(string phone)
        {
            lock (State) return State.LastSmsCode(phone);
        }

        string ReadUntil(string prefix)
        {
            var text = new StringBuilder();
            string line;
            while ((line = _host.StandardOutput.ReadLine()) != null && !line.StartsWith(prefix))
                text.AppendLine(line);
            if (line == null) throw new InvalidOperationException("El host terminó:\n" + text);
            return text.ToString();
        }

        public void Dispose()
        {
            try { _host.StandardInput.WriteLine("quit"); _host.WaitForExit(20000); } catch (IOException) { }
            if (!_host.HasExited) _host.Kill(true);
            Server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(_data, true);
        }
    }

    /// <summary>The seeded user signed in from the app's start (the update prompt declined, the map shown), with the server state set first and the device where asked.</summary>
    static class Signed
    {
        public static AppSession In(Action<ServerState> setup = null, string gps = "19.4326 -99.1332")
        {
            var app = new AppSession();
            lock (app.State) setup?.Invoke(app.State);
            app.Run("gps " + gps);
            app.SignIn();
            Assert.Contains("== MainMapView", app.Run("answer Cancelar"));
            app.Run("wait 1");
            return app;
        }

        public static User Ana(this AppSession app) { lock (app.State) return app.State.ById("1001"); }
    }
}
