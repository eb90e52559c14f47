/*
 * Places a library symbol as a SmartSym atom. SetCurrentSymbol keeps one SymbolReference under a
 * "SYM:" identifier, and GetToolAtoms gives each new atom its own Clone() of it, with a text label
 * when a name is set. CommitOp, CancelOp and Dispose each dispose the held reference.
 */
using System;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.LWData;
using System.Web;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
	public class SymbolToolProvider : IDesignToolProvider, IDisposable
	{
		private readonly IAppMngr _appMngr;
		private readonly ITranslationService _translationService;
		private SymbolReference? _curSymbolRef;
		private string? _curSymbolName;
		public bool IncludeText { get; set; }

		public SymbolToolProvider(IAppMngr appMngr, ITranslationService translationService)
		{
			_appMngr = appMngr;
			_translationService = translationService;
		}

		/// <summary>
		/// The name updates even when the identifier is unchanged, so relabelling reuses the
		/// existing reference; a new identifier disposes the old reference first.
		/// </summary>
		public void SetCurrentSymbol(string symbolId, string name = "")
		{
			var identifier = "SYM:" + symbolId;
            _curSymbolName = name;
            if (_curSymbolRef?.Identifier == identifier)
				return;

			_curSymbolRef?.Dispose();
			_curSymbolRef = new SymbolReference(identifier);
		}

        public ToolItem[]? GetToolAtoms(MainWindow mainWindow)
        {
            return GetToolAtoms(mainWindow, true);
        }

        public void CommitOp()
		{
            _curSymbolRef?.Dispose();
		}

		public void CancelOp()
		{
            _curSymbolRef?.Dispose();
		}

        /// <summary>
        /// Returns null when no symbol has been set. An empty name gives the SymbolOnly layout, and
        /// any other name gives BottomCenter with text. Centring offsets by half the box, e.g.
        /// (-50, -50) for 100 by 100.
        /// </summary>
        ToolItem[]? GetToolAtoms(MainWindow mainWindow, bool center)
		{
			if (_curSymbolRef == null)
				return null;

			SmartSym smartSym = new SmartSym(mainWindow, new System.Drawing.Rectangle(0, 0, 100, 100), _curSymbolRef.Clone(), _curSymbolName??"",
				string.IsNullOrEmpty(_curSymbolName) ? SmartSymLayout.SymbolOnly : SmartSymLayout.BottomCenter,
				_appMngr.Themes.Default.DefaultTextFormatting);
			smartSym.GenerateUniqueId();
			smartSym.Name = _translationService.Translate(new Common.NetStandard.RubiconInterface.TranslatableString("editor.friendlyObjectName." + smartSym.FriendlyObjectName, smartSym.FriendlyObjectName));
		   
			ToolItem[] toolItems =
			{
				new ToolItem { TargetAtom = smartSym }
			};

			if (center) 
				toolItems[0].AtomOffset = new System.Drawing.Point(-toolItems[0].TargetAtom.BoundingBox.Width / 2, -toolItems[0].TargetAtom.BoundingBox.Height / 2);

			return toolItems;
		}

		public void Dispose()
		{
			_curSymbolRef?.Dispose();
		}
	}
}
