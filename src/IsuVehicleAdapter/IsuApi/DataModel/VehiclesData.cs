/*
 * Envelope types for a response shaped as data holding a vehicles array.
 */
namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi.DataModel
{
    public class VehiclesData
    {
        public Vehicle[] Vehicles { get; set; }
    }

    public class VehiclesResponse
    {
        public VehiclesData Data { get; set; }
    }
}
