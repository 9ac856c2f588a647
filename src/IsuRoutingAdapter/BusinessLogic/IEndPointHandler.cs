/*
 * Splits one routing call in two: building a request for an endpoint string on a given client,
 * then turning its response into RouteData.
 */
namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.BusinessLogic
{
   using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
   using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config;
   using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.DataModels;

   public interface IEndPointHandler
   {
      IRestRequest CreateRequest(IRestClient client, string endPoint);

      RouteData ParseResponse(IRestResponse response);
   }
}
