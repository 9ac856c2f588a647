/*
 * Registers the adapter's services for the microservice host: the configuration, the REST client
 * settings, the Mireo handler, the vehicle manager, a named mapper and the proxy controller.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Hosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping;
using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.BusinessLogic;
using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config;
using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Controllers;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.RegisterConfig<IAdapterConfig, AdapterConfig>();
            // Singletons share one instance across requests, so MireoHandler keeps only readonly
            // state set at construction.
            this.RegisterTypeAsSingleton<IRestClientConfiguration, RestClientConfiguration>();
            this.RegisterTypeAsSingleton<IEndPointHandler, MireoHandler>();
            this.RegisterTypeAsSingleton<IVehicleManager, VehicleManager>();
            // Registered with its full type name as the key and without the singleton scope used
            // above.
            this.RegisterType<IMapperConfig, ServiceRequestMapper>(typeof(ServiceRequestMapper).FullName);
            this.RegisterHostController<IsuProxyController>();
        }
    }
}
