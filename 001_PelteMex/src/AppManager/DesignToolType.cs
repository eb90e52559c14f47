/*
 * Lists the design tool kinds in one enum. Each Shape tool is tagged with a ShapeTool attribute
 * naming its ShapeType, which is why the Themes namespace is imported. The rest are plain members
 * with no attribute.
 */
using PelteMex.Themes;

namespace PelteMex.AppManager;

public enum DesignToolType
{
	Selector,
	DynamicSelector,
	Button,
	GroupButton,
	WordPrediction,
	TargetButton,
	PhrasePrediction,
	HotSpot,
	FreeformButton,
	FreeformHotSpot,
	/// <summary>
	/// The ShapeTool attribute pairs each Shape tool with its ShapeType value. A new shape tool
	/// needs both the member and a matching attribute so the pairing stays complete.
	/// </summary>
	[ShapeTool(ShapeType.Rectangle)] ShapeRectangle,
	[ShapeTool(ShapeType.RoundedRect1)] ShapeRoundedRect1,
	[ShapeTool(ShapeType.RoundedRect2)] ShapeRoundedRect2,
	[ShapeTool(ShapeType.RoundedRect3)] ShapeRoundedRect3,
	[ShapeTool(ShapeType.RoundedRect4)] ShapeRoundedRect4,
	[ShapeTool(ShapeType.RectangleChiseledEdge)] ShapeRectangleChiseledEdge,
	[ShapeTool(ShapeType.Folder)] ShapeFolder,
	[ShapeTool(ShapeType.Circle)] ShapeCircle,
	[ShapeTool(ShapeType.Capsule)] ShapeCapsule,
	[ShapeTool(ShapeType.Triangle)] ShapeTriangle,
	[ShapeTool(ShapeType.Hexagon)] ShapeHexagon,
	[ShapeTool(ShapeType.Octagon)] ShapeOctagon,
	[ShapeTool(ShapeType.Explosion)] ShapeExplosion,
	[ShapeTool(ShapeType.SpeechBubble)] ShapeSpeechBubble,
	[ShapeTool(ShapeType.Cloud)] ShapeCloud,
	[ShapeTool(ShapeType.LeftArrow)] ShapeLeftArrow,
	[ShapeTool(ShapeType.RightArrow)] ShapeRightArrow,
	[ShapeTool(ShapeType.UpArrow)] ShapeUpArrow,
	[ShapeTool(ShapeType.DownArrow)] ShapeDownArrow,
	[ShapeTool(ShapeType.Checkmark)] ShapeCheckmark,
	[ShapeTool(ShapeType.Frame1)] ShapeFrame1,
	[ShapeTool(ShapeType.Frame2)] ShapeFrame2,
	[ShapeTool(ShapeType.Frame3)] ShapeFrame3,
	[ShapeTool(ShapeType.Folder2)] ShapeFolder2,

	/// <summary>
	/// From here on no member carries a ShapeTool attribute. All values are implicit, so inserting
	/// a member anywhere shifts the numbers of every member after it.
	/// </summary>
	RectArray,
	CircArray,
	Line,
	Label,
	SymbolateButton,
	MessageWindow,
	ScanOrder,
	Pan,
	Zoom,
	Video,

	// WPF controls
	GroupBox,
	SearchBox,
	CheckBox,
	RadioButton,
	TextBox,
	TabView,
	Symbol,
	VocabularyListBox,
	ListView,
	Slider,
	ComboBox,
	DropDownButtonList,
	MultipleChoiceQuestion,
	SymbolTool,
	Gadget
}
