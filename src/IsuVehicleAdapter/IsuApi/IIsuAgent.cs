/*
 * Internal contract that returns vehicles in the shared data model.
 */
using Braroro.Elvovia.TC.Libs.DataModels.Vehicles;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi
{
    interface IIsuAgent
    {
        Vehicle[] GetVehicles();
    }
}
