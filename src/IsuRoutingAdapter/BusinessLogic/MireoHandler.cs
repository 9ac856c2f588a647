/*
 * Builds GET requests for the Mireo routing service from the MireoRest part of the adapter
 * configuration, and turns the service's JSON reply into one RouteData. CreateRequest prepares the
 * request for a given client and endpoint, and ParseResponse reads the content of the reply. Both
 * read only the configuration and serializer fixed at construction, so one instance can serve
 * repeated calls.
 */
using System;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config;
using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.DataModels;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.BusinessLogic
{
    public class MireoHandler : IEndPointHandler
    {
        private readonly MireoEndPointConfig config;
        private readonly IJsonSerializer serializer;

        public MireoHandler(IJsonSerializer serializer, IAdapterConfig config)
        {
            // Only the MireoRest section is kept, and a null adapter config throws here rather
            // than on the first request.
            this.config = config?.MireoRest ?? throw new ArgumentNullException(nameof(config));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public IRestRequest CreateRequest(IRestClient client, string endPoint)
        {
            var isuRequest = client.CreateRequest(endPoint, RestMethod.Get)
                .AddHeaderAccept(RestContentType.Json)
                .AddParameter("geometries", this.config.Geometries)
                .AddParameter("language", this.config.Language);

            // Alternatives and steps are sent only when true, so whenever these parameters appear
            // they carry "true".
            if (config.Alternatives)
            {
                isuRequest.AddParameter("alternatives", Convert4AttributeBoolToString(config.Alternatives));
            }

            if (config.Steps)
            {
                isuRequest.AddParameter("steps", Convert4AttributeBoolToString(config.Steps));
            }

            // An empty or whitespace Overview, which is the default, sends no overview parameter.
            if (!string.IsNullOrWhiteSpace(config.Overview))
            {
                isuRequest.AddParameter("overview", config.Overview);
            }

            return isuRequest;
        }

        public RouteData ParseResponse(IRestResponse response)
        {
            try
            {
                var data = serializer.Deserialize<MireoResponse>(response.Content.ReadAsString());

                // Only the first route is returned. An empty route list yields null, and so does
                // any failure caught below.
                if (data != null && data.Routes.Count > 0)
                {
                    return data.Routes[0];
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.Warn("Error deserializing message from Mireo request.", e);
            }

            return null;
        }

        /// <summary>
        /// Gives lowercase "true" or "false", whereas bool.ToString gives "True" or "False".
        /// </summary>
        private string Convert4AttributeBoolToString(bool val)
        {
            if (!val)
            {
                return "false";
            }

            return "true";
        }
    }
}
