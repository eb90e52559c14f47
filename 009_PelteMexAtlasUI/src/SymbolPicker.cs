/*
 * Shows a dialog where the user browses and searches symbols, folders and tags, and picks one
 * symbol id. Initialize loads the layout from an embedded pgx resource and finds the named
 * controls. InitializeDialog then builds a fixed 6x4 grid of reusable buttons and a vertical
 * scroll bar, and opens either the root or an initial text search. New searches go through
 * SetSearch, which pushes the entry onto the history stack and repopulates the grid. Back and
 * forward read the entry from the stack in PostNavigate. Results are kept in _searchResults and
 * paged into the grid by DisplayItemList, with the selection tracked by SelectedSymbolId and a
 * border width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Brevity;
using Common.Base.DataTypes;
using DataManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;
using Button = PelteMex.Atom.Button;
using TextBox = PelteMex.Atom.TextBox;
using SearchEntry = PelteMex.LWData.SearchEntry;
using SearchResult = PelteMex.LWData.SearchResult;
using SearchResultType = PelteMex.LWData.SearchResultType;

namespace PelteMex.AtlasUI
{
    public class SymbolPicker : SystemDialogPopupWrapper, ISymbolPickerDialog
    {
        /// <summary>
        /// These controls are found by name in Initialize, while _itemList and _scrollBar are
        /// created later in InitializeDialog.
        /// </summary>
        private Button _okBtn;
        private Button _cancelBtn;
        private Button _backBtn;
        private Button _topBtn;
        private Button _forwardBtn;
        private Button _searchBtn;
        private TextBox _searchBox;
        private Label _titleLbl;
        private Button _itemList;
        private DvScrollBar _scrollBar;
        /// <summary>
        /// Border width that marks the selected symbol's button; every other button uses 0.
        /// </summary>
        private const int SelectedBorderWidth = 2;
        /// <summary>
        /// A single folder icon shared by every non-symbol result cell and released in Dispose.
        /// </summary>
        private readonly CachingImageProxy _folderCachingImage;
        /// <summary>
        /// Id of the chosen symbol, or null when nothing is selected; it is reset whenever the grid
        /// is repopulated.
        /// </summary>
        public string SelectedSymbolId { get; private set; }

        #region Search History

        /// <summary>
        /// The search currently shown; PopulateItemList passes it to the search helper.
        /// </summary>
        private SearchEntry _searchEntry;
        private readonly HistoryStack _searchStack;

        /// <summary>
        /// Wraps a SearchEntry so it can live in the history stack; GetCurrentSearch casts
        /// CurrentItem back to this type.
        /// </summary>
        private class SearchStackItem : HistoryStackItem
        {
            public SearchEntry SearchEntry { get; }
            
            private SearchStackItem() { }

            public SearchStackItem(SearchEntry entry)
            {
                SearchEntry = entry;
            }
        }

        #endregion
        private List<SearchResult> _searchResults;

        /// <summary>
        /// Initialize must run before the handlers are attached because it is what assigns the
        /// button and text box fields.
        /// </summary>
        public SymbolPicker(MainWindow mainWindow, bool display) : base(mainWindow)
        {
            _searchStack = new HistoryStack();
            _searchStack.StackChanged += _searchStack_StackChanged;
            _searchStack.PostNavigate += _searchStack_PostNavigate;
            
            Initialize(display);
            _okBtn.OnButtonSelect += _okBtn_OnButtonSelect;
            _cancelBtn.OnButtonSelect += _closeBtn_OnButtonSelect;
            _searchBtn.OnButtonSelect += _searchBtn_OnButtonSelect;
            _backBtn.OnButtonSelect += _backBtn_OnButtonSelect;
            _forwardBtn.OnButtonSelect += _forwardBtn_OnButtonSelect;
            _topBtn.OnButtonSelect += _topBtn_OnButtonSelect;
            _searchBox.OnSpecialKey += _searchBox_OnSpecialKey;
            _folderCachingImage = new CachingImageProxy(Atom.Render.ImageFactory.LoadFromResource("Folder"));
        }
        

        #region EVENT HANDLERS
        private void _okBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            CloseMe(DialogReturn.OK);
        }
        
        private void _closeBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            CloseMe(DialogReturn.Cancel);
        }
        
        /// <summary>
        /// Enter in the search box takes the same path as pressing the search button.
        /// </summary>
        private void _searchBox_OnSpecialKey(object sender, SpecialKey key)
        {
            if (key == SpecialKey.Enter)
            {
                _searchBtn_OnButtonSelect(this, null);
            }
        }

        /// <summary>
        /// Null or empty text is ignored, but text is trimmed only after that check, so
        /// whitespace-only input opens a search with an empty term.
        /// </summary>
        private void _searchBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            string text = _searchBox.GetText();

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            text = text.Trim();
            OpenSearch(text);
        }
        
        /// <summary>
        /// Keeps the back and forward buttons enabled only when the history stack can move that
        /// way.
        /// </summary>
        private void _searchStack_StackChanged()
        {
            _backBtn.Enabled = _searchStack.CanGoBack();
            _forwardBtn.Enabled = _searchStack.CanGoForward();
        }
        
        /// <summary>
        /// After back or forward, the entry is read from the stack rather than pushed again; a text
        /// search restores its term into the box, any other entry clears it.
        /// </summary>
        private void _searchStack_PostNavigate()
        {
            _searchEntry = GetCurrentSearch();

            if (_searchEntry != null && _searchEntry.Type == SearchEntryType.TextSearch)
            {
                _searchBox.SetText(_searchEntry.SearchTerm);
            }
            else
            {
                _searchBox.Clear();
            }

            PopulateItemList();
        }
        
        private void _backBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            _searchStack.Back();
        }
        
        private void _forwardBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            _searchStack.Forward();
        }

        private void _topBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            Home();
        }
        
        /// <summary>
        /// The scroll value counts rows, so the first shown index is row times columns; for
        /// example, value 2 with 6 columns shows results from index 12.
        /// </summary>
        private void _scrollBar_ValueChanged(object sender, EventArgs e)
        {
            var newStart = _scrollBar.Value * _itemList.GridColumns;
            DisplayItemList(newStart);
        }
        
        /// <summary>
        /// Tag holds the SearchResult assigned in DisplayItemList; symbol results become the
        /// selection, all others are treated as navigation.
        /// </summary>
        private void itemButton_OnButtonSelect(object sender, MouseEventArgs args)
        {
            var button = (Button)sender;
            var result = (SearchResult) button.Tag;

            if (result.ResultType == SearchResultType.Symbol)
            {
                _symbol_OnButtonSelect(button);
                return;
            }
            
            _folder_OnButtonSelect(result);
        }
        
        /// <summary>
        /// The previous selection's border is cleared first so only one button looks selected.
        /// </summary>
        private void _symbol_OnButtonSelect(Button button)
        {
            ClearSelectedItem();

            SelectedSymbolId = ((SearchResult)button.Tag).ID;
            button.BorderWidth = SelectedBorderWidth;
        }
        
        /// <summary>
        /// Only folder and tag results navigate; the runtime type of ResultObject picks the
        /// SearchEntry constructor, and the flag passed says whether the result was a folder.
        /// </summary>
        private void _folder_OnButtonSelect(SearchResult result)
        {
            if (result.ResultType != SearchResultType.Folder && result.ResultType != SearchResultType.Tag)
            {
                return;
            }
            
            if (result.ResultObject is DataFolder dataFolder)
            {
                SetSearch(new SearchEntry(dataFolder));
            }
            else if (result.ResultObject is TagCore tagCore)
            {
                SetSearch(new SearchEntry(tagCore, result.ResultType == SearchResultType.Folder, false));
            }
            else if (result.ResultObject is TagRecord tag)
            {
                SetSearch(new SearchEntry(tag, result.ResultType == SearchResultType.Folder, false));
            }
        }
        #endregion

        #region INTERNAL METHODS
        
        /// <summary>
        /// Cells with a null Tag are unused and skipped; the matching button's border is reset
        /// before the id is cleared.
        /// </summary>
        private void ClearSelectedItem()
        {
            var selectedButton = _itemList.Children.Cast<Button>().Where(b => b.Tag != null).FirstOrDefault(b => ((SearchResult)b.Tag).ID == SelectedSymbolId);

            if (selectedButton != null)
            {
                selectedButton.BorderWidth = 0;
            }

            SelectedSymbolId = null;
        }

        private void Refresh()
        {
            PopulateItemList();
        }

        private void SetTitle(string title)
        {
            _titleLbl.Font = new FontDescr("Gilroy", 14f, AtomFontStyle.Regular);
            _titleLbl.TextColor = Color.Black;
            _titleLbl.Text = title;
        }
        
        /// <summary>
        /// Does nothing when already at the root, so pressing Home twice adds no duplicate history
        /// entry.
        /// </summary>
        private void Home()
        {
            if (_searchEntry == null || _searchEntry.Type != SearchEntryType.SymbolRoot)
            {
                SetSearch(new SearchEntry(SearchEntryType.SymbolRoot));
            }
        }
        
        /// <summary>
        /// Clears the selection, runs the search, shows the first page and sizes the scroll bar.
        /// MaxVal is the index of the last row: 25 results with 6 columns give (25-1)/6 = 4. The
        /// bar shows when that is at least GridRows, so 25 results (5 rows) show it and 24 results
        /// (3) hide it.
        /// </summary>
        private void PopulateItemList()
        {
            ClearSelectedItem();
            
            SearchHelper searchHelper = new SearchHelper(SearchType.ClassicSearch);
            _searchResults = searchHelper.DoSearch(_searchEntry, SearchHelper.CheckMultiword, SearchHelper.ScoreMultiword, SearchHelper.CompareResults);

            DisplayItemList(0);
            
            _scrollBar.MaxVal = _searchResults.Count > 0 ? (_searchResults.Count - 1) / _itemList.GridColumns : 0;
            _scrollBar.Visible = _scrollBar.MaxVal >= _itemList.GridRows;
            _scrollBar.Invalidate();
        }
        
        /// <summary>
        /// Creates columns times rows hidden buttons, 24 for the 6x4 grid, each with a SmartSym
        /// child; they are reused for every page instead of being rebuilt.
        /// </summary>
        private void BuildItemList()
        {
            var itemsPerPage = _itemList.GridColumns * _itemList.GridRows;
            var font = new FontDescr("Gilroy", 9f, AtomFontStyle.Regular);

            for (int i = 0; i < itemsPerPage; i++)
            {
                var symbolButton = new Button(_mainWindow)
                {
                    BorderWidth = 0,
                    BgColor = Color.Transparent,
                    SymbolLayout = SmartSymLayout.BottomCenter,
                    Font = font,
                    Visible = false
                };
                symbolButton.OnButtonSelect += itemButton_OnButtonSelect;

                var symbol = new SmartSym(_mainWindow, new Rectangle(), (SymbolReference)null, string.Empty, SmartSymLayout.BottomCenter, null);
                symbolButton.AddChild(symbol);

                _itemList.AddChild(symbolButton);
            }
        }
        
        /// <summary>
        /// Drawing is suspended while cells are refilled. Tags are cleared first so that buttons
        /// not filled on this pass can be found by their null Tag in the last loop.
        /// </summary>
        private void DisplayItemList(int startIndex)
        {
            using (_mainWindow.DoSuspendDrawing())
            {
                foreach (Button child in _itemList.Children)
                {
                    child.Tag = null;
                }
                
                var itemsPerPage = _itemList.GridColumns * _itemList.GridRows;
                // The index from Select is the position within the page, so it maps straight to a
                // child button of the grid.
                var itemsToShow = _searchResults.Skip(startIndex).Take(itemsPerPage).Select((result, i) => new {result, i});

                foreach (var item in itemsToShow)
                {
                    var result = item.result;
                    var i = item.i;

                    var button = (Button)_itemList.Children[i];
                    // Reapplies the selection border when paging back to a page holding the
                    // selected symbol.
                    button.BorderWidth = result.ID == SelectedSymbolId ? SelectedBorderWidth : 0;
                    button.Tag = result;
                    button.Visible = true;

                    SmartSym smartSym = button.SmartSymbol;

                    // The previous symbol reference is disposed and cleared before the button is
                    // reused for another result, so an equal symbol does not keep the disposed one.
                    smartSym.SymbolRef?.Dispose();
                    smartSym.SymbolRef = null;

                    // Symbol results get a fresh symbol reference, others show the shared folder
                    // icon.
                    if (result.ResultType == SearchResultType.Symbol)
                    {
                        smartSym.SymbolRef = new SymbolReference(result.ResultSymbol);
                    }
                    else
                    {
                        smartSym.Image = _folderCachingImage;
                    }

                    smartSym.Text = result.BestString;
                }

                // Cells beyond the results are hidden and their symbol references released.
                foreach (Button child in _itemList.Children.Cast<Button>())
                {
                    if (child.Tag == null)
                    {
                        child.Visible = false;
                        child.SmartSymbol.SymbolRef?.Dispose();
                        child.SmartSymbol.SymbolRef = null;
                    }
                }
            }
        }

        /// <summary>
        /// A new entry clears the search box and is pushed onto the history before the grid is
        /// repopulated.
        /// </summary>
        private void SetSearch(SearchEntry entry)
        {
            _searchEntry = entry;
            _searchBox.Clear();
            _searchStack.Add(new SearchStackItem(entry));

            PopulateItemList();
        }
        
        private void CloseMe(DialogReturn rtrnValue)
        {
            Close(rtrnValue);
        }

        /// <summary>
        /// Returns null when the stack has no current item.
        /// </summary>
        private SearchEntry GetCurrentSearch()
        {
            var stackItem = (SearchStackItem)_searchStack.CurrentItem;

            return stackItem == null ? null : stackItem.SearchEntry;
        }
        
        /// <summary>
        /// A null term is ignored; any other term becomes a text search.
        /// </summary>
        private void OpenSearch(string searchTerm)
        {
            if (searchTerm == null)
            {
                return;
            }

            SetSearch(new SearchEntry(searchTerm));
        }
        
        #endregion

        /// <summary>
        /// Sets up images and fonts, then builds the grid between the back button row and the OK
        /// button with a 10 pixel margin. It then adds the scroll bar with one row per step and a
        /// page of GridRows, and resets history before the first search.
        /// </summary>
        public void InitializeDialog(MpsMediaCacheManager cacheMngr, string title, string initialSearch, bool bTouchToOpen, bool multiSelect, bool showNoneItem)
        {
            SetTitle(title);

            _backBtn.Image = Atom.Render.ImageFactory.LoadFromResource("Back");
            _forwardBtn.Image = Atom.Render.ImageFactory.LoadFromResource("Next");
            _topBtn.Image = Atom.Render.ImageFactory.LoadFromResource("Home");
            _searchBtn.Image = Atom.Render.ImageFactory.LoadFromResource("Search");

            _searchBox.Font = new FontDescr("Gilroy", 18f, AtomFontStyle.Regular);
            _searchBox.SetVertJust(VerticalJust.Center);

            var margin = 10;
            // The grid starts 5 pixels below the back button.
            var top = _backBtn.BoundingBox.Bottom + 5;

            _itemList = new Button(_mainWindow)
            {
                ButtonType = ButtonType.Group,
                LayoutType = AtomLayoutType.Grid,
                GridColumns = 6,
                GridRows = 4,
                BoundingBox = new Rectangle(margin, top, Size.Width - 2 * margin, _okBtn.BoundingBox.Top - top - 5),
                BgColor = Color.Transparent,
                ClientMargin = margin
            };
            BuildItemList();
            AddChild(_itemList);

            _scrollBar = new DvScrollBar(_mainWindow, DvScrollBar.ScrollStyle.Vertical | DvScrollBar.ScrollStyle.DragBar)
            {
                MinVal = 0,
                Increment = 1,
                PageSize = _itemList.GridRows,
                BoundingBox = new Rectangle(_itemList.Position.X + _itemList.LocalRect.Width - 15, _itemList.Position.Y + 10, 15, _okBtn.BoundingBox.Top - top - 25)
            };
            _scrollBar.ValueChanged += _scrollBar_ValueChanged;
            _scrollBar.Capabilities = Capability.None;
            _scrollBar.Visible = false;
            AddChild(_scrollBar);

            // The history is emptied and the back and forward buttons refreshed, so each opening
            // starts with no history.
            _searchStack.Clear();
            _searchStack_StackChanged();
            
            if (string.IsNullOrEmpty(initialSearch))
            {
                Home();
            }
            else
            {
                OpenSearch(initialSearch);
            }
        }

        /// <summary>
        /// The casts expect the pgx to define controls with exactly these names and types.
        /// </summary>
        public void Initialize(bool display)
        {
            XmlDocument dialogDoc = new XmlDocument();

            Stream dlgXML = GetType().Assembly.GetManifestResourceStream("AtlasUI.NetStandard.SymbolPicker.pgx");
            dialogDoc.Load(dlgXML);
            Load(dialogDoc.DocumentElement.CreateNavigator(), display);
            _titleLbl = (Label)FindChildWithName("titleLbl");
            _okBtn = (Button)FindChildWithName("okBtn");
            _cancelBtn = (Button)FindChildWithName("cancelBtn");
            _searchBtn = (Button)FindChildWithName("searchBtn");
            _backBtn = (Button)FindChildWithName("backBtn");
            _forwardBtn = (Button)FindChildWithName("forwardBtn");
            _topBtn = (Button)FindChildWithName("topBtn");
            _searchBox = (TextBox)FindChildWithName("searchBox");
        }

        #region [IDisposable]
        /// <summary>
        /// The shared folder image is released only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _folderCachingImage?.ManualDispose();
            }
            
            base.Dispose(disposing);
        }
        #endregion
    }
}
