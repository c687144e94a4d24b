/*
 * Download-completion callback passed to BeginDownload; its Invoke has an empty body.
 */
using WUApiLib;

namespace WindowsUpdateAsync
{
    class onDownloadCompleted : IDownloadCompletedCallback
    {
        public void Invoke(IDownloadJob downloadJob, IDownloadCompletedCallbackArgs callbackArgs)
        {
        }
    }
}
