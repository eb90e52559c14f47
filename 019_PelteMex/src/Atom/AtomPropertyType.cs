/*
 * Atom property identifiers with explicit numbers, so each value stays fixed whatever the member
 * order.
 */
namespace PelteMex.Atom;

public enum AtomPropertyType
{
	Text = 0,
	Font = 1,

	/// <summary>
	/// Values 2 to 4 are not assigned to any member.
	/// </summary>
	SubClassId = 5,
	Shape = 6,
	BgColor = 7,
	BgGradient = 8,
	BgGradientColor = 9,
	BorderColor = 10,
	BorderWidth = 11,
	BorderStyle = 12,

	SymLayout = 13,

	Hidden = 14,
	Disabled = 15,
	ObjectName = 16,
	Events = 17,

	Symbol = 18,

	VocabularyList = 19,

	Locked = 20,
	Video = 21,
	VideoPreview = 22,              // media preview
	BasicColor = 23,
	TagList = 24,
	RichText = 25,                  // rtf
	RawText = 26,
	Symbolate = 27,
	FontColor = 28,

	// GridSettings container type props
	AtomLayoutType = 29,
	/// <summary>
	/// Grid settings occupy the contiguous range 29 to 35, from AtomLayoutType through GridVisible.
	/// </summary>
	GridRows = 30,
	GridCols = 31,
	GridMargin = 32,
	GridInsert = 33,
	GridSnap = 34,
	GridVisible = 35,

	// Other
	AutoArrange = 36,
	AutoInsert = 37,
	ButtonType = 38,

	FontBackgroundColor = 39,
	HorizontalJust = 40,
	VerticalJust = 41,
	CheckStateSymbol = 42,
	UncheckStateSymbol = 43,
	CheckboxType = 44,
	MultipleChoiceAnswers = 45,

	// General
	Selectable = 46,
	Theme = 47,
	SymbolSearch = 48,

	// Drag and drop
	IsTarget = 49,
	DragType = 50,

	SymbolateMode = 51,

	// Background image properties
	BkgImage = 52,
	/// <summary>
	/// Together with BkgImage, values 52 to 54 follow the Normal, Pressed and Hot members of
	/// AtomImageType.
	/// </summary>
	BkgImagePressed = 53,
	BkgImageHot = 54,
	BkgImageWrap = 55,

	TargetScanType = 56,

	HorizontalAlignment = 57,
	VerticalAlignment = 58,
	Scannable = 59,
	HorizontalPages = 60,
	VerticalPages = 61,
	DataBinding = 62,
	ClientMargin = 63,
	LineLeading = 64,
	SymEdit = 65,
	MaintainAspect = 66,
	RealAudioCue = 67,
	TabControls = 68,

	/// <summary>
	/// Generic kinds start at 1000, well apart from the specific property numbers 0 to 68.
	/// </summary>
	Generic = 1000,
	GenericText = 1001,
	GenericBool = 1002,
	GenericInteger = 1003,
	GenericFloat = 1004,
	GenericEnum = 1005,
}
