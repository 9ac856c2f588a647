// Stand-in for the shared framework (see README.md): the chassis that hosts a service on ASP.NET
// Core, the timer service base and the controller base.
using System;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Hosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataAccess;
using Braroro.Elvovia.TC.Libs.DataLayer.Vehicles;
using Braroro.Elvovia.TC.Libs.Mapping.AutoMapper;
using Braroro.Elvovia.TC.Libs.Rest.Microsoft;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        /// <summary>
        /// Hosts the service: its appsettings.json beside the binary, the framework's common
        /// services, the factory's registrations and the controllers, on the settings' Urls.
        /// </summary>
        public static async Task Main<T>(DependencyFactoryBase<T> factory, string[] args) where T : DependencyFactoryBase<T>, new()
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var services = builder.Services;
            services.AddSingleton<IDependencyResolver>(factory);
            services.AddSingleton<IFileHelper, FileHelper>();
            services.AddSingleton<IJsonSerializer, JsonSerializer>();
            services.AddSingleton<IMapperResolver, MapperResolver>();
            services.AddSingleton<IRestClient>(provider => new RestClient(provider.GetRequiredService<IRestClientConfiguration>()));
            services.AddSingleton<IVehicleAgent>(new VehicleAgent(builder.Configuration["VehicleDataLayer:StoreFile"]));
            services.AddSingleton<ICrypter, Crypter>();
            services.AddSingleton<IDatabaseConfig>(ConfigBinder.Bind<DatabaseConfig>(builder.Configuration));
            factory.Initialize(services, builder.Configuration);

            var app = builder.Build();
            app.MapControllers();
            Logger.Info($"Starting {typeof(T).Namespace}");
            await app.RunAsync();
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public abstract class HostedServiceBase : BackgroundService
    {
        private Timer timer;

        /// <summary>
        /// Calls OnTimerElapsed after the options' DueTime, then every Period until the host stops.
        /// </summary>
        protected void StartTimer(TimerOptions options) => timer = new Timer(Tick, null, options.DueTime, options.Period);

        protected virtual void OnTimerElapsed(object state)
        {
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            timer?.Dispose();
            return base.StopAsync(cancellationToken);
        }

        // An exception in a tick is logged; the next tick comes all the same.
        private void Tick(object state)
        {
            try
            {
                OnTimerElapsed(state);
            }
            catch (Exception e)
            {
                Logger.Warn($"{GetType().Name}: timer tick failed:", e);
            }
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Hosting.AspNetCore
{
    public abstract class HostedControllerBase : ControllerBase, IHostedController
    {
        protected ActionResult<string> OnPing() => Ok("pong");

        /// <summary>
        /// 200 with the value; on an exception, logs it and answers 500 with its message.
        /// </summary>
        protected ActionResult<T> GetResult<T>(Func<T> function)
        {
            try
            {
                return Ok(function());
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        protected IActionResult GetResult(Action action)
        {
            try
            {
                action();
                return Ok();
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        private ObjectResult Error(Exception e)
        {
            Logger.Warn(e);
            return StatusCode(500, e.Message);
        }
    }
}
