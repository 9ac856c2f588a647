using Microsoft.AspNetCore.Mvc;
using Braroro.Elvovia.TC.Libs.DataLayer.Vehicles;
using Braroro.Elvovia.TC.Libs.Hosting.AspNetCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Controllers
{
    /// <summary>
    /// Vehicle controller class.
    /// </summary>
    /// <seealso cref="Braroro.Elvovia.TC.Libs.Hosting.AspNetCore.HostedControllerBase" />
    public class VehicleController : HostedControllerBase
    {
        private readonly IVehicleAgent vehicleAgent;

        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleController"/> class.
        /// </summary>
        public VehicleController(IVehicleAgent vehicleAgent)
        {
            // Fails at construction rather than on the first request if the agent is not
            // registered.
            this.vehicleAgent = vehicleAgent ?? throw new ArgumentNullException(nameof(vehicleAgent));
        }

        /// <summary>
        /// Provides simple ping response for determining availability of this service.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/[controller]/ping")]
        public ActionResult<string> Ping()
        {
            return OnPing();
        }

        /// <summary>
        /// Gets all vehicles.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/[controller]")]
        public ActionResult<List<Libs.DataModels.Vehicles.Vehicle>> GetVehicles()
        {
            // ToList runs the query inside GetResult, so data access errors are handled there
            // instead of during serialization.
            return GetResult(() => vehicleAgent.Select().ToList());
        }

        /// <summary>
        /// Gets the vehicles matching the external code.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/[controller]/{externalCode}")]
        public ActionResult<List<Libs.DataModels.Vehicles.Vehicle>> GetVehicles(string externalCode)
        {
            // A null second argument means no extra filter; the result is a list because more than
            // one vehicle may share an external code.
            return GetResult(() => vehicleAgent.Select(externalCode, default(int?)).ToList());
        }

        /// <summary>
        /// Both values bind from the query string or form, not a JSON body, since neither parameter
        /// carries a body attribute.
        /// </summary>
        [HttpPost]
        [Route("api/[controller]/VehicleUser")]
        public IActionResult PostVehicleUser(string externalCode, string userName)
        {
            // A missing parameter reaches the agent as null; no check is made here.
            return GetResult(() => vehicleAgent.Update(new Libs.DataModels.Vehicles.VehicleUser
            {
                ExternalCode = externalCode,
                UserName = userName,
            }));
        }
    }
}
