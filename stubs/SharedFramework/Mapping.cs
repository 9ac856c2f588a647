// Stand-in for the shared framework (see README.md): the mapper over AutoMapper 14.0.0.
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;

namespace Braroro.Elvovia.TC.Libs.Mapping.AutoMapper
{
    /// <summary>
    /// An AutoMapper profile whose OnRegisterMappings registers the maps.
    /// </summary>
    public abstract class MapperConfigBase : Profile, IMapperConfig
    {
        protected abstract void OnRegisterMappings();

        internal Profile Register()
        {
            OnRegisterMappings();
            return this;
        }
    }

    /// <summary>
    /// Built once from every registered IMapperConfig that is a MapperConfigBase.
    /// </summary>
    internal class MapperResolver : IMapperResolver
    {
        private readonly IMapper mapper;

        public MapperResolver(IEnumerable<IMapperConfig> configs)
            => mapper = new MapperConfiguration(c => c.AddProfiles(configs.OfType<MapperConfigBase>().Select(config => config.Register()))).CreateMapper();

        public T Map<T>(object source) => mapper.Map<T>(source);
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping
{
    public class ServiceRequestMapper : IMapperConfig
    {
    }
}
