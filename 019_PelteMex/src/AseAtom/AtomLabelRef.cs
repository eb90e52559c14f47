/*
 * Wraps a Label atom for scripts. It creates labels with converted text and a default format taken
 * from settings, and exposes auto-grow, symbol mode and selection type as properties.
 */
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.AseAtom;

[ActionAttr(null, "this_DescriptionKey", ActionCategory.Label)]
public class AtomLabelRef : AtomRef
{
    public Label _label;

    public AtomLabelRef(Label label) : base(label)
    {
        _label = label;
    }
    
    [ActionAttr(ActionFlags.LH, "NewLabel2_DescriptionKey")]
    public static AtomLabelRef NewLabel(AtomContext context, [ActionParam("NewLabel2_name_desc")] string name, [ActionParam("NewLabel2_text_desc")] string text)
    {
        // When no rectangle is given, the label is 100 by 25 at the origin.
        var rect = new AseRectangle(0, 0, 100, 25);
        return NewLabel(context, name,text, rect);
    }

    [ActionAttr(ActionFlags.LH, "NewLabel3_DescriptionKey")]
    public static AtomLabelRef NewLabel(AtomContext context, [ActionParam("NewLabel3_name_desc")] string name, [ActionParam("NewLabel3_text_desc")] string text, [ActionParam("NewLabel3_rect_desc")] AseRectangle rect)
    {
        // Null text becomes empty; any other text goes through TextContent.ConvertRawText before
        // the label is built.
        text = text == null ? string.Empty : TextContent.ConvertRawText(text);

        var lbl = new Label(context.MainWindow, text, DefaultTextFormat(), HorizontalJust.Left, VerticalJust.Center, rect);
        lbl.Name = name;

        AddAtomToCurrentPage(context, lbl);
        return new AtomLabelRef(lbl);
    }

    private static TextFormatting DefaultTextFormat()
    {
        // The size comes from the LabelFontSize setting, or 12 when it is not set; the font is
        // Arial regular, black on a transparent background.
        int cbtLabelFontSize = LWDataManager.Settings.GetInteger("LabelFontSize", 12);
        return new TextFormatting(new FontDescr("Arial", cbtLabelFontSize, Common.Base.DataTypes.AtomFontStyle.Regular), System.Drawing.Color.Black, System.Drawing.Color.Transparent);
    }

    public static new AtomLabelRef CreateFromAtom(Atom.Atom atom)
    {
        return atom is not Label label ? null : new AtomLabelRef(label);
    }


    public AutogrowLabel Autogrow { [ActionAttr(null, "GetAutogrow_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "GetAutogrow_object_desc")] get => _label.AutoGrow; [ActionAttr(null, "SetAutogrow_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "SetAutogrow_object_desc")] [param: ActionParam(ActionParamType.Enum, "SetAutogrow_value_desc")] set => _label.AutoGrow = value; }

    /// <summary>
    /// The getter reads Symbolate, while the setter maps true to SymbolMode.On and false to
    /// SymbolMode.Off.
    /// </summary>
    public bool Symbolate { [ActionAttr(null, "GetSymbolate_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "GetSymbolate_object_desc")] get => _label.Symbolate; [ActionAttr(null, "SetSymbolate_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "SetSymbolate_object_desc")][param: ActionParam(ActionParamType.Bool, "SetSymbolate_value_desc")] set { if (value.Equals(true)) _label.SymbolMode = SymbolMode.On; else _label.SymbolMode = SymbolMode.Off; } }

    [ActionAttr(true)]
    public override AtomCommandType SelectionType { get => _label.SelectionType; set { _label.SelectionType = value; _label.Invalidate(); } }
}
