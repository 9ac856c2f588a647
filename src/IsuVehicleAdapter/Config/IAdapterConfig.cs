/*
 * Read-only view of the adapter settings: consumers only read values, while AdapterConfig supplies
 * the setters that fill them.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config
{
    public interface IAdapterConfig
    {
        /// <summary>
        /// Gets or sets the timer.
        /// </summary>
        /// <value>
        /// The timer.
        /// </value>
        public TimerOptions Timer
        {
            get;
        }
        public int SubSystemID
        {
            get;
        }
        public int VehicleType
        {
            get;
        }
        /// <summary>
        /// Null when configuration never assigned the dictionary.
        /// </summary>
        public Dictionary<string, int> Status
        {
            get;
        }
        public bool UpdateVehicles
        {
            get;
        }
    }
}
