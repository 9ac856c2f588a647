// Stand-in for the shared framework (see README.md): the vehicle data layer, kept in one JSON file
// that both services share, and the database settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.DataModels.Vehicles;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.DataModels.Vehicles
{
    /// <summary>
    /// The numeric codes come from the services' settings.
    /// </summary>
    public enum VehicleStatus
    {
    }

    public class Vehicle
    {
        public long VehicleID { get; set; }

        public string ExternalCode { get; set; }

        public string PlateNumber { get; set; }

        public int SubSystemID { get; set; }

        public int Type { get; set; }

        public string Description { get; set; }

        public int Heading { get; set; }

        public VehicleStatus Status { get; set; }

        public DateTime LastUpdateTime { get; set; }

        public DateTime StatusTime { get; set; }

        public GeographyPoint Position { get; set; }

        /// <summary>
        /// The stand-in keeps the vehicle's user on the vehicle.
        /// </summary>
        public string UserName { get; set; }
    }

    public class VehicleUser
    {
        public string ExternalCode { get; set; }

        public string UserName { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer.Vehicles
{
    public interface IVehicleAgent
    {
        /// <summary>
        /// All vehicles; a given external code or type keeps only the vehicles that have it.
        /// </summary>
        IEnumerable<Vehicle> Select(string externalCode = null, int? vehicleType = null);

        void Update(Vehicle vehicle);

        void Update(VehicleUser vehicleUser);
    }

    /// <summary>
    /// Keeps the vehicles in one JSON file; a missing file is an empty store.
    /// </summary>
    public class VehicleAgent : IVehicleAgent
    {
        private readonly string storeFile;

        private readonly object writing = new object();

        public VehicleAgent(string storeFile) => this.storeFile = Path.GetFullPath(storeFile);

        public IEnumerable<Vehicle> Select(string externalCode = null, int? vehicleType = null)
            => Read().Where(v => (externalCode == null || v.ExternalCode == externalCode) && (vehicleType == null || v.Type == vehicleType));

        /// <summary>
        /// The vehicle with the same external code takes the new values but keeps its ID and user;
        /// an unknown one is added with the next ID.
        /// </summary>
        public void Update(Vehicle vehicle)
        {
            lock (writing)
            {
                var vehicles = Read();
                var index = vehicles.FindIndex(v => v.ExternalCode == vehicle.ExternalCode);
                if (index < 0)
                {
                    vehicle.VehicleID = vehicles.Select(v => v.VehicleID).DefaultIfEmpty().Max() + 1;
                    vehicles.Add(vehicle);
                }
                else
                {
                    vehicle.VehicleID = vehicles[index].VehicleID;
                    vehicle.UserName = vehicles[index].UserName;
                    vehicles[index] = vehicle;
                }

                Write(vehicles);
            }
        }

        /// <summary>
        /// Sets the user of the vehicles with that external code; no match changes nothing.
        /// </summary>
        public void Update(VehicleUser vehicleUser)
        {
            lock (writing)
            {
                var vehicles = Read();
                var matches = vehicles.Where(v => v.ExternalCode == vehicleUser.ExternalCode).ToList();
                matches.ForEach(v => v.UserName = vehicleUser.UserName);
                if (matches.Count > 0)
                    Write(vehicles);
            }
        }

        private List<Vehicle> Read()
            => File.Exists(storeFile) ? JsonConvert.DeserializeObject<List<Vehicle>>(File.ReadAllText(storeFile)) ?? new List<Vehicle>() : new List<Vehicle>();

        // Written beside, then renamed over the store, so a reader never sees half a file.
        private void Write(List<Vehicle> vehicles)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(storeFile));
            File.WriteAllText(storeFile + ".tmp", JsonConvert.SerializeObject(vehicles, Formatting.Indented));
            File.Move(storeFile + ".tmp", storeFile, true);
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataAccess
{
    public interface IDatabaseConfig
    {
        List<DatabaseConnection> Connections { get; }
    }

    public class DatabaseConnection
    {
        public string Name { get; set; }

        public string DataBase { get; set; }

        public string Server { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// Encrypted: read through ICrypter.Decrypt.
        /// </summary>
        public string Password { get; set; }
    }

    [ConfigSection("DataAccess")]
    internal class DatabaseConfig : IDatabaseConfig
    {
        public List<DatabaseConnection> Connections { get; set; } = new List<DatabaseConnection>();
    }
}
