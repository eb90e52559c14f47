/*
 * Provides an on-screen keypad dialog for entering either an integer or a float. The display
 * constructor loads the layout and routes the digit, decimal and minus buttons to one shared
 * handler. OK, Cancel, Clear and Back each get a handler of their own. The float constructor, or
 * InitializeDialog for integers, then chooses the mode, sets the bounds, fills in the starting
 * value and hides buttons that could only produce invalid input. OK parses the text, checks it
 * against the bounds and stores it in IntResult or FloatResult before closing. Invalid input shows
 * a message and leaves the dialog open, while Cancel closes without touching either result.
 */
using System;
using System.Drawing;
using System.Xml;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Interfaces;
using Common.Base.DataTypes;

namespace PelteMex.AtlasUI
{
	public class NumberPicker : SystemDialogPopupWrapper, INumberPicker
	{
		#region Class Members
		private int? _minInt;												//low bound of picking integer
		private int? _maxInt;												//high bound of picking integer
		/// <summary>
		/// Stays 0 (the field default), or keeps its previous value, unless OK succeeds in integer
		/// mode.
		/// </summary>
		private int _resultInt;                                             //the result of picking integer
		private float? _minFloat;                                           //low bound of picking float
		private float? _maxFloat;                                           //high bound of picking float
		private float _resultFloat;                                         //the result of picking float
		private int? _precision;                                            //number of digits after decimal point
		/// <summary>
		/// Only one pair of bounds and one result field matter per instance; this flag tells OK
		/// which pair that is.
		/// </summary>
		private bool _useFloat;												//indiate whether the picker needs to pick integer or float

        //UI of atom dialog page (NumberPicker)
        private Label _Label;
        /// <summary>
        /// The text in this box is what OK parses; every keypad button edits it.
        /// </summary>
        private TextBox _valueBox;
        private Button _oneBtn;
        private Label _btnLabel1;
        private Button _threeBtn;
        private Label _btnLabel3;
        private Button _twoBtn;
        private Label _btnLabel2;
        private Button _fourBtn;
        private Label _btnLabel4;
        private Button _fiveBtn;
        private Label _btnLabel5;
        private Button _sixBtn;
        private Label _btnLabel6;
        private Button _nineBtn;
        private Label _btnLabel9;
        private Button _sevenBtn;
        private Label _btnLabel7;
        private Button _eightBtn;
        private Label _btnLabel8;
        private Button _zeroBtn;
        private Label _btnLabel0;
        private Button _decBtn;
        private Label _btnLabelDecimal;
        private Button _backBtn;
        private Label _btnLabelBack;
        private Button _minusBtn;
        private Label _btnLabelPlusMinus;
        private Button _clearBtn;
        private Label _btnLabelClear;
        private Button _okBtn;
        private Label _btnLabelOK;
        private Button _cancelBtn;
        private Label _btnLabelCancel;
        private Line _line;
		#endregion
		#region Profile, Get, Set, Constructors, Overrides
		/// <summary>
		/// Meaningful only after OK has closed the dialog in float mode.
		/// </summary>
		public float FloatResult
		{
			get {return _resultFloat;}
		}

		/// <summary>
		/// Meaningful only after OK has closed the dialog in integer mode.
		/// </summary>
		public int IntResult
		{
			get {return _resultInt;}
		}

