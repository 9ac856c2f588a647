// Stand-in for the shared framework (see README.md): the REST client the services call, over
// HttpClient.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Rest
{
    public interface IRestClientConfiguration
    {
        bool UseGzipAutomaticDecompression { get; set; }

        string BaseAddress { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        int Timeout { get; set; }

        bool UseHttps { get; set; }

        bool BypassHttps { get; }

        string SecurityCertificationPath { get; set; }

        string SecurityCertificationPassword { get; set; }
    }

    public enum RestMethod
    {
        Get,
    }

    public enum RestContentType
    {
        Json,
    }

    public interface IRestClient
    {
        /// <summary>
        /// A GET of the end point, relative to the base address; false with the exception on a
        /// transport failure or a status other than success.
        /// </summary>
        bool TryReadAsString(string endPoint, out string text, out Exception e);

        IRestRequest CreateRequest(string endPoint, RestMethod method);

        IRestResponse SendRequest(IRestRequest request);
    }

    public interface IRestRequest
    {
        IRestRequest AddHeaderAccept(RestContentType contentType);

        /// <summary>
        /// Adds a query parameter.
        /// </summary>
        IRestRequest AddParameter(string name, string value);
    }

    public interface IRestResponse
    {
        HttpStatusCode StatusCode { get; }

        RestContent Content { get; }
    }

    public sealed class RestContent
    {
        private readonly string text;

        internal RestContent(string text) => this.text = text;

        public string ReadAsString() => text;

        public override string ToString() => text;
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.Microsoft.Config
{
    public class RestClientConfiguration : IRestClientConfiguration
    {
        public bool UseGzipAutomaticDecompression { get; set; }

        public string BaseAddress { get; set; }

        public int Timeout { get; set; }

        public bool UseHttps { get; set; }

        public bool BypassHttps { get; set; }

        public string SecurityCertificationPath { get; set; }

        public string SecurityCertificationPassword { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.Microsoft
{
    public static class DependencyResolverExtensions
    {
        // One client per configuration object, so the clients resolved for it share connections.
        private static readonly ConditionalWeakTable<IRestClientConfiguration, IRestClient> clients = new ConditionalWeakTable<IRestClientConfiguration, IRestClient>();

        public static IRestClient ResolveRestClient(this IDependencyResolver resolver, IRestClientConfiguration config)
            => clients.GetValue(config, c => new RestClient(c));
    }

    internal class RestClient : IRestClient
    {
        private readonly HttpClient client;

        public RestClient(IRestClientConfiguration config)
        {
            var handler = new HttpClientHandler();
            if (config.UseGzipAutomaticDecompression)
                handler.AutomaticDecompression = DecompressionMethods.GZip;

            client = new HttpClient(handler);
            if (!string.IsNullOrEmpty(config.BaseAddress))
                client.BaseAddress = new Uri(config.BaseAddress);
            if (config.Timeout > 0)
                client.Timeout = TimeSpan.FromMilliseconds(config.Timeout);
        }

        public bool TryReadAsString(string endPoint, out string text, out Exception e)
        {
            text = null;
            e = null;
            try
            {
                var response = SendRequest(CreateRequest(endPoint, RestMethod.Get));
                text = response.Content.ReadAsString();
                if ((int)response.StatusCode is >= 200 and < 300)
                    return true;

                // The end point is left out of the message: its query may hold a password.
                e = new HttpRequestException($"Answered {(int)response.StatusCode} {response.StatusCode}: {text}", null, response.StatusCode);
            }
            catch (Exception ex)
            {
                e = ex;
            }

            return false;
        }

        public IRestRequest CreateRequest(string endPoint, RestMethod method) => new RestRequest(endPoint, method);

        public IRestResponse SendRequest(IRestRequest request)
        {
            using var response = client.Send(((RestRequest)request).ToMessage());
            return new RestResponse(response.StatusCode, new RestContent(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()));
        }
    }

    internal class RestRequest : IRestRequest
    {
        private readonly string endPoint;

        private readonly RestMethod method;

        private readonly List<string> query = new List<string>();

        private readonly List<string> accept = new List<string>();

        public RestRequest(string endPoint, RestMethod method)
        {
            this.endPoint = endPoint;
            this.method = method;
        }

        public IRestRequest AddHeaderAccept(RestContentType contentType)
        {
            accept.Add("application/" + contentType.ToString().ToLowerInvariant());
            return this;
        }

        public IRestRequest AddParameter(string name, string value)
        {
            query.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? ""));
            return this;
        }

        public HttpRequestMessage ToMessage()
        {
            var uri = query.Count == 0 ? endPoint : endPoint + (endPoint.Contains('?') ? "&" : "?") + string.Join("&", query);
            var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            accept.ForEach(message.Headers.Accept.ParseAdd);
            return message;
        }
    }

    internal record RestResponse(HttpStatusCode StatusCode, RestContent Content) : IRestResponse;
}
