/*
 * Fetches vehicles from the ISU REST API in two calls and maps them to the shared Vehicle model.
 * The login response yields an auth key, which is formatted into the vehicles endpoint. Each raw
 * response and the mapped result are also written as JSON under Data, and write failures are
 * ignored. CoreService calls GetVehicles from its timer callback.
 */
using System;
using System.Linq;
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.DataModels.Vehicles;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi.DataModel;
using Vehicle = Braroro.Elvovia.TC.Libs.DataModels.Vehicles.Vehicle;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi
{
	internal class IsuAgent : IIsuAgent
	{
		private readonly IRestClient		restClient;
		private readonly IMapperResolver	mapper;
		private readonly IJsonSerializer	serializer;
		private readonly IFileHelper		fileHelper;
		private readonly IIsuRestConfig		config;

		#region Methods (public)
		
		public IsuAgent( IRestClient restClient, IMapperResolver mapper, IJsonSerializer serializer, IFileHelper fileHelper, IIsuRestConfig config )
		{
			this.restClient	= restClient	?? throw new ArgumentNullException(nameof(restClient));
			this.mapper		= mapper		?? throw new ArgumentNullException(nameof(mapper));
			this.serializer	= serializer	?? throw new ArgumentNullException(nameof(serializer));
			this.fileHelper	= fileHelper	?? throw new ArgumentNullException(nameof(fileHelper));
			this.config		= config		?? throw new ArgumentNullException(nameof(config));
		}

		#endregion Methods (public)
		
		#region IIsuAgent implementation

		/// <summary>
		/// Logs in for an auth key, then fetches vehicles with it. Returns null when the response
		/// holds no vehicles; transport and parse failures and a login without data throw
		/// ValidationException.
		/// </summary>
		public Vehicle[] GetVehicles()
		{
			// Request Auth Key
			if ( !restClient.TryReadAsString(config.EndPointLogin, out var text, out var e) )
				throw ValidationException.GetNew("Error on Rest Api Login", e);
			
			// The returned error is discarded, so a failed dump never stops the login.
			if ( !fileHelper.TryWriteToFile(text, "Data\\LoginResponse.json", out e) ) {}
			
			// Deserialize Response
			if ( !serializer.TryDeserialize<LoginResponse>(text, out var login, out e) )
				throw ValidationException.GetNew($"Error while Deserialize Json for Login. Json: {text}", e);
			
			// An error answer has a status and no data block, so no auth key.
			if ( login?.Data == null )
				throw ValidationException.GetNew($"Error on Rest Api Login. Json: {text}", null);
			
			// LoginData.ToString masks the auth key, so this log line does not expose it.
			Logger.Debug($"Login successfully: {login}");
			
			// Request Vehicles
			if ( !restClient.TryReadAsString(string.Format(config.EndPointVehicles, login.Data.AuthKey), out text, out e) )
				throw ValidationException.GetNew("Error on Rest Api get vehicles", e);

			if ( !fileHelper.TryWriteToFile(text, "Data\\VehiclesResponse.json", out e) ) {}
			
			// Deserialize Response
			if ( !serializer.TryDeserialize<VehiclesResponse>(text, out var vehicles, out e) )
				throw ValidationException.GetNew($"Error while Deserialize Json for vehicles. Json: {text}", e);
			
			// Reaching here means the JSON parsed. A missing data block and an empty list both end
			// as null, which CoreService treats as no vehicles.
			if ( vehicles.Data?.Vehicles == null || !vehicles.Data.Vehicles.Any() )
			{
				Logger.Debug($"No vehicles was found on Rest Api response");
				return null;
			}
			
			Logger.Debug($"Successfully found  {vehicles.Data.Vehicles.Count()} vehicles");

			// The mapper turns the response's vehicle records into the shared Vehicle array in one
			// call.
			var result = mapper.Map<Vehicle[]>(vehicles.Data.Vehicles);
			
			// Serializes the mapped array to disk. As with the other dumps, a failure is ignored
			// and the result is still returned.
			if ( !serializer.TrySerializeFile("Data\\Vehicles.json", result, out e) ) { }
			
			return result;
		}

		#endregion IIsuAgent implementation
	}
}
