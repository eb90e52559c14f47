/*
 * Managed mirrors of the native eye-tracking API's structs, enums and callback types, used with
 * P/Invoke. Each struct uses sequential layout, so field order, types and fixed string lengths
 * must match the native definitions; otherwise later fields are read from the wrong offset. The
 * enums are int-backed and mostly numbered implicitly, so their member order fixes their values.
 * The callback delegates use the cdecl convention and must stay referenced for as long as native
 * code can call them, or the garbage collector may collect them.
 */
using System.Runtime.InteropServices;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking;

/// <summary>
/// Matches the Windows RECT layout: four 32-bit edges in left, top, right, bottom order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

/// <summary>
/// With the default Ansi character set, each ByValTStr field is an inline buffer of SizeConst
/// bytes. Six buffers of 256 and four of 128 make 2048 bytes, and each string ends at its first
/// null or at the end of its buffer.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tobii_device_info_t
{
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string serial_number;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string model;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string generation;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string firmware_version;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string integration_id;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string hw_calibration_version;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string hw_calibration_date;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string lot_id;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string integration_type;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string runtime_build_version;
};

[StructLayout(LayoutKind.Sequential)]
public struct tobii_display_area_t
{
    public TobiiVector3 top_left_mm_xyz;
    public TobiiVector3 top_right_mm_xyz;
    public TobiiVector3 bottom_left_mm_xyz;
};

/// <summary>
/// The strings take 256+128+64+64+128+120 = 760 bytes, so readiness, a 4-byte enum, sits at offset
/// 760 with no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tobii_enumerated_device_t
{
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string url;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string serial_number;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string model;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string generation;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string firmware_version;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
    public string integration;
    public tobii_device_readiness_t readiness;
};

/// <summary>
/// FAILED_OR_INVALID is pinned to 0, and the next two members follow as 1 and 2.
/// </summary>
public enum tobii_calibration_point_status_t : int
{
    TOBII_CALIBRATION_POINT_STATUS_FAILED_OR_INVALID = 0,
    TOBII_CALIBRATION_POINT_STATUS_VALID_BUT_NOT_USED_IN_CALIBRATION,
    TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION,
};

[StructLayout(LayoutKind.Sequential)]
public struct tobii_calibration_point_data_t
{
    public TobiiVector2 point_xy;

    public tobii_calibration_point_status_t left_status;
    public TobiiVector2 left_mapping_xy;

    public tobii_calibration_point_status_t right_status;
    public TobiiVector2 right_mapping_xy;
};

/// <summary>
/// Members are numbered from 0 in order, so CALIBRATION_3D is 2 and PERSISTENT_STORAGE is 3.
/// Inserting a member would shift every value after it.
/// </summary>
public enum tobii_capability_t : int
{
    TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE = 0,
    TOBII_CAPABILITY_CALIBRATION_2D,
    TOBII_CAPABILITY_CALIBRATION_3D,
    TOBII_CAPABILITY_PERSISTENT_STORAGE,
    TOBII_CAPABILITY_CALIBRATION_PER_EYE,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_COMBINED,
    TOBII_CAPABILITY_FACE_TYPE,
    TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_XY,
    TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_Z,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_LIMITED_IMAGE,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_DIAMETER,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_POSITION,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_EYE_OPENNESS,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_PER_EYE,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_USER_POSITION_GUIDE_XY,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_TRACKING_IMPROVEMENTS,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_CONVERGENCE_DISTANCE,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_IMPROVE_USER_POSITION_HMD,
    TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_INCREASE_EYE_RELIEF,
}

public static partial class StreamEngineInterop
{
/// <summary>
/// This enum is nested in StreamEngineInterop, so other code names it
/// StreamEngineInterop.tobii_error_t. NO_ERROR is 0 and the rest count up from there, so TIMED_OUT
/// is 6.
/// </summary>
public enum tobii_error_t : int
{
    TOBII_ERROR_NO_ERROR = 0,
    TOBII_ERROR_INTERNAL,
    TOBII_ERROR_INSUFFICIENT_LICENSE,
    TOBII_ERROR_NOT_SUPPORTED,
    TOBII_ERROR_NOT_AVAILABLE,
    TOBII_ERROR_CONNECTION_FAILED,
    TOBII_ERROR_TIMED_OUT,
    TOBII_ERROR_ALLOCATION_FAILED,
    TOBII_ERROR_INVALID_PARAMETER,
    TOBII_ERROR_CALIBRATION_ALREADY_STARTED,
    TOBII_ERROR_CALIBRATION_NOT_STARTED,
    TOBII_ERROR_ALREADY_SUBSCRIBED,
    TOBII_ERROR_NOT_SUBSCRIBED,
    TOBII_ERROR_OPERATION_FAILED,
    TOBII_ERROR_CONFLICTING_API_INSTANCES,
    TOBII_ERROR_CALIBRATION_BUSY,
    TOBII_ERROR_CALLBACK_IN_PROGRESS,
    TOBII_ERROR_TOO_MANY_SUBSCRIBERS,
    TOBII_ERROR_CONNECTION_FAILED_DRIVER,
    TOBII_ERROR_UNAUTHORIZED,
    TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS,
}
}

public enum tobii_feature_group_t : int
{
    TOBII_FEATURE_GROUP_BLOCKED = 0,
    TOBII_FEATURE_GROUP_CONSUMER,
    TOBII_FEATURE_GROUP_CONFIG,
    TOBII_FEATURE_GROUP_PROFESSIONAL,
    TOBII_FEATURE_GROUP_INTERNAL,
}

