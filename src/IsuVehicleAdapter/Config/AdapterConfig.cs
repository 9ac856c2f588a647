/*
 * Holds the adapter settings tagged with the IsuVehicleAdapter config section. It exposes them
 * read-only through IAdapterConfig, and these settable properties implement its getters.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config
{
    /// <summary>
    /// Settings for Isu adapter
    /// </summary>
    [ConfigSection("IsuVehicleAdapter")]
    public class AdapterConfig : IAdapterConfig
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
            set;
        }
        public int SubSystemID
        {
            get;
            set;
        }
        public int VehicleType
        {
            get;
            set;
        }
        /// <summary>
        /// Maps string keys to int values. It stays null unless configuration assigns a dictionary.
        /// </summary>
        public Dictionary<string, int> Status
        {
            get;
            set;
        }
        public bool UpdateVehicles
        {
            get;
            set;
        }
    }
}
