/*
 * Contract for collecting the routes of vehicles found within a search radius of the event
 * identified by a code.
 */
namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.BusinessLogic
{
   using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.DataModels;
   using System.Collections.Generic;
   using System.Threading.Tasks;

   public interface IVehicleManager
   {
      Task<List<VehicleRoute>> GetIsusMission(int searchRadius, string eventCode);
   }
}
