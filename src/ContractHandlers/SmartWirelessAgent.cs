/*
 * Wraps a native wireless repair engine as a lazily created singleton. The same exports exist in
 * an x86 and an x64 DLL, and one set is chosen by process bitness. Construction registers two
 * native callbacks whose managed handlers re-raise them as the static EventChanged and
 * EventLogChanged events. A background task then re-applies the stored auto-repair setting and
 * subscribes SmartWirelessResponder to those events. The auto-repair on/off flag is kept in a
 * per-user registry DWORD, and that stored value, not the engine's, is what GetRepairStatus
 * reports as status.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SmartWirelessAddin.ContractHandlers
{
    /// <summary>
    /// This is the SmartWireless Agent, we call it Singletone
    /// you can call funcs as shown below.
    /// 
    /// auto run:
    /// SmartWirelessAgent.GetInstance().SetAutoRepair(1)
    /// disable auto run:
    /// SmartWirelessAgent.GetInstance().SetAutoRepair(0)
    /// is auto run : 
    /// SmartWirelessAgent.GetInstance().GetRepairStatus(ref status, ref count)
    /// start manual repair:
    /// SmartWirelessAgent.GetInstance().StartManualRepair()
    /// cancel a repair action
    /// SmartWirelessAgent.GetInstance().UnDoRepair(step)
    /// </summary>
    public class SmartWirelessAgent
    {
        /// <summary>
        /// Private, so the only instance is the one created through GetInstance; building it
        /// registers the native callbacks.
        /// </summary>
        private SmartWirelessAgent()
        {
            Initialize();
        }

        /// <summary>
        /// The default Lazy mode builds the agent once even under concurrent first calls; other
        /// threads wait until the constructor finishes.
        /// </summary>
        private static readonly Lazy<SmartWirelessAgent> _instance =
            new Lazy<SmartWirelessAgent>(() =>
                new SmartWirelessAgent());

        public static SmartWirelessAgent GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// The same key AddinEntry deletes on uninstall, so uninstalling also clears the AutoRun
        /// flag.
        /// </summary>
        private const string SmartWirelessRegPath = @"SOFTWARE\Lenovo\VantageService\AddinData\SmartWirelessAddin\SmartWireless";
        private const string StatusKey = "AutoRun";
        /// <summary>
        /// P/Invoke binds an entry point on its first call, so only the DLL matching the running
        /// bitness is ever loaded.
        /// </summary>
        private static readonly DelSWRegisterCallback SWRegisterCallback = Environment.Is64BitProcess ? SWRegisterCallback64 : (DelSWRegisterCallback)SWRegisterCallback86;
        private static readonly DelSWRegisterLogCallback SWRegisterLogCallback = Environment.Is64BitProcess ? SWRegisterLogCallback64 : (DelSWRegisterLogCallback)SWRegisterLogCallback86;
        private static readonly DelSWGetRepairStatus SWGetRepairStatus = Environment.Is64BitProcess ? SWGetRepairStatus64 : (DelSWGetRepairStatus)SWGetRepairStatus86;
        private static readonly DelSWSetAutoRepair SWSetAutoRepair = Environment.Is64BitProcess ? SWSetAutoRepair64 : (DelSWSetAutoRepair)SWSetAutoRepair86;
        private static readonly DelSWStartManualRepair SWStartManualRepair = Environment.Is64BitProcess ? SWStartManualRepair64 : (DelSWStartManualRepair)SWStartManualRepair86;
        private static readonly DelSWUnDoRepair SWUnDoRepair = Environment.Is64BitProcess ? SWUnDoRepair64 : (DelSWUnDoRepair)SWUnDoRepair86;

        public delegate int DelSWGetRepairStatus(ref int status, ref int count);
        public delegate int DelSWRegisterCallback(DeleCallback callback);
        public delegate int DelSWRegisterLogCallback(DeleLogCallback callback);
        public delegate int DelSWSetAutoRepair(int status);
        public delegate int DelSWStartManualRepair();
        /// <summary>
        /// The managed wrapper always passes -1 as the second argument.
        /// </summary>
        public delegate int DelSWUnDoRepair(int step, int val);

        // Declare Delegate
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleCallback(int type, int value);

        /// <summary>
        /// Declared Cdecl so the native engine can call these delegates through plain function
        /// pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleLogCallback(string log);

        // Declare Unmanaged DLL function
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "SWRegisterCallback")]
        static extern int SWRegisterCallback64(DeleCallback callback);
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "SWRegisterLogCallback")]
        static extern int SWRegisterLogCallback64(DeleLogCallback callback);
       
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "SWGetRepairStatus")]
        static extern int SWGetRepairStatus64(ref int status, ref int count);
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "SWSetAutoRepair")]
        static extern int SWSetAutoRepair64(int status);
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "SWStartManualRepair")]
        static extern int SWStartManualRepair64();
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "SWUnDoRepair")]
        static extern int SWUnDoRepair64(int step,int val);

        // Declare Unmanaged DLL function
        [System.Runtime.InteropServices.DllImport(NativeDllName86, EntryPoint = "SWRegisterCallback")]
        static extern int SWRegisterCallback86(DeleCallback callback);
        [System.Runtime.InteropServices.DllImport(NativeDllName86, EntryPoint = "SWRegisterLogCallback")]
        static extern int SWRegisterLogCallback86(DeleLogCallback callback);
       
        [System.Runtime.InteropServices.DllImport(NativeDllName86, EntryPoint = "SWGetRepairStatus")]
        static extern int SWGetRepairStatus86(ref int status, ref int count);
        [System.Runtime.InteropServices.DllImport(NativeDllName86, EntryPoint = "SWSetAutoRepair")]
        static extern int SWSetAutoRepair86(int status);
        [System.Runtime.InteropServices.DllImport(NativeDllName86, EntryPoint = "SWStartManualRepair")]
        static extern int SWStartManualRepair86();
        [System.Runtime.InteropServices.DllImport(NativeDllName86, EntryPoint = "SWUnDoRepair")]
        static extern int SWUnDoRepair86(int step, int val);
       
        //native id
        private const string NativeDllName86 = "x86\\ISmartWireless.dll";
        /// <summary>
        /// The relative paths mean each DLL is looked up in an x86 or x64 subfolder, resolved
        /// through the normal native DLL search.
        /// </summary>
        private const string NativeDllName64 = "x64\\ISmartWireless.dll";

        /// <summary>
        /// Static references keep the callback delegates reachable for the life of the process,
        /// which native code holding their function pointers needs.
        /// </summary>
        private static DeleCallback deleCallbackHand = null;
        private static DeleLogCallback deleLogCallbackHand = null;

        /// <summary>
        /// Raised on the native engine's calling thread; while no handler is subscribed, callbacks
        /// are dropped.
        /// </summary>
        public static event DeleCallback EventChanged = null;
        public static event DeleLogCallback EventLogChanged = null;



        private static void DeleCallback_IMP(int type, int value )
        {
            EventChanged?.Invoke(type, value);
        }
        private static void DeleLogCallback_IMP(string wlog)
        {
            EventLogChanged?.Invoke(wlog);
        }
        private static void TheCallBackImp(IntPtr msgData, int len)
        {
        }

        /// <summary>
        /// The registry is written first, so the flag persists even if the native call does
        /// nothing.
        /// </summary>
        public void SetAutoRepair(int status)
        {
            UpdateReg(status);
            SWSetAutoRepair(status);
        }
        /// <summary>
        /// The engine's own status output is read but discarded.
        /// </summary>
        public void GetRepairStatus(ref int status, ref int count)
        {
            var srcStatus = GetStats();
            int backStatus = 0;
            int backCount = 0;
            SWGetRepairStatus(ref backStatus, ref backCount);
            Lenovo.VantageService.Utilities.LogUtil.Logger.Info($"GetRepairStatus:{srcStatus} {backCount}");
            // Status comes from the registry: 1 means on and anything else off, while count comes
            // from the engine.
            status = srcStatus;
            count = backCount;
        }
        public void StartManualRepair()
        {
            SWStartManualRepair();
        }
        public void UnDoRepair(int step)
        {
            // UnDoRepair(4) calls the native SWUnDoRepair(4, -1).
            SWUnDoRepair(step,-1);
        }
        /// <summary>
        /// SetValue with an int writes a DWORD, which GetStats casts back to int; write failures
        /// are logged and swallowed.
        /// </summary>
        private void UpdateReg(int state)
        {
            try
            {
                using (var subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SmartWirelessRegPath))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(StatusKey, state);
                        subKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Lenovo.VantageService.Utilities.LogUtil.Logger.Info("update reg failed:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs inside the Lazy factory, so the native callbacks are registered before GetInstance
        /// first returns.
        /// </summary>
        private void Initialize()
        {
            deleCallbackHand = new DeleCallback(DeleCallback_IMP);
            GC.KeepAlive(deleCallbackHand);
            deleLogCallbackHand = new DeleLogCallback(DeleLogCallback_IMP);
            GC.KeepAlive(deleLogCallbackHand);

            SWRegisterCallback(deleCallbackHand);
            SWRegisterLogCallback(deleLogCallbackHand);
            
            // Runs after the constructor returns; calling GetInstance here does not build a second
            // agent, and may wait until the first build has finished.
            Task.Run(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(100);
                    if (GetStats() == 1)
                    {
                        // Re-sends the saved "on" setting to the engine at startup; an "off"
                        // setting is not re-sent.
                        SmartWirelessAgent.GetInstance().SetAutoRepair(1);
                    }
                    // Subscription happens only here, about 100 ms after construction, so step
                    // callbacks before then reach no handler.
                    SmartWirelessResponder.InitEvent();
                    Lenovo.VantageService.Utilities.LogUtil.Logger.Info($"Initialize {GetStats()}");

                }
                catch (Exception ex)
                {
                    Lenovo.VantageService.Utilities.LogUtil.Logger.Info("err " + ex.Message);
                }
            });
        }
        /// <summary>
        /// Returns 0 when the key or value is missing, and also when reading fails, for example a
        /// non-DWORD value making the cast throw.
        /// </summary>
        private int GetStats()
        {
            int status = 0;
            try
            {
                using (var subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SmartWirelessRegPath))
                {
                    if (subKey != null)
                    {
                        status = (int)subKey.GetValue(StatusKey, status);
                        subKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Lenovo.VantageService.Utilities.LogUtil.Logger.Error("get reg value failed:" + ex.Message);
            }

            return status;
        }
    }

}
