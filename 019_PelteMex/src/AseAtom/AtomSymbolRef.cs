/*
 * Wraps a SmartSym picture atom for scripted actions, creates new symbol atoms on the current
 * page, and passes the selection type through to the atom. GetSymbolRef turns a symbol id into a
 * SymbolReference tied to the main window's media cache manager, and NewSymbol uses it when it
 * builds the atom.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.AseAtom;

[ActionAttr(null, "this_DescriptionKey", ActionCategory.Symbol)]
public class AtomSymbolRef : AtomRef
{
	public SmartSym _pic;

	/// <summary>
	/// Setting the selection type also invalidates the atom, so it redraws with the new value.
	/// </summary>
	[ActionAttr(true)]
	public override AtomCommandType SelectionType
	{
		get
		{
			return _pic.SelectionType;
		}
		set
		{
			_pic.SelectionType = value;
			_pic.Invalidate();
		}
	}

	/// <summary>
	/// A null id gives a null reference, which NewSymbol passes on to the SmartSym constructor;
	/// otherwise the id is combined with 0 and the manager.
	/// </summary>
	public static SymbolReference GetSymbolRef(MpsMediaCacheManager manager, string id)
	{
		if (id != null)
		{
			return new SymbolReference(id, 0, manager);
		}
		return null;
	}

	public AtomSymbolRef(SmartSym pic)
		: base(pic)
	{
		_pic = pic;
	}

	[ActionAttr(ActionFlags.LH, "NewSymbol_DescriptionKey")]
	public static AtomSymbolRef NewSymbol(AtomContext context, [ActionParam("NewSymbol_name_desc")] string name, [ActionParam("NewSymbol_rect_desc")] AseRectangle rect, [ActionParam(ActionParamType.Symbol, "NewSymbol_id_desc")] string id)
	{
		// Built in SymbolOnly layout with a null fourth argument, then named and added to the
		// current page.
		SmartSym smartSym = new SmartSym(context.MainWindow, (Rectangle)rect, AtomSymbolRef.GetSymbolRef(context.MainWindow.MediaManager, id), null, SmartSymLayout.SymbolOnly);
		smartSym.Name = name;
		AddAtomToCurrentPage(context, smartSym);
		return new AtomSymbolRef(smartSym);
	}

	/// <summary>
	/// Gives null for a null atom or any atom that is not a SmartSym.
	/// </summary>
	public static AtomSymbolRef CreateFromAtom(Atom.Atom atom)
	{
		SmartSym smartSymbol = atom as SmartSym;
		if (smartSymbol == null)
		{
			return null;
		}
		return new AtomSymbolRef(smartSymbol);
	}
}
