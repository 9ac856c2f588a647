/*
 * Read-only contract for the two Isu REST endpoint settings.
 */
namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.Config
{
    public interface IIsuRestConfig
    {
        string EndPointLogin { get; }
        string EndPointVehicles { get; }
    }
}
