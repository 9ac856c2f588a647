/*
 * Settings bound from the IsuRoutingAdapter configuration section. Its MireoRest part supplies
 * every query parameter that MireoHandler adds to a routing request.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config
{
    [ConfigSection("IsuRoutingAdapter")]
    public class AdapterConfig : IAdapterConfig
    {
        public TimerOptions TimerSettings { get; set; }

        public MireoEndPointConfig MireoRest { get; set; }

        public int Timeout { get; set; }

        public bool BypassHttps { get; set; }

        public int VehicleType { get; set; }
    }
}
