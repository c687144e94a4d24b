using WUApiLib;

namespace WindowsUpdateAsync
{
    class onDownloadCompletedComeback : IDownloadCompletedCallback
    {
        public void Invoke(IDownloadJob downloadJob, IDownloadCompletedCallbackArgs callbackArgs)
        {
        }
    }
}
