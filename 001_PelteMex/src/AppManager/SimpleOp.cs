/*
 * Wraps single DesignMode editing commands as Op subclasses, each giving a display Name and an
 * Execute that makes one call on the owner. Every Execute returns Cancel when the owner is null,
 * and otherwise a fixed result. Delete, cut, paste, paste style and the copy or move to another
 * page return Undoable, while undo, redo, copy and copy style return Done. Constructor arguments
 * such as the paste point, target page id and navigate flag are held readonly and handed to the
 * owner unchanged when Execute runs, so building an op has no effect until it is executed.
 */
using System.Drawing;

namespace PelteMex.AppManager;

/// <summary>
/// Deletes the selected items
/// </summary>
public class DeleteOp : Op
{
    /// <summary>
    /// UiSelectionOp builds this op when Delete or Backspace is pressed and commits it as the new
    /// op.
    /// </summary>
    public DeleteOp(DesignMode owner)
        : base(owner)
    {
    }

    public override string Name => "Delete";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.SelectionsDelete();

        // Reported as Undoable, while UndoOp and RedoOp report Done, so undo and redo themselves
        // are not returned as undoable steps.
        return OpResult.Undoable;
    }
}

/// <summary>
/// Undoes last undoable op
/// </summary>
public class UndoOp : Op
{
    public UndoOp(DesignMode owner)
        : base(owner)
    {
    }

    public override string Name => "Undo";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.Undo();

        return OpResult.Done;
    }
}

/// <summary>
/// Reexecutes the last undone operation
/// </summary>
public class RedoOp : Op
{
    public RedoOp(DesignMode owner)
        : base(owner)
    {
    }

    public override string Name => "Redo";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.Redo();

        return OpResult.Done;
    }
}

/// <summary>
/// Cuts the selected item to the clipboard
/// </summary>
public class CutOp : Op
{
    /// <summary>
    /// UiSelectionOp creates this op, like CopyOp and PasteOp, from the matching system button and
    /// commits it.
    /// </summary>
    public CutOp(DesignMode owner)
        : base(owner)
    {
    }

    public override string Name => "Cut";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.ClipboardCutSelections();

        return OpResult.Undoable;
    }
}

/// <summary>
/// Copies the selected items to the clipboard
/// </summary>
public class CopyOp : Op
{
    public CopyOp(DesignMode owner)
        : base(owner)
    {
    }

    public override string Name => "Copy";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.ClipboardCopySelections();

        return OpResult.Done;
    }
}

/// <summary>
/// Pastes the atoms on the clipboard
/// </summary>
public class PasteOp : Op
{
    #region fields

    /// <summary>
    /// Null is forwarded to ClipboardPaste as is; the system Paste button in UiSelectionOp creates
    /// this op with null.
    /// </summary>
    private readonly Point? _pastePoint;

    #endregion

    public PasteOp(DesignMode owner, Point? pastePoint = null)
        : base(owner)
    {
        _pastePoint = pastePoint;
    }

    public override string Name => "Paste";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.ClipboardPaste(_pastePoint);

        return OpResult.Undoable;
    }
}

/// <summary>
/// Very simple op class that copies the style of the first selected object to 
/// the app-level settings
/// </summary>
public class CopyStyleOp : Op
{
    public CopyStyleOp(DesignMode owner)
        : base(owner)
    {
    }

    public override string Name => "Copy Style";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        // Returns Done rather than Undoable, unlike PasteStyleOp, whose ClipboardPasteStyle call
        // returns Undoable.
        _owner.ClipboardCopyStyle();

        return OpResult.Done;
    }
}

/// <summary>
/// Op to paste the appwide style to the selected atoms
/// </summary>
public class PasteStyleOp : Op
{
    public PasteStyleOp(DesignMode owner)
        : base(owner)
    {
    }

    public override string Name => "Paste Style";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.ClipboardPasteStyle();

        return OpResult.Undoable;
    }
}

public class CopyToNewPageOp : Op
{
    /// <summary>
    /// Fixed at construction and passed unchanged to CopySelectionsToNewPage on each Execute.
    /// </summary>
    private readonly bool _navigate;

    public CopyToNewPageOp(DesignMode owner, bool navigate)
        : base(owner)
    {
        _navigate = navigate;
    }

    public override string Name => "Copy to New Page";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.CopySelectionsToNewPage(_navigate);

        return OpResult.Undoable;
    }
}

public class MoveToNewPageOp : Op
{
    private readonly bool _navigate;

    public MoveToNewPageOp(DesignMode owner, bool navigate)
        : base(owner)
    {
        _navigate = navigate;
    }

    public override string Name => "Move to New Page";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.MoveSelectionsToNewPage(_navigate);

        return OpResult.Undoable;
    }
}

public class CopyToExistingPageOp : Op
{
    /// <summary>
    /// Stored without any range check here; any handling of an unknown id is left to
    /// CopySelectionsToExistingPage.
    /// </summary>
    private readonly int _pageId;
    private readonly bool _navigate;

    public CopyToExistingPageOp(DesignMode owner, int pageId, bool navigate)
        : base(owner)
    {
        _pageId = pageId;
        _navigate = navigate;
    }

    public override string Name => "Copy to Existing Page";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        _owner.CopySelectionsToExistingPage(_pageId, _navigate);

        return OpResult.Undoable;
    }
}

public class MoveToExistingPageOp : Op
{
    private readonly int _pageId;
    private readonly bool _navigate;

    public MoveToExistingPageOp(DesignMode owner, int pageId, bool navigate)
        : base(owner)
    {
        _pageId = pageId;
        _navigate = navigate;
    }

    public override string Name => "Move to Existing Page";

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;

        // Same argument shape as CopyToExistingPageOp but through the owner's move method; both
        // return Undoable.
        _owner.MoveSelectionsToExistingPage(_pageId, _navigate);

        return OpResult.Undoable;
    }
}
