using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using PelteMex.Rubicon.Bmo.Api.Model;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Bmo.Api
{
	/// <summary>
	/// Provides methods to interact with the Boardmaker Online API, handling authentication and API requests.
	/// </summary>
    public interface IBmoApiClient : IDisposable
    {
		#region User
		/// <summary>
		/// Gets the signed-in online user.
		/// </summary>
		Task<BmoUser> GetOnlineUser();
		#endregion

		#region Folders and Activities
		/// <summary>
		/// Pass the etag from an earlier response so the server can answer that nothing changed. A
		/// null etag asks for the full list.
		/// </summary>
		Task<ConditionalApiResponse<BmoFolder[]>> GetOnlineFolders(string? etag = null);
		Task<ConditionalApiResponse<BmoActivity[]>> GetOnlineActivities(string? etag = null);

        Task<BmoActivityBpf> GetOnlineActivityData(int bmoActivityId);

        /// <summary>
        /// Creates a new online activity. UploadUpdatedActivity replaces the content of an existing
        /// id instead.
        /// </summary>
        Task<BmoUploadActivityResponse> UploadNewActivity(string filePath, string fileName, ActivityUploadData data);
		Task<BmoUploadActivityResponse> UploadUpdatedActivity(int id, string filePath, string fileName, ActivityUploadData data);

		/// <summary>
		/// The file date is stored with the downloaded file so that later change checks compare
		/// against it.
		/// </summary>
		Task DownloadFile(string sasUri, string filePath, DateTime fileDate);

		Task<string> UploadFolder(FolderUploadData data);

		/// <summary>
		/// Polls an upload by the file id that an earlier upload returned.
		/// </summary>
		Task<ActivityUploadStatusResponse> GetUploadStatus(string fileId);

		Task<BmoFolder> CreateFolder(FolderUploadData data); //legacy; UploadFolder will be used until BMO.Net is implemented
		Task<BmoFolder> UpdateFolder(int folderId, FolderUploadData data); //legacy; UploadFolder will be used until BMO.Net is implemented
		Task DeleteFolder(int folderId);

		/// <summary>
		/// Move and rename are one call; ActivityMutationData carries the target.
		/// </summary>
		Task MoveOrRenameActivity(int bmoActivityId, ActivityMutationData data);
		Task DeleteActivity(int bmoActivityId);
		#endregion
    }
}
