using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.DataLayer.Vehicles;
using Braroro.Elvovia.TC.Libs.DataModels.Vehicles;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// GET isusmission against the Mistic and Mireo stand-ins, over a store seeded around event EV-T.
    /// </summary>
    public class IsusMissionTests : IClassFixture<IsusMissionTests.Servers>
    {
        public sealed class Servers : IDisposable
        {
            public readonly StandIns StandIns;

            public readonly string Store = StartedProgram.NewStore();

            public readonly string Events = Path.Combine(Directory.CreateTempSubdirectory().FullName, "events.json");

            public readonly StartedProgram Adapter;

            public Servers()
            {
                File.WriteAllText(Events, """{ "EV-T": { "Latitude": 45.0, "Longitude": 9.0 } }""");
                StandIns = new StandIns($"--Mistic:EventsFile={Events}");

                // North of the event by 0.005°, 0.01° and 0.02° (about 556, 1112 and 2224 m).
                var agent = new VehicleAgent(Store);
                // "outside" lies about 11 km away, beyond the 3000 m radius the tests use, and
                // "other type" is the nearest but has type 5; the expected replies leave both out.
                foreach (var (code, latitude, type) in new[] { ("far", 45.02, 3), ("near", 45.005, 3), ("outside", 45.1, 3), ("middle", 45.01, 3), ("other type", 45.001, 5) })
                    agent.Update(new Vehicle { ExternalCode = code, Description = code, Type = type, Position = new GeographyPoint(latitude, 9.0) });
                Adapter = RoutingAdapter();
            }

            /// <summary>
            /// Caller arguments come after the defaults, and the command-line configuration keeps
            /// the last value given for a key, so a caller can replace the database server, as the
            /// last test does.
            /// </summary>
            public StartedProgram RoutingAdapter(params string[] args)
                => StartedProgram.Service(StartedProgram.RoutingAdapter, Store, [$"--IsuRoutingAdapter:MireoRest:BaseAddress=http://127.0.0.1:{StandIns.Mireo}/route/v1/driving/", $"--DataAccess:Connections:0:Server=127.0.0.1,{StandIns.Mistic}", .. args]);

            public void Dispose()
            {
                Adapter.Dispose();
                StandIns.Dispose();
            }
        }

        private readonly Servers servers;

        public IsusMissionTests(Servers servers) => this.servers = servers;

        /// <summary>
        /// "Count: names of the list".
        /// </summary>
        private static string Mission(StartedProgram adapter, string query)
        {
            var reply = adapter.GetJson("/isusmission?" + query);
            // A result reads as "3: near, middle, far"; with an empty list it is "0: " with a
            // trailing space, the form the tests compare against.
            return $"{reply["Count"]}: " + string.Join(", ", reply["list"].AsArray().Select(route => (string)route["VehicleName"]));
        }

        [Fact]
        public void VehiclesInsideTheRadiusComeRankedAndPaged()
        {
            var reply = servers.Adapter.GetJson("/isusmission?searchRadius=3000&eventCode=EV-T");

            Assert.Equal(3, (int)reply["Count"]);
            Assert.Equal(["near", "middle", "far"], reply["list"].AsArray().Select(route => (string)route["VehicleName"]));
            Assert.Equal(556, (int)reply["list"][0]["Distance"], 1.0);
            Assert.True((int)reply["list"][0]["Duration"] > 0);
            // With one route per page, page 2 holds the second-nearest vehicle, while Count stays
            // 3: it is the number of vehicles inside the radius, not the size of the page.
            Assert.Equal("3: middle", Mission(servers.Adapter, "searchRadius=3000&eventCode=EV-T&limit=1&page=2"));
        }

        [Fact]
        public void NoUsableEventGivesNothing()
        {
            var routesAsked = servers.StandIns.Program.Count("Mireo route");

            Assert.Equal("0: ", Mission(servers.Adapter, "searchRadius=3000"));
            Assert.Equal("0: ", Mission(servers.Adapter, "searchRadius=0&eventCode=EV-T"));
            Assert.Equal(routesAsked, servers.StandIns.Program.Count("Mireo route"));
            Assert.Equal("0: ", Mission(servers.Adapter, "searchRadius=3000&eventCode=NOPE"));
        }

        [Fact]
        public void AsyncRequestsGiveTheSameSet()
        {
            using var adapter = servers.RoutingAdapter("--IsuRoutingAdapter:MireoRest:AsyncRequest=true");

            Assert.Equal("3: near, middle, far", Mission(adapter, "searchRadius=3000&eventCode=EV-T"));
        }

        [Fact]
        public void EventsAreFoundOnceTheDatabaseComesUp()
        {
            var port = StartedProgram.FreePort();
            using var adapter = servers.RoutingAdapter($"--DataAccess:Connections:0:Server=127.0.0.1,{port}");
            Assert.Equal("0: ", Mission(adapter, "searchRadius=3000&eventCode=EV-T"));

            using var database = new StandIns($"--Mistic:EventsFile={servers.Events}", $"--Mistic:Port={port}");
            // Polling until a vehicle comes back shows that the adapter tries the database again
            // on later requests after the first one failed.
            adapter.Until(() => Mission(adapter, "searchRadius=3000&eventCode=EV-T") != "0: ", "the event once the database is up");
            Assert.Equal("3: near, middle, far", Mission(adapter, "searchRadius=3000&eventCode=EV-T"));
        }
    }
}
