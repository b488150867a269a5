/*
 * Checks the add-in's entry point the way the host sees it. The tests confirm that MEF finds the
 * add-in and check how it answers an unknown contract or command, and a request that throws. They
 * also check that the uninstall event removes the add-in's data folder and registry key. Each test
 * builds its own AddinEntry.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Lenovo.Vantage.Addin;
using Lenovo.VantageService.Utilities.Contract;
using Lenovo.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;
using SmartWirelessAddin;
using SmartWirelessAddin.Entry;
using Xunit;

// The add-in keeps its state in one process-wide engine, registry key and result.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartWirelessAddin.Tests
{
    public class AddinEntryTests
    {
        [Fact]
        public void HostFindsTheAddinThroughMef()
        {
            // The catalog covers only the add-in's own assembly, and GetExportedValue throws
            // unless exactly one IAddin export is found, so this also checks that there is a
            // single add-in.
            var container = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly));
            Assert.Equal("SmartWirelessAddin", container.GetExportedValue<IAddin>().Name);
        }

        [Theory]
        [InlineData(ContractConstants.ContractName, "Foo")]
        [InlineData("Vantage.Other", ContractConstants.GetRecoveryStatus)]
        public void UnknownContractOrCommandAnswers404(string contract, string command)
        {
            // Either unknown part is enough for 404: the first row has the right contract and an
            // unknown command, the second a known command under another contract, and the
            // description joins both with a hyphen.
            var response = new AddinEntry().HandleRequest(new Request { Contract = contract, Command = command }, null);
            Assert.Equal(404, response.ErrorCode);
            Assert.Equal($"{contract}-{command} is not supported", response.ErrorDesc);
        }

        [Fact]
        public void ExceptionAnswersItsHResultAndMessage()
        {
            // No Command is set, so it is null; the test expects the add-in to fail with an
            // ArgumentNullException for a parameter named key and to answer that exception's
            // HResult as ErrorCode and its Message as ErrorDesc instead of throwing.
            var response = new AddinEntry().HandleRequest(new Request { Contract = ContractConstants.ContractName }, null);
            var expected = new ArgumentNullException("key");
            Assert.Equal(expected.HResult, response.ErrorCode);
            Assert.Equal(expected.Message, response.ErrorDesc);
        }

        [Fact]
        public void UninstallDeletesDataFolderAndRegistryKey()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + @"\Lenovo\Vantage\AddinData\SmartWirelessAddin";
            // A logs subfolder makes the data folder non-empty, so the uninstall has to remove its
            // contents as well.
            Directory.CreateDirectory(folder + @"\logs");
            // This is the key that RepairTests' fixture uses; it is created here so this test does
            // not depend on whether that fixture has run.
            Registry.CurrentUser.CreateSubKey(AgentStart.Key).Close();

            new AddinEntry().OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.AppUninstalled });

            Assert.False(Directory.Exists(folder));
            // OpenSubKey gives null for a key that no longer exists.
            Assert.Null(Registry.CurrentUser.OpenSubKey(AgentStart.Key));
        }
    }
}
