using LogUtil = Lenovo.VantageService.Utilities.LogUtil;

using Lenovo.VantageService.Utilities.Contract;
using Lenovo.VantageService.Utilities.EventHub;
using Lenovo.VantageService.Utilities.EventHub.EventArgs;
using System.Collections.Concurrent;

namespace SmartWirelessAddin.Entry.Dispatcher
{
    public static class EventDispatcher
    {

        public static void OnCustomEvents(Event @event)
        {
        }

        /// <summary>
        /// AddinEntry does its uninstall cleanup itself after calling this, so this handler runs
        /// before the data is deleted.
        /// </summary>
        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {

        }

        public static void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {

        }

        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {

        }

        public static void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {

        }

        public static void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {

        }

        public static void OnPowerEvent(PowerEventArgs eventArgs)
        {

        }


        public static void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
        }

        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Wireless notifications from the host do not feed the repair engine; the engine reports
        /// through its own native callback.
        /// </summary>
        public static void OnWlanEvent(WlanEventArgs eventArgs)
        {
        }
    }
}
