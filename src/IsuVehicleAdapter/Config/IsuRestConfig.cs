/*
 * Adds the login and vehicles endpoint settings to the base REST client settings and exposes them
 * through IIsuRestConfig. It is tagged with the IsuRest subsection nested under IsuVehicleAdapter.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Rest.Microsoft.Config;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config
{
    [ConfigSection("IsuVehicleAdapter.IsuRest")]
    public class IsuRestConfig : RestClientConfiguration, IIsuRestConfig
    {
        /// <inheritdoc cref="IIsuRestConfig"/>
        public string EndPointLogin { get; set; }

        /// <inheritdoc cref="IIsuRestConfig"/>
        public string EndPointVehicles { get; set; }
    }
}
