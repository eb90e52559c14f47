/*
 * Shows a modal popup for typing one string, built from an embedded template whose controls are
 * looked up by unique id. InitializeDialog sets the prompt, the starting text and whether input is
 * limited to numeric characters. Opening the dialog shows the on-screen keyboard in number or text
 * mode to match. OK copies the text box's plain text into Text before closing. Cancel closes
 * without updating Text, so it keeps any earlier value, or null if OK was never pressed.
 */
using System;
using System.IO;
using System.Xml;
using PelteMex.Core;
using PelteMex.Atom;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Common.Base.DataTypes;
using PelteMex.Themes;
using PelteMex.Interfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Rubicon.Input;

namespace PelteMex.AtlasUI
{
	public class StringPicker : SystemDialogPopupWrapper, IStringPicker, IDisposable
	{
		private string _text;
		PelteMex.Atom.TextBox _textBox;
		PelteMex.Atom.Button _okBtn;
		PelteMex.Atom.SmartSym _unknown;
		PelteMex.Atom.Label _btnLabelOK;
		PelteMex.Atom.Button _cancelBtn;
		PelteMex.Atom.SmartSym _unknown_1;
		PelteMex.Atom.Label _btnLabelCancel;
		PelteMex.Atom.Label _label;

		bool _numeric;
		/// <summary>
		/// Holds the character set the template gave the text box, saved at load so a later
		/// non-numeric call can restore it after a numeric one.
		/// </summary>
		string _defaultPermittedCharacters;
		
		public StringPicker(MainWindow mainWindow, bool display)
			: base(mainWindow)
		{
			Initialize(display);
			_okBtn.AddCapabilities (Capability.ShowsWhenCovered);
			_cancelBtn.AddCapabilities (Capability.ShowsWhenCovered);
			_okBtn.OnButtonSelect += new Button.OnButtonSelectHandler(_okBtn_OnButtonSelect);
			_cancelBtn.OnButtonSelect += new Button.OnButtonSelectHandler(_cancelBtn_OnButtonSelect);
		}

		private void _cancelBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			Close(DialogReturn.Cancel);
		}
		private void _okBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			// The text is read only here, so Text changes only when OK is pressed.
			_text	= _textBox.GetText(GetTextType.Plain, false, false, false);
			Close (DialogReturn.OK);
		}
		public void InitializeDialog(string prompt, string seed, bool numeric)
		{
			_numeric = numeric;
			// An empty prompt or seed leaves the label or text box with whatever text it already
			// had.
			if ( !string.IsNullOrEmpty(prompt) )
			{
				_label.SetText(prompt, true, SymbolateType.Never);
			}
			if ( !string.IsNullOrEmpty(seed) )
			{
				_textBox.SetText(seed, true, SymbolateType.Never);
			}
			if ( numeric )
			{
				// Allows digits, the dot and the minus sign, but does not check where they appear.
				_textBox.PermittedCharacters = ".-1234567890";
			}
			else
			{
				_textBox.PermittedCharacters = _defaultPermittedCharacters;
			}
		}

		/// <summary>
		/// Uses _numeric from the last InitializeDialog call, so that call must come before the
		/// dialog is shown.
		/// </summary>
		protected override void OnShowDlg()
		{
			base.OnShowDlg();
				
			// Show onscreen keyboard when dialog opens.
			if ( _numeric )
			{
				OnScreenKeyboardFactory.Instance.ShowKeyboard(KeyboardIntent.Number );
			}
			else
			{
				OnScreenKeyboardFactory.Instance.ShowKeyboard(KeyboardIntent.Text );
			}
		}
		
		public string Text { get { return _text; } }
		
		public void Initialize(bool display)
		{
			var template = new XmlDocument();
			Stream template_stream = GetType().Assembly.GetManifestResourceStream("AtlasUI.NetStandard.StringPicker.pgx");
			template.Load(template_stream);
			Load(template.DocumentElement.CreateNavigator(), display);
			_textBox = (PelteMex.Atom.TextBox)FindUniqueId("5030471e-7c6d-46d0-ab90-06b2c0333e0d");
			_defaultPermittedCharacters = _textBox.PermittedCharacters;
			_okBtn = (PelteMex.Atom.Button)FindUniqueId("f1ef29bd-13a9-48b3-8f97-b93a4a4fca74");
			_unknown = (PelteMex.Atom.SmartSym)FindUniqueId("00f912de-7a17-42a5-a2ea-e48146b3ce40");
			_btnLabelOK = (PelteMex.Atom.Label)FindUniqueId("ae138d95-f0b6-4242-b67e-213d41c93d63");
			_cancelBtn = (PelteMex.Atom.Button)FindUniqueId("56307d3e-2f46-4709-8665-40f27af4af02");
			_unknown_1 = (PelteMex.Atom.SmartSym)FindUniqueId("4f0dfeb3-4a75-4c99-94d8-ce029a91eced");
			_btnLabelCancel = (PelteMex.Atom.Label)FindUniqueId("a89fa883-ea02-4cee-a950-2ddd0824a901");
			_label = (PelteMex.Atom.Label)FindUniqueId("421c6626-3fdd-4c9d-8351-f27c0c7b9278");
		}
	}
}
