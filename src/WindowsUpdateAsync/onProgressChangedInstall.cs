/*
 * Install-progress callback passed to BeginInstall, implemented explicitly; each Invoke loops over
 * the job's updates with an empty body.
 */
using WUApiLib;

namespace WindowsUpdateAsync
{
    class onProgressChangedInstall : IInstallationProgressChangedCallback
    {
        void IInstallationProgressChangedCallback.Invoke(IInstallationJob installationJob, IInstallationProgressChangedCallbackArgs callbackArgs)
        {
            foreach ( IUpdate update in installationJob.Updates)
            {
            }
        }
    }
}
