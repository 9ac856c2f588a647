/*
 * Starts the service by passing the factory's shared Instance and the command-line arguments to
 * ServiceProgram.Main.
 */
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

namespace Braroro.Elvovia.TC.Omnia.IsuRoutingAdapter
{
    public static class Program
    {
        public static async Task Main(string[] args) => await ServiceProgram.Main(DependencyFactory.Instance, args);
    }
}