/// <summary>
/// No member is given a value, so ADDED is 0, REMOVED is 1 and CHANGED is 2.
/// </summary>
public enum tobii_device_list_change_type_t : int
{
    TOBII_DEVICE_LIST_CHANGE_TYPE_ADDED,
    TOBII_DEVICE_LIST_CHANGE_TYPE_REMOVED,
    TOBII_DEVICE_LIST_CHANGE_TYPE_CHANGED,
}

/// <summary>
/// READY is 5, following WAITING_FOR_FIRMWARE_UPGRADE at 0 through CALIBRATING at 4. This type is
/// the last field of tobii_enumerated_device_t and an argument of the device list change callback.
/// </summary>
public enum tobii_device_readiness_t : int
{
    TOBII_DEVICE_READINESS_WAITING_FOR_FIRMWARE_UPGRADE = 0,
    TOBII_DEVICE_READINESS_UPGRADING_FIRMWARE,
    TOBII_DEVICE_READINESS_WAITING_FOR_DISPLAY_AREA,
    TOBII_DEVICE_READINESS_WAITING_FOR_CALIBRATION,
    TOBII_DEVICE_READINESS_CALIBRATING,
    TOBII_DEVICE_READINESS_READY,
    TOBII_DEVICE_READINESS_PAUSED,
    TOBII_DEVICE_READINESS_MALFUNCTIONING,
}

/// <summary>
/// LEFT is 0, RIGHT is 1 and BOTH is 2, so the member order must stay as it is.
/// </summary>
public enum tobii_enabled_eye_t : int
{
    TOBII_ENABLED_EYE_LEFT = 0,
    TOBII_ENABLED_EYE_RIGHT,
    TOBII_ENABLED_EYE_BOTH,
}

/// <summary>
/// Each eye's vector follows its own validity field, after a 64-bit timestamp.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tobii_eye_position_normalized_t
{
    public long timestamp_us;

    public tobii_validity_t left_validity;
    public TobiiVector3 left;

    public tobii_validity_t right_validity;
    public TobiiVector3 right;
};

[StructLayout(LayoutKind.Sequential)]
public struct tobii_gaze_data_eye_t
{
    public tobii_validity_t gaze_origin_validity;
    public TobiiVector3 gaze_origin_from_eye_tracker_mm_xyz;

    public tobii_validity_t eye_position_validity;
    public TobiiVector3 eye_position_in_track_box_normalized_xyz;

    public tobii_validity_t gaze_point_validity;
    public TobiiVector3 gaze_point_from_eye_tracker_mm_xyz;
    public TobiiVector2 gaze_point_on_display_normalized_xy;

    public tobii_validity_t eyeball_center_validity;
    public TobiiVector3 eyeball_center_from_eye_tracker_mm_xyz;

    public tobii_validity_t pupil_validity;
    public float pupil_diameter_mm;
};

/// <summary>
/// Both eyes are embedded by value, so one tobii_gaze_data_t carries two full tobii_gaze_data_eye_t
/// blocks after the two 64-bit timestamps.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tobii_gaze_data_t
{
    public long timestamp_tracker_us;
    public long timestamp_system_us;

    public tobii_gaze_data_eye_t left;
    public tobii_gaze_data_eye_t right;
};

/// <summary>
/// Same shape as tobii_eye_position_normalized_t: a timestamp, then a validity field and a vector
/// for each eye.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tobii_gaze_origin_t
{
    public long timestamp_us;

    public tobii_validity_t left_validity;
    public TobiiVector3 left;

    public tobii_validity_t right_validity;
    public TobiiVector3 right;
};

/// <summary>
/// The native side passes a pointer, which is marshaled to the ref struct, including its
/// fixed-length string fields.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_enumerated_device_receiver_t(ref tobii_enumerated_device_t enumerated_device, IntPtr user_data);

/// <summary>
/// LPStr converts the native null-terminated ANSI url into a managed string on each call.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_device_url_receiver_t([MarshalAs(UnmanagedType.LPStr)] string url, IntPtr user_data);

/// <summary>
/// Unlike the other callbacks, this one takes no user_data pointer.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_device_list_change_callback_t(
    [MarshalAs(UnmanagedType.LPStr)] string url,
    tobii_device_list_change_type_t type,
    tobii_device_readiness_t readiness,
    long timestamp_us);

/// <summary>
/// signal is an unsigned 32-bit value and comes with both the tracker and system timestamps.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_digital_syncport_callback_t(UInt32 signal, long timestamp_tracker_us, long timestamp_system_us, IntPtr user_data);

/// <summary>
/// size arrives as IntPtr to match a pointer-sized native integer. data is a raw pointer, so its
/// bytes must be read with Marshal methods such as Marshal.Copy.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_data_receiver_t(IntPtr data, IntPtr size, IntPtr user_data);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_face_type_receiver_t([MarshalAs(UnmanagedType.LPStr)] string face_type, IntPtr user_data);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_eye_position_normalized_callback_t(
    ref tobii_eye_position_normalized_t eye_position,
    IntPtr user_data);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_gaze_origin_callback_t(
    ref tobii_gaze_origin_t gaze_origin,
    IntPtr user_data);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void tobii_gaze_data_callback_t(
    ref tobii_gaze_data_t gaze_data,
    IntPtr user_data);
