/*
 * Builds a tab control's render data along one of two paths. On the parts path, DrawTabs draws the
 * body, the tab strip and each tab from numbered theme parts, with the active tab last. Otherwise
 * DrawThemedControlTabs lets the ThemedTabControl draw the body and tabs into a ShapeDrawer in one
 * pass, then adds each tab's smart symbol. OnDraw passes either result to CompleteDraw.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
  internal class TabControlRenderer : AtomOpenRenderer<TabControl>
  {
    private readonly TabControl _atom;

    public TabControlRenderer(TabControl atom)
        : base(atom)
    {
      _atom = atom;
    }

    protected override void OnDraw(Drawing.AtomDC dc)
    {
      TabControlRenderData data;
      // The as cast yields null for any other subclass, which sends drawing down the parts path.
      ThemedTabControl themedTabControl = _atom.ThemePropHelper.SubClassId.SubClass as ThemedTabControl;
      if(themedTabControl == null || themedTabControl.UsesPartsToDraw)
      {
        data = DrawTabs(dc);
      }
      else
      {
        data = DrawThemedControlTabs(dc, themedTabControl);
      }

      CompleteDraw(dc, data);
    }

    private List<IDrawShape> DrawBackground(Drawing.AtomDC dc)
    {
      Rectangle rectBody = _atom.GetBodyRect();
      if (rectBody.IsEmpty)
      {
        return new List<IDrawShape>();
      }
      // Part 0 is the body; a disabled control draws it in the Disabled state.
      return ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 0, rectBody,
        _atom.Enabled ? Core.ControlState.Normal : Core.ControlState.Disabled);
    }

    private TabControlRenderData DrawTabs(Drawing.AtomDC dc)
    {
      TabControlRenderData data = new TabControlRenderData();
      data.ControlBackground = DrawBackground(dc);

      // A zero tab height returns only the body background, leaving TabRect, TabBackground and
      // TabShapes unset.
      if (_atom.TabHeight == 0)
      {
        return data;
      }

      data.TabRect = _atom.GetTabRect();
      data.TabBackground = DrawTabBackground(dc, data.TabRect);
      data.TabShapes = new List<TabRenderShapeData>();
      Tab activeTab = _atom.GetActiveTab();

      // Inactive tabs are added in child order, skipping children that are not tabs. The active
      // tab is appended after the loop, so its shapes come last in the list.
      for (int i = 0; i < _atom.Children.Count; i++)
      {
        Tab tab = _atom.Children[i] as Tab;
        if (tab != null)
        {
          if (tab != activeTab)
          {
            data.TabShapes.Add(DrawTab(dc, tab));
          }
        }
      }

      if (activeTab != null)
      {
        data.TabShapes.Add(DrawTab(dc, activeTab));
      }

      return data;
    }

    private List<IDrawShape> DrawTabBackground(Drawing.AtomDC dc, Rectangle tabRect)
    {
      // Part 5 draws the tab-strip background, always in the Normal state whatever Enabled is.
      return ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 5,
          tabRect,
          Core.ControlState.Normal);
    }

    private TabRenderShapeData DrawTab(Drawing.AtomDC dc, Tab tab)
    {
      TabRenderShapeData data = new TabRenderShapeData();

      // Visible tabs take the Focus state and others Normal; a disabled control maps these to
      // FocusDisabled and Disabled.
      Core.ControlState state = tab.Visible ? Core.ControlState.Focus : Core.ControlState.Normal;

      if (!_atom.Enabled)
      {
        state = tab.Visible ? Core.ControlState.FocusDisabled : Core.ControlState.Disabled;
      }

      // The part depends on position. Index 0 uses part 1, an index equal to Children.Count - 1
      // uses part 2, and any other index uses part 3. With three tabs, indexes 0, 1 and 2 map to
      // parts 1, 3 and 2.
      int index = _atom.TabPageCollection.IndexOf(tab);
      if (index == 0)
      {
        data.TabDrawShapes = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 1, tab.TabRect, state);
      }
      else if (index == _atom.Children.Count - 1)
      {
        data.TabDrawShapes = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 2, tab.TabRect, state);
      }
      else
      {
        data.TabDrawShapes = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 3, tab.TabRect, state);
      }

      TabControlSmartSymRenderHelper smartSymbolRenderHelper = new TabControlSmartSymRenderHelper(tab.SmartSymbol);
      data.TabSmartSymbol = smartSymbolRenderHelper.DrawTabSmartSym(dc);
      data.TabSmartSymbol.TabSpaceSymbolRect = tab.SmartSymbol.BoundingBox;

      return data;
    }

    private TabControlRenderData DrawThemedControlTabs(Drawing.AtomDC dc, ThemedTabControl themedTabControl)
    {
      TabControlRenderData data = new TabControlRenderData();

      if (data.TabShapes == null)
      {
        data.TabShapes = new List<TabRenderShapeData>();
      }
      TabRenderShapeData shapeData = new TabRenderShapeData();
      int activeIndex = _atom.GetActiveTabIndex();
      Rectangle[] tabRects = _atom.GetTabRects();
      // A single shape list covers the body and every tab; the themed control builds it from the
      // tab rectangles and the active index.
      shapeData.TabDrawShapes = DrawWithoutParts(themedTabControl, _atom.ThemePropHelper, _atom.GetBodyRect(), tabRects, activeIndex);
      data.TabShapes.Add(shapeData);

      // Each tab then gets an entry holding only its smart symbol; TabDrawShapes stays null in
      // these entries.
      for (int i = 0; i < _atom.Children.Count; i++)
      {
        Tab tab = _atom.Children[i] as Tab;
        if (tab != null)
        {
          TabRenderShapeData tabData = new TabRenderShapeData();
          TabControlSmartSymRenderHelper smartSymbolRenderHelper = new TabControlSmartSymRenderHelper(tab.SmartSymbol);
          tabData.TabSmartSymbol = smartSymbolRenderHelper.DrawTabSmartSym(dc);
          tabData.TabSmartSymbol.TabSpaceSymbolRect = tab.SmartSymbol.BoundingBox;
          data.TabShapes.Add(tabData);
        }
      }

      return data;
    }
    private static List<IDrawShape> DrawWithoutParts(ThemedTabControl themedTabControl, ThemePropHelper helper, Rectangle bodyRect, Rectangle[] tabRects, int activeIndex)
    {
      // The themed control records its drawing into the ShapeDrawer, and the collected shapes
      // become the returned list.
      Shapes.ShapeDrawer shapeDrawer = new Shapes.ShapeDrawer();
      themedTabControl.DrawWithoutParts(shapeDrawer, helper, bodyRect, tabRects, activeIndex);
      return shapeDrawer.GetShapeData();
    }
  }
}
