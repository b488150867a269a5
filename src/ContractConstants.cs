using System.Collections.Generic;
using Lenovo.VantageService.Utilities.Contract;
using Lenovo.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartWirelessAddin
{
    public class ContractConstants
    {
        //Contract
        public const string ContractName = "Vantage.SmartWireless";

        //Contract Command
        public const string GetRecoveryStatus = "Get-RecoveryStatus";
        /// <summary>
        /// The Set, Revoke and Diagnose commands take plain-text or JSON payloads, which
        /// SmartWirelessResponder parses.
        /// </summary>
        public const string SetRecoveryStatus = "Set-RecoveryStatus";
        public const string DoRevokeAction = "Do-RevokeAction";

        public const string DoDiagnoseAndFix = "Do-DiagnoseAndFix";
        public const string GetDiagnoseAndFixStatus = "Get-DiagnoseAndFixStatus";
        
    }


    [JsonObject]
    public class SmartWirelessResponse : Serialization<SmartWirelessResponse>
    {

    }


    [JsonObject]
    public class WiFiRecoveryStateResponse : Serialization<WiFiRecoveryStateResponse>
    {
        /// <summary>
        /// The responder sets this to "open" when the stored flag is 1 and to "close" otherwise.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("times")]
        public int Times { get; set; }
    }

    [JsonObject]
    public class StepResult
    {
        [JsonProperty("step")]
        public int Step { get; set; }

        /// <summary>
        /// Holds the raw code last reported by the native engine for this step, kept internally
        /// only.
        /// </summary>
        [JsonIgnore]
        public int Value { get; set; }

        [JsonProperty("result")]
        public bool Result { get; set; }   
        [JsonProperty("msgId")]
        public string MessageId { get; set; }

        /// <summary>
        /// Set for steps the client may roll back through Do-RevokeAction; once set it is not
        /// cleared until the next run empties Steps.
        /// </summary>
        [JsonProperty("undo")]
        public bool Undo { get; set; }
    }

    [JsonObject]
    public class DiagnoseAndFixResponse : Serialization<DiagnoseAndFixResponse>
    {
        [JsonProperty("result")]
        public bool Result { get; set; }
        [JsonProperty("steps")]
        public List<StepResult> Steps { get; set; } = new List<StepResult>();

        /// <summary>
        /// A public field, not a property, that marks a run in progress; it is shared state between
        /// the request thread and the native callback.
        /// </summary>
        [JsonIgnore]
        public bool IsWorking = false;
    }

    [JsonObject]
    public class SmartWirelessEventArgs : Serialization<SmartWirelessEventArgs>
    {
          [JsonProperty("step")]
        public int Step { get; set; }
         /// <summary>
         /// Both values are the raw integers from the native callback, with no mapping applied.
         /// </summary>
         [JsonProperty("status")]
        public int Status { get; set; }
    }

    

    [JsonObject]
    public class WiFiRecoveryNumEvent : Serialization<WiFiRecoveryNumEvent>
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("times")]
        public int Times { get; set; }
    }

}
