/*
 * Entry point: passes the factory's Instance and the command-line arguments to the chassis's
 * ServiceProgram.Main and awaits it.
 */
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter
{
    public static class Program
    {
        #region Methods (static)

        public static async Task Main(string[] args) => await ServiceProgram.Main(DependencyFactory.Instance, args);

        #endregion Methods (static)
    }
}
