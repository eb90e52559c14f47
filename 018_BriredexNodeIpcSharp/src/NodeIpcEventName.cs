using System.ComponentModel;

// ReSharper disable InconsistentNaming
namespace Briredex.NodeIpcSharp
{
    /// <summary>
    /// Node IPC event names
    /// </summary>
    public enum NodeIpcEventName
    {
        /// <summary>
        /// Ping pong server connection to check we still have access to server
        /// </summary>
        [Description("Ping")]
        Ping,
        
        /// <summary>
        /// Ping pong server connection to check we are still connected
        /// </summary>
        [Description("Pong")]
        Pong,
        
        /// <summary>
        /// Server has connected to our endpoint
        /// </summary>
        [Description("connect")]
        Connect,
        
        /// <summary>
        /// Client disconnected
        /// </summary>
        [Description("disconnect")]
        Disconnect,
        
        /// <summary>
        /// Server requests to initiate fist bump for secure connection
        /// </summary>
        [Description("FistBump")]
        FistBump,
        
        /// <summary>
        /// Server receives request to initiate first bump response
        /// </summary>
        [Description("FistBumpResponse")]
        FistBumpResponse,
        
        /// <summary>
        /// Server receives fist bump complete response
        /// </summary>
        [Description("FistBumpComplete")]
        FistBumpComplete,
        
        /// <summary>
        /// Server requests to register application
        /// </summary>
        [Description("RegisterApp")]
        RegisterApp,
        
        /// <summary>
        /// Server receives request to register app complete
        /// </summary>
        [Description("RegisterAppComplete")]
        RegisterAppComplete,
        
        /// <summary>
        /// The Client (App) has requested for an auto update
        /// check for updates request to be sent.
        /// </summary>
        [Description("ClientAutoRequestUpdateAvailable")]
        ClientAutoRequestUpdateAvailable,
        
        /// <summary>
        /// The server is notified that a new update is available
        /// </summary>
        [Description("RequestUpdateAvailable")]
        RequestUpdateAvailable,
        
        /// <summary>
        /// Client receives an update available request
        /// </summary>
        [Description("UpdateAvailable")]
        UpdateAvailable,
        
        /// <summary>
        /// Client receives no new update response
        /// </summary>
        [Description("NoUpdateAvailable")]
        NoUpdateAvailable,
        
        /// <summary>
        /// Once we have received, an update is available event
        /// we can request the app to download it with the request download
        /// event
        /// </summary>
        [Description("RequestUpdateDownload")]
        RequestUpdateDownload,
        
        /// <summary>
        /// Once the server has received an update request download request
        /// it will envoke a download progress to be trasmitted to the client
        /// </summary>
        [Description("DownloadProgress")]
        DownloadProgress,
        
        /// <summary>
        /// Has an update been downloaded a request for ready to install
        /// rtequest is sent
        /// </summary>
        [Description("RequestUpdateReadyToInstall")]
        RequestUpdateReadyToInstall,
        
        /// <summary>
        /// Once a new update has downloaded and is ready to install
        /// the message for UpdateReadyToInstall is sent to client
        /// </summary>
        [Description("UpdateReadyToInstall")]
        UpdateReadyToInstall,
        
        /// <summary>
        /// Server receives a request that there are no new updates ready to install
        /// </summary>
        [Description("NoUpdateReadyToInstall")]
        NoUpdateReadyToInstall,
        
        /// <summary>
        /// From the client request to install new version
        /// </summary>
        [Description("RequestInstallLatestVersion")]
        RequestInstallLatestVersion,
        
        /// <summary>
        /// App receives request to install the latest update
        /// </summary>
        [Description("RequestInstallation")]
        RequestInstallation,
        
        /// <summary>
        /// Installation/Update Server has started the latest installation file
        /// and pipe connection client (app) will be shutdown
        /// </summary>
        [Description("InstallationStarted")]
        InstallationStarted,
        
        /// <summary>
        /// Server sends update of installing progress to client
        /// </summary>
        [Description("InstallationProgress")]
        InstallationProgress,
        
        /// <summary>
        /// Server receives Request Installation failure
        /// </summary>
        [Description("InstallationRequestFailed")]
        InstallationRequestFailed,

        /// <summary>
        /// App receives request A new app repair version to be installed
        /// </summary>
        [Description("RequestAppRepair")]
        RequestAppRepair,
        
        /// <summary>
        /// App repair request started
        /// </summary>
        [Description("AppRepairRequestStarted")]
        AppRepairRequestStarted,
        
        /// <summary>
        /// App repair failed - likely due to no new version available
        /// </summary>
        [Description("AppRepairRequestFailed")]
        AppRepairRequestFailed,
        
        /// <summary>
        /// App repair progress on the download file being sent down
        /// </summary>
        [Description("AppRepairProgress")]
        AppRepairProgress,
        
        /// <summary>
        /// Server receives a request to rollback app to an old version
        /// </summary>
        [Description("RequestAppRollback")]
        RequestAppRollback,
        
        /// <summary>
        /// Rollback request failed - e.g there is no old version to install yet
        /// </summary>
        [Description("RollbackRequestFailed")]
        RollbackRequestFailed,
        
        /// <summary>
        /// The App Update server has started the rollback process
        /// </summary>
        [Description("RollbackStarted")]
        RollbackStarted,
        
        /// <summary>
        /// Update server has finished the rollback.
        /// the client should assume they have been disconnected and should
        /// close that is still open from Server.
        /// Then the app should be restarted
        /// </summary>
        [Description("RollbackFinished")]
        RollbackFinished,
        
        /// <summary>
        /// A respond back to an update for the client to tell
        /// server if system is using a proxy
        /// </summary>
        [Description("RequestSystemProxy")]
        RequestSystemProxy,
        
        /// <summary>
        /// Response back to server if using system proxy
        /// </summary>
        [Description("SystemProxyResponse")]
        SystemProxyResponse,
        
        /// <summary>
        /// Request to exit app
        /// </summary>
        [Description("RequestAppExit")]
        RequestAppExit,
        
        /// <summary>
        /// Request to exit app failed due to could not close app
        /// </summary>
        [Description("AppExitFailure")]
        AppExitFailure,
        
        /// <summary>
        /// Unknown node ipc event name
        /// </summary>
        Unknown,

        /// <summary>
        /// Client receives the server's answer to RegisterApp, with the client id to use
        /// </summary>
        [Description("RegistrationComplete")]
        RegistrationComplete,

        /// <summary>
        /// Server receives a request to check whether an update is available
        /// </summary>
        [Description("IsUpdateAvailable")]
        IsUpdateAvailable,

        /// <summary>
        /// Server receives a request to check whether a downloaded update is ready to install
        /// </summary>
        [Description("IsUpdateReadyToInstall")]
        IsUpdateReadyToInstall,

        /// <summary>
        /// Server receives a request to install the latest update once it is downloaded
        /// </summary>
        [Description("InstallWhenReady")]
        InstallWhenReady,

        /// <summary>
        /// Server receives a request to install a given version
        /// </summary>
        [Description("InstallVersion")]
        InstallVersion,

        /// <summary>
        /// Server receives a request to repair the app by installing its version again
        /// </summary>
        [Description("AppRepairRequest")]
        AppRepairRequest,

        /// <summary>
        /// Server receives a request to download the available update
        /// </summary>
        [Description("DownloadWhenReady")]
        DownloadWhenReady,

        /// <summary>
        /// Server receives a request for the system proxy settings
        /// </summary>
        [Description("GetSystemProxy")]
        GetSystemProxy,
    }
}
