/*
 * Holds both the connection settings of a REST client and the routing query options for the Mireo
 * endpoint. MireoHandler reads only Alternatives, Steps, Geometries, Language and Overview.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config
{
    public class MireoEndPointConfig : IMireoEndPointConfig, IIsuEndPointConfig, IRestClientConfiguration
    {
        public bool UseGzipAutomaticDecompression { get; set; }

        public string BaseAddress { get; set; }

        public int Timeout { get; set; }

        public bool UseHttps { get; set; }

        public bool BypassHttps { get; set; }

        public string SecurityCertificationPath { get; set; }

        public string SecurityCertificationPassword { get; set; }

        public bool AsyncRequest { get; set; }

        public bool Alternatives { get; set; }

        public bool Steps { get; set; }

        /// <summary>
        /// These defaults apply when the configuration omits a key: polyline geometry, language
        /// "en", and an empty Overview that suppresses that parameter.
        /// </summary>
        public string Geometries { get; set; } = "polyline";

        public string Language { get; set; } = "en";

        public string Overview { get; set; } = "";
    }
}
