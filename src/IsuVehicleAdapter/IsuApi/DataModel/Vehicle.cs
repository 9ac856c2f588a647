/*
 * Shape of one Isu vehicle record as read by Newtonsoft.Json. Four properties use JsonProperty to
 * take snake_case JSON keys. The rest match JSON keys by property name, which Newtonsoft does
 * case-insensitively. Nearly every value, coordinates and speed included, stays as text for
 * consumers to parse.
 */
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi.DataModel
{
    public class Vehicle
    {
        public string Id { get; set; }
        public string Title { get; set; }
        [JsonProperty(PropertyName = "plate_number")]
        public string PlateNumber { get; set; }
        public string VehicleDetails { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        [JsonProperty(PropertyName = "digital_input_1")]
        public string DigitalInput1 { get; set; }
        public string Speed { get; set; }
        public string Angle { get; set; }
        public string LastUpdateTimestamp { get; set; }
        public string LastUpdate { get; set; }
        [JsonProperty(PropertyName = "imei_number")]
        public string ImeiNumber { get; set; }
        public string Odometer { get; set; }
        public string InitialOdometer { get; set; }
        public string DurationSinceLastRecord { get; set; }
        [JsonProperty(PropertyName = "php_timezone")]
        public string PhpTimezone { get; set; }
        public string Status { get; set; }
        public string MovementStatus { get; set; }
        public string MovementStatusCode { get; set; }
        /// <summary>
        /// The only non-string field here. A value Newtonsoft cannot read as an integer makes
        /// deserialization fail, and a missing key leaves 0.
        /// </summary>
        public int Offset { get; set; }
        public string LastLocation { get; set; }
        public string LastRecordGMT { get; set; }
        public string Driver { get; set; }
        public string DriverMobile { get; set; }
        public string Department { get; set; }
        public string Zone  { get; set; }
        public string Section  { get; set; }
        public string Contractor  { get; set; }
        public string VehicleType  { get; set; }
        public string Capacity { get; set; }

        /// <summary>
        /// Compact log form with only the Id and position, e.g. Id=12 Longitude=55.3 Latitude=25.2.
        /// A null part becomes empty text.
        /// </summary>
        public override string ToString()
        {
            return "Id=" + Id + " Longitude=" + Longitude + " Latitude=" + Latitude;
        }
    }
}
