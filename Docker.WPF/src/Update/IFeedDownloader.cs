/*
 * Downloads the latest update information as an AvailableUpdate and returns the app cast endpoint
 * string.
 */
using System.Threading.Tasks;
using Docker.Core.di;

namespace Docker.WPF.Update
{
    [ImplementedBy(typeof(UpdateFeedDownloader))]
    public interface IFeedDownloader
    {
        Task<AvailableUpdate> DownloadLatestUpdateInfo();
        string GetAppCastEndPoint();
    }
}
