using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WindowsUpdateAsync.Tests
{
    // Runs the built program as a process in a fresh working directory, on the machine state given, and reads its wucli.log;
    // what the program prints (the advapi32.dll stand-in's InitiateShutdown) is kept in output.
    public class WindowsUpdateAsyncTests
    {
        /// <summary>
        /// Holds the standard output of the latest Run, so a test must read it only after Run
        /// returns.
        /// </summary>
        string output;

        string Run(params string[] state)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "WindowsUpdateAsync.dll")) { WorkingDirectory = dir, RedirectStandardOutput = true };
            start.Environment["WUA_STANDIN"] = Path.Combine(dir, "state.txt");
            if (state.Length > 0)
                File.WriteAllLines(start.Environment["WUA_STANDIN"], state);
            using (Process process = Process.Start(start))
                output = process.StandardOutput.ReadToEnd();
            return File.ReadAllText(Path.Combine(dir, "wucli.log"));
        }

        [Fact]
        public void ListsTheServices()
        {
            string log = Run("Service;Name=A;ServiceUrl=http://a/;IsManaged=False;IsRegisteredWithAU=True", "Service;Name=B;ServiceUrl=http://b/;IsManaged=True;IsRegisteredWithAU=False");
            Assert.StartsWith("Update Service Name: A\nUpdate Service URL: http://a/\nUpdate Service Managed (True/False): False\nUpdate Service Registered with AU (True/False): True\n=", log);
            Assert.Contains("Update Service Name: B\nUpdate Service URL: http://b/\nUpdate Service Managed (True/False): True\nUpdate Service Registered with AU (True/False): False\n=", log);
        }

        [Fact]
        public void FindsOnlyTheUpdatesThatTheCriteriaMatch()
        {
            string log = Run("Update;Title=New;Description=N;IsInstalled=0;DeploymentAction=Installation",
                             "Update;Title=Pending;Description=P;IsInstalled=1;DeploymentAction=Installation;RebootRequired=1",
                             "Update;Title=Current;IsInstalled=1;DeploymentAction=Installation",
                             "Update;Title=Optional;IsInstalled=0;DeploymentAction=OptionalInstallation");
            Assert.Contains("Found 2 Relavant Patches\nTitle ===== New  Description ==== N\nTitle ===== Pending  Description ==== P\n", log);
            Assert.DoesNotContain("Current", log);
            Assert.DoesNotContain("Optional", log);
        }

        [Fact]
        public void ARefusedDownloadIsNeitherDownloadedNorInstalled()
        {
            string log = Run("Update;Title=Good;IsInstalled=0;DeploymentAction=Installation",
                             "Update;Title=Refused;IsInstalled=0;DeploymentAction=Installation;DownloadFails=1");
            Assert.Contains("Downloaded Good\nInstalled:  + Good\nAll Done!!!!", log);
            Assert.DoesNotContain("Downloaded Refused", log);
            Assert.DoesNotContain("+ Refused", log);
            Assert.Contains("Rebooting at", log);
            Assert.DoesNotContain("Error", log);
            Assert.StartsWith("InitiateShutdown localhost", output);
        }

        [Fact]
        public void AFailingInstallationLogsFailedAndDoesNotReboot()
        {
            // InstallFails=1 gives the installation job an E_FAIL HResult, and the test expects a
            // Failed line and no InitiateShutdown output.
            string log = Run("Update;Title=Broken;IsInstalled=0;DeploymentAction=Installation;InstallFails=1");
            Assert.EndsWith("Downloaded Broken\nFailed:  + Broken\nAll Done!!!!\n", log);
            Assert.Equal("", output);
        }

        [Fact]
        public void WithNoStateFileAnErrorIsLogged()
        {
            Assert.StartsWith("Error The update service is not available", Run());
        }
    }
}
