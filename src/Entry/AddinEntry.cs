/*
 * Exposes the wireless add-in to the host through MEF and routes each host call onward. Contract
 * requests go to RequestDispatcher, and every system event is forwarded to EventDispatcher. On an
 * app-uninstall deployment event it also deletes the add-in's data folder and its two per-user
 * registry keys, one of which is the key SmartWirelessAgent stores its AutoRun flag under.
 * Failures while deleting are logged and never rethrown to the host.
 */
using System;
using System.ComponentModel.Composition;
using Lenovo.Vantage.Addin;
using Lenovo.VantageService.Utilities.Contract;
using Lenovo.VantageService.Utilities.EventHub.EventArgs;
using Lenovo.VantageService.Utilities.Addin;
using LogUtil = Lenovo.VantageService.Utilities.LogUtil;
using SmartWirelessAddin.Entry.Dispatcher;

namespace SmartWirelessAddin.Entry
{
    /// <summary>
    /// The Export attribute lets the host's MEF container discover this class as an IAddin, so it
    /// needs no other registration.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        static AddinEntry()
        {
        }

        public override string Name
        {
            // The host identifies the add-in by this fixed name.
            get { return "SmartWirelessAddin"; }
        }


        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // Unknown contracts and thrown exceptions come back as error Responses from the
            // dispatcher, so this call does not throw for them.
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            // The event is forwarded before cleanup, so the dispatcher sees every deployment
            // trigger, not only uninstall.
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);
            if (eventArgs.Trigger == AppxDeploymentTrigger.AppUninstalled)
            {
                //clear addin data
                var path =  System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                // The folder under the machine-wide CommonApplicationData path is removed
                // recursively with all its contents.
                path += @"\Lenovo\Vantage\AddinData\SmartWirelessAddin";
                try
                {
                    if (System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.Delete(path, true);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error(@"Delete error " + ex.Message);
                }
                // A missing key is skipped and a key's subkeys go with it, so neither deletion
                // stops the other.
                try
                {
                    //reg
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Lenovo\VantageService\AddinData\SmartWirelessAddin\SmartWireless", false);
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Lenovo\SmartEngine", false);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error(@"Delete error " + ex.Message);
                }
            }
            return;
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            EventDispatcher.OnRegistryChange(eventArgs);
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            EventDispatcher.OnProcMonEvent(eventArgs);
        }

        public override void OnCustomEvents(Lenovo.VantageService.Utilities.EventHub.EventArgs.Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            EventDispatcher.OnDeviceChange(eventArgs);
        }


        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            EventDispatcher.OnNetworkChange(eventArgs);
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            EventDispatcher.OnPowerEvent(eventArgs);
        }

       
        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            EventDispatcher.OnSchedulerEvent(eventArgs);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            EventDispatcher.OnSessionChange(eventArgs);
        }
        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            EventDispatcher.OnWlanEvent(eventArgs);
        }
    }
}
