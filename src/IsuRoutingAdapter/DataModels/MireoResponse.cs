/*
 * Shapes of the routing service's JSON reply. MireoHandler keeps only the first RouteData, whose
 * duration and distance later order results.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.DataModels
{
    public class MireoResponse
    {
        public string Code { get; set; }

        public List<RouteData> Routes { get; set; }
    }

    public class RouteData
    {
        public int Distance { get; set; }

        public int Duration { get; set; }
    }
}
