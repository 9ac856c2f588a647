/*
 * Pulls vehicles from the ISU API on a timer and sends each one to the vehicle data layer.
 * ExecuteAsync only starts the base class timer with the configured setting and returns, so
 * startup never waits for a fetch. OnTimerElapsed does the work: it fetches, stops on an empty
 * result or when updates are disabled, and otherwise updates vehicle by vehicle.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataLayer.Vehicles;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config;
using Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter
{
	internal class CoreService : HostedServiceBase
	{
		private readonly IIsuAgent isuAgent;
		private readonly IVehicleAgent vehicleAgent;
		private readonly IAdapterConfig config;
		
		#region Methods (public)
		
		public CoreService( IIsuAgent isuAgent, IVehicleAgent vehicleAgent, IAdapterConfig config )
		{
			this.isuAgent		= isuAgent		?? throw new ArgumentNullException(nameof(isuAgent));
			this.vehicleAgent	= vehicleAgent	?? throw new ArgumentNullException(nameof(vehicleAgent));
			this.config			= config		?? throw new ArgumentNullException(nameof(config));
		}
		
		#endregion Methods (public)

		#region Methods (protected)

		protected override Task ExecuteAsync( CancellationToken cancellationToken )
		{
			this.StartTimer(config.Timer);
			
			return Task.CompletedTask;
		}

		/// <summary>
		/// Exceptions from GetVehicles are not caught here; only the per-vehicle updates below are
		/// guarded.
		/// </summary>
		protected override void OnTimerElapsed( object state )
		{
			var vehicles = isuAgent.GetVehicles();
			if ( vehicles == null || !vehicles.Any() )
			{
				Logger.Info("No vehicles was found");
				return;
			}
			
			// Vehicles are still fetched when updates are off, so the ISU calls and their dump
			// files happen either way.
			if ( !config.UpdateVehicles )
			{
				Logger.Info($"Skip update {vehicles.Length} vehicles by configuration");
				return;
			}
			
			Logger.Info($"Send {vehicles.Length} vehicles for update");
			foreach ( var v in vehicles )
			{
				// A failed update is logged and the loop goes on with the next vehicle.
				try
				{
					Logger.Debug($"Update {v}");
					vehicleAgent.Update(v);
				}
				catch ( Exception e )
				{
					Logger.Warn($"Error on update vehicle {v}", e);
				}
			}
		}
		#endregion Methods (protected)
	}
}
