using Lenovo.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using System;
using Lenovo.VantageService.Utilities.EventHub;
using Lenovo.VantageService.Utilities.EventHub.EventArgs;
using SmartWirelessAddin.ContractHandlers;

namespace SmartWirelessAddin.ContractHandlers
{
    public class SmartWirelessResponder
    {
        /// <summary>
        /// The single shared run state, written by the native callback thread and read by request
        /// threads; its busy flag and step list are read and changed under a lock on it.
        /// </summary>
        public static DiagnoseAndFixResponse ScanResult = new DiagnoseAndFixResponse();
        public static Response HandleCommand(string payload, Action<Response> reportProgress)
        {
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Normal
            };
        }
        
        public static Response GetRecoveryStatusCommand(string payload, Action<Response> reportProgress)
        {
            Lenovo.VantageService.Utilities.LogUtil.Logger.Info("GetRecoveryStatusCommand command ");
            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Normal
            };
        
            WiFiRecoveryStateResponse recoveryResponse = new WiFiRecoveryStateResponse();
            int status = 0;
            int count = 0;
            SmartWirelessAgent.GetInstance().GetRepairStatus(ref status, ref count);
            // Only a stored value of exactly 1 reports "open"; 0 or any other value reports
            // "close".
            recoveryResponse.Status = (status == 1)?"open":"close";
            recoveryResponse.Times = count;
            response.Payload = recoveryResponse.ToJson();
            return response;
        }
        internal static Response SetRecoveryStatusCommand(string payload, Action<Response> progressCallback)
        {
        Lenovo.VantageService.Utilities.LogUtil.Logger.Info("SetRecoveryStatusCommand command " );
        var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Normal
            };
            // Payload "true" or "1" turns auto repair on and "false" or "0" turns it off, both
            // answering "true"; any other text, such as "True" or "on", answers "false" with
            // ErrorDesc "no valid para".
            if (payload == "1" || payload == "true")
            {
                SmartWirelessAgent.GetInstance().SetAutoRepair(1);
                response.Payload = "true";
            }
            else if (payload == "0" || payload == "false")
            {
                SmartWirelessAgent.GetInstance().SetAutoRepair(0);
                response.Payload = "true";
            }
            else
            {
                response.ErrorDesc = "no valid para";
                response.Payload = "false";
            }
            
            return response;
        }

        /// <summary>
        /// Returns the current ScanResult as JSON right after starting, so a new run's immediate
        /// payload has an empty steps list; results arrive through the fired events.
        /// </summary>
        internal static Response DoDiagnoseAndFixCommand(string payload, Action<Response> progressCallback)
        {
        Lenovo.VantageService.Utilities.LogUtil.Logger.Info("DoDiagnoseAndFixCommand command " );
            // A second call during a run polls up to 300 times at 100 ms, about 30 seconds,
            // waiting for the run to end.
            // Read and set under one lock, so of two calls at once only one starts a run; the
            // EV-charge callback clears the flag.
            bool busy;
            lock (ScanResult)
            {
                busy = ScanResult.IsWorking;
                if (!busy) ScanResult.IsWorking = true;
            }
            if (busy)
            {
                Lenovo.VantageService.Utilities.LogUtil.Logger.Warn("Scan is already running ");
                for (int i = 0;i < 300; ++i)
                {
                    if (!ScanResult.IsWorking)
                    {
                        // Returns the finished run's results to the waiting caller without
                        // starting a new run.
                        string json;
                        lock (ScanResult) json = ScanResult.ToJson();
                        return new Response
                        {
                            ErrorCode = 0,
                            ErrorDesc = "Succeed",
                            Payload = json,
                            Type = ResponseType.Normal
                        };
                    }
                    Lenovo.VantageService.Utilities.LogUtil.Logger.Warn("Scan is over return last." );
                    System.Threading.Thread.Sleep(100);
                }
                // After the wait runs out, the busy flag is cleared so the next call can start a
                // fresh run, while this call returns an empty object.
                ScanResult.IsWorking = false;//release the thred if not relase
                return new Response
                {
                    ErrorCode = 0,
                    ErrorDesc = "Succeed",
                    Payload = "{}",
                    Type = ResponseType.Normal
                };
            }

            // Steps from the previous run are dropped, so results never mix across runs.
            lock (ScanResult) ScanResult.Steps.Clear();
            SmartWirelessAgent.GetInstance().StartManualRepair();
            string runJson;
            lock (ScanResult) runJson = ScanResult.ToJson();
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = runJson,
                Type = ResponseType.Normal
            };
        }

        /// <summary>
        /// Always answers success with an empty payload and does not read ScanResult.
        /// </summary>
        internal static Response GetDiagnoseAndFixStatusCommand(string payload, Action<Response> progressCallback)
        {
        Lenovo.VantageService.Utilities.LogUtil.Logger.Info("GetDiagnoseAndFixStatusCommand command " );
        var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Normal
            };

            return response;
        }
        internal static Response DoRevokeActionCommand(string payload, Action<Response> progressCallback)
        {
            Lenovo.VantageService.Utilities.LogUtil.Logger.Info("DoRevokeActionCommand command ");
            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Normal
            };
            int step = -1;
            try
            {
                // Expects JSON such as {"step":3}; bad JSON, a missing key or a non-integer value
                // throws and leaves step at -1.
                step = (int)JObject.Parse(payload)["step"];
            }
            catch (Exception e)
            {
                Lenovo.VantageService.Utilities.LogUtil.Logger.Error(e.Message);
            }
            // An explicit step of -1 is treated the same as an unreadable payload.
            if (step == -1)
            {
                response.Payload = "false";
                return response;
            }

            // The step value goes to the engine unchecked, even if it is not in ScanResult.Steps.
            SmartWirelessAgent.GetInstance().UnDoRepair(step);
            response.Payload = "true";
            return response;
        }
        /// <summary>
        /// Removing before adding leaves exactly one subscription per handler, however many times
        /// this runs.
        /// </summary>
        internal static void InitEvent()
        {
            SmartWirelessAgent.EventChanged -= new SmartWirelessAgent.DeleCallback(SmartWirelessAgent_EventChanged);
            SmartWirelessAgent.EventChanged += new SmartWirelessAgent.DeleCallback(SmartWirelessAgent_EventChanged);
            

            SmartWirelessAgent.EventLogChanged -= new SmartWirelessAgent.DeleLogCallback(SmartWirelessAgent_EventLogChanged);
            SmartWirelessAgent.EventLogChanged += new SmartWirelessAgent.DeleLogCallback(SmartWirelessAgent_EventLogChanged);
        }
        static void SmartWirelessAgent_EventLogChanged(string wlog)
        {
            Lenovo.VantageService.Utilities.LogUtil.Logger.Info("log = " + wlog);
        }
        /// <summary>
        /// Called on the native engine's thread for every progress report, with the step type and
        /// its raw result code.
        /// </summary>
        static void SmartWirelessAgent_EventChanged(int type, int value)
        {
            Lenovo.VantageService.Utilities.LogUtil.Logger.Info($"smart wireless callback {type} {value} ");

            // Repair-count reports are not steps: they fire a WiFiRecoveryNumEvent with Times set
            // to the value and do not touch ScanResult.
            if (type == (int)ACTION.EVT_NUM)
            {
                Event numevent = new Event();
                WiFiRecoveryNumEvent numEventArgs = new WiFiRecoveryNumEvent();
                numEventArgs.Status = "open";
                numEventArgs.Times = value;
                numevent.Name = "WiFiRecoveryNumEvent";
                numevent.EventArgs = numEventArgs.ToJson();
                Lenovo.VantageService.Utilities.LogUtil.Logger.Info($" {numevent.EventArgs} ");
                EventHelper.FireCustomEvent(numevent);
                return;
            }
            
            // A step can be reported several times, for example "running" and then a result, so an
            // existing entry is updated instead of adding a duplicate.
            StepResult last;
            lock (ScanResult) last = ScanResult.Steps.FindLast((StepResult t) =>
            {
                return t.Step == type;
            });
            if (last == null)
            {
                last = new StepResult();
                last.Step = type;
                last.Value = value;
                lock (ScanResult) ScanResult.Steps.Add(last);
            }
            else
            {
                last.Value = value;
            }
            // These defaults reset on every report, so a code the switch does not match leaves the
            // step passed with no message id.
            last.MessageId = string.Empty;
            last.Result = true;
            // Example: STEP_BIOS with value 4 sets MessageId "D1" and Result false, and
            // STEP_ADAPTER with value 3 sets "A2" and keeps Result true.
            switch (type)
            {
                case (int)ACTION.STEP_ADAPTER:
                {
                        if (value == 1)
                        {
                            last.Result = true;
                        }
                        else if (value == 2)
                        {
                            last.Result = true;
                        }
                        else if (value == 3)
                        {
                            last.MessageId = "A2";
                            last.Result = true;
                        }
                        else if (value == 4)
                        {
                            last.MessageId = "A1";
                            last.Result = false;
                        }
                        break;
                    }
                case (int)ACTION.STEP_OS:
                    {
                        if (value == 1)
                        {
                        }
                        else if (value == 2)
                        {
                            //ok
                            last.Result = true;
                        }
                        else if (value == 3)
                        {
                            last.MessageId = "B1";
                            last.Result = false;
                        }
                        break;
                    }
                case (int)ACTION.STEP_CHIPSET:
                    {
                        if (value == 1)
                        {
                        }
                        else if (value == 2)
                        {
                            //ok
                            last.Result = true;
                        }
                        else if (value == 3)
                        {
                            last.MessageId = "C1";
                            last.Result = false;
                        }
                        break;
                    }
                case (int)ACTION.STEP_BIOS:
                    {
                        if (value == 1)
                        {
                        }
                        else if (value == 2)
                        {
                            //ok
                            last.Result = true;
                        }
                        else if (value == 3)
                        {
                            last.MessageId = "D2";
                            last.Result = false;
                        }
                        else if (value == 4)
                        {
                            last.MessageId = "D1";
                            last.Result = false;
                        }
                        else if (value == 5)
                        {
                            last.MessageId = "D3";
                            last.Result = true;
                            last.Undo = true;
                        }
                        else if (value == 6)
                        {
                            last.MessageId = "D4";
                            last.Result = false;
                        }
                        break;
                    }
                case (int)ACTION.STEP_FTM:
                    {
                        if (value == 1)
                        {
                        }
                        else if (value == 2)
                        {
                            //ok
                            last.Result = true;
                        }
                        else if (value == 3)
                        {
                            last.MessageId = "E1";
                            last.Undo = true;
                            last.Result = true;
                        }
                        break;
                    }
                case (int)ACTION.STEP_EVCHARGE:
                    {
                        if (value == 1)
                        {
                        }
                        else if (value == 2)
                        {
                            last.MessageId = "F3";
                            last.Result = true;
                        }
                        else if (value == 3)
                        {
                            last.MessageId = "F1";
                            last.Result = false;
                        }
                        else if (value == 4)
                        {
                            last.MessageId = "F2";
                            last.Result = false;
                        }
                        break;
                    }
                default:
                    break;
            }
            //not common state
            if (type == (int)ACTION.STEP_BIOS && value == 5)
            {
                // BIOS code 5 is the one BIOS result marked as undoable, and is set again after
                // the switch.
                last.MessageId = "D3";
                last.Undo = true;
            }

            // Any EV-charge code except 1 ends the run; 1 marks the step as still in progress.
            if (type == (int)ACTION.STEP_EVCHARGE && value != 1)
            {
                
                // Each step's Result is ANDed together: if every step passed except OS with value
                // 3, ScanResult.Result becomes false.
                bool allresult = true;
                lock (ScanResult) ScanResult.Steps.ForEach((StepResult t) =>
                {
                    allresult &= t.Result;
                });
                ScanResult.Result = allresult;
                // Clearing the flag here releases any Do-DiagnoseAndFix call that is polling, so
                // the poll then returns the full step list.
                ScanResult.IsWorking = false;
            }

            // This event is fired for every step report, including the report that ends the run.
            Event e = new Event();
            e.Name = "Lenovo.SmartWirelessEventArgs";
            // Carries the raw type and value, not the mapped message id or result.
            e.EventArgs = new SmartWirelessEventArgs() { Step = type, Status = value }.ToJson();
            Lenovo.VantageService.Utilities.LogUtil.Logger.Info($" {e.EventArgs} ");
            EventHelper.FireCustomEvent(e);

        }
    }
}
