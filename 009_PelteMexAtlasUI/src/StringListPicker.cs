/*
 * Shows a modal popup that lets the user pick one string from a list. The popup loads its layout
 * from an embedded template and shows the strings as a one-column grid of eight borderless
 * buttons. A vertical scroll bar is added only when there are more strings than the grid can hold.
 * InitializeDialog rebuilds the grid and scroll bar on each call, then shows the first page.
 * Clicking an entry gives it a 2-pixel border and makes its text CurrentValue. OK and Cancel close
 * the dialog with the matching result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using PelteMex.Core;
using PelteMex.Atom;
using Common.Base.DataTypes;
using PelteMex.Themes;
using PelteMex.Interfaces;
using System.Xml;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.AtlasUI
{
	public class StringListPicker : SystemDialogPopupWrapper, IStringListPickerDialog, IDisposable
	{
		PelteMex.Atom.Label _titleLabel;
		
		PelteMex.Atom.Button _okBtn;
		PelteMex.Atom.Label _btnLabelOK;
		
		PelteMex.Atom.Button _cancelBtn;
		PelteMex.Atom.Label _btnLabelCancel;
		
		PelteMex.Atom.Button _stringList;
		PelteMex.Atom.DvScrollBar _scrollBar;
		
		/// <summary>
		/// Returns null while no entry is selected.
		/// </summary>
		public string CurrentValue { get { return _currentItem ?.Text; } }
		
		PelteMex.Atom.Button _currentItem;
		List<string> _items;
		
		/// <summary>
		/// Font size for the entry buttons. It is read only when a page is built, so a change shows
		/// on the next InitializeDialog or scroll.
		/// </summary>
		private int _fontSize = 12;
		
		public StringListPicker(MainWindow mainWindow, bool display)
			: base(mainWindow)
		{
			Initialize(display);
			_okBtn.AddCapabilities (Capability.ShowsWhenCovered);
			_cancelBtn.AddCapabilities (Capability.ShowsWhenCovered);
			_okBtn.OnButtonSelect += new Button.OnButtonSelectHandler(_okBtn_OnButtonSelect);
			_cancelBtn.OnButtonSelect += new Button.OnButtonSelectHandler(_cancelBtn_OnButtonSelect);
		}
		
		public void SetListFontSize(int ptSz)
		{
			_fontSize = ptSz;
		}

		/// <summary>
		/// Replaces every entry button with one button for each string from startIndex, up to
		/// GridColumns * GridRows strings. For example, with 20 strings in a 1x8 grid, startIndex
		/// 16 shows strings 16 to 19 only.
		/// </summary>
		private void DisplayStringList(int startIndex)
		{
			_stringList .RemoveChildren(	 true );
			var item_cnt = _stringList .GridColumns * _stringList .GridRows;
			
			var items = _items.Skip( startIndex ).Take( item_cnt ).ToList();
			items.ForEach(result =>
			              {
			              	Button item = new Button(_mainWindow) {
			              		BorderWidth = 0,
			              		BgColor = Color.Transparent,
			              		Font = new FontDescr("Gilroy", _fontSize, AtomFontStyle.Regular),
			              		Text = result,
			              		SymbolLayout = SmartSymLayout.LabelOnlyCenter
			              	};
			              	item.OnButtonSelect += _item_OnButtonSelect;
			              	_stringList .AddChild( item );
			              });
		}
		
		private void ClearSelectedItem()
		{
			if ( _currentItem != null )
			{
				_currentItem.BorderWidth = 0;
				_currentItem = null;
			}
		}

		/// <summary>
		/// Finds the sender among the grid's current children by reference, so a sender outside the
		/// grid leaves nothing selected.
		/// </summary>
		private void _item_OnButtonSelect(object sender, MouseEventArgs args)
		{
			ClearSelectedItem();
			_currentItem = (Button)_stringList.Children.FirstOrDefault( item => item == sender );
			if ( _currentItem != null )
			{
				_currentItem.BorderWidth = 2;
			}
		}

		private void _scrollBar_ValueChanged(object sender, EventArgs e)
		{
			// The scroll value counts rows, so multiplying by the column count gives the first
			// string's index. With one column, a value of 3 starts the page at string 3.
			DisplayStringList( _scrollBar.Value * _stringList.GridColumns );
		}

		private void _cancelBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			Close(DialogReturn.Cancel);
		}
		private void _okBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			Close (DialogReturn.OK);
		}
		
		/// <summary>
		/// Keeps a reference to the caller's list, not a copy.
		/// </summary>
		public void InitializeDialog(string title, List<string> items)
		{
			// Clear list.
			_currentItem = null;
			_items = items;
			
			// Set up title label.
			_titleLabel.Font = new FontDescr("Gilroy", 14, AtomFontStyle.Regular);
			_titleLabel.TextColor = Color.Black;
			_titleLabel.SetText(title, true, SymbolateType.Never);
			
			// Create & add choice buttons.
			int choiceBtnX = 10;
			int choiceBtnY = 40;
			
			// Removes the previous grid and scroll bar, and unhooks the old handler, so repeated
			// calls do not stack controls or events.
			if ( _stringList != null )
			{
				RemoveChild(_stringList);
			}
			if ( _scrollBar != null )
			{
				_scrollBar.ValueChanged -= _scrollBar_ValueChanged;
				RemoveChild(_scrollBar);
				_scrollBar = null;
			}
			
			_stringList = new Button(_mainWindow) {
				ButtonType = ButtonType.Group,
					LayoutType = AtomLayoutType.Grid,
					GridColumns = 1,
					GridRows = 8,
					Selectable = false,
					BoundingBox = new Rectangle(
						choiceBtnX,
						choiceBtnY,
						Size.Width - (choiceBtnX*2),
						(_okBtn.BoundingBox.Top - choiceBtnY) - 5)
			};
			AddChild(_stringList);
			
			// The scroll bar appears only when there are more than 8 strings, for example 9.
			// MaxVal is count - 1 and PageSize is 8.
			if ( _items.Count > _stringList.GridRows * _stringList.GridColumns )
			{
				_scrollBar = new DvScrollBar(_mainWindow, DvScrollBar.ScrollStyle.Vertical) {
					MinVal = 0,
					MaxVal = _items.Count - 1,
					Increment = 1,
					PageSize = _stringList.GridRows * _stringList.GridColumns,
					BoundingBox = new Rectangle(
						(_stringList.Position.X + _stringList.LocalRect.Width)- 15,
						_stringList.Position.Y + 10,
						15,
						(_okBtn.BoundingBox.Top - choiceBtnY) - 25)
				};
				_scrollBar.ValueChanged += _scrollBar_ValueChanged;
				_scrollBar.Capabilities = Capability.Movable;
				AddChild(_scrollBar);
			}
			
			DisplayStringList(0);
		}
		/// <summary>
		/// The constructor calls this method, and it depends on the named OK and Cancel buttons
		/// existing in the template.
		/// </summary>
		public void Initialize(bool display)
		{
			var template = new XmlDocument();
			Stream template_stream = GetType().Assembly.GetManifestResourceStream("AtlasUI.NetStandard.StringListPicker.pgx");
			template.Load(template_stream);
			Load(template.DocumentElement.CreateNavigator(), display);
			_titleLabel = (PelteMex.Atom.Label)FindChildWithName("titleLabel");
			_okBtn = (PelteMex.Atom.Button)FindChildWithName("okBtn");
			_btnLabelOK = (PelteMex.Atom.Label)FindChildWithName("btnLabelOK");
			_cancelBtn = (PelteMex.Atom.Button)FindChildWithName("cancelBtn");
			_btnLabelCancel = (PelteMex.Atom.Label)FindChildWithName("btnLabelCancel");
		}
	}
}
