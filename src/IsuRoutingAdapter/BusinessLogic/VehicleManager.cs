/*
 * Resolves an event code to coordinates through a stored procedure, keeps the vehicles of the
 * configured type that lie within a straight-line radius of it, and requests a route for each
 * through the endpoint handler and a REST client. GetIsusMission drives the flow: Select, then
 * GetEventCoordinate, then GetVehiclesRoute, which for each vehicle in range calls CreateEndPoint,
 * CreateRequest, SendRequest and ParseResponse. Failures while building the list are logged and
 * swallowed, so callers get a shorter or empty list rather than an exception. The SQL connection
 * field is the only mutable state, and only GetEventCoordinate and Dispose touch it.
 */
namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.BusinessLogic
{
   using Braroro.Elvovia.Libs.DependencyInjection;
   using Braroro.Elvovia.TC.Libs.Abstractions;
   using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
   using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
   using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
   using Braroro.Elvovia.TC.Libs.Abstractions.Util;
   using Braroro.Elvovia.TC.Libs.DataLayer.Vehicles;
   using Braroro.Elvovia.TC.Libs.DataModels.Vehicles;
   using Braroro.Elvovia.TC.Libs.Rest.Microsoft;
   using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.Config;
   using Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter.DataModels;
   using System;
   using System.Collections.Generic;
   using System.Data;
   using System.Data.SqlClient;
   using System.Globalization;
   using System.Linq;
   using System.Net;
   using System.Threading.Tasks;
   using Braroro.Elvovia.TC.Libs.DataAccess;

   /// <summary>
   /// Finds vehicles of the configured type within a radius of an event and asks the routing
   /// service for each one's route. Owns one SQL connection, opened on first use (again after a
   /// failure) and released by Dispose.
   /// </summary>
   public class VehicleManager : IVehicleManager, IDisposable
   {
      /// <summary>
      /// Asked for a REST client on every route request, built from the MireoRest settings.
      /// </summary>
      private readonly IDependencyResolver _dependencyResolver;

      private readonly IEndPointHandler _endPointHandler;

      private readonly IVehicleAgent _vehicleAgent;

      /// <summary>
      /// Decrypts the stored database password when the connection string is built.
      /// </summary>
      private readonly ICrypter _security;

      private readonly IAdapterConfig _config;

      private readonly IDatabaseConfig _configDb;

      /// <summary>
      /// Null until the first event lookup, replaced whenever it is not open, and disposed by
      /// Dispose.
      /// </summary>
      private SqlConnection _dbConnection;

      public VehicleManager(IDependencyResolver dependencyResolver,
                            IEndPointHandler endPointHandler,
                            IVehicleAgent vehicleAgent,
                            ICrypter security,
                            IAdapterConfig config,
                            IDatabaseConfig configDb)
      {
         // All six dependencies are required, so a null one fails construction at once instead of
         // at first use.
         this._dependencyResolver = dependencyResolver ?? throw new ArgumentNullException( nameof(dependencyResolver));
         this._endPointHandler    = endPointHandler    ?? throw new ArgumentNullException( nameof(endPointHandler));
         this._vehicleAgent       = vehicleAgent       ?? throw new ArgumentNullException( nameof(vehicleAgent));
         this._security           = security           ?? throw new ArgumentNullException( nameof(security));
         this._config             = config             ?? throw new ArgumentNullException( nameof(config));
         this._configDb           = configDb           ?? throw new ArgumentNullException( nameof(configDb));
      }

      /// <summary>
      /// The whole search runs synchronously on the calling thread, and the returned task only
      /// hands back the finished list. An exception here is logged and yields an empty list,
      /// because vehiclesRoute keeps its initial value.
      /// </summary>
      public Task<List<VehicleRoute>> GetIsusMission(int searchRadius, string eventCode)
      {
         var vehiclesRoute = new List<VehicleRoute>();

         try
         {
            var vehicles = this._vehicleAgent.Select(vehicleType: this._config.VehicleType);

            // Null when the code has no row or the lookup fails. The distance filter in
            // GetVehiclesRoute then throws on it, and that method's catch returns an empty list.
            var eventPosition = this.GetEventCoordinate(eventCode: eventCode);

            vehiclesRoute = this.GetVehiclesRoute(eventPosition, vehicles: vehicles, searchRadius: searchRadius);
         }
         catch (Exception ex)
         {
            Logger.Warn(message: "Error on GetIsusMission: " + ex.Message);
         }

         return Task<List<VehicleRoute>>.Factory.StartNew(function: () => vehiclesRoute);
      }

      /// <summary>
      /// Builds the path segment from vehicle to event, with longitude before latitude in each pair
      /// and the comma and semicolon percent-encoded. InvariantCulture keeps a dot as the decimal
      /// separator whatever the server locale. For a vehicle at latitude 45.5, longitude 9.2 and an
      /// event at 45.4, 9.1, the result is 9.2%2C45.5%3B9.1%2C45.4.json.
      /// </summary>
      private string CreateEndPoint(GeographyPoint vehiclePosition, GeographyPoint eventPosition)
      {
         return vehiclePosition.Longitude.ToString( CultureInfo.InvariantCulture) + "%2C" + // longitude
                vehiclePosition.Latitude.ToString(CultureInfo.InvariantCulture)  + "%3B" +  // latitude

                // End
                eventPosition.Longitude.ToString(        CultureInfo.InvariantCulture) + "%2C" + // longitude
                eventPosition.Latitude.ToString(CultureInfo.InvariantCulture)  + ".json";
      }

      /// <summary>
      /// The test is inclusive, so a vehicle exactly searchRadius metres away counts as in range;
      /// searchRadius is in metres because the distance is.
      /// </summary>
      private bool IsOnSearchRadius(GeographyPoint firstPosition, GeographyPoint secondPosition, int searchRadius)
      {
         var distance = CalculatePositionsDistance(firstPosition, secondPosition);

         return distance <= searchRadius;
      }

      /// <summary>
      /// Haversine great-circle distance in metres on a sphere of radius 6371 km, with the degree
      /// inputs converted to radians. For two points one degree of latitude apart on the same
      /// meridian, latDistance is 0.017453, a is about 7.615e-5, c is about 0.017453, and the
      /// result is roughly 111195 m.
      /// </summary>
      private double CalculatePositionsDistance(GeographyPoint firstPosition, GeographyPoint secondPosition)
      {
         var latDistance = (secondPosition.Latitude - firstPosition.Latitude) * Math.PI / 180;
         var lonDistance = (secondPosition.Longitude - firstPosition.Longitude) * Math.PI / 180;

         var a = Math.Pow(x: Math.Sin(a: latDistance / 2), 2) +
                 Math.Cos(firstPosition .Latitude * Math.PI / 180) *
                          Math.Cos(secondPosition.Latitude * Math.PI / 180) *
                          Math.Pow(x: Math.Sin(a: lonDistance / 2), 2);


         var c = 2 * Math.Atan2(y: Math.Sqrt(d: a), x: Math.Sqrt(1 - a));

         return c * 6371e+3;
      }

      /// <summary>
      /// The radius filter runs lazily during enumeration, so each vehicle's distance is computed
      /// once. Vehicles whose route request yields null are left out, so the list can be shorter
      /// than the set in range. An exception stops the loop, but entries already added are kept and
      /// returned.
      /// </summary>
      private List<VehicleRoute> GetVehiclesRoute(GeographyPoint eventPosition, IEnumerable<Vehicle> vehicles, int searchRadius)
      {
         var vehiclesRoute = new List<VehicleRoute>();

         try
         {
            // AsyncRequest switches to concurrent route requests. Results then arrive in
            // completion order, not in vehicle order.
            if (this._config.MireoRest.AsyncRequest)
            {
               Parallel.ForEach(source: vehicles.Where(predicate: v => this.IsOnSearchRadius(eventPosition, secondPosition: v.Position, searchRadius: searchRadius)),
                                body: (vehicle) =>
                                      {
                                         var vehicleRoute = this.GetVehicleRoute(eventPosition, vehiclePosition: vehicle.Position);

                                         // This is logged before the null check, so failed routes
                                         // appear with empty distance and duration.
                                         Logger.Debug(message: $"Route for vehicle <{vehicle.Description}>(id: <{vehicle.VehicleID}>): Distance <{vehicleRoute?.Distance}>, Duration <{vehicleRoute?.Duration}> ");

                                         if (vehicleRoute != null)
                                         {
                                            // List<T> is not thread-safe, so concurrent iterations
                                            // serialize their Add calls on the list itself.
                                            lock (vehiclesRoute)
                                            {
                                               vehiclesRoute.Add(item: new VehicleRoute
                                                                       {
                                                                          VehicleId   = vehicle.VehicleID,
                                                                          VehicleName = vehicle.Description,
                                                                          Distance    = vehicleRoute.Distance,
                                                                          Duration    = vehicleRoute.Duration
                                                                       });
                                            }
                                         }
                                      });
            }
            else
            {
               // Uses the same filter and mapping as the parallel branch, making one request at a
               // time in vehicle order.
               foreach (var vehicle in vehicles.Where(predicate: v => this.IsOnSearchRadius(eventPosition, secondPosition: v.Position, searchRadius: searchRadius)))
               {
                  //  Request route for vehicle
                  var vehicleRoute = this.GetVehicleRoute(eventPosition, vehiclePosition: vehicle.Position);

                  Logger.Debug(message: $"Route for vehicle <{vehicle.Description}>(id: <{vehicle.VehicleID}>): Distance <{vehicleRoute?.Distance}>, Duration <{vehicleRoute?.Duration}> ");

                  if (vehicleRoute != null)
                  {
                     vehiclesRoute.Add(item: new VehicleRoute
                                             {
                                                VehicleId   = vehicle.VehicleID,
                                                VehicleName = vehicle.Description,
                                                Distance    = vehicleRoute.Distance,
                                                Duration    = vehicleRoute.Duration
                                             });
                  }
               }
            }
         }
         catch (Exception ex)
         {
            Logger.Warn(message: "Error on GetVehiclesRoute: " + ex.Message);
         }

         return vehiclesRoute;
      }

      /// <summary>
      /// Returns null when no route can be had: a non-OK status, a failed request or parse, or a
      /// client that cannot be resolved. The inner catch handles request failures and logs both
      /// positions, while the outer one covers client resolution.
      /// </summary>
      private RouteData GetVehicleRoute(GeographyPoint eventPosition, GeographyPoint vehiclePosition)
      {
         RouteData result = null;

         try
         {
            var restClient = this._dependencyResolver.ResolveRestClient(config: this._config.MireoRest);

            try
            {
               // The vehicle position comes first and the event second, so the requested route
               // runs from the vehicle to the event.
               var endPoint = this.CreateEndPoint(vehiclePosition, eventPosition);

               var request  = this._endPointHandler.CreateRequest(client: restClient, endPoint: endPoint);

               var response = restClient.SendRequest(request: request);

               // Only 200 OK is parsed. Any other status, including other 2xx codes, is logged
               // with its body and leaves result null.
               if (response.StatusCode == HttpStatusCode.OK)
               {
                  result = this._endPointHandler.ParseResponse(response: response);
               }
               else
               {
                  Logger.Error(message: $"SendRequest <GetIsuRoutes> returns with status code <{response.StatusCode}> and content:\n{response.Content}");
               }
            }
            catch (Exception ex)
            {
               Logger.Warn(message: $"Exception request: \n\tEvent [Latitude: <{eventPosition?.Latitude}>, Longitude: <{eventPosition?.Longitude}>]\n" +
                                    $"\tVehicle [Latitude: <{vehiclePosition?.Latitude}>, Longitude: <{vehiclePosition?.Longitude}>]\n" +
                                    $"\tMessage: \n{ex.Message}");
            }
         }
         catch (Exception ex)
         {
            Logger.Error(message: "Error on GetVehicleRoute: " + ex.Message);
         }


         return result;
      }

      /// <summary>
      /// Returns null when no row comes back or any step fails. Only the first row is read, with
      /// column 0 as latitude and column 1 as longitude.
      /// </summary>
      private GeographyPoint GetEventCoordinate(string eventCode)
      {
         GeographyPoint eventPosition = null;

         try
         {
            // The connection is opened once and reused for the lifetime of this instance; one that
            // failed to open or was closed since is replaced on the next call.
            if (this._dbConnection?.State != ConnectionState.Open)
            {
               // Releases a failed or closed connection before it is replaced; on the first call
               // the field is still null.
               this._dbConnection?.Dispose();
               this._dbConnection = new SqlConnection(this.GetMisticConnectionString());
               this._dbConnection.Open();
            }

            // The command and reader are disposed when the method ends, but the connection stays
            // open for the next call.
            using var command = new SqlCommand(cmdText: "[GetEventCoordinates]", this._dbConnection)
                                {
                                   CommandType = CommandType.StoredProcedure
                                };

            command.Parameters.Add(new SqlParameter(parameterName: "eventCode", value: eventCode));
            
            using var reader = command.ExecuteReader();

            if (reader.Read())
            {
               eventPosition = new GeographyPoint(latitude: reader.GetDouble(i: 0), longitude: reader.GetDouble(i: 1));
            }
         }
         catch (Exception ex)
         {
            Logger.Warn(message: "Error on GetEventCoordinate: " + ex.Message);
         }

         return eventPosition;
      }

      /// <summary>
      /// Takes the first configured connection whose DataBase is exactly Mistic, compared
      /// case-sensitively. Decrypt runs only for that entry, because FirstOrDefault stops at the
      /// first match. With no match the result is null, and opening the connection then fails and
      /// is logged by GetEventCoordinate.
      /// </summary>
      private string GetMisticConnectionString()
      {
         return this._configDb.Connections.Where(predicate: connection => connection.DataBase == "Mistic")
                   .Select(selector: misticConnection =>
                                     "Data Source=" + misticConnection.Server      + ";" +
                                     "UID="         + misticConnection.Username    + ";" +
                                     "PWD="         + this._security.Decrypt(encodedString: misticConnection.Password) + ";" +
                                     "Initial Catalog=" + misticConnection.Name).FirstOrDefault();
      }

      /// <summary>
      /// Reached from both Dispose and the finalizer, and releases the shared connection in either
      /// case.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         this._dbConnection?.Dispose();
      }

      public void Dispose()
      {
         this.Dispose(disposing: true);

         // Dispose has already released the connection, so the finalizer is no longer needed.
         GC.SuppressFinalize(obj: this);
      }

      ~VehicleManager()
      {
         this.Dispose(disposing: false);
      }
   }
}
