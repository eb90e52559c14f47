using System;
using System.Runtime.InteropServices;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
	/*!
	 * @brief Validity enum.
	 */
	public enum tobii_validity_t
	{
		/// <summary>
		/// Zero means invalid, so a default-initialised struct reads as invalid data.
		/// </summary>
		TOBII_VALIDITY_INVALID = 0, ///<! Invalid/Missing value.
		TOBII_VALIDITY_VALID = 1 ///<! Valid value.
	};

	/*! 
	 * @brief Byte of type float, containing xyz vector3.
	 *
	 * Used for reporting dimensional information like e.g. body accelerations.
	 */
	[StructLayout(LayoutKind.Sequential)] public unsafe struct TobiiVector3
	{
		public float x; ///<! x vector field.
		public float y; ///<! y vector field.
		public float z; ///<! z vector field.
	};

	/*!
	 * @brief Byte of type float, containing xy vector2.
	 */
	[StructLayout(LayoutKind.Sequential)] public unsafe struct TobiiVector2
	{
		public float x; ///<! x vector field.
		public float y; ///<! y vector field.
	};

	/*!
	 * @brief Lens configuration data containing the position of the human eyes.
	 */
	public struct tobii_lens_configuration_t
	{
		public TobiiVector3 left_xyz; ///<! Position in mm of the human left eye in relation to the tracker reference point ie. center at the base of the top Slate, the X axis points towards User right, the Y axis points towards the User top of head, and the Z axis points towards the display normal.
		public TobiiVector3 right_xyz; ///<! Position in mm of the human right eye in relation to the tracker reference point ie. center at the base of the top Slate, the X axis points towards User right, the Y axis points towards the User top of head, and the Z axis points towards the display normal.
	};

	/*!
	 * @brief Whether the lens configuration can be written.
	 */
	public enum tobii_lens_configuration_writable_t
	{
		TOBII_LENS_CONFIGURATION_NOT_WRITABLE = 0, ///<! Lens configuration is not writable.
		TOBII_LENS_CONFIGURATION_WRITABLE = 1 ///<! Lens configuration is writable.
	};

	/*!
	 * @brief binary blob license key
	 */
	public struct tobii_license_key_t
	{
		/// <summary>
		/// Marshalled as a UTF-16 pointer; size_in_bytes must describe that buffer.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string license_key; ///<! License key containing Base64 encoded license.
		/// <summary>
		/// IntPtr gives the field the native pointer width, matching a size_t on both 32- and
		/// 64-bit processes.
		/// </summary>
		public IntPtr size_in_bytes; ///<! Size in bytes for key.
	};

	/*!
	 * @brief Status codes returned from License validation.
	 */
	public enum tobii_license_validation_result_t
	{
		/*! Validation OK for the provided license key.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_OK = 0,

		/*! Integrity failure.
		 *
		 * Possible causes include running the application integrity breaking code modifications like unsupported use
		 * of API etc. Also active calls to DebugView or Fiddler will cause this error.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_TAMPERED = 1,

		/*! Invalid application signature for the given license.
		 *
		 * This means that the license was not licensed for the digital signature of the application.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_INVALID_APPLICATION_SIGNATURE = 2,

		/*! Application not signed (with a dev or commercial certificate).
		 */
		TOBII_LICENSE_VALIDATION_RESULT_NONSIGNED_APPLICATION = 3,

		/*! The Application has expired.
		 *
		 * This means that the license only permits to use the application for a limited time, and by current date the
		 * license is expired.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_EXPIRED = 4,

		/*! The Application is used before the license were issued.
		 *
		 * Using date or time mocking could cause this condition.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_PREMATURE = 5,

		/*! Invalid process name.
		 *
		 * This means that the license was not licensed for this process name
		 */
		TOBII_LICENSE_VALIDATION_RESULT_INVALID_PROCESS_NAME = 6,

		/*! Invalid serial number.
		 *
		 * This means that this license was not licensed for the Tobii EyeTracker serial number.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_INVALID_SERIAL_NUMBER = 7,

		/*! Invalid model.
		 *
		 * This means that the license was not licensed for the Tobii Eye Tracker Model.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_INVALID_MODEL = 8,

		/*! Invalid platform type.
		 *
		 * This means that the license was not licensed for the Tobii Eye Tracker Platform Type.
		 */
		TOBII_LICENSE_VALIDATION_RESULT_INVALID_PLATFORM_TYPE = 9
	};

	/*!
	 * @brief Log levels.
	 */
	public enum tobii_log_level_t
	{
		/// <summary>
		/// Lower values are more severe, so a threshold filter keeps levels less than or equal to
		/// the chosen one.
		/// </summary>
		TOBII_LOG_LEVEL_ERROR = 0, ///<! Error
		TOBII_LOG_LEVEL_WARN = 1, ///<! Warning
		TOBII_LOG_LEVEL_INFO = 2, ///<! Informational
		TOBII_LOG_LEVEL_DEBUG = 3, ///<! Debug
		TOBII_LOG_LEVEL_TRACE = 4 ///<! Trace
	};

	/*!
	 * @brief Data structure containing a gaze point.
	 */
	public struct tobii_gaze_point_t
	{
		/// <summary>
		/// Microsecond timestamp in the host clock domain, per the time sync notes on
		/// tobii_timesync_data_t.
		/// </summary>
		public long timestamp_us; ///<! Timestamp in microseconds of when tracker detected the corresponding image to produce this gaze point.
		public tobii_validity_t validity; ///<! Signals if data is valid or not. ie. invalid if the tracker isn't able to make a gaze point.
		/// <summary>
		/// Normalised to the display, so multiply by display width and height to get pixels, for
		/// example 0.5 on 1920 wide gives 960.
		/// </summary>
		public TobiiVector2 position; ///<! The estimated gaze point, normalized coordinates [0,1]. The estimated gaze point on the display.
	};

	/// <summary>
	/// Sequential so that timestamp, position and rotation keep native order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)] public unsafe struct tobii_head_pose_t
	{
		public long timestamp_us; ///<! Timestamp in microseconds of when tracker detected the corresponding image to produce this head pose
		public TobiiVector3 position_xyz; ///<! User defined right-handed coordinate system positioned at the top of the device. X-axis: horisontal, positive to user right, Y-axis: vertical, positive towards sky, Z-axis: Normally towards user, calculated as cross product of x and y axis.
		public TobiiVector3 rotation_xyz; ///<! 3D attitude in euler angles (Z-Y-X) in reference to the User defined coordinate system. X-axis: pitch, Y-axis: Yaw, Z-axis: roll
	};

	/// <summary>
	/// Each state fixes its own value type; check it before reading the result.
	/// </summary>
	public enum tobii_state_t
	{
		TOBII_STATE_POWER_SAVE_ACTIVE = 0, // Value type: tobii_state_bool_t
		TOBII_STATE_REMOTE_WAKE_ACTIVE = 1, // Value type: tobii_state_bool_t
		TOBII_STATE_DEVICE_PAUSED = 2, // Value type: tobii_state_bool_t
		TOBII_STATE_EXCLUSIVE_MODE = 3, // Value type: tobii_state_bool_t
		TOBII_STATE_FAULT = 4, // Value type: tobii_state_bool_t
		TOBII_STATE_WARNING = 5, // Value type: tobii_state_bool_t
		TOBII_STATE_CALIBRATION_ID = 6, // Value type: ASCII string zero terminated
		TOBII_STATE_CALIBRATION_ACTIVE = 7 // Value type: tobii_calibration_active_t
	};

	/// <summary>
	/// Values index native streams and must not be renumbered.
	/// </summary>
	public enum tobii_stream_t
	{
		TOBII_STREAM_GAZE_POINT = 0, ///<! Estimated gaze point on the display, normalized coordinates [0,1].
		TOBII_STREAM_GAZE_ORIGIN = 1, ///<! Estimated gaze origin in the track box reference system, normalized coordinates in millimeters.
		TOBII_STREAM_EYE_POSITION_NORMALIZED = 2, ///<! A user's features, such as pupil position, normalized coordinates.
		TOBII_STREAM_USER_PRESENCE = 3, ///<! Presence of user(s).
		TOBII_STREAM_HEAD_POSE = 4, ///<! 3D rotation and translation of the head relative to the scene camera of the eye tracker.
		TOBII_STREAM_GAZE_DATA = 5, ///<! A combination of various data fetched in the same call.
		TOBII_STREAM_DIGITAL_SYNCPORT = 6, ///<! Digital sync signal from tracker to host. Only for internal use.
		TOBII_STREAM_DIAGNOSTICS_IMAGE = 7, ///<! Monochrome image containing diagnostics/debugging information. For internal use.
		TOBII_STREAM_USER_POSITION_GUIDE = 8, ///<! Normalized position [0,1] of users eyes to help determine correct placement in front of the device for best tracking quality.
		TOBII_STREAM_WEARABLE_CONSUMER = 9, ///<! A combination of various data fetched in the same call.
		TOBII_STREAM_WEARABLE_ADVANCED = 10, ///<! A combination of various data fetched in the same call.
		TOBII_STREAM_WEARABLE_FOVEATED_GAZE = 11 ///<! Estimated cyclopean gaze in 3-dimensional space. Normalized coordinates [-1,1].
	};

	/*!
	 * @brief Time synchronization data across Host PC clock domain and the Tobii Device clock domain.
	 *
	 * Roundtrip time, rtt = system_end_us - system_start_us.
	 * The assumption what time offset is symmetrical across the time start and time end, a simple system clock offset
	 * calculation can be made using below equation. Client system clock domain is always the one used for tobii api time
	 * base. Depending on customer use case custom clock sync logic and different timestamping in the roundtrip might be
	 * required for higher accuracy timestamps.
	 *
	 * Equation for offset between Client clock and Tracker clock is tobii_ffi_time_sync_to_us()
	 */
	public struct tobii_timesync_data_t
	{
		/// <summary>
		/// Round trip is system_end_us minus system_start_us; for example start 1000 and end 1400
		/// give an rtt of 400 us.
		/// </summary>
		public long system_start_us; ///<! Client syncport signal TX timestamp.
		public long system_end_us; ///<! Client syncport signal RX timestamp.
		/// <summary>
		/// With a symmetric delay, tracker_us corresponds to the midpoint 1200 in that example, so
		/// offset = tracker_us - 1200.
		/// </summary>
		public long tracker_us; ///<! Syncport signal RX timestamp in the Tobii Tracker clock domain.
	};

	/*!
	 * @brief Data structure containing information about the position of the users in relation to the device.
	 */
	public struct tobii_user_position_guide_t
	{
		public long timestamp_us; ///<! Timestamp in microseconds when the tracker has detected the corresponding image to produce this position guide data.
		public tobii_validity_t left_position_validity; ///<! Signals if the position of the left eye is valid or not.
		public TobiiVector3 left_position_normalized_xyz; ///<! Normalized position [0,1] of the user's left eye coordinates [left, up, towards user], where origo [0,0,0] is the top left corner of the device.
		public tobii_validity_t right_position_validity; ///<! Signals if the position of the right eye is valid or not.
		public TobiiVector3 right_position_normalized_xyz; ///<! Normalized position [0,1] of the user's right eye coordinates [left, up, towards user], where origo [0,0,0] is the top left corner of the device.
	};

	/*!
	 * @brief Body acceleration data on wearable eye trackers
	 */
	public struct tobii_wearable_advanced_data_t
	{
		/// <summary>
		/// Device timebase only; these values cannot be compared with host timestamps without a
		/// sync.
		/// </summary>
		public long device_timestamp_rel_us; ///<! Timestamp at which data was attained, device timebase, detached from client clock!
		public TobiiVector3 body_acceleration_xyz; ///<! Body acceleration data in m/s^2 in device coordinate frame. Bias removed using the accelerometer. This should be close to zero if the user is standing still.
		public TobiiVector3 body_angular_velocity_xyz; ///<! Body angular velocity data in rad/s in device coordinate frame. Bias removed using the gyroscope. This should be close to zero if the device is standing still.
		public TobiiVector3 body_angular_position_xyz; ///<! Body angular position data in rad in device coordinate frame
	};

	/*!
	 * @brief Version structure containing version number and build information.
	 */
	[StructLayout(LayoutKind.Sequential)] public unsafe struct tobii_version_t
	{
		/// <summary>
		/// Sequential layout of four ints matches the native version struct.
		/// </summary>
		public int major; ///<! Major version number.
		public int minor; ///<! Minor version number.
		public int revision; ///<! Revision version number.
		public int build; ///<! Build version number.
	};

	/*!
	 * @brief Data structure containing combined eye data. Can have more fields added in the future.
	 */
	public struct tobii_wearable_consumer_data_t
	{
		/// <summary>
		/// Device timebase, not comparable to host-clock timestamps.
		/// </summary>
		public long device_timestamp_rel_us; ///<! Timestamp at which data was attained, device timebase, detached from client clock!
		public tobii_wearable_consumer_eye_t left; ///<! Struct containing eye information about the left eye.
		public tobii_wearable_consumer_eye_t right; ///<! Struct containing eye information about the right eye.
	};
}
