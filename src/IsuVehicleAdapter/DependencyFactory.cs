/*
 * Wires the adapter's types into the container when the factory initializes. It registers the
 * configuration classes, the mapper setup and the ISU agent. It also registers the timer-driven
 * CoreService as a hosted service and VehicleController as a host controller. Program hands this
 * factory's Instance to the microservice chassis.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Hosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Controllers;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi.Mapping;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter
{
    public sealed class DependencyFactory: DependencyFactoryBase<DependencyFactory>
    {
		#region Methods (override)

		protected override void OnInitialize()
		{
			RegisterConfig<IAdapterConfig	, AdapterConfig>();
			RegisterConfig<IIsuRestConfig	, IsuRestConfig>();
			// IsuRestConfig backs both the ISU endpoint settings and the generic REST client
			// settings.
			RegisterConfig<IRestClientConfiguration, IsuRestConfig>();
			
			// The mapper configuration is a singleton registered under its full type name.
			RegisterTypeAsSingleton<IMapperConfig, MapperConfig>(typeof(MapperConfig).FullName);
			RegisterType< IIsuAgent, IsuAgent >();
			
			RegisterService<CoreService>();
			
			RegisterHostController<VehicleController>();
		}

		#endregion Methods (override)
	}
}
