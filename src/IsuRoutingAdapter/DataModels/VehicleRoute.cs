/*
 * A route result tagged with the vehicle it was computed for.
 */
namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.DataModels
{
    public class VehicleRoute : RouteData
    {
        public long VehicleId { get; set; }

        public string VehicleName { get; set; }
    }
}
