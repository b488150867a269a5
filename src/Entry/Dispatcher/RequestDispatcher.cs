using Lenovo.VantageService.Utilities.Contract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lenovo.VantageService.Utilities;
using SmartWirelessAddin.ContractHandlers;

namespace SmartWirelessAddin.Entry.Dispatcher
{
    /// <summary>
    /// Every handler in the map must match this signature, taking the payload unparsed and an
    /// optional progress callback.
    /// </summary>
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

    public static class RequestDispatcher
    {
        /// <summary>
        /// This is the request Dispatcher map
        /// First String is the ContractName
        /// Second Dictionary is the Command Handler Function Mapping
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                //if you need to add a new Contract handler map, please add here
                {
                  ContractConstants.ContractName,new Dictionary<string, CommandHandler>()
                  {
                      {ContractConstants.GetRecoveryStatus,SmartWirelessResponder.GetRecoveryStatusCommand},
                      {ContractConstants.SetRecoveryStatus,SmartWirelessResponder.SetRecoveryStatusCommand},
                      {ContractConstants.DoDiagnoseAndFix,SmartWirelessResponder.DoDiagnoseAndFixCommand},
                      {ContractConstants.GetDiagnoseAndFixStatus,SmartWirelessResponder.GetDiagnoseAndFixStatusCommand},
                      {ContractConstants.DoRevokeAction,SmartWirelessResponder.DoRevokeActionCommand},

                  }
              }

            };



        /// <summary>
        /// Parse request and get related handler and handle the request
        /// </summary>
        /// <param name="req"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            // Also catches the ArgumentNullException that Dictionary lookups throw when Contract
            // or Command is null.
            try
            {
                LogUtil.Logger.Info("HandleRequest - start");

                // Contract "Vantage.SmartWireless" with Command "Foo" passes the first check and
                // fails the second, giving ErrorDesc "Vantage.SmartWireless-Foo is not supported".
                if (!ContractHandlerMap.ContainsKey(req.Contract) || !ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return new Response
                    {
                        ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                        ErrorCode = 404,
                        Type = ResponseType.Normal
                    };
                }

                // The handler's Response is returned unchanged, including any ErrorDesc it sets
                // while keeping ErrorCode 0.
                return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
            }
            catch (Exception ex)
            {
                // Type is not set here, so it keeps the Response default.
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message
                };
            }
        }
    }
}
