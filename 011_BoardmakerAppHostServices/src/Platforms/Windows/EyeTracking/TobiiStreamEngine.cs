using System;
using System.Runtime.InteropServices;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
	/*!
	 * @brief Value types used by tobii_state_t
	 */
	public enum tobii_state_bool_t
	{
		TOBII_STATE_BOOL_FALSE = 0, ///<! false. No state change has occurred.
		TOBII_STATE_BOOL_TRUE = 1 ///<! true. A state change has occurred.
	};

	/// <summary>
	/// All fields share offset 0, so only the member named by the notification's value_type holds
	/// meaning; reading any other reinterprets the same bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)] public unsafe struct tobii_notification_value_t
	{
		[FieldOffset(0)]
		public float float_;
		[FieldOffset(0)]
		public tobii_state_bool_t state;
		[FieldOffset(0)]
		public tobii_display_area_t display_area;
		[FieldOffset(0)]
		public uint uint_;
		[FieldOffset(0)]
		public tobii_enabled_eye_t enabled_eye;
	};

	/// <summary>
	/// Numeric values must match the native library exactly, since the enum crosses the interop
	/// boundary by value.
	/// </summary>
	public enum tobii_notification_type_t
	{
		TOBII_NOTIFICATION_TYPE_CALIBRATION_STATE_CHANGED = 0, // Value contains tobii_state_bool_t
		TOBII_NOTIFICATION_TYPE_EXCLUSIVE_MODE_STATE_CHANGED = 1, // Value contains tobii_state_bool_t
		TOBII_NOTIFICATION_TYPE_TRACK_BOX_CHANGED = 2, // Future development. Value contains NULL
		TOBII_NOTIFICATION_TYPE_DISPLAY_AREA_CHANGED = 3, // Value contains tobii_display_area_t
		TOBII_NOTIFICATION_TYPE_FRAMERATE_CHANGED = 4, // Value contains float
		TOBII_NOTIFICATION_TYPE_POWER_SAVE_STATE_CHANGED = 5, // Value contains tobii_state_bool_t
		TOBII_NOTIFICATION_TYPE_DEVICE_PAUSED_STATE_CHANGED = 6, // Value contains tobii_state_bool_t
		TOBII_NOTIFICATION_TYPE_CALIBRATION_ENABLED_EYE_CHANGED = 7, // Value contains tobii_enabled_eye_t
		TOBII_NOTIFICATION_TYPE_CALIBRATION_ID_CHANGED = 8, // Value contains tobii_calibration_id_t as a ASCII string ptr
		TOBII_NOTIFICATION_TYPE_COMBINED_GAZE_FACTOR_CHANGED = 9, // Value contains uint
		TOBII_NOTIFICATION_TYPE_FAULTS_CHANGED = 10, // Value contains tobii_state_bool_t
		TOBII_NOTIFICATION_TYPE_WARNINGS_CHANGED = 11, // Value contains tobii_state_bool_t
		TOBII_NOTIFICATION_TYPE_FACE_TYPE_CHANGED = 12, // Value contains tobii_face_type_t
		TOBII_NOTIFICATION_TYPE_CALIBRATION_ACTIVE_CHANGED = 13, // Value contains tobii_calibration_active_t
	};

	/// <summary>
	/// Selects which overlapping field of tobii_notification_value_t to read; with NONE no field
	/// may be read.
	/// </summary>
	public enum tobii_notification_value_type_t
	{
		TOBII_NOTIFICATION_VALUE_TYPE_NONE = 0, // The field "value" of tobii_notification_t is invalid
		TOBII_NOTIFICATION_VALUE_TYPE_FLOAT = 1,
		TOBII_NOTIFICATION_VALUE_TYPE_STATE = 2,
		TOBII_NOTIFICATION_VALUE_TYPE_DISPLAY_AREA = 3,
		TOBII_NOTIFICATION_VALUE_TYPE_UINT = 4,
		TOBII_NOTIFICATION_VALUE_TYPE_ENABLED_EYE = 5,
		/// <summary>
		/// A string value arrives as a pointer to native ASCII data, which the union declared here
		/// has no field for.
		/// </summary>
		TOBII_NOTIFICATION_VALUE_TYPE_STRING = 6 // Value refers to a ASCII string pointer
	};

	/*
	 * @brief Data structure containing information about notifications.
	 *
	 */
	public struct tobii_notification_t
	{
		public tobii_notification_type_t type; ///<! Type of the notification.
		/// <summary>
		/// Check this before reading value, because the union does not record which member was
		/// written.
		/// </summary>
		public tobii_notification_value_type_t value_type; ///<! Type of the value, used directly in interpreting the value buffer.
		public tobii_notification_value_t value; ///<! Data buffer containing the value associated with the notification.
	};

	/*
	 * @brief Defines the prototype with which user defined callbacks needs to comply to be called with notifications.
	 *
	 * @param notification Const pointer to notification data.
	 * @param user_data pointer to user data.
	 */
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_notifications_callback_t(ref tobii_notification_t notification, IntPtr user_data);

	/// <summary>
	/// Flag values are powers of two so several guides can be combined in the guides bitmask.
	/// </summary>
	public enum tobii_geometry_mounting_guides_t
	{
		TOBII_GEOMETRY_MOUNTING_GUIDES_NONE = 0x00,
		TOBII_GEOMETRY_MOUNTING_GUIDES_DOTTED = 0x01,
		TOBII_GEOMETRY_MOUNTING_GUIDES_STRING = 0x02,
		TOBII_GEOMETRY_MOUNTING_GUIDES_CHASSIS = 0x04
	};

	public struct tobii_geometry_mounting_t
	{
		/// <summary>
		/// Held as int rather than the enum so that combined flags marshal as a plain integer.
		/// </summary>
		public int guides; ///<! tobii_geometry_mounting_guides_t bitmask
		public float width_mm; ///<! Width of the illumination source in mm. Positive width.
		public float angle_deg; ///<! Angle of the illumination source back edge in degrees. Positive angle means the backedge is angled towards the operator.
		public TobiiVector3 external_offset_mm_xyz; ///<! Offset of the illumination source in mm from the display. The point is defined at the center of the display, half way between the top and bottom. Positive offset is towards the user in the Z dimensions.
		public TobiiVector3 internal_offset_mm_xyz; ///<! Offset of the illumination source in mm from its external reference point. The XY components represents the offset from the center axis. The Z component represents the offset between the front and the back. Positive offset is towards the user in the Z dimensions.
	};

	/*
	 * @brief Defines the prototype with which user defined callbacks needs to comply to receive gaze point messages.
	 *
	 * @param gaze_point The gaze point data.
	 */
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_gaze_point_callback_t(ref tobii_gaze_point_t gaze_point, IntPtr user_data);

	/// <summary>
	/// Marked Cdecl to match the native calling convention; a mismatch corrupts the stack when the
	/// callback returns.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_head_pose_callback_t(ref tobii_head_pose_t head_pose, IntPtr user_data);
	/// <summary>
	/// The string parameter is marshalled by the runtime for the duration of the call only.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_illumination_mode_receiver_t(string illumination_mode);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_output_frequency_receiver_t(float output_frequency, IntPtr user_data);
	
	/// <summary>
	/// The delegate instance must stay referenced while it is registered natively, or the collector
	/// can free it and the native call will fail.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_user_position_guide_callback_t(ref tobii_user_position_guide_t data, IntPtr user_data);

	public enum tobii_user_presence_status_t
	{
		TOBII_USER_PRESENCE_STATUS_UNKNOWN = 0, ///<! No valid gaze information is available.
		TOBII_USER_PRESENCE_STATUS_AWAY = 1, ///<! One or both eyes has been found, but no user is tracked. Try to adjust the device.
		TOBII_USER_PRESENCE_STATUS_PRESENT = 2 ///<! One or both eyes are tracked. User interaction enabled.
	};

	/// <summary>
	/// The status is passed by value rather than by ref, unlike the struct-carrying callbacks.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_user_presence_callback_t(tobii_user_presence_status_t status, long timestamp_us, IntPtr user_data); ///<! Timestamp in microseconds of when tracker detected the user's presence.

	public struct tobii_wearable_consumer_eye_t
	{
		public tobii_validity_t pupil_position_in_sensor_area_validity; ///<! Signals if pupil_position_in_sensor_area is valid.
		public TobiiVector2 pupil_position_in_sensor_area_xy; ///<! The pupil position in the sensor area, normalized coordinates [0,1].
		public tobii_validity_t position_guide_validity; ///<! Signals if position_guide is valid.
		/// <summary>
		/// Unlike the sensor-area position, this range extends past [0,1] to 1.25 in each
		/// direction.
		/// </summary>
		public TobiiVector2 position_guide_xy; ///<! The position guide [-1.25, 1.25].
		public tobii_validity_t blink_validity; ///<! Signals if blink is valid.
		public tobii_state_bool_t blink; ///<! Status of whether the eye is blinking.
	};

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_wearable_consumer_data_callback_t(ref tobii_wearable_consumer_data_t data, IntPtr user_data);

	public enum tobii_wearable_foveated_tracking_state_t
	{
		/// <summary>
		/// Later states are weaker estimates: extrapolated, then last known.
		/// </summary>
		TOBII_WEARABLE_FOVEATED_TRACKING_STATE_TRACKING = 0, ///<! Cyclops eye gaze direction point of convergence tracking
		TOBII_WEARABLE_FOVEATED_TRACKING_STATE_EXTRAPOLATED = 1, ///<! Cyclops eye gaze direction point of convergence extrapolated
		TOBII_WEARABLE_FOVEATED_TRACKING_STATE_LAST_KNOWN = 2 ///<! Last known cyclops eye gaze direction
	};

	public struct tobii_wearable_foveated_gaze_t
	{
		public long timestamp_us; ///<! Timestamp in microseconds
		public tobii_wearable_foveated_tracking_state_t tracking_state; ///<! Tracking state of foveated gaze
		public TobiiVector3 gaze_direction_combined_normalized_xyz; ///<! Gaze direction point of convergence vector, normalized coordinates [-1,1]
	};

	/// <summary>
	/// Cdecl, matching the other native callbacks in this file.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_wearable_foveated_gaze_callback_t(ref tobii_wearable_foveated_gaze_t data, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate void tobii_wearable_advanced_data_callback_t(ref tobii_wearable_advanced_data_t data, IntPtr user_data);
}
