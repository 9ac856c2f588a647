/*
 * Every property except UseGzipAutomaticDecompression is fixed: its setter discards the value, so
 * the getters always return an empty address and certificate fields, a timeout of 1000, and HTTPS
 * off.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config
{
    internal class RestClientConfiguration : IRestClientConfiguration
    {
        public bool UseGzipAutomaticDecompression { get; set; }

        public string BaseAddress { get => ""; set { } }

        public int Timeout { get => 1000; set { } }

        public bool BypassHttps => false;

        public bool UseHttps { get => false; set { } }

        public string SecurityCertificationPath { get => ""; set { } }

        public string SecurityCertificationPassword { get => ""; set { } }
    }
}