        /// <summary>
        /// Initialize must run first, because it assigns every field used below. The digit, decimal
        /// and minus buttons share NumberBtnSelect, which tells them apart by sender.
        /// </summary>
        public NumberPicker(MainWindow mainWindow, bool display)
            : base(mainWindow)
        {
            Initialize(display);//initialize the UI on the dialog page
            this._valueBox.Focus = true;
            // Float mode keeps this 12-point bold font, while InitializeDialog switches integer
            // mode to 14-point normal.
            this._valueBox.Font = new FontDescr("Arial", 12, AtomFontStyle.Bold);
            this._valueBox.VertJust = VerticalJust.Center;               //center the words in _valueBox.
            this._okBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this._okBtn_OnButtonSelect);
            this._cancelBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this._cancelBtn_OnButtonSelect);
            this._clearBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this._clearBtn_OnButtonSelect);
            this._backBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this._backBtn_OnButtonSelect);
            this._oneBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._twoBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._threeBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._fourBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._fiveBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._sixBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._sevenBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._eightBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._nineBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._zeroBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._decBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
            this._minusBtn.OnButtonSelect += new Button.OnButtonSelectHandler(this.NumberBtnSelect);
        }

		/// <summary>
		/// Sets up float mode with display on. Precision 0 to 6 selects a fixed-point format, so
		/// 3.14159 with precision 2 shows as "3.14", and null precision uses the float's default
		/// ToString. A null min or max leaves that side unbounded.
		/// </summary>
		public NumberPicker(MainWindow mainWindow, float initial_val, int? precision, float? min, float? max) : this(mainWindow, true)
		{
			_minFloat = min;
			_maxFloat = max;
			_precision = precision;
			_useFloat = true;
			string convertStr;
			if ( precision != null )
			{
				switch ( precision )
				{
					case 0:
						convertStr = String.Format("{0:F0}", initial_val);
						break;
					case 1:
						convertStr = String.Format("{0:F1}", initial_val);
						break;
					case 2:
						convertStr = String.Format("{0:F2}", initial_val);
						break;
					case 3:
						convertStr = String.Format("{0:F3}", initial_val);
						break;
					case 4:
						convertStr = String.Format("{0:F4}", initial_val);
						break;
					case 5:
						convertStr = String.Format("{0:F5}", initial_val);
						break;
					case 6:
						convertStr = String.Format("{0:F6}", initial_val);
						break;
					default:
						// Any precision outside 0 to 6 falls back to whole-number formatting,
						// which rounds: 3.6 with precision 9 shows as "4".
						convertStr = String.Format("{0:F0}", initial_val);
						break;
				}
			}
			else
			{
				convertStr = initial_val.ToString();
			}
            _valueBox.InsertText(convertStr, true, SymbolateType.Default);
			_valueBox.SelectAll();
			// The minus key is hidden only when a minimum is given and is not negative, because no
			// negative entry could then pass. A min of 0 hides it, while a min of -5 or no min
			// keeps it.
			if ( min != null && !(min.Value < 0) )
			{
				this._minusBtn.Visible = false;
			}
		}

		public NumberPicker(MainWindow mainWindow, int initial_val, int? min, int? max) : this(mainWindow, true)
		{
			InitializeDialog(initial_val, min, max);
		}

		/// <summary>
		/// Switches an instance to integer mode and can be called on one built with the display
		/// constructor. The decimal key is always hidden, since integer parsing would reject a
		/// point. The float bounds are not touched, and OK ignores them in this mode.
		/// </summary>
		public void InitializeDialog(int initial_val, int? min, int? max)
		{
			this._valueBox.Font = new FontDescr("Arial", 14, AtomFontStyle.Normal);
			this._valueBox.VertJust = VerticalJust.Center;               //center the words in _valueBox.
			_minInt = min;
			_maxInt = max;
			_useFloat = false;
			this._valueBox.SetText(initial_val.ToString(), true, SymbolateType.Default);
			_valueBox.SelectAll();
			// Same rule as float mode: a min of 1 hides the minus key, and a min of -1 or null
			// keeps it.
			if ( min != null && min >= 0 )
			{
				this._minusBtn.Visible = false;
			}
			this._decBtn.Visible = false;
		}
		#endregion
		#region Methods
		private void _backBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			_valueBox.DoBackspace();
		}

		private void _clearBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			_valueBox.Clear();
		}

		/// <summary>
		/// Compares sender by reference against each button. Digits and the point are inserted
		/// through InsertText, and a sender matching no button does nothing.
		/// </summary>
		private void NumberBtnSelect(object sender, MouseEventArgs args)
		{
			if ( sender == _oneBtn )
			{
				_valueBox.InsertText("1");
			}
			else if ( sender == _twoBtn )
			{
				_valueBox.InsertText("2");
			}
			else if ( sender == _threeBtn )
			{
				_valueBox.InsertText("3");
			}
			else if ( sender == _fourBtn )
			{
				_valueBox.InsertText("4");
			}
			else if ( sender == _fiveBtn )
			{
				_valueBox.InsertText("5");
			}
			else if ( sender == _sixBtn )
			{
				_valueBox.InsertText("6");
			}
			else if ( sender == _sevenBtn )
			{
				_valueBox.InsertText("7");
			}
			else if ( sender == _eightBtn )
			{
				_valueBox.InsertText("8");
			}
			else if ( sender == _nineBtn )
			{
				_valueBox.InsertText("9");
			}
			else if ( sender == _zeroBtn )
			{
				_valueBox.InsertText("0");
			}
			else if ( sender == _decBtn )
			{
				_valueBox.InsertText(".");
			}
			else if(sender == _minusBtn )
			{
				// Minus toggles a sign at the start of the whole trimmed text rather than
				// inserting at the cursor. "12" becomes "-12", "-12" becomes "12", and empty text
				// becomes "-".
				string currentVal = _valueBox.GetText(GetTextType.Speaking, false, false, false).Trim();
				if ( currentVal.Length > 0 && currentVal[0] == '-' )
				{
					_valueBox.SetText(currentVal.Substring(1), true, SymbolateType.Default);
				}
				else
				{
					_valueBox.SetText("-"+currentVal, true, SymbolateType.Default);
				}
			}
		}

		public void _okBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			// Reads the text the same way the minus key does, trimmed of surrounding spaces.
			string currentVal = _valueBox.GetText(GetTextType.Speaking, false, false, false).Trim();
			if ( _useFloat )
			{
				// Empty text skips parsing, so result stays float.MaxValue. It is then rejected by
				// any max, with the "or less" message, and accepted as MaxValue when there is no
				// max.
				float result = float.MaxValue;
				// A failed parse shows a message and returns, leaving the dialog open with the
				// text unchanged.
				if ( currentVal.Length != 0 && !float.TryParse(currentVal, out result) )
				{
					AtomMessageBox.AskOk(_mainWindow, "You entered an invalid number - either this number is not well formed or is too large.");
					return;
				}
				// The minimum is checked before the maximum, so only the first failing bound is
				// reported.
				if ( _minFloat != null && result < _minFloat.Value )
				{
					// The {0:g} format prints the bound compactly, so 0.5 appears as "0.5".
					AtomMessageBox.AskOk(_mainWindow, String.Format("You entered an invalid number. The number should be at least {0:g}.", _minFloat.Value));
					return;
				}
				else if ( _maxFloat != null && result > _maxFloat.Value )
				{
					AtomMessageBox.AskOk(_mainWindow, String.Format("You entered an invalid number. The number should be {0:g} or less.", _maxFloat.Value));
					return;
				}
				// The result is stored only after parsing and both bound checks pass.
				_resultFloat = result;
			}
			else
			{
				// As in float mode, empty text leaves int.MaxValue, which is rejected by any max
				// or accepted when there is none.
				int result = int.MaxValue;
				// The int parse also fails on overflow: "3000000000" is rejected here.
				if ( currentVal.Length != 0 && !int.TryParse(currentVal, out result) )
				{
					AtomMessageBox.AskOk(_mainWindow, "You entered an invalid number - either this number is not well formed or is too large.");
					return;
				}
				if ( _minInt != null && result < _minInt.Value )
				{
					AtomMessageBox.AskOk(_mainWindow, String.Format("You entered an invalid number. The number should be at least {0:g}.", _minInt.Value));
					return;
				}
				else if ( _maxInt != null && result > _maxInt.Value )
				{
					AtomMessageBox.AskOk(_mainWindow, String.Format("You entered an invalid number. The number should be {0:g} or less.", _maxInt.Value));
					return;
				}
				// The result is stored only after parsing and both bound checks pass.
				_resultInt = result;
			}
			// The dialog is reached and closed with OK only through a validated entry.
			Close(DialogReturn.OK);
		}

		public void _cancelBtn_OnButtonSelect(object sender, MouseEventArgs args)
		{
			// Closing without OK leaves both result properties at their prior values.
			Close();
		}

        /// <summary>
        /// Returns one fixed product type whatever the instance state, and is reachable only
        /// through the interface.
        /// </summary>
        ProductType IAtomSystemDialog.AppliesToProductType
        {
            get { return ProductType.ACE_Rehab_Studio_Windows; }
        }
        #endregion
        #region Dynamically generated code marked by XMLResource.Initialize


        /// <summary>
        /// Loads the keypad layout from an embedded resource and then binds each field by its
        /// element's unique id. The constructor depends on every one of these bindings, and an
        /// element of an unexpected type makes its cast throw.
        /// </summary>
        public void Initialize(bool display)
        {
            System.Xml.XmlDocument _pgxdoc_ = new System.Xml.XmlDocument();
            System.IO.Stream _smStream_ = GetType().Assembly.GetManifestResourceStream("AtlasUI.NetStandard.NumberPicker.pgx");
            _pgxdoc_.Load(_smStream_);
            this.Load(_pgxdoc_.DocumentElement.CreateNavigator(), display);

            this._Label = (Label)this.FindUniqueId("d5944868-592f-4a18-9ec9-5a931f7144e0");
            this._valueBox = (TextBox)this.FindUniqueId("008164f2-bc0a-45dd-b9fc-b4268f04b339");
            this._oneBtn = (Button)this.FindUniqueId("03fa2191-89c2-4a92-ac3e-25e72879561e");
            this._btnLabel1 = (Label)this.FindUniqueId("7869abeb-e859-4513-9869-48a24387bba0");
            this._threeBtn = (Button)this.FindUniqueId("01300f6c-fb09-4dc3-83ed-f49c27d8e1c6");
            this._btnLabel3 = (Label)this.FindUniqueId("d7634275-1c01-47bc-a02d-5935bcd9c3e1");
            this._twoBtn = (Button)this.FindUniqueId("1bb86c0c-f7c8-4f0c-84e3-9833e2ba454c");
            this._btnLabel2 = (Label)this.FindUniqueId("070868c9-8101-4600-92ef-b09045275529");
            this._fourBtn = (Button)this.FindUniqueId("b51b487e-8ccb-489a-b346-a3aafd449244");
            this._btnLabel4 = (Label)this.FindUniqueId("ff8c8ebc-d0d7-485a-a2d1-da71dbb0ab99");
            this._fiveBtn = (Button)this.FindUniqueId("f60e8d28-5dbb-40fd-9870-2a110d690da1");
            this._btnLabel5 = (Label)this.FindUniqueId("31eb8203-8985-4b8c-be69-a8af0e6391ba");
            this._sixBtn = (Button)this.FindUniqueId("e4b182ab-d402-4ff6-bd69-74ca7a8fa8de");
            this._btnLabel6 = (Label)this.FindUniqueId("9f981799-ff30-4f70-94fa-aaba14f2be7d");
            this._nineBtn = (Button)this.FindUniqueId("18076d01-48fd-479b-877d-fde5193eec8c");
            this._btnLabel9 = (Label)this.FindUniqueId("7e374447-c7a1-4c0a-803d-07d0677c952c");
            this._sevenBtn = (Button)this.FindUniqueId("c6aa097e-9352-425e-916d-9c27be298ccc");
            this._btnLabel7 = (Label)this.FindUniqueId("0e29eec7-087d-49d8-9d50-4c71acb240dc");
            this._eightBtn = (Button)this.FindUniqueId("c52a1ee2-6df5-4cab-b4b6-c6d10abb2000");
            this._btnLabel8 = (Label)this.FindUniqueId("9ce64b3a-a2d9-4cd0-8b1c-e1122c5f8d39");
            this._zeroBtn = (Button)this.FindUniqueId("de98fcd7-a587-4ce5-b421-80908343351a");
            this._btnLabel0 = (Label)this.FindUniqueId("35416ab2-7785-408f-a550-5c88e8aad884");
            this._decBtn = (Button)this.FindUniqueId("2eb2e9c7-43e4-44ae-a7a3-ec58e9bb8af0");
            this._btnLabelDecimal = (Label)this.FindUniqueId("ed6affb1-cf20-4291-bdfc-b59b953dee8d");
            this._backBtn = (Button)this.FindUniqueId("3a65acbc-27c9-4ff6-a6b6-5a0e5eca7397");
            this._btnLabelBack = (Label)this.FindUniqueId("df333c1b-0140-45d2-b6d8-c73761d12fac");
            this._minusBtn = (Button)this.FindUniqueId("529d16e4-1f49-4a0d-a7c0-a2a9fc681dd1");
            this._btnLabelPlusMinus = (Label)this.FindUniqueId("6e1a923c-498d-42db-84ec-35e797a1128c");
            this._clearBtn = (Button)this.FindUniqueId("ace707c5-4e26-4ca9-b966-ed4507cb5c38");
            this._btnLabelClear = (Label)this.FindUniqueId("927dcc87-9162-4f75-961b-ef7dbfe4331f");
            this._okBtn = (Button)this.FindUniqueId("01d9b8a9-2a62-408c-8c5c-b7a543e3461f");
            this._btnLabelOK = (Label)this.FindUniqueId("5c0d4b23-c4b6-427e-acc8-6dea10839d1e");
            this._cancelBtn = (Button)this.FindUniqueId("72d39529-20a5-4ee4-ac2e-6e9cb68b0fd9");
            this._btnLabelCancel = (Label)this.FindUniqueId("df1dba51-f2b5-429b-b9b5-db5ef3c3e57b");
            this._line = (Line)this.FindUniqueId("36a106a9-4f1a-4487-8eae-5ff859a9ec76");

        }


        #endregion
    }
}
