/*
 * Wraps a Checkbox atom for scripts. Checkboxes and radio buttons are both created through one
 * private builder that sets the text, the optional checked and unchecked symbols, a fixed
 * label-right layout and the name, then puts the atom on the current page. Properties read and set
 * the checked state and the identifiers of the two symbols.
 */
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;

namespace PelteMex.AseAtom;

[ActionAttr(null, "this_DescriptionKey", ActionCategory.CheckRadio)]
public class AtomCheckboxRef : AtomRef
{
    /// <summary>
    /// The same atom passed to the base, kept typed as Checkbox.
    /// </summary>
    public Checkbox _check;
    public AtomCheckboxRef(Checkbox check) : base(check)
    {
        _check = check;
    }

    [ActionAttr(null, "NewCheckbox_DescriptionKey")]
    public static AtomCheckboxRef NewCheckbox(AtomContext context, [ActionParam("NewCheckbox_name_desc")] string name, [ActionParam("NewCheckbox_rect_desc")] AseRectangle rect,
        [ActionParam("NewCheckbox_text_desc")] string text, [ActionParam(ActionParamType.Symbol, "NewCheckbox_idCheck_desc")] string idCheck, [ActionParam(ActionParamType.Symbol, "NewCheckbox_idUncheck_desc")] string idUncheck)
    {
        // The public checkbox and radio-button actions differ only in the CheckboxType they pass
        // here.
        return NewCheckbox(context, name, rect, text, CheckboxType.CheckBox, idCheck, idUncheck);
    }

    [ActionAttr(null, "NewRadioButton_DescriptionKey")]
    public static AtomCheckboxRef NewRadioButton(AtomContext context, [ActionParam("NewCheckbox_name_desc")] string name, [ActionParam("NewCheckbox_rect_desc")] AseRectangle rect, [ActionParam("NewCheckbox_text_desc")] string text, [ActionParam(ActionParamType.Symbol, "NewCheckbox_idCheck_desc")] string idCheck, [ActionParam(ActionParamType.Symbol, "NewCheckbox_idUncheck_desc")] string idUncheck)
    {
        return NewCheckbox(context, name, rect, text, CheckboxType.RadioButton, idCheck, idUncheck);
    }

    private static AtomCheckboxRef NewCheckbox(AtomContext context, string name, AseRectangle rect, string text, CheckboxType type, string idCheck, string idUncheck)
    {
        var ck = new Checkbox(context.MainWindow, rect, type);
        ck.Text = text;
        // A null or empty id leaves that symbol reference unset, so the atom keeps whatever the
        // constructor gave it.
        if (!string.IsNullOrEmpty(idCheck))
            ck.CheckedSymbolRef = new SymbolReference(idCheck);

        if (!string.IsNullOrEmpty(idUncheck))
            ck.UncheckedSymbolRef = new SymbolReference(idUncheck);

        // The label always goes to the right of the symbol, whatever the type.
        ck.SymbolLayout = SmartSymLayout.LabelRightSymbolLeft;
        ck.Name = name;

        AddAtomToCurrentPage(context, ck);
        return new AtomCheckboxRef(ck);
    }

    /// <summary>
    /// Returns null when the atom is not a Checkbox.
    /// </summary>
    public static new AtomCheckboxRef CreateFromAtom(Atom.Atom atom)
    {
        if (atom is not Checkbox cb)
            return null;

        return new AtomCheckboxRef(cb);
    }


    /// <summary>
    /// The getter gives null when no symbol is set. The setter resolves the id through
    /// AtomSymbolRef.GetSymbolRef against the window's media manager and then invalidates the
    /// checkbox so it is redrawn.
    /// </summary>
    public virtual string CheckedSymbol { [ActionAttr(null, "GetCheckedSymbol_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "GetCheckedSymbol_object_desc")] get => _check.CheckedSymbolRef == null ? null : _check.CheckedSymbolRef.Identifier; [ActionAttr(null, "SetCheckedSymbol_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "SetCheckedSymbol_object_desc")][param: ActionParam(ActionParamType.Symbol, "SetCheckedSymbol_value_desc")] set { _check.CheckedSymbolRef = AtomSymbolRef.GetSymbolRef(_check.MainWindow.MediaManager, value); _check.Invalidate(); } }

    /// <summary>
    /// Works the same way as CheckedSymbol, but for the symbol shown when the box is unchecked.
    /// </summary>
    public virtual string UncheckedSymbol { [ActionAttr(null, "GetUncheckedSymbol_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "GetUncheckedSymbol_object_desc")] get => _check.UncheckedSymbolRef == null ? null : _check.UncheckedSymbolRef.Identifier; [ActionAttr(null, "SetUncheckedSymbol_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "SetUncheckedSymbol_object_desc")][param: ActionParam(ActionParamType.Symbol, "SetUncheckedSymbol_value_desc")] set { _check.UncheckedSymbolRef = AtomSymbolRef.GetSymbolRef(_check.MainWindow.MediaManager, value); _check.Invalidate(); } }

    /// <summary>
    /// Passes straight through to the atom; unlike the symbol setters, it does not call Invalidate
    /// here.
    /// </summary>
    public bool Checked { [ActionAttr(null, "GetChecked_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "GetChecked_object_desc")] get => _check.Checked; [ActionAttr(null, "SetChecked_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "SetChecked_object_desc")][param: ActionParam(ActionParamType.Bool, "SetChecked_value_desc")] set { _check.Checked = value; } }

}
