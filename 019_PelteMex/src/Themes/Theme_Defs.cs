using System.Drawing;

namespace PelteMex.Themes
{
	/// <summary>
	/// Used by themes as a theme property to select which atom is used to size ui
	/// like text color since this is like a global variable.
	/// </summary>
	public enum ButtonLayout
	{
		/// <summary>
		/// Implicit values 0 to 11 in this order. They differ from the SmartSymLayout numbering, so
		/// convert by name.
		/// </summary>
		TopLeft,
		TopCenter,
		TopRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
		LabelOnlyLeft,
		LabelOnlyCenter,
		LabelOnlyRight,
		LabelLeftSymbolRight,
		SymbolOnly,
		LabelRightSymbolLeft,
	}

	/// <summary>
	/// The context a button subclass belongs to; its value is the subclass's sub group id.
	/// </summary>
	public enum ButtonContext
	{
		Standard,
	}

	/// <summary>
	/// Enums supporting theming (custom RT draw stuff).
	/// </summary>

	/// <summary>
	/// Enum to define theming classes used for creating a theme.
	/// </summary>
	public enum ThemeClassType
	{
		/// <summary>
		/// The members are used as indexes, with MAX_THEME_CLASS as the count (11). New classes go
		/// before it.
		/// </summary>
		Window,
		Button,
		StateControl,
		ScrollBar,
		ListVew,
		TabControl,
		Edit,
		Groupbox,
		Line,
		ComboBox,
		Label,

		/// <summary>
		/// This is a count, not a class. It must stay last so that its value equals the number of
		/// real classes.
		/// </summary>
		MAX_THEME_CLASS,
	}


	/// <summary>
	/// Enum to define the clip method to use for a texture part.
	/// </summary>
	public enum ThemeClipContent
	{
		/// <summary>Fit the content to the overall shape size.</summary>
		Fit,
		/// <summary>Fill the shape with the content.</summary>
		Fill,
		/// <summary>Don't do anything to the content.</summary>
		None,
	}

	/// <summary>
	/// Enum to define the gradient to use for a texture part.
	/// </summary>
	public enum ThemeGradient
	{
		/// <summary>
		/// None is 0, so a default gradient means a flat fill.
		/// </summary>
		None,
		Right, Left, Down, Up,
		DownRight, DownLeft, UpRight, UpLeft,
		CircleIn, CircleOut,
		HorizontalIn, HorizontalOut, VerticalIn, VerticalOut,
		Glass,
		// Gradients the built-in themes name that have no direction above; added at the end.
		RadialBottomRight, EllipseDown, Rectangle2, ToSurfaceColor, VERTICAL_THIRD_LOW,
		NorthWestSouthEastReflect, AmberWater, FirstRun,
	}

	/// <summary>
	/// Enum to define the line style to use during shape different shape rendering.
	/// </summary>
	public enum ThemeLineStyle
	{
		/// <summary>
		/// Solid is 0 and is the default line style.
		/// </summary>
		Solid,
		SquareDot,
		SquareDash,
		SquareDashDot,
		RoundDot,
		RoundDash,
		RoundDashDot,
		Round,
		/// <summary>A grooved (3D) line, from converted boards.</summary>
		LineGroove,
	}

	public enum ThemePartDimension
	{
		/// <summary>
		/// These members select the result of IThemePart.GetDimension.
		/// </summary>
		Width,
		Height,
		Thickness,
	}
	/// <summary>
	/// Enum to define which rect the theme wants (window/client).
	/// </summary>
	public enum ThemeRect
	{
		/// <summary>
		/// Client is 0 and Window is 1, as used by IThemeSubClass.GetRect.
		/// </summary>
		Client, Window
	}
	public enum ThemeStateControlClassPart
	{
		/// <summary>
		/// These index the parts of a state-control subclass.
		/// </summary>
		Background,
		CheckFrame,
		CheckCheck,
		RadioFrame,
		RadioRadio,
	}

	/// <summary>
	/// Enum to define subclass groups so we can sort them for UI editing so
	/// users are presented with subsets of the overall theme.
	/// </summary>
	public enum ThemeSubClassGroup
	{
		System,
		User,
		Generic,
	}

	/// <summary>
	/// The individual shapes that desribe a scroll bar for theming.
	/// </summary>
	public enum ThemedScrollBarPart
	{
		/// <summary>Left arrow.</summary>
		LeftArrow,
		/// <summary>Right arrow.</summary>
		RightArrow,
		/// <summary>Up arrow.</summary>
		UpArrow,
		/// <summary>Down arrow.</summary>
		DownArrow,

		/// <summary>Horizontal thumb.</summary>
		HorizontalThumb,
		/// <summary>Vertical thumb.</summary>
		VerticalThumb,

		/// <summary>Left track.</summary>
		LeftTrack,
		/// <summary>Right track.</summary>
		RightTrack, 
		/// <summary>Top track.</summary>
		TopTrack,
		/// <summary>Bottom track.</summary>
		BottomTrack,

		/// <summary>Trackbar track for horizontal.</summary>
		TrackBarTrack,
		/// <summary>Trackbar track for vertical.</summary>
		TrackBarVerticalTrack,

		/// <summary>Trackbar thumb for horizontal.</summary>
		TrackBarThumb,
		/// <summary>Trackbar thumb for vertical.</summary>
		TrackBarVerticalThumb,

		/// <summary>Progress bar track for horizontal.</summary>
		ProgressTrack,
		/// <summary>Progress bar track for vertical.</summary>
		VerticalProgressTrack,

		/// <summary>Progress bar fill for trackbar horizontal.</summary>
		TrackBarProgressFill,
		/// <summary>Progress bar fill for horizontal.</summary>
		ProgressFill,

		/// <summary>Progress bar fill for trackbar thumb horizontal.</summary>
		TrackBarProgressThumb,
	}

	public enum ThemedTabControlMetrics
	{
		/// <summary>
		/// These are the values returned by IThemedTabControl.GetTabMetric.
		/// </summary>
		FirstTabInset,
		TabSpacing,
		ActiveTabHeightDiff,
		ActiveTabBodyOverlap,
		TabHeadroom,
		// Metrics that single themes answer; a theme that does not know one returns 0.
		BodyBorder, TabBorder,
		TopOverlap, LeftOverlap, RightOverlap,
		TabRadius, TabBorderWidth, TabSelectBuffer,
		TopAdjust, BottomAdjust, MinTabWidth, TabOverlap,
	}

	public enum ThemedTabControlPart
	{
		/// <summary>
		/// These index the parts of a tab-control subclass.
		/// </summary>
		Background,
		TabLeft,
		TabRight,
		TabMiddle,
		Body,
		TabBackground,
	}

	public enum ThemedWindowPart
	{
		Frame
	}

	/// <summary>
	/// Enum to define shapes that are applied to objects as friendly
	/// names when applied by Theming methods.
	/// </summary>
	public enum ShapeType
	{
		/// <summary>
		/// These are named shape presets; implicit values follow declaration order, so new shapes
		/// go at the end.
		/// </summary>
		Rectangle,
		RoundedRect1, RoundedRect2, RoundedRect3, RoundedRect4,
		RectangleChiseledEdge,
		Folder,
		Circle,
		Capsule,
		Triangle,
		Hexagon,
		Octagon,
		Explosion,
		SpeechBubble,
		Cloud,
		LeftArrow,
		RightArrow,
		UpArrow,
		DownArrow,
		Checkmark,
        Frame1, Frame2, Frame3,
		Folder2,
		Heart,
	}
}
