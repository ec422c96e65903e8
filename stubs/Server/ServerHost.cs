// Stand-in for the Zalraria app backend (https://app.example/api/...) and the third-party services the app
// calls (Spreedly, Neutrino, Mapbox, Google Maps, Raygun, Google Cloud Storage). It is a stand-in: it runs on
// 127.0.0.1, keeps its state in memory, seeds it from seed.json and computes every answer from the requests
// it has received. Requests arrive with their path and query kept and the host dropped, so routes go by path.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Zalraria.Server;

/// <summary>
/// In-process use (tests): <c>var app = ServerHost.Build(port); await app.StartAsync();</c> then
/// <c>app.State()</c> is the live <see cref="ServerState"/>; <c>await app.StopAsync()</c> ends it.
/// Port 0 picks a free port (read it from <c>app.Urls</c> after start). seedPath defaults to seed.json beside the assembly.
/// </summary>
public static class ServerHost
{
    public static WebApplication Build(int port, string seedPath = null)
    {
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        b.WebHost.UseUrls($"http://127.0.0.1:{port}");
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        var state = ServerState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        b.Services.AddSingleton(state);
        var app = b.Build();
        var r = new Routes(app, state);
        AccountApi.Map(r);
        RideApi.Map(r);
        ThirdPartyApi.Map(r);
        app.MapFallback("{*path}", (HttpContext c) => Results.Json(new { errors = new[] { new { key = "route", message = $"Ruta desconocida: {c.Request.Method} {c.Request.Path}" } } }, Json.Options, statusCode: 404));
        return app;
    }

    public static ServerState State(this WebApplication app) => app.Services.GetRequiredService<ServerState>();
}

/// <summary>An error answer: {"errors":[{key,message}]} with the status, or the given body.</summary>
public class ApiError(int status, string message, object body = null) : Exception(message)
{
    public int Status = status;
    public object Body = body ?? new { errors = new[] { new { key = "error", message } } };
}

public class Routes(WebApplication app, ServerState s)
{
    public ServerState S = s;

    /// <summary>App API route: path is relative to /api/.</summary>
    public void Api(string method, string path, Func<Req, object> h) => Raw(method, "/api/" + path, h);

    public void Raw(string method, string path, Func<Req, object> h) => app.MapMethods(path, [method], async (HttpContext c) =>
    {
        JsonNode body = null;
        var text = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
        try { if (!string.IsNullOrWhiteSpace(text)) body = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
        catch (JsonException) { return Results.Json(new { errors = new[] { new { key = "json", message = "El cuerpo no es JSON válido." } } }, Json.Options, statusCode: 400); }
        try
        {
            // Serialised under the lock too: the answers are lazy views of the state.
            lock (S)
            {
                S.ExpireBookings();
                var result = h(new Req(c, body, S));
                return result as IResult ?? Results.Content(JsonSerializer.Serialize(result, Json.Options), "application/json; charset=utf-8");
            }
        }
        catch (ApiError e) { return Results.Json(e.Body, Json.Options, statusCode: e.Status); }
        catch (Exception e)
        {
            Console.Error.WriteLine($"{c.Request.Method} {c.Request.Path}: {e}");
            return Results.Json(new { errors = new[] { new { key = "server", message = "Ocurrió un error en el servidor. Intenta de nuevo más tarde." } } }, Json.Options, statusCode: 500);
        }
    });
}

/// <summary>One request: query, JSON body (keys looked up without case) and the user known by X-zalraria-token.</summary>
public class Req(HttpContext c, JsonNode body, ServerState s)
{
    public HttpContext Ctx = c;
    public JsonNode Body = body;
    public ServerState S = s;

    public string Q(string key) => Ctx.Request.Query[key].FirstOrDefault();
    public double QD(string key) => Json.Num(Q(key));
    public string Token => Ctx.Request.Headers["X-zalraria-token"].FirstOrDefault();
    public User UserOrNull => S.ByToken(Token);
    /// <summary>The signed-in user; 401 without "msg" (the app then signs out) when the token is missing or unknown.</summary>
    public User U => UserOrNull ?? throw new ApiError(401, "Tu sesión expiró. Inicia sesión de nuevo.");

    /// <summary>Body value by dotted path ("a.b.c"), as text; numbers and booleans as written.</summary>
    public string B(string path) => Json.Str(path.Split('.').Aggregate(Body, (n, k) => n is JsonObject o ? o[k] : null));
    public int BI(string path) => (int)Json.Num(B(path));
    public double BD(string path) => Json.Num(B(path));
    public bool BB(string path) => string.Equals(B(path), "true", StringComparison.OrdinalIgnoreCase);
}

public static class Json
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        IncludeFields = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static string Str(JsonNode n) => n switch
    {
        JsonValue v when v.TryGetValue<string>(out var s) => s,
        JsonValue v => v.ToJsonString(),
        _ => null,
    };

    public static double Num(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

    /// <summary>Dates go out as the local wall-clock time without a zone, as the app compares them with DateTime.Now.</summary>
    public static string D(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
    public static string D(DateTime? t) => t == null ? null : D(t.Value);

    public static string Digits(string s) => new((s ?? "").Where(char.IsDigit).ToArray());
}

public static class Geo
{
    /// <summary>Great-circle distance in metres.</summary>
    public static double Meters(double lat1, double lng1, double lat2, double lng2)
    {
        double R = 6371000, r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
        var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
        return 2 * R * Math.Asin(Math.Sqrt(a));
    }

    /// <summary>Ray casting over a ring of [lat, lng] points.</summary>
    public static bool Inside(double lat, double lng, double[][] ring)
    {
        var inside = false;
        for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            if ((ring[i][1] > lng) != (ring[j][1] > lng) &&
                lat < (ring[j][0] - ring[i][0]) * (lng - ring[i][1]) / (ring[j][1] - ring[i][1]) + ring[i][0])
                inside = !inside;
        return inside;
    }

    /// <summary>Google's encoded polyline format for [lat, lng] points.</summary>
    public static string Encode(IEnumerable<double[]> points)
    {
        var sb = new StringBuilder();
        long pLat = 0, pLng = 0;
        foreach (var p in points)
        {
            long lat = (long)Math.Round(p[0] * 1e5), lng = (long)Math.Round(p[1] * 1e5);
            foreach (var d in new[] { lat - pLat, lng - pLng })
            {
                var v = d < 0 ? ~(d << 1) : d << 1;
                for (; v >= 0x20; v >>= 5) sb.Append((char)((0x20 | (v & 0x1f)) + 63));
                sb.Append((char)(v + 63));
            }
            (pLat, pLng) = (lat, lng);
        }
        return sb.ToString();
    }
}
