/*
 * Runs the Windows Update Agent from the command line: it logs the registered update services,
 * searches for applicable updates, downloads them, installs those reported as downloaded, and
 * restarts the machine if any were counted as installed. Main does these steps in that fixed
 * order. Each asynchronous Begin call is followed by a spin on IsCompleted and then the matching
 * End call, so the steps never overlap. The callback objects from the other classes are passed to
 * BeginDownload and BeginInstall. The static patchcount carries the install tally through to the
 * reboot check.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WUApiLib;

namespace WindowsUpdateAsync
{
    class WindowsUpdateAsync
    {
        /// <summary>
        /// Count of updates logged as Installed; any value above zero at the end of Main triggers
        /// ShutdownServer.
        /// </summary>
        private static int patchcount = 0;
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern UInt32 InitiateShutdown(string lpMachineName, string lpMessage, UInt32 dwGracePeriod, UInt32 dwShutdownFlags, UInt32 dwReason);
        /// <summary>
        /// Asks the local machine to shut down after a 20-second grace period, passing the flag and
        /// reason values as given without checking the returned status.
        /// </summary>
        private static void ShutdownServer()
        {

            InitiateShutdown("localhost", "Shutting Down", 20, 4, 0);
        }
        static void Main(string[] args)
        {
            try
            {
                // This one session creates the searcher, downloader and installer below, so all
                // three share it.
                UpdateSession session = new UpdateSessionClass();
                // Empties or creates wucli.log in the working directory so each run starts a fresh
                // log; every later write appends to it.
                File.WriteAllText("wucli.log", "");

                UpdateServiceManager serviceManager
                            = new WUApiLib.UpdateServiceManagerClass();

                // Logs four properties for each registered update service, each on its own line,
                // then a separator line.
                foreach (IUpdateService s in serviceManager.Services)
                {

                    File.AppendAllText("wucli.log", "Update Service Name: " + s.Name);
                    File.AppendAllText("wucli.log", System.Environment.NewLine);
                    File.AppendAllText("wucli.log", "Update Service URL: " + s.ServiceUrl);
                    File.AppendAllText("wucli.log", System.Environment.NewLine);
                    File.AppendAllText("wucli.log", string.Format("Update Service Managed (True/False): {0}", s.IsManaged));
                    File.AppendAllText("wucli.log", System.Environment.NewLine);
                    File.AppendAllText("wucli.log", string.Format("Update Service Registered with AU (True/False): {0}", s.IsRegisteredWithAU));
                    File.AppendAllText("wucli.log", System.Environment.NewLine);
                    File.AppendAllText("wucli.log", "=================================");
                    File.AppendAllText("wucli.log", System.Environment.NewLine);
                }

                IUpdateSearcher searcher = session.CreateUpdateSearcher();


                // The criteria string joins four clauses with or, testing install state,
                // deployment action and reboot requirement; the resulting Updates collection feeds
                // every later step.
                ISearchResult sresult = searcher.Search("IsInstalled=0 and DeploymentAction='Installation' or IsPresent=1 and DeploymentAction='Uninstallation' or IsInstalled=1 and DeploymentAction='Installation' and RebootRequired=1 or IsInstalled=0 and DeploymentAction='Uninstallation' and RebootRequired=1");
                File.AppendAllText("wucli.log", string.Format("Found {0} Relavant Patches", sresult.Updates.Count));
                File.AppendAllText("wucli.log", System.Environment.NewLine);
                // Logs one title and description line for each update at index 0 through Count-1;
                // with zero updates this loop writes nothing.
                for (Int32 i = 0; i <= sresult.Updates.Count - 1; i++)
                {
                    File.AppendAllText("wucli.log", "Title ===== " + sresult.Updates[i].Title + "  Description ==== " + sresult.Updates[i].Description);
                    File.AppendAllText("wucli.log", System.Environment.NewLine);
                }

                // With no updates found, download and install are skipped, patchcount stays zero
                // and no reboot follows.
                if (sresult.Updates.Count > 0)
                {

                    UpdateDownloader downloader = session.CreateUpdateDownloader();
                    downloader.Updates = sresult.Updates;
                    onDownloadProgress _onDownloadProgress = new onDownloadProgress();
                    onDownloadCompleted _onDownloadCompleted = new onDownloadCompleted();
                    IDownloadJob downloadJob;
                    downloadJob = downloader.BeginDownload(_onDownloadProgress, _onDownloadCompleted, null);
                    // wait for the job for complete before ending the download, based on the example by microsoft  
                    //ref: https://docs.microsoft.com/en-us/windows/win32/api/wuapi/nf-wuapi-iupdatedownloader-enddownload  
                    while (!downloadJob.IsCompleted) { }

                    // Reached only after the loop above sees IsCompleted, so EndDownload gets a
                    // finished job; the code then checks each update's IsDownloaded flag rather
                    // than reading downloadResult.
                    IDownloadResult downloadResult = downloader.EndDownload(downloadJob);
                    // end code for async with BeginDownload  



                    UpdateCollection updatesDownloaded = new UpdateCollection();
                    // Only updates with IsDownloaded set go to the installer; for example, 5 found
                    // and 3 downloaded gives an install list of 3.
                    foreach (IUpdate patchesavail in sresult.Updates)
                    {
                        if (patchesavail.IsDownloaded)
                        {
                            File.AppendAllText("wucli.log", "Downloaded " + patchesavail.Title);
                            File.AppendAllText("wucli.log", System.Environment.NewLine);

                            updatesDownloaded.Add(patchesavail);

                        }
                    }


                    IUpdateInstaller installer = session.CreateUpdateInstaller();
                    installer.Updates = updatesDownloaded;

                    onProgressChangedInstall _onProgressChangedInstall = new onProgressChangedInstall();
                    onCompletedInstall _onCompletedInstall = new onCompletedInstall();
                    IInstallationJob installJob;

                    // Follows the same begin, spin, end pattern as the download, using the install
                    // callbacks and a null state object.
                    installJob = installer.BeginInstall(_onProgressChangedInstall, _onCompletedInstall, null);

                    // wait for the job for complete before ending the local install, based on the example by microsoft  
                    //ref: https://docs.microsoft.com/en-us/windows/win32/api/wuapi/nf-wuapi-iupdateInstaller-endinstall  
                    while (!installJob.IsCompleted) {   }
                    IInstallationResult installationRes = installer.EndInstall(installJob);
                    // end sample code for async calls with BeginInstall()

                    
                    for (int count = 0; count < updatesDownloaded.Count; count++)
                    {
                        // The test reads the job's overall HResult, so every title gets the same
                        // label: with 3 downloaded and HResult 0, all 3 are logged Installed and
                        // patchcount rises by 3; with any nonzero HResult, all 3 are logged
                        // Failed.
                        if (installationRes.HResult == 0)
                        {
                            patchcount = patchcount + 1;
                            File.AppendAllText("wucli.log", "Installed:  + " + updatesDownloaded[count].Title);
                            File.AppendAllText("wucli.log", System.Environment.NewLine);
                        }
                        else
                        {
                            File.AppendAllText("wucli.log", "Failed:  + " + updatesDownloaded[count].Title);
                            File.AppendAllText("wucli.log", System.Environment.NewLine);
                        }

                    }






                }

                // Written whether or not updates were found, as long as nothing threw.
                File.AppendAllText("wucli.log", "All Done!!!!");
                File.AppendAllText("wucli.log", System.Environment.NewLine);
               //Reboot the server
                if (patchcount > 0)
                {
                    File.AppendAllText("wucli.log", string.Format("Rebooting at {0}", DateTime.Now));
                    ShutdownServer();
                }
            }

            catch (Exception e)
            {


                // Any exception above lands here: its message and the local time are appended, and
                // Main returns without reaching the reboot check.
                File.AppendAllText("wucli.log", string.Format("Error {0} {1}", e.Message, DateTime.Now));
            }
        }
    }
}
