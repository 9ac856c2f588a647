/*
 * Defines one AutoMapper map from ISU feed vehicles to platform vehicles, reading the subsystem,
 * type and status table from the injected adapter config, parsing the feed's text fields and
 * checking nothing in advance.
 */
using AutoMapper;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.Mapping.AutoMapper;
using Braroro.Elvovia.TC.Libs.DataModels.Vehicles;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi.DataModel;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi.Mapping
{
    /// <summary>
    /// Maps ISU vehicles to platform vehicles; subsystem and type come from configuration, not from
    /// the feed.
    /// </summary>
    internal class MapperConfig : MapperConfigBase
    {
		/// <summary>
		/// The mapping lambdas read this field each time a vehicle is mapped, rather than copying
		/// its values when the map is registered.
		/// </summary>
		public readonly IAdapterConfig config;

		public MapperConfig( IAdapterConfig config )
		{
			// A missing config fails here at construction, not later inside a mapping.
			this.config = config ?? throw new System.ArgumentNullException(nameof(config));
		}
		#region Methods (overrides)
		
		/// <summary>
		/// Coordinates use the invariant culture, so "12.5" keeps its decimal point on any machine
		/// locale. Angle must be an integer string: "90.5" throws. Both time members come from the
		/// same timestamp.
		/// </summary>
		protected override void OnRegisterMappings()
		{
			// Angle, timestamp and coordinates arrive as strings and are parsed here, so a
			// malformed value throws during mapping.
			CreateMap<DataModel.Vehicle, Libs.DataModels.Vehicles.Vehicle>()
				.ForMember(m => m.ExternalCode      ,opt => opt.MapFrom(src => src.Id))
				.ForMember(m => m.PlateNumber		,opt => opt.MapFrom(src => src.PlateNumber))
				.ForMember(m => m.SubSystemID		,opt => opt.MapFrom(src => config.SubSystemID))
				.ForMember(m => m.Type				,opt => opt.MapFrom(src => config.VehicleType))
				.ForMember(m => m.Description 		,opt => opt.MapFrom(src => src.VehicleDetails))
				.ForMember(m => m.Heading			,opt => opt.MapFrom(src => int.Parse(src.Angle)))
				.ForMember(m => m.Status 			,opt => opt.MapFrom(src => (VehicleStatus)config.Status[src.Status]))
				.ForMember(m => m.LastUpdateTime	,opt => opt.MapFrom(src => long.Parse(src.LastUpdateTimestamp).UnixTimeToDateTime()))
				.ForMember(m => m.StatusTime		,opt => opt.MapFrom(src => long.Parse(src.LastUpdateTimestamp).UnixTimeToDateTime()))
				.ForMember(m => m.Position			,opt => opt.MapFrom(src => new GeographyPoint
								{
									Longitude = double.Parse(src.Longitude, System.Globalization.CultureInfo.InvariantCulture) ,
									Latitude = double.Parse(src.Latitude, System.Globalization.CultureInfo.InvariantCulture) 
								}))
				;
		}

		#endregion Methods (overrides)
    }
}
