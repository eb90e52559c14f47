/*
 * Provides the base type for a theme's named looks. Each instance holds its name, id, owning
 * class, theme, a ThemeProp and a list of parts. The short Draw, DrawPart, DrawText and
 * DrawPartText overloads fill in null props and ControlState.Normal and forward to virtual
 * versions, which by default delegate to ThemeHelper with this instance's _prop. Part lookups fall
 * back to the owning class's parts for indexes outside the subclass's own list. A missing part
 * draws a placeholder shape or default text, or reports dimension 0.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.Themes;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Themes;

	public abstract class ThemeSubClass : IThemeSubClass
	{
		internal ThemeClass.SubGroup _owner;
		protected Theme _theme;
		protected ThemeClass _class;
		protected string _name;
		protected ThemeSubClassId _id;
		protected ThemeProp _prop;
		/// <summary>
		/// _parts wraps this same list object, so parts added to _partList show up through Parts.
		/// </summary>
		protected List<ThemePart> _partList;
		protected ThemePartCollection _parts;

		ITheme IThemeSubClass.Theme { get { return _theme; } }
		IThemeClass IThemeSubClass.Class { get { return _class; } }
		IThemePartCollection IThemeSubClass.Parts { get { return _parts; } }

		public ThemeSubClassId Id
		{
			get
			{
				return _id;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public Theme Theme
		{
			get
			{
				return _theme;
			}
		}

		public ThemeClass Class
		{
			get
			{
				return _class;
			}
		}

		public ThemeSubClass.ThemePartCollection Parts
		{
			get
			{
				return _parts;
			}
		}

		/// <summary>
		/// Defaults to false; subclasses override it to report drawing through parts.
		/// </summary>
		public virtual bool UsesPartsToDraw
		{
			get
			{
				return false;
			}
		}

		private ThemeSubClass()
		{
		}

		public ThemeSubClass(ThemeClass themeClass, string name, ThemeSubClassId id)
		{
			_class = themeClass;
			// A null themeClass leaves _theme null, and the ThemeProp below is then built with a
			// null theme.
			_theme = ((_class != null) ? _class.Theme : null);
			_name = name;
			_id = id;
			_prop = new ThemeProp(_theme, null);
			_partList = new List<ThemePart>();
			_parts = new ThemePartCollection(this, _partList);
		}

		public void AttachProp(ThemeProp prop)
		{
			_prop.Attach(prop);
		}

		/// <summary>
		/// Refreshes this instance's own properties first, then each part's. Null entries in the
		/// list are skipped.
		/// </summary>
		internal void UpdateCurVal()
		{
			_prop.UpdateCurVal();
			for (int i = 0; i < _partList.Count; i++)
			{
				_partList[i] ?.UpdateCurVal();
			}
		}

		public void Draw(ShapeDrawer drawer, Rectangle rect)
		{
			// Drawing without props or state uses null props and ControlState.Normal.
			Draw(drawer, rect, null, ControlState.Normal);
		}

		public void Draw(ShapeDrawer drawer, Rectangle rect, ControlState state)
		{
			Draw(drawer, rect, null, state);
		}

		public virtual void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
		{
			ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
		}

		public virtual void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
		{
			ThemeHelper.DrawThemeShapePreview(drawer, rect, _prop, props, state);
		}

		public void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect)
		{
			DrawPart(drawer, partIdx, rect, null, ControlState.Normal);
		}

		public void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect, ControlState state)
		{
			DrawPart(drawer, partIdx, rect, null, state);
		}

		public virtual void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect, ThemeProp props, ControlState state)
		{
			// Parts may return a part from the owning class when partIdx lies outside this
			// instance's list, and null when neither has one.
			ThemePart part = Parts[partIdx];

			if (part == null)
				ThemeHelper.DrawUnknownShape(drawer, rect);
			else
				part.Draw(drawer, rect, props, state);
		}

		public void DrawText(ShapeDrawer drawer, Rectangle rect, string text)
		{
			DrawText(drawer, rect, ControlState.Normal, text);
		}

		public void DrawText(ShapeDrawer drawer, Rectangle rect, ControlState state, string text)
		{
			DrawText(drawer, rect, null, state, text);
		}

		public virtual void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
		{
			// The default ignores props, state and _prop and draws the text with ThemeHelper's
			// defaults.
			ThemeHelper.DrawDefaultText(drawer, rect, text);
		}

		/// <summary>
		/// Draws nothing unless a subclass overrides it.
		/// </summary>
		public virtual void DrawLine(ShapeDrawer drawer, Point p1, Point p2, ThemeProp props, ControlState state)
		{
		}

		public void DrawPartText(ShapeDrawer drawer, int partIdx, Rectangle rect, string text)
		{
			DrawPartText(drawer, partIdx, rect, null, ControlState.Normal, text);
		}

		public void DrawPartText(ShapeDrawer drawer, int partIdx, Rectangle rect, ControlState state, string text)
		{
			DrawPartText(drawer, partIdx, rect, null, state, text);
		}

		public virtual void DrawPartText(ShapeDrawer drawer, int partIdx, Rectangle rect, ThemeProp props, ControlState state, string text)
		{
			ThemePart part = Parts[partIdx];

			if (part == null)
				ThemeHelper.DrawDefaultText(drawer, rect, text);
			else
				part.DrawText(drawer, rect, props, state, text);
		}

		public virtual Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
		{
			return ThemeHelper.GetRect(rectType, rect, _prop, props);
		}

		public virtual TextFormatting GetTextFormatting(ThemeProp props)
		{
			return IThemeHelper.GetTextFormatting(_theme, _prop, props);
		}

		public virtual int GetPartDimension(int partIdx, ThemePartDimension dim)
		{
			IThemePart part = Parts[partIdx];

			if (part == null)
				return 0;

			return part.GetDimension(dim);
		}

		public virtual bool SetClientClipping(AtomDC dc, AtomMatrix transform, Size clipSize, int clipMargin, ThemeClipContent clipContent, ThemeProp props)
		{
			return ThemeHelper.SetClientClipping(dc, transform, clipSize, clipMargin, clipContent, _prop, props);
		}

		public class ThemePartCollection : IThemePartCollection
		{
			private ThemeSubClass _owner;
			protected List<ThemePart> _list;

			private ThemePartCollection(ThemeSubClass owner)
			{
				_owner = owner;
			}

			internal ThemePartCollection(ThemeSubClass owner, List<ThemePart> list)
				: this(owner)
			{
				_list = list;
			}

			public int Count
			{
				get
				{
					// Counts only this subclass's own parts, even though the indexer can reach
					// further.
					return _list.Count;
				}
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				// Enumerates only this subclass's own list, never the owning class's parts.
				return _list.GetEnumerator();
			}

			IThemePart IThemePartCollection.this[int idx] { get { return this[idx]; } }

			public ThemePart this[int idx]
			{
				get
				{
					// With two own parts, index 0 or 1 reads _list, while -1 or 2 is passed
					// unchanged to the owning class's Parts. Entries in _list can themselves be
					// null.
					if (idx < 0 || idx >= _list.Count)
						return _owner._class.Parts[idx];

					return _list[idx];
				}
			}
		}
	}
