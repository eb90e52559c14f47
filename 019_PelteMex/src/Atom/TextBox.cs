using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using PelteMex.LWData;
using PelteMex.Core;
using PelteMex.AtlasCore.Base.Input;
using drawing = System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
	public class TextBox : MessageWindow
	{
		/// <summary>
		/// Element name written by `Save` and returned by `XmlNode_ObjectProp`.
		/// </summary>
		public static string XmlNode_Object =  "TextBox";

		/// <summary>
		/// Subscribers receive `Enter`, `Escape` or `Tab` from `OnKeyDown`.
		/// </summary>
		public event SpecialKeyHandler OnSpecialKey;
		public delegate void SpecialKeyHandler(object sender, SpecialKey key);

		public override string XmlNode_ObjectProp => XmlNode_Object;
		public override string FriendlyObjectName => "Text Box";
        public override bool IsPassword
        {
            get { return base.IsPassword; }
            set { base.IsPassword = value; }
        }

        public override bool GetsOrSetsState()
		{
			return false;
		}

		public override string AudioCue
		{
			get
			{
				// Falls back to "text box" when no cue has been set.
				if (_audioCue == null || _audioCue.Length == 0)
				{
					return "text box";
				}
				return base.AudioCue;
			}
			set
			{
				base.AudioCue = value;
			}
		}

		/// <summary>
		/// Null or empty means every character is allowed.
		/// </summary>
		public string PermittedCharacters
		{
			get;
			set;
		}

		public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
			yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
			yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
			yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
			yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
			yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
			yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
			yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
			yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);
			yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
			yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
			yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
			yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
			// Power users also get `Scannable`, line leading and `KeyboardIntent`; test builds get
			// only `KeyboardIntent` from this group.
			if (LWData.LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
			}
			yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
			yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
			yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("ResponseType", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("IsPassword", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("PermittedCharacters", AtomPropertyType.Generic);
			yield return new AtomPropertyDef(XmlNode_ClientMargin, AtomPropertyType.ClientMargin);
			if (LWData.LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef("PropertyLineLeading", AtomPropertyType.LineLeading);
                yield return new AtomPropertyDef("KeyboardIntent", AtomPropertyType.Generic);
            }
			else if (LWData.LWDataManager.IsTestBuild)
			{
                yield return new AtomPropertyDef("KeyboardIntent", AtomPropertyType.Generic);
            }
			yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
			yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
		}

		void InitValues()
		{
			// Both constructors call this after the base constructor, so these values also apply
			// to a box built from XML.
			SetNoWrap(true);
			SetNoScrollBar(true);
			// Read from settings under "MsgWndClearAfterSpeech", with false when the setting is
			// absent.
			ClearAfterSpeech = PelteMex.LWData.LWDataManager.Settings.GetBoolean("MsgWndClearAfterSpeech", false);
			SymbolMode = SymbolMode.Off;
		}

		private readonly string _currentVersion = "1.0";

		public TextBox(MainWindow mainWindow)
			: base(mainWindow)
		{
			InitValues();
		}

		public TextBox(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
			: base(mainWindow, node, bDisplay)
		{
			InitValues();
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			string version = node.GetAttribute("version", string.Empty);
			XPathNodeIterator it = node.SelectChildren(XPathNodeType.Element);
			while (it.MoveNext())
			{
				// Child names are compared without regard to case; children other than these two
				// are ignored.
				if (string.Equals(it.Current.Name, "permittedCharacters", StringComparison.OrdinalIgnoreCase))
				{
					PermittedCharacters = it.Current.GetAttribute(TextBox.XmlAttr_Value, string.Empty);
				}
				else if (string.Equals(it.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(it.Current, bDisplay);
				}
			}
			// Set after the base load, so a symbol mode read from the base element does not
			// remain.
			SymbolMode = SymbolMode.Off;
			return true;
		}

		public override void Save(XmlWriter outputWriter)
		{
			outputWriter.WriteStartElement(TextBox.XmlNode_Object);
			outputWriter.WriteAttributeString("version", _currentVersion);
			outputWriter.WriteAttributeString(XmlNode_Name, Name);
			outputWriter.WriteStartElement("permittedCharacters");
			// A null `PermittedCharacters` is written as an empty attribute, which `Load` reads
			// back as "" and so still means no filter.
			outputWriter.WriteAttributeString(TextBox.XmlAttr_Value, PermittedCharacters);
			outputWriter.WriteEndElement();
			// The base element is written inside `TextBox`, which is where `Load` looks for it
			// among the children.
			base.Save(outputWriter);
			outputWriter.WriteEndElement();
		}

		public override bool AcceptsFocusNow()
		{
			// In design mode the box takes focus only while the main window is modal; in other
			// modes it always accepts focus.
			if (Mode == ApplicationMode.Design && !MainWindow.Modal)
			{
				return false;
			}
			return true;
		}

		public override void OnKeyDown(PelteMex.AtlasCore.Base.Input.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// Enter and Escape raise the event and are not passed to the base handler.
				case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Return:
					if (OnSpecialKey != null)
					{
						OnSpecialKey(this, SpecialKey.Enter);
					}
					break;
				case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Escape:
					if (OnSpecialKey != null)
					{
						OnSpecialKey(this, SpecialKey.Escape);
					}
					break;
				// F2 and F3 are consumed here and never reach the base handler.
				case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.F2:
					break;
				case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.F3:
					break;
				case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.I:
					{
						if (e.Control && !_iIsDown && OnSpecialKey != null)
						{
							OnSpecialKey(this, SpecialKey.Tab);
						}
						break;
					}
				default:
					{
						base.OnKeyDown(e);
						break;
					}
			}
		}

		public override void OnKeyPress(PelteMex.AtlasCore.Base.Input.KeyPressEventArgs e)
		{
			char keyCode = e.KeyChar;
			// Example: with "0123456789", typing 'a' gives `IndexOf` -1 and is dropped, while '5'
			// reaches the base handler.
			if (PermittedCharacters != null && PermittedCharacters.Length > 0 && PermittedCharacters.IndexOf(keyCode) < 0)
			{
				return;
			}
			base.OnKeyPress(e);
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			// Copying from anything that is not a `TextBox` does nothing at all, not even the base
			// copy.
			TextBox sourceTextBox = sourceAtom as TextBox;
			if (sourceTextBox == null)
			{
				return;
			}
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);

			Font = sourceTextBox.Font;
			PermittedCharacters = sourceTextBox.PermittedCharacters;
            IsPassword = sourceTextBox.IsPassword;
			// Symbol mode is set off again after the base copy, matching the constructors and
			// `Load`.
			SymbolMode = SymbolMode.Off;
		}
	}
}
