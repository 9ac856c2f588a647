// Stand-in for the shared framework (see README.md): the dependency factory that the services
// derive from. It records their registrations into ASP.NET Core's service collection.
using System;
using System.Reflection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>
    /// Handed to the services' classes by the container; the factory itself is the resolver.
    /// </summary>
    public interface IDependencyResolver
    {
    }

    public abstract class DependencyFactoryBase<T> : IDependencyResolver where T : DependencyFactoryBase<T>, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        private IServiceCollection services;

        private IConfiguration configuration;

        public static T Instance => instance.Value;

        /// <summary>
        /// Runs OnInitialize once, registering into the host's services.
        /// </summary>
        internal void Initialize(IServiceCollection services, IConfiguration configuration)
        {
            if (this.services != null)
                return;

            this.services = services;
            this.configuration = configuration;
            OnInitialize();
        }

        protected abstract void OnInitialize();

        /// <summary>
        /// Registers the settings section named by TConfig's ConfigSection attribute as TInterface.
        /// </summary>
        protected void RegisterConfig<TInterface, TConfig>() where TInterface : class where TConfig : class, TInterface, new()
            => services.AddSingleton<TInterface>(ConfigBinder.Bind<TConfig>(configuration));

        /// <summary>
        /// The name is not kept: every implementation of one interface is resolvable together.
        /// </summary>
        protected void RegisterType<TInterface, TClass>(string name = null) where TInterface : class where TClass : class, TInterface
            => services.AddTransient<TInterface, TClass>();

        protected void RegisterTypeAsSingleton<TInterface, TClass>(string name = null) where TInterface : class where TClass : class, TInterface
            => services.AddSingleton<TInterface, TClass>();

        protected void RegisterService<TService>() where TService : class, IHostedService
            => services.AddHostedService<TService>();

        protected void RegisterHostController<TController>() where TController : IHostedController
            => services.AddControllers().AddApplicationPart(typeof(TController).Assembly);
    }

    internal static class ConfigBinder
    {
        /// <summary>
        /// A '.' in the section name nests it: "A.B" is section B inside section A.
        /// </summary>
        internal static TConfig Bind<TConfig>(IConfiguration configuration) where TConfig : new()
        {
            var config = new TConfig();
            var section = typeof(TConfig).GetCustomAttribute<ConfigSectionAttribute>().Section;
            configuration.GetSection(section.Replace('.', ':')).Bind(config);
            return config;
        }
    }
}
