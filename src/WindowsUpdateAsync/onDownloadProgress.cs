/*
 * Download-progress callback passed to BeginDownload; each Invoke iterates the job's updates with
 * an empty loop body, so progress reports leave no trace.
 */
using WUApiLib;

namespace WindowsUpdateAsync
{
    class onDownloadProgress : IDownloadProgressChangedCallback
    {
        public int PerCentIndicator { get; set; }
        public string KbNumber { get; set; }

        public void Invoke(IDownloadJob downloadJob, IDownloadProgressChangedCallbackArgs callbackArgs)
        {
            foreach( IUpdate update in downloadJob.Updates )
            {
            }
            
        }
    }
}
