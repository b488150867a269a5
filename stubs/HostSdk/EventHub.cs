// Stand-in for the host's SDK: the events that the host sends an add-in, and the way an add-in
// fires its own custom events to the host.
using System;

namespace Lenovo.VantageService.Utilities.EventHub
{
    public static class EventHelper
    {
        /// <summary>The host's side: it receives each custom event that an add-in fires.</summary>
        public static event Action<EventArgs.Event> CustomEventFired;

        public static void FireCustomEvent(EventArgs.Event e)
        {
            CustomEventFired?.Invoke(e);
        }
    }
}

namespace Lenovo.VantageService.Utilities.EventHub.EventArgs
{
    public class Event
    {
        public string Name { get; set; }
        public string EventArgs { get; set; }
    }

    public enum AppxDeploymentTrigger
    {
        AppUninstalled = 1
    }

    public class AppxDeploymentEventArgs
    {
        public AppxDeploymentTrigger Trigger { get; set; }
    }

    public class RegistryChangeEventArgs { }
    public class ProcessMonitorEventArgs { }
    public class DeviceChangeEventArgs { }
    public class NetworkChangeEventArgs { }
    public class PowerEventArgs { }
    public class ScheduleEventArgs { }
    public class SessionChangeEventArgs { }
    public class WlanEventArgs { }
}
