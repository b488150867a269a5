// Stand-in for the host service: it loads the add-ins in its folder through MEF, hands them the
// requests typed on standard input and prints their responses and custom events.
using System;
using System.ComponentModel.Composition.Hosting;
using Lenovo.Vantage.Addin;
using Lenovo.VantageService.Utilities.Contract;
using Lenovo.VantageService.Utilities.EventHub;
using Lenovo.VantageService.Utilities.EventHub.EventArgs;

namespace AddinHost
{
    public static class Program
    {
        public static void Main()
        {
            var container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory));
            var addins = container.GetExportedValues<IAddin>();
            foreach (var addin in addins)
            {
                Console.WriteLine($"loaded {addin.Name}");
            }
            EventHelper.CustomEventFired += e => Console.WriteLine($"event {e.Name} {e.EventArgs}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                foreach (var addin in addins)
                {
                    if (line == "uninstall")
                    {
                        addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.AppUninstalled });
                        Console.WriteLine($"uninstalled {addin.Name}");
                        continue;
                    }
                    var request = new Request
                    {
                        Contract = words[0],
                        Command = words.Length > 1 ? words[1] : null,
                        Payload = words.Length > 2 ? words[2] : null
                    };
                    var r = addin.HandleRequest(request, null);
                    Console.WriteLine($"ErrorCode={r.ErrorCode} ErrorDesc={r.ErrorDesc} Payload={r.Payload} Type={r.Type}");
                }
            }
        }
    }
}
