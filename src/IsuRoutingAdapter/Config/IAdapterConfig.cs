/*
 * Adapter settings: the REST client configuration for the routing endpoint with its query options,
 * plus timer settings, timeout, HTTPS bypass, and the vehicle type used to select vehicles.
 */
namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config
{
   using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
   using Braroro.Elvovia.TC.Libs.Abstractions.Util;

   public interface IIsuEndPointConfig : IRestClientConfiguration
   {
      /// <summary>
      /// When true, VehicleManager requests routes for the vehicles in range concurrently instead
      /// of one by one.
      /// </summary>
      bool AsyncRequest { get; set; }
   }

   public interface IMireoEndPointConfig : IIsuEndPointConfig
   {
      string Geometries { get; set; }

      string Language { get; set; }

      bool Alternatives { get; set; }

      bool Steps { get; set; }

      string Overview { get; set; }
   }

   public interface IAdapterConfig
   {
      TimerOptions TimerSettings { get; }

      MireoEndPointConfig MireoRest { get; set; }

      int Timeout { get; }

      bool BypassHttps { get; }

      int VehicleType { get; }
   }
}
