/*
 * Drives the add-in's contract end to end against the native engine. A class fixture first stores
 * AutoRun 1 and makes the agent's first request. Each test then sends requests through Call and
 * checks the answers, the registry value, the engine's state read directly through
 * SWGetRepairStatus, the log captured from standard error and the custom events fired. A repair is
 * scripted by putting the engine's reports in an environment variable and calling DoDiagnoseAndFix
 * twice: the first call starts the repair and the second returns its finished result.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Lenovo.VantageService.Utilities.Contract;
using Lenovo.VantageService.Utilities.EventHub;
using Lenovo.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SmartWirelessAddin.Entry;
using Xunit;

namespace SmartWirelessAddin.Tests
{
    /// <summary>
    /// The agent's first use, with AutoRun 1 stored: before any test of this class reaches it.
    /// </summary>
    public class AgentStart
    {
        /// <summary>
        /// The add-in's per-user key under HKCU; tests read AutoRun from it, and AddinEntryTests
        /// creates and deletes it.
        /// </summary>
        public const string Key = @"SOFTWARE\Lenovo\VantageService\AddinData\SmartWirelessAddin\SmartWireless";
        /// <summary>
        /// Receives standard error, where the add-in's logger writes, so tests can search the log
        /// text.
        /// </summary>
        public readonly StringWriter Log = new StringWriter();
        /// <summary>
        /// The engine's auto-repair status right after start-up, kept here because later tests
        /// change it.
        /// </summary>
        public readonly int EngineAutoRepairAfterStart;

        public AgentStart()
        {
            // Must come before the first request so that the start-up lines, including the one
            // containing Initialize, are captured.
            Console.SetError(Log);
            using (var key = Registry.CurrentUser.CreateSubKey(Key))
            {
                // Stored before the first request, so the agent finds AutoRun 1 when it starts.
                key.SetValue("AutoRun", 1);
            }
            RepairTests.Call(ContractConstants.GetRecoveryStatus);
            // Start-up runs on in the background, so this waits up to 5 s for the Initialize line;
            // SpinUntil gives false on timeout, and that result is not checked.
            SpinWait.SpinUntil(() => Log.ToString().Contains("Initialize"), 5000);
            EngineAutoRepairAfterStart = RepairTests.EngineAutoRepair();
        }
    }

    /// <summary>
    /// xUnit builds one AgentStart before this class's first test and hands that same instance to
    /// every test.
    /// </summary>
    public class RepairTests : IClassFixture<AgentStart>
    {
        private readonly AgentStart start;

        public RepairTests(AgentStart start)
        {
            this.start = start;
        }

        /// <summary>
        /// Reads the engine library directly, without going through the add-in, so tests see what
        /// the add-in actually sent to it.
        /// </summary>
        [DllImport("libISmartWireless.so")]
        private static extern int SWGetRepairStatus(ref int status, ref int count);

        internal static int EngineAutoRepair()
        {
            int status = 0, count = 0;
            // The return code and the count are dropped; only the status is returned.
            SWGetRepairStatus(ref status, ref count);
            return status;
        }

        internal static Response Call(string command, string payload = null)
        {
            var request = new Request { Contract = ContractConstants.ContractName, Command = command, Payload = payload };
            // A new AddinEntry per call is enough because the add-in keeps its state process-wide.
            return new AddinEntry().HandleRequest(request, null);
        }

        /// <summary>Runs a repair whose engine reports are given, and answers the finished result.</summary>
        private static JObject Repair(string reports)
        {
            // Reports are space-separated step:code pairs, e.g. "7:4 6:2" is report 7 with value
            // 4, then step 6 with code 2; report 7 is the repair count, ACTION.EVT_NUM.
            Environment.SetEnvironmentVariable("SMARTWIRELESS_REPORTS", reports);
            // The first call only starts the repair and answers an empty steps list; the second
            // waits for and returns the whole result.
            Assert.Empty(JObject.Parse(Call(ContractConstants.DoDiagnoseAndFix).Payload)["steps"]);
            return JObject.Parse(Call(ContractConstants.DoDiagnoseAndFix).Payload);
        }

        [Fact]
        public void StartUpSendsStoredAutoRunToEngineAgain()
        {
            // The fixture stored 1 before the agent's first request, so finding 1 in the engine
            // shows the agent sent the stored value at start-up.
            Assert.Equal(1, start.EngineAutoRepairAfterStart);
        }

        [Theory]
        [InlineData("true", 1)]
        [InlineData("1", 1)]
        [InlineData("false", 0)]
        [InlineData("0", 0)]
        public void SetRecoveryStatusStoresAndSendsAutoRun(string payload, int autoRun)
        {
            // Text and digit forms are both accepted; the answer is "true", the registry holds the
            // int and the engine receives the same value.
            Assert.Equal("true", Call(ContractConstants.SetRecoveryStatus, payload).Payload);
            using (var key = Registry.CurrentUser.OpenSubKey(AgentStart.Key))
            {
                Assert.Equal(autoRun, key.GetValue("AutoRun"));
            }
            Assert.Equal(autoRun, EngineAutoRepair());
        }

        [Fact]
        public void SetRecoveryStatusRejectsOtherText()
        {
            var response = Call(ContractConstants.SetRecoveryStatus, "on");
            // Any other text is refused with "false" and this description.
            Assert.Equal("false", response.Payload);
            Assert.Equal("no valid para", response.ErrorDesc);
        }

        [Fact]
        public void GetRecoveryStatusAnswersStoredStatusAndEngineCount()
        {
            // Report 7:4 sets the engine's count to 4, which GetRecoveryStatus answers as times;
            // status follows the stored AutoRun, open for 1 and close for 0.
            Repair("7:4 6:2");
            Call(ContractConstants.SetRecoveryStatus, "1");
            Assert.Equal("{\"status\":\"open\",\"times\":4}", Call(ContractConstants.GetRecoveryStatus).Payload);
            Call(ContractConstants.SetRecoveryStatus, "0");
            Assert.Equal("{\"status\":\"close\",\"times\":4}", Call(ContractConstants.GetRecoveryStatus).Payload);
        }

        [Fact]
        public void EachReportFiresItsEventAndSecondCallWaitsForTheWholeResult()
        {
            // Events may arrive on another thread and after the call returns, hence the concurrent
            // queue and the wait of up to 2 s for all four.
            var events = new ConcurrentQueue<Event>();
            Action<Event> fired = events.Enqueue;
            EventHelper.CustomEventFired += fired;
            try
            {
                // Step 1 is reported twice and only its last code 2 shows, as a pass with an empty
                // msgId; 7:3 is not a step but fires WiFiRecoveryNumEvent with times 3; 6:2 gives
                // F3 and a pass.
                var result = Repair("1:1 1:2 7:3 6:2");

                Assert.Equal("{\"result\":true,\"steps\":[{\"step\":1,\"result\":true,\"msgId\":\"\",\"undo\":false},"
                    + "{\"step\":6,\"result\":true,\"msgId\":\"F3\",\"undo\":false}]}", result.ToString(Newtonsoft.Json.Formatting.None));
                SpinWait.SpinUntil(() => events.Count == 4, 2000);
                Assert.Equal(new[]
                {
                    "Lenovo.SmartWirelessEventArgs {\"step\":1,\"status\":1}",
                    "Lenovo.SmartWirelessEventArgs {\"step\":1,\"status\":2}",
                    "WiFiRecoveryNumEvent {\"status\":\"open\",\"times\":3}",
                    "Lenovo.SmartWirelessEventArgs {\"step\":6,\"status\":2}",
                }, events.Select(e => $"{e.Name} {e.EventArgs}"));
            }
            finally
            {
                // The event is static, so the handler is removed to keep it from collecting events
                // of later tests.
                EventHelper.CustomEventFired -= fired;
            }
        }

        [Theory]
        [InlineData("1:4 2:3 3:3 4:4 5:3 6:3", false, "1:A1:fail 2:B1:fail 3:C1:fail 4:D1:fail 5:E1:pass:undo 6:F1:fail")]
        [InlineData("1:3 2:2 3:1 4:5 4:2 5:2 6:2", true, "1:A2:pass 2::pass 3::pass 4::pass:undo 5::pass 6:F3:pass")]
        [InlineData("1:2 4:3 6:4", false, "1::pass 4:D2:fail 6:F2:fail")]
        [InlineData("4:6 6:2", false, "4:D4:fail 6:F3:pass")]
        public void StepCodesGiveMessageIdResultAndUndo(string reports, bool result, string steps)
        {
            // Steps are formatted step:msgId:pass or fail, with :undo added. Codes map per step:
            // step 4 gives D1 for 4, D2 for 3 and D4 for 6, and step 6 gives F1 for 3, F2 for 4
            // and F3 for 2. In the second row step 4 reports 5 then 2, ending as a pass that keeps
            // the undo flag. Only reported steps appear, and result is true only in the row where
            // every step passes.
            var answer = Repair(reports);
            Assert.Equal(result, (bool)answer["result"]);
            Assert.Equal(steps, string.Join(" ", answer["steps"].Select(s =>
                $"{s["step"]}:{s["msgId"]}:{((bool)s["result"] ? "pass" : "fail")}{((bool)s["undo"] ? ":undo" : "")}")));
        }

        [Fact]
        public void RevokeActionAsksEngineToUndoStep()
        {
            // The engine's own log line, captured from standard error, shows it received the undo
            // request for step 4.
            Assert.Equal("true", Call(ContractConstants.DoRevokeAction, "{\"step\":4}").Payload);
            Assert.Contains("log = undo step 4", start.Log.ToString());
        }

        [Theory]
        [InlineData("{}")]
        [InlineData("{\"step\":-1}")]
        public void RevokeActionWithoutStepAnswersFalse(string payload)
        {
            // A missing step or a negative one is refused with "false".
            Assert.Equal("false", Call(ContractConstants.DoRevokeAction, payload).Payload);
        }

        [Fact]
        public void GetDiagnoseAndFixStatusAnswersSucceed()
        {
            // No repair is started first; the test expects Succeed as the description and an empty
            // payload.
            var response = Call(ContractConstants.GetDiagnoseAndFixStatus);
            Assert.Equal("Succeed", response.ErrorDesc);
            Assert.Equal(string.Empty, response.Payload);
        }
    }
}
