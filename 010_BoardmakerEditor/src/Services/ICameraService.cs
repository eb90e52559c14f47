namespace Boardmaker.Editor.Services;

/// <summary>
/// Reports the cameras available on the device.
/// </summary>
public interface ICameraService
{
    /// <summary>
    /// Total number of cameras, 0 if none.
    /// </summary>
    int GetCameraCount();
    bool HasFrontFacingCamera();
    bool HasRearFacingCamera();
}
