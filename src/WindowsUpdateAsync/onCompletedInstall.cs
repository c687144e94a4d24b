/*
 * Install-completion callback passed to BeginInstall; its Invoke walks the job's updates and tests
 * IsInstalled, but changes no state and writes nothing.
 */
using WUApiLib;

namespace WindowsUpdateAsync
{
    class onCompletedInstall : IInstallationCompletedCallback
    {
        void IInstallationCompletedCallback.Invoke(IInstallationJob installationJob, IInstallationCompletedCallbackArgs callbackArgs)
        { 

            
            foreach (IUpdate update in installationJob.Updates)
            {
                if (update.IsInstalled)
                {

                }
            }
        }
    }
}
