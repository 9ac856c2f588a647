using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.DataLayer.Vehicles;
using Braroro.Elvovia.TC.Libs.DataModels.Vehicles;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The vehicle adapter's REST jobs over a store seeded with two vehicles; its ISU API is absent.
    /// </summary>
    public class VehicleControllerTests : IClassFixture<VehicleControllerTests.SeededAdapter>
    {
        public sealed class SeededAdapter : IDisposable
        {
            public readonly StartedProgram Adapter;

            public SeededAdapter()
            {
                var store = StartedProgram.NewStore();
                var agent = new VehicleAgent(store);
                agent.Update(new Vehicle { ExternalCode = "A1", PlateNumber = "AA111AA", Type = 3 });
                agent.Update(new Vehicle { ExternalCode = "B2", PlateNumber = "BB222BB", Type = 3 });
                // Nothing listens on the port this adapter polls, and the tests expect the store
                // to hold exactly the two seeded vehicles.
                Adapter = AdapterWithoutIsu(store);
            }

            public void Dispose() => Adapter.Dispose();
        }

        private readonly StartedProgram adapter;

        private static StartedProgram AdapterWithoutIsu(string store)
            => StartedProgram.Service(StartedProgram.VehicleAdapter, store, $"--IsuVehicleAdapter:IsuRest:BaseAddress=http://127.0.0.1:{StartedProgram.FreePort()}/");

        public VehicleControllerTests(SeededAdapter seeded) => adapter = seeded.Adapter;

        private static string[] Codes(JsonNode vehicles) => vehicles.AsArray().Select(v => (string)v["externalCode"]).ToArray();

        [Fact]
        public void PingAnswers()
        {
            var response = adapter.Get("/api/Vehicle/ping");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public void GetVehiclesListsAll()
        {
            // Assert.Equal compares sequences in order, so the list must come back in the seeded
            // order.
            Assert.Equal(["A1", "B2"], Codes(adapter.GetJson("/api/Vehicle")));
        }

        [Fact]
        public void GetVehiclesByCodeListsThatCodeOnly()
        {
            Assert.Equal(["B2"], Codes(adapter.GetJson("/api/Vehicle/B2")));
            // An unknown code answers an empty array with a success status; GetJson would throw on
            // any other status.
            Assert.Empty(Codes(adapter.GetJson("/api/Vehicle/NOPE")));
        }

        [Fact]
        public async Task PostVehicleUserSetsTheUserOfThatVehicle()
        {
            // This changes the fixture's shared store; the other tests in the class look only at
            // codes and status codes, so the new user does not affect them.
            var response = await StartedProgram.Http.PostAsync(adapter.Url + "/api/Vehicle/VehicleUser?externalCode=A1&userName=alice", null);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var users = adapter.GetJson("/api/Vehicle").AsArray().ToDictionary(v => (string)v["externalCode"], v => (string)v["userName"]);
            Assert.Equal("alice", users["A1"]);
            // B2 was never given a user, so its userName comes back null.
            Assert.Null(users["B2"]);
        }

        [Fact]
        public async Task BrokenStoreAnswersAnErrorAndTheServiceKeepsRunning()
        {
            var store = StartedProgram.NewStore();
            // A store that is not JSON makes the read fail: the reply is a 500 whose body carries
            // the parser's message, and the ping afterwards shows the process still serves
            // requests.
            File.WriteAllText(store, "not json");
            using var broken = AdapterWithoutIsu(store);

            var response = broken.Get("/api/Vehicle");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Unexpected character", await response.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.OK, broken.Get("/api/Vehicle/ping").StatusCode);
        }
    }

    /// <summary>
    /// The vehicle adapter's polling job against the ISU API stand-in.
    /// </summary>
    public class PollingJobTests : IClassFixture<PollingJobTests.Servers>
    {
        public sealed class Servers : IDisposable
        {
            public readonly StandIns StandIns = new StandIns();

            public void Dispose() => StandIns.Dispose();
        }

        private readonly StandIns standIns;

        public PollingJobTests(Servers servers) => standIns = servers.StandIns;

        private StartedProgram PollingAdapter(string store, params string[] args)
            => StartedProgram.Service(StartedProgram.VehicleAdapter, store, [$"--IsuVehicleAdapter:IsuRest:BaseAddress=http://127.0.0.1:{standIns.Isu}/api/", "--IsuVehicleAdapter:Timer:DueTime=00:00:00.1", "--IsuVehicleAdapter:Timer:Period=00:00:00.5", .. args]);

        [Fact]
        public void PolledVehiclesAreMappedIntoTheStore()
        {
            using var adapter = PollingAdapter(StartedProgram.NewStore());

            adapter.Until(() => adapter.GetJson("/api/Vehicle").AsArray().Count == 3, "three vehicles");

            var vehicle = adapter.GetJson("/api/Vehicle/1001").AsArray().Single();
            Assert.Equal("AB123CD", (string)vehicle["plateNumber"]);
            Assert.Equal(90, (int)vehicle["heading"]);
            Assert.Equal(45.47, (double)vehicle["position"]["latitude"]);
            Assert.Equal(9.19, (double)vehicle["position"]["longitude"]);
            Assert.Equal(1, (int)vehicle["status"]);
            Assert.Equal(7, (int)vehicle["subSystemID"]);
            Assert.Equal(3, (int)vehicle["type"]);
            Assert.Equal(new DateTime(2025, 12, 13, 10, 0, 0, DateTimeKind.Utc), (DateTime)vehicle["lastUpdateTime"]);
            // Data is a path relative to the working directory, which each StartedProgram creates
            // anew, so these files can only come from this adapter.
            Assert.All(["LoginResponse", "VehiclesResponse", "Vehicles"], name => Assert.True(File.Exists(Path.Combine(adapter.WorkingFolder, "Data", name + ".json")), name));
        }

        [Fact]
        public void UpdateVehiclesFalseLeavesTheStoreUntouched()
        {
            var store = StartedProgram.NewStore();
            using var adapter = PollingAdapter(store, "--IsuVehicleAdapter:UpdateVehicles=false");

            // The job still fetches the three vehicles and prints that it skips them; the absent
            // store file shows nothing was written.
            adapter.WaitFor("Skip update 3 vehicles by configuration");

            Assert.False(File.Exists(store));
        }

        [Fact]
        public void RefusedLoginFailsEachTickAndUpdatesNothing()
        {
            var store = StartedProgram.NewStore();
            using var adapter = PollingAdapter(store, "--IsuVehicleAdapter:IsuRest:EndPointLogin=login?username=isu&password=wrong");

            // Waiting for the error twice, with a 0.5 s period, shows that the job outlives a
            // failed tick and tries again.
            adapter.WaitFor("ValidationException: Error on Rest Api Login", 2);

            Assert.False(File.Exists(store));
            Assert.Equal(HttpStatusCode.OK, adapter.Get("/api/Vehicle/ping").StatusCode);
        }

        [Fact]
        public void AReplyWithNoVehiclesIsLogged()
        {
            var vehicles = Path.Combine(Directory.CreateTempSubdirectory().FullName, "none.json");
            File.WriteAllText(vehicles, "[]");
            using var empty = new StandIns($"--Isu:VehiclesFile={vehicles}");
            var store = StartedProgram.NewStore();
            using var adapter = StartedProgram.Service(StartedProgram.VehicleAdapter, store, $"--IsuVehicleAdapter:IsuRest:BaseAddress=http://127.0.0.1:{empty.Isu}/api/", "--IsuVehicleAdapter:Timer:DueTime=00:00:00.1");

            adapter.WaitFor("No vehicles was found");

            Assert.False(File.Exists(store));
        }
    }
}
