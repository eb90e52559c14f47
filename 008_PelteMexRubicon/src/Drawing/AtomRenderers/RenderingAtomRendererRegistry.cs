/*
 * Registers with AtomRendererFactory the renderer type for each atom type, from the specific
 * controls down to the generic AtomOpen and Atom renderers.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public static class RenderingAtomRendererRegistry
	{
		public static void Register()
		{
			AtomRendererFactory.Register<TabControl, TabControlRenderer>();
			AtomRendererFactory.Register<Tab, TabRenderer>();
			// Tab smart symbols get the renderer that draws nothing, because TabControlRenderer
			// builds their shapes through its own helper.
			AtomRendererFactory.Register<Tab.TabSmartSym, NullAtomRenderer>();
			AtomRendererFactory.Register<PelteMex.Atom.Button, ButtonRenderer>();
			AtomRendererFactory.Register<PelteMex.Atom.Hotspot, HotspotRenderer>();
			AtomRendererFactory.Register<PelteMex.Atom.GroupBox, GroupBoxRenderer>();
			AtomRendererFactory.Register<PelteMex.Atom.Label, LabelRenderer>();
			AtomRendererFactory.Register<Line, LineRenderer>();
			AtomRendererFactory.Register<Checkbox, CheckboxRenderer>();
			AtomRendererFactory.Register<FreeformButton, FreeformButtonRenderer>();
			AtomRendererFactory.Register<FreeformHotspot, FreeformHotspotRenderer>();
			AtomRendererFactory.Register<MainWindow, MainWindowRenderer>();
			AtomRendererFactory.Register<SmartSym, SmartSymRenderer>();
			AtomRendererFactory.Register<Page, PageRenderer>();
			AtomRendererFactory.Register<PlaceholderAtom, PlaceholderAtomRenderer>();
			AtomRendererFactory.Register<DvScrollBar, DvScrollbarRenderer>();
			// The two broadest atom types are mapped to the generic renderers after all the
			// specific ones.
			AtomRendererFactory.Register<AtomOpen, GenericAtomOpenRenderer>();
			AtomRendererFactory.Register<Atom.Atom, GenericAtomRenderer>();
		}
	}
}
