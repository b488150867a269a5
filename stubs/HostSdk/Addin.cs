// Stand-in for the host's SDK: the add-in contract that the host loads through MEF, and the
// base class that add-ins derive from.
using System;
using Lenovo.VantageService.Utilities.Contract;
using Lenovo.VantageService.Utilities.EventHub.EventArgs;

namespace Lenovo.Vantage.Addin
{
    public interface IAddin
    {
        string Name { get; }
        Response HandleRequest(Request req, Action<Response> progressCallback);
        void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs);
    }
}

namespace Lenovo.VantageService.Utilities.Addin
{
    public abstract class AddinBase : Lenovo.Vantage.Addin.IAddin
    {
        public abstract string Name { get; }
        public abstract Response HandleRequest(Request req, Action<Response> progressCallback);
        public virtual void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs) { }
        public virtual void OnRegistryChange(RegistryChangeEventArgs eventArgs) { }
        public virtual void OnProcMonEvent(ProcessMonitorEventArgs eventArgs) { }
        public virtual void OnCustomEvents(Event e) { }
        public virtual void OnDeviceChange(DeviceChangeEventArgs eventArgs) { }
        public virtual void OnNetworkChange(NetworkChangeEventArgs eventArgs) { }
        public virtual void OnPowerEvent(PowerEventArgs eventArgs) { }
        public virtual void OnSchedulerEvent(ScheduleEventArgs eventArgs) { }
        public virtual void OnSessionChange(SessionChangeEventArgs eventArgs) { }
        public virtual void OnWlanEvent(WlanEventArgs eventArgs) { }
    }
}
