/*
 * Serves GET isusmission. It checks the query, asks the vehicle manager for candidate vehicle
 * routes, sorts them by duration and then distance, pages them when needed, and returns JSON with
 * the total count and the list. Invalid input does not fail the call: it is logged and answered
 * with an empty list. Any exception thrown while computing or serializing becomes a 422 with a
 * fixed message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Hosting.AspNetCore;
using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.BusinessLogic;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Controllers
{
    public class IsuProxyController : HostedControllerBase
    {
        private readonly IVehicleManager businessLogic;

        private readonly IJsonSerializer serializer;
        
        public IsuProxyController(IVehicleManager businessLogic, IJsonSerializer serializer)
        {
            this.businessLogic = businessLogic ?? throw new ArgumentNullException(nameof(businessLogic));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }
        
        [HttpGet]
        [Route("isusmission")]
        public async Task<IActionResult> GetIsusMission(int searchRadius, string eventCode, int limit = 10, int page = 1, int start = 0)
        {
            // A missing eventCode or a radius below 1 only logs a warning here. The condition
            // below then skips the vehicle manager, and the call answers 200 with Count 0.
            if (string.IsNullOrWhiteSpace(eventCode))
            {
                Logger.Warn("Missing mandatory parameter <eventCode>");
            }

            if (searchRadius < 1)
            {
                Logger.Warn($"Parameter <searchRadius> not valid: <{searchRadius}>");
            }

            Logger.Debug($"ISUs request for:\n\tsearchRadius <{searchRadius}>\n\teventCode <{eventCode}>\n\tlimit <{limit}>\n\tpage <{page}>\n\tstart <{start}>");
            try
            {
                var isus = !string.IsNullOrWhiteSpace(eventCode) && searchRadius > 0
                    ? await businessLogic.GetIsusMission(searchRadius, eventCode)
                    : new List<DataModels.VehicleRoute>();

                // Ascending by duration, with distance breaking ties.
                isus = isus.OrderBy(route => route.Duration).ThenBy(route => route.Distance).ToList();
                
                // Count is taken before paging, so it reports the total number of matches rather
                // than the page size.
                var count = isus.Count;
                // Paging applies only when there are more results than limit. For example, with 25
                // routes, limit 10 and page 3, it skips 20 and returns 5, while Count stays 25.
                if (count > limit)
                {
                    isus = isus.Skip((page - 1) * limit).Take(limit).ToList();                    
                }

                var response = new Dictionary<string, object>
                {
                    { "Count", count },
                    { "list", isus }
                };

                return Ok(serializer.Serialize(response));
            }
            catch (Exception e)
            {
                // Any failure is logged and becomes a 422 with a plain message; the exception's
                // details stay in the log.
                Logger.Warn(e);

                var result = new Dictionary<string, string>
                {
                    { "Error message", "The ISUs mission could not be computed" }
                };

                return UnprocessableEntity(result);
            }
        }
    }
}
