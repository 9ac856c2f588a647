// Stand-in servers for the two services' outside peers, which cannot be had here: the ISU
// vehicle-tracking API, the Mireo routing service and the Mistic SQL Server (MisticServer.cs). Each
// listens on its own loopback port and works on the data files named in appsettings.json.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace StandInServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var settings = builder.Configuration;
            var isu = "*:" + settings["Isu:Port"];
            var mireo = "*:" + settings["Mireo:Port"];
            builder.WebHost.UseUrls("http://127.0.0.1:" + settings["Isu:Port"], "http://127.0.0.1:" + settings["Mireo:Port"]);
            var app = builder.Build();
            var authKeys = new ConcurrentDictionary<string, string>();

            // ISU: the login answers a new key for the user and password of the settings.
            app.MapGet("/api/login", (string username, string password) =>
            {
                Console.WriteLine($"ISU login of <{username}>");
                if (username != settings["Isu:Username"] || password != settings["Isu:Password"])
                    return Results.Json(new { status = new { code = 401, message = "Wrong user name or password" } }, statusCode: 401);

                var authKey = Guid.NewGuid().ToString("N");
                authKeys[authKey] = username;
                return Results.Json(new { data = new { username, authKey } });
            }).RequireHost(isu);

            // ISU: the vehicles of the data file, for a key that the login issued.
            app.MapGet("/api/vehicles", (string key) =>
            {
                Console.WriteLine("ISU vehicles asked");
                if (key == null || !authKeys.ContainsKey(key))
                    return Results.Json(new { status = new { code = 403, message = "Unknown auth key" } }, statusCode: 403);

                var vehicles = JsonNode.Parse(File.ReadAllText(DataFile(settings["Isu:VehiclesFile"])));
                return Results.Json(new JsonObject { ["data"] = new JsonObject { ["vehicles"] = vehicles } });
            }).RequireHost(isu);

            // Mireo: "{lon},{lat};{lon},{lat}.json" gives one route over the great circle, driven at
            // the speed of the settings.
            app.MapGet("/route/v1/driving/{coordinates}", (string coordinates) =>
            {
                Console.WriteLine($"Mireo route {coordinates}");
                var points = coordinates.EndsWith(".json") ? coordinates[..^5].Split(';') : Array.Empty<string>();
                var numbers = points.Select(p => p.Split(',')).Where(p => p.Length == 2).SelectMany(p => p).ToArray();
                if (points.Length != 2 || numbers.Length != 4 || !numbers.All(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                    return Results.Json(new { code = "InvalidQuery", message = "Expected {lon},{lat};{lon},{lat}.json" }, statusCode: 400);

                var value = numbers.Select(n => double.Parse(n, CultureInfo.InvariantCulture) * Math.PI / 180).ToArray();
                var a = Math.Pow(Math.Sin((value[3] - value[1]) / 2), 2) + Math.Cos(value[1]) * Math.Cos(value[3]) * Math.Pow(Math.Sin((value[2] - value[0]) / 2), 2);
                var distance = 2 * 6371000 * Math.Asin(Math.Sqrt(a));
                var duration = distance / (settings.GetValue<double>("Mireo:SpeedKmh") / 3.6);
                return Results.Json(new { code = "Ok", routes = new[] { new { distance = (int)Math.Round(distance), duration = (int)Math.Round(duration) } } });
            }).RequireHost(mireo);

            MisticServer.Start(settings);
            app.Run();
        }

        /// <summary>
        /// A data file named relative to this program's folder.
        /// </summary>
        public static string DataFile(string name) => Path.GetFullPath(name, AppContext.BaseDirectory);
    }
}
