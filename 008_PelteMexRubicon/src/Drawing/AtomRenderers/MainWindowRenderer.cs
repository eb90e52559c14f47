/*
 * Draws the main window's text caret as a filled rectangle. ShowCaret and HideCaret flip a shared
 * visibility flag and invalidate the window. The next OnDraw then either builds the caret shape or
 * leaves CaretRect null.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class MainWindowRenderer : AtomOpenRenderer<MainWindow>
	{
		private readonly MainWindow _atom;

		//defaults to false so that when the app first loads, the caret is hidden
		private bool _caretVisible = false;

		public MainWindowRenderer(MainWindow atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(Drawing.AtomDC dc)
		{
			CompleteDraw(dc, new MainWindowRenderData
			{
				//caret does not show in print dc
				CaretRect = _caretVisible && !dc.IsPrintDc ? GetCaretDrawData() : null
			});
		}

		public override bool ShowCaret(Atom.Atom atom)
		{
			_caretVisible = true;
			_atom.Invalidate();
			return true;
		}

		public override bool HideCaret(Atom.Atom atom)
		{
			_caretVisible = false;
			_atom.Invalidate();
			return true;
		}

		private RectDrawShape GetCaretDrawData()
		{
			if (_atom.Focus == null)
			{
				return null;
			}
			// Picks a caret color that contrasts with the focused atom. It is white when that
			// atom's background is set and at most half bright, otherwise black; for example,
			// brightness 0.2 gives white and 0.8 gives black.
			System.Drawing.Color color = (!_atom.Focus.BgColor.CurVal.IsEmpty && _atom.Focus.BgColor.CurVal.GetBrightness() <= 0.5) ?
				System.Drawing.Color.White :
				System.Drawing.Color.Black;
			return new RectDrawShape(_atom.CaretRect, new Brush(color));
		}

		public class MainWindowRenderData : AtomRenderData
		{
			public RectDrawShape CaretRect { get; set; }
		}
	}
}
