// Stands in for Windows' Windows Update Agent API (WUApiLib), which can't run here. It works on the machine
// state in the file that WUA_STANDIN names: a record a line, "Service;" or "Update;" then Name=Value fields
// separated by ';' (see ../sample-state.txt); an update with DownloadFails=1 or InstallFails=1 fails that step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace WUApiLib
{
    class Record
    {
        public Dictionary<string, string> Fields;
        public string Field(string name) => Fields.TryGetValue(name, out string value) ? value : "0";

        public static IEnumerable<T> Read<T>(string kind) where T : Record, new()
        {
            string path = Environment.GetEnvironmentVariable("WUA_STANDIN");
            if (!File.Exists(path))
                throw new InvalidOperationException("The update service is not available");
            return File.ReadAllLines(path).Select(line => line.Split(';')).Where(parts => parts[0] == kind)
                .Select(parts => new T { Fields = parts.Skip(1).Select(f => f.Split('=', 2)).ToDictionary(f => f[0], f => f[1]) });
        }
    }

    public interface IUpdateService { string Name { get; } string ServiceUrl { get; } bool IsManaged { get; } bool IsRegisteredWithAU { get; } }
    class UpdateService : Record, IUpdateService
    {
        public string Name => Field("Name");
        public string ServiceUrl => Field("ServiceUrl");
        public bool IsManaged => bool.Parse(Field("IsManaged"));
        public bool IsRegisteredWithAU => bool.Parse(Field("IsRegisteredWithAU"));
    }

    public class UpdateServiceManager
    {
        public IEnumerable<IUpdateService> Services => Record.Read<UpdateService>("Service");
    }
    public class UpdateServiceManagerClass : UpdateServiceManager { }

    public interface IUpdate { string Title { get; } string Description { get; } bool IsDownloaded { get; } bool IsInstalled { get; } }
    class Update : Record, IUpdate
    {
        public string Title => Field("Title");
        public string Description => Field("Description");
        public bool IsDownloaded => Field("IsDownloaded") == "1";
        public bool IsInstalled => Field("IsInstalled") == "1";
    }
    public class UpdateCollection : List<IUpdate> { }

    public interface ISearchResult { UpdateCollection Updates { get; } }
    public interface IUpdateSearcher { ISearchResult Search(string criteria); }
    class UpdateSearcher : IUpdateSearcher, ISearchResult
    {
        public UpdateCollection Updates { get; } = new UpdateCollection();

        // Finds the updates for which some or-part of the criteria has all its and-ed Name=Value terms equal to their fields.
        public ISearchResult Search(string criteria)
        {
            Updates.AddRange(Record.Read<Update>("Update").Where(u => criteria.Split(" or ").Any(part =>
                part.Split(" and ").Select(term => term.Split('=')).All(term => u.Field(term[0].Trim()) == term[1].Trim().Trim('\'')))));
            return this;
        }
    }

    public interface IDownloadProgressChangedCallbackArgs { }
    public interface IDownloadCompletedCallbackArgs { }
    public interface IInstallationProgressChangedCallbackArgs { }
    public interface IInstallationCompletedCallbackArgs { }
    public interface IDownloadProgressChangedCallback { void Invoke(IDownloadJob downloadJob, IDownloadProgressChangedCallbackArgs callbackArgs); }
    public interface IDownloadCompletedCallback { void Invoke(IDownloadJob downloadJob, IDownloadCompletedCallbackArgs callbackArgs); }
    public interface IInstallationProgressChangedCallback { void Invoke(IInstallationJob installationJob, IInstallationProgressChangedCallbackArgs callbackArgs); }
    public interface IInstallationCompletedCallback { void Invoke(IInstallationJob installationJob, IInstallationCompletedCallbackArgs callbackArgs); }

    public interface IDownloadJob { bool IsCompleted { get; } UpdateCollection Updates { get; } }
    public interface IInstallationJob { bool IsCompleted { get; } UpdateCollection Updates { get; } }
    public interface IDownloadResult { }
    public interface IInstallationResult { int HResult { get; } }

    // One job serves both downloads and installations, and is its own result.
    class Job : IDownloadJob, IInstallationJob, IDownloadResult, IInstallationResult
    {
        const int E_FAIL = unchecked((int)0x80004005);
        volatile bool completed;
        public bool IsCompleted => completed;
        public UpdateCollection Updates { get; set; }
        public int HResult { get; set; }

        // Does the step ("Download" or "Install") for each update on another thread, calling back as it goes.
        public Job Begin(string step, Action<Job> progressChanged, Action<Job> completedCallback)
        {
            new Thread(() =>
            {
                foreach (Update update in Updates)
                {
                    if (update.Field(step + "Fails") == "1")
                        HResult = E_FAIL;
                    else
                        update.Fields["Is" + step + "ed"] = "1";
                    progressChanged(this);
                }
                completedCallback(this);
                completed = true;
            }).Start();
            return this;
        }
    }

    public class UpdateDownloader
    {
        public UpdateCollection Updates { get; set; }
        /// <summary>
        /// Here the state argument is ignored and each callback gets null for its args, whereas the
        /// Windows Update Agent keeps state as the job's AsyncState and passes an args object to
        /// each callback.
        /// </summary>
        public IDownloadJob BeginDownload(IDownloadProgressChangedCallback onProgressChanged, IDownloadCompletedCallback onCompleted, object state) =>
            new Job { Updates = Updates }.Begin("Download", job => onProgressChanged.Invoke(job, null), job => onCompleted.Invoke(job, null));
        public IDownloadResult EndDownload(IDownloadJob job) => (Job)job;
    }

    public interface IUpdateInstaller
    {
        UpdateCollection Updates { get; set; }
        IInstallationJob BeginInstall(IInstallationProgressChangedCallback onProgressChanged, IInstallationCompletedCallback onCompleted, object state);
        IInstallationResult EndInstall(IInstallationJob job);
    }
    class UpdateInstaller : UpdateDownloader, IUpdateInstaller
    {
        /// <summary>
        /// As with BeginDownload, state is dropped and callbacks get null args, unlike the Windows
        /// Update Agent.
        /// </summary>
        public IInstallationJob BeginInstall(IInstallationProgressChangedCallback onProgressChanged, IInstallationCompletedCallback onCompleted, object state) =>
            new Job { Updates = Updates }.Begin("Install", job => onProgressChanged.Invoke(job, null), job => onCompleted.Invoke(job, null));
        public IInstallationResult EndInstall(IInstallationJob job) => (Job)job;
    }

    public class UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher() => new UpdateSearcher();
        public UpdateDownloader CreateUpdateDownloader() => new UpdateDownloader();
        public IUpdateInstaller CreateUpdateInstaller() => new UpdateInstaller();
    }
    public class UpdateSessionClass : UpdateSession { }
}
