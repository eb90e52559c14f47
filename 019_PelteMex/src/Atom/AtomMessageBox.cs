/*
 * Builds a modal message page with a centered text label and one to three capsule buttons, each
 * bound to a DialogReturn value. The static helpers create a box and return the task from
 * ShowDialog. The constructor measures the button captions first, sizes the box around the message
 * and the button row, centers it in the main window, then adds the label and the buttons from left
 * to right. Selecting a button looks it up in _buttonList and closes the page with that button's
 * value. Creating a box also stops current sounds and, when the setting is on, speaks the message
 * aloud.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Interfaces;
using PelteMex.Core;
using System.Threading;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Common.NetStandard.RubiconInterface;

namespace PelteMex.Atom
{
    public class AtomMessageBox : Page
    {
        #region Private Methods

        /// <summary>
        /// Each caption is looked up through the translation service at call time by its
        /// dialogButton key.
        /// </summary>
        private static string textYes() => TranslationService.Instance.Translate(new TranslatableString("dialogButton.yes", "Yes"));

        private static string textNo() => TranslationService.Instance.Translate(new TranslatableString("dialogButton.no", "No"));

        private static string textCancel() => TranslationService.Instance.Translate(new TranslatableString("dialogButton.cancel", "Cancel"));

        private static string textOk() => TranslationService.Instance.Translate(new TranslatableString("dialogButton.ok", "Ok"));

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows a single button with the caller's text that returns Ok; the returned task exposes
        /// no result to the caller.
        /// </summary>
        public static System.Threading.Tasks.Task Show(MainWindow mainWindow, string msg, string buttonText)
        {
            AtomMessageBox msgBox = new AtomMessageBox(mainWindow, msg, buttonText, DialogReturn.Ok, null, DialogReturn.None, null, DialogReturn.None);
            return msgBox.ShowDialog();
        }
        public override void PositionPageInMainWindow(Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            SetPosition(offset, hJust, vJust);
        }

        /// <summary>
        /// Yes comes first (leftmost) and is drawn in the primary colors; No comes second in the
        /// plain colors.
        /// </summary>
        public static System.Threading.Tasks.Task<DialogReturn> AskYesNo(MainWindow mainWindow, string question)
        {
            AtomMessageBox msgBox = new AtomMessageBox(mainWindow, question, textYes(), DialogReturn.Yes, textNo(), DialogReturn.No, null, DialogReturn.None);
            return msgBox.ShowDialog();
        }

        public static System.Threading.Tasks.Task<DialogReturn> AskOk(MainWindow mainWindow, string prompt)
        {
            AtomMessageBox msgBox = new AtomMessageBox(mainWindow, prompt, textOk(), DialogReturn.Ok, null, DialogReturn.None, null, DialogReturn.None);
            return msgBox.ShowDialog();
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Only creates the button list; the public constructor chains here so _buttonList exists
        /// before AddButton runs.
        /// </summary>
        private AtomMessageBox(MainWindow mainWindow) : base(mainWindow)
        {
            _buttonList = new System.Collections.Generic.List<ButtonItem>();
        }
        public AtomMessageBox(MainWindow mainWindow,
                 string msg,
                 string button1Text, DialogReturn rtrnValue1,
                 string button2Text, DialogReturn rtrnValue2,
                 string button3Text, DialogReturn rtrnValue3)
            : this(mainWindow)
        {

            // Only the first button is required. A null button2Text drops the third button as
            // well, since button3Text is only read inside the button2 branch.
            if (button1Text == null)
            {
                throw new System.ArgumentException("AtomMessageBox.ctor - no button text");
            }

            // Picks the theme registered under this fixed id through GetThemeOrDefault.
            Theme = AppMngr.Themes.GetThemeOrDefault(System.Guid.Parse("C2FDA14E-EECC-4C68-B0A1-D8FBC625ED14"));

            TextFormatting msgFormat = DefaultTextFormat();
            msgFormat.TheColor = Color.Black;

            TextFormatting btnFormat = DefaultButtonFormat();

            int btnWd;
            int btnHgt;
            int totalWd;
            // Button sizes must be known first, because the box is made at least as wide as the
            // whole button row.
            CalculateButtonDimensions(button1Text, button2Text, button3Text, btnFormat, out btnWd, out btnHgt, out totalWd);

            Rectangle boxRect;
            Rectangle labelRect;
            CalculateRects(msg, msgFormat, totalWd, btnHgt, out boxRect, out labelRect);
            BoundingBox = boxRect;

            label = new Label(_mainWindow, TextContent.ConvertRawText(msg), msgFormat, HorizontalJust.Center, VerticalJust.Center, labelRect);
            AddChild(label);

            // Centers the button row in the page's client area, LabelButtonSepY below the label;
            // each further button moves right by one button width plus ButtonSepX. For example, a
            // client width of 255 and a row of 245 give bx = 5, and a second 120-wide button
            // starts at 130.
            int totalBtnWd = totalWd;
            int bx = (ClientRect.Width - totalBtnWd) / 2;
            int by = labelRect.Bottom + LabelButtonSepY;
            AddButton(button1Text, btnFormat, btnWd, btnHgt, bx, by, rtrnValue1);
            if (button2Text != null)
            {
                bx = bx + btnWd + ButtonSepX;
                AddButton(button2Text, btnFormat, btnWd, btnHgt, bx, by, rtrnValue2);
                if (button3Text != null)
                {
                    bx = bx + btnWd + ButtonSepX;
                    AddButton(button3Text, btnFormat, btnWd, btnHgt, bx, by, rtrnValue3);
                }
            }

            // Stops any playing sounds. When speaking is enabled, it then polls every 10 ms until
            // nothing is playing and speaks the message, blocking the constructing thread while it
            // waits.
            MainWindow.SoundManager.HaltAllSounds();
            if (ShouldSpeakMessages)
            {
                while (MainWindow.SoundManager.IsPlaying())
                {
                    Thread.Sleep(10);
                }
                MainWindow.SoundManager.SpeakAudioCue(msg);
            }
        }

        /// <summary>
        /// Creates a capsule system button showing only its label at the given rect and hooks its
        /// select event to the shared handler. It also colors the button by its return value and
        /// records the button-to-value pair used when it is clicked.
        /// </summary>
        private Button AddButton(string text, TextFormatting format, int btnWd, int btnHgt, int bx, int by, DialogReturn rtrnValue)
        {
            Button button = new Button(_mainWindow, new Rectangle(bx, by, btnWd, btnHgt), null, text, SmartSymLayout.LabelOnlyCenter, format);

            button.Shape = ShapeType.Capsule;
            button.AddCapabilities(Capability.SystemButton);
            button.LayoutType = AtomLayoutType.Fill;
            button.OnButtonSelect += new Button.OnButtonSelectHandler(button_OnButtonSelect);

            button.BgColor = GetButtonBgColor(rtrnValue);
            button.BorderColor = GetButtonBorderColor(rtrnValue);
            button.TextColor = GetButtonFontColor(rtrnValue);

            _buttonList.Add(new ButtonItem(button, rtrnValue));

            AddChild(button);
            button.UpdateTransform();
            return button;
        }

        /// <summary>
        /// Ok, Yes and YesToAll form the primary group: white text on the accent fill with a
        /// matching border. Every other value gets black text on white with a black border.
        /// </summary>
        private Color GetButtonFontColor(DialogReturn rtrnValue)
        {
            switch (rtrnValue)
            {
                case DialogReturn.Ok:
                case DialogReturn.Yes:
                case DialogReturn.YesToAll:
                    return Color.White;

                default:
                    break;
            }
            return Color.Black;
        }

        private Color GetButtonBgColor(DialogReturn rtrnValue)
        {
            switch (rtrnValue)
            {
                case DialogReturn.Ok:
                case DialogReturn.Yes:
                case DialogReturn.YesToAll:
                    return Color.FromArgb(255, 0, 175, 102);

                default:
                    break;
            }
            return Color.White;
        }

        private Color GetButtonBorderColor(DialogReturn rtrnValue)
        {
            switch (rtrnValue)
            {
                case DialogReturn.Ok:
                case DialogReturn.Yes:
                case DialogReturn.YesToAll:
                    return Color.FromArgb(255, 0, 175, 102);

                default:
                    break;
            }
            return Color.Black;
        }


        /// <summary>
        /// Pairs a created button with the value Close receives when that button is selected.
        /// </summary>
        protected class ButtonItem
        {
            public Button Button;
            public DialogReturn RtrnValue;

            public ButtonItem(Button button, DialogReturn rtrnValue)
            {
                Button = button;
                RtrnValue = rtrnValue;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Replaces the measured size with the rect the system-subclass button theme returns for
        /// ThemeRect.Window around it, so the final size follows the theme rather than the text
        /// alone.
        /// </summary>
        private void AdjustButtonWidths(ref int btnWd, ref int btnHgt)
        {
            ThemePropHelper originPathTheme = new ThemePropHelper(this, _mainWindow.Theme, ThemeClassType.Button, GetSubClassId());
            Rectangle btnRect = originPathTheme.GetRect(ThemeRect.Window, new Rectangle(0, 0, btnWd, btnHgt));
            btnWd = btnRect.Width;
            btnHgt = btnRect.Height;
        }
        private ThemeSubClassId GetSubClassId()
        {
            return new ThemeSubClassId(ThemeSubClassGroup.System, 1, 0);
        }

        /// <summary>
        /// Computes one size shared by every button. Each caption is measured wrapped at an equal
        /// share of MaxDialogWd and padded by LabelLeeway, widths are raised to at least 100, and
        /// the widest width and tallest height are kept.
        /// </summary>
        private void CalculateButtonDimensions(string btn1, string btn2, string btn3, TextFormatting format, out int btnWd, out int btnHgt, out int totalWd)
        {
            float btn1Wd;
            // The value -1 marks an absent button: its height never beats a real one, and its
            // width is later raised to 100, which cannot exceed btnWd because btn1Wd is at least
            // 100 too.
            float btn2Wd = -1;
            float btn3Wd = -1;
            float btnTextHgt;
            float btn2Hgt = -1;
            float btn3Hgt = -1;

            int nBtns = 1;
            if (btn2 != null)
            {
                nBtns++;
                if (btn3 != null)
                {
                    nBtns++;
                }
            }
            // Gives each button its share of the width limit after a 10 px margin and the gaps.
            // Two buttons give (500 - 15) / 2 = 242, and three give (500 - 20) / 3 = 160.
            int wdToUse = (MaxDialogWd - (10 + (nBtns - 1) * ButtonSepX)) / nBtns;
            TextContent.GetTextExtent(this, btn1, format, wdToUse, false, out btn1Wd, out btnTextHgt);
            btn1Wd += LabelLeeway;
            btnTextHgt += LabelLeeway;
            if (btn2 != null)
            {
                TextContent.GetTextExtent(this, TextContent.ConvertRawText(btn2), format, wdToUse, false, out btn2Wd, out btn2Hgt);
                btn2Wd += LabelLeeway;
                btn2Hgt += LabelLeeway;
                if (btn3 != null)
                {
                    TextContent.GetTextExtent(this, TextContent.ConvertRawText(btn3), format, wdToUse, false, out btn3Wd, out btn3Hgt);
                    btn3Wd += LabelLeeway;
                    btn3Hgt += LabelLeeway;
                }
            }

            if (btn1Wd < 100)
            {
                btn1Wd = 100; // min btn wd
            }
            if (btn2Wd < 100)
            {
                btn2Wd = 100; // min btn wd
            }
            if (btn3Wd < 100)
            {
                btn3Wd = 100; // min btn wd
            }

            btnWd = (int)btn1Wd;
            if (btn2Wd > btnWd)
            {
                btnWd = (int)btn2Wd;
            }
            if (btn3Wd > btnWd)
            {
                btnWd = (int)btn3Wd;
            }

            btnHgt = (int)btnTextHgt;
            if (btn2Hgt > btnHgt)
            {
                btnHgt = (int)btn2Hgt;
            }
            if (btn3Hgt > btnHgt)
            {
                btnHgt = (int)btn3Hgt;
            }
            AdjustButtonWidths(ref btnWd, ref btnHgt);

            // Width of the whole row; for example, two 120 px buttons give 120 * 2 + 5 = 245.
            totalWd = btnWd * nBtns + ButtonSepX * (nBtns - 1);
        }

        /// <summary>
        /// Sizes the box around the message wrapped at MaxDialogWd less twice LabelLeeway (472),
        /// widens it to the button row if the text is narrower, and centers it in the main window's
        /// client rect.
        /// </summary>
        private void CalculateRects(string msg, TextFormatting format, int totalBtnWd, int btnHgt, out Rectangle boxRect, out Rectangle labelRect)
        {
            float textWd;
            float textHgt;
            TextContent.GetTextExtent(this, TextContent.ConvertRawText(msg), format, MaxDialogWd - 2 * LabelLeeway, false, out textWd, out textHgt);
            textWd += LabelLeeway;
            textHgt += LabelLeeway;

            if (textWd < totalBtnWd)
            {
                textWd = totalBtnWd;
            }
            // The extra 10 gives 5 px side margins, and the 45 covers the label's 30 px top offset
            // plus 15 px below the buttons. For example, text of 245x40 with 50 px buttons gives a
            // box 255 wide and 40 + 50 + 20 + 45 = 155 high.
            boxRect = new Rectangle(0, 0, (int)textWd + 10, (int)textHgt + btnHgt + LabelButtonSepY + 45);
            boxRect.X = (_mainWindow.ClientRect.Width - boxRect.Width) / 2;
            boxRect.Y = (_mainWindow.ClientRect.Height - boxRect.Height) / 2;

            // Label coordinates are relative to the box: 5 px in from the left and 30 px down.
            labelRect = new Rectangle(5, 30, (int)textWd, (int)textHgt);
        }
        private bool ShouldSpeakMessages
        {
            get
            {
                return AppMngr.SettingsCache.SpeakAudioCue;
            }
        }
        #endregion

        #region Private Callbacks
        /// <summary>
        /// Matches the sender by reference against the recorded buttons and closes with that
        /// button's value; a sender that AddButton did not create throws.
        /// </summary>
        private void button_OnButtonSelect(object sender, MouseEventArgs args)
        {
            foreach (var buttonItem in _buttonList)
            {
                Button button = buttonItem.Button;
                if ((object)button == sender)
                {
                    Close(buttonItem.RtrnValue);
                    return;
                }
            }
            throw new System.ArgumentException("AtomMessageBox.button_OnButtonSelect - impossible button", "sender");
        }
        #endregion

        #region Private Data
        /// <summary>
        /// Takes the font family from the culture font service for the current culture, falling
        /// back to DefaultFontFamily when either service is missing or no family is returned. The
        /// message uses size 12, while buttons use size 11.
        /// </summary>
        private static TextFormatting DefaultTextFormat()
        {
            var culture = TranslationService.Instance?.GetCultureInfo();
            string defaultFontFamily = CultureFontService.Instance?.GetDefaultFontFamilyForCulture(culture) ?? DefaultFontFamily;
            return new TextFormatting(new FontDescr(defaultFontFamily, 12, Common.Base.DataTypes.AtomFontStyle.Normal), Color.Black, Color.Transparent);
        }
        private static TextFormatting DefaultButtonFormat()
        {
            var culture = TranslationService.Instance?.GetCultureInfo();
            string defaultFontFamily = CultureFontService.Instance?.GetDefaultFontFamilyForCulture(culture) ?? DefaultFontFamily;
            TextFormatting format = new TextFormatting(new FontDescr(defaultFontFamily, 11, Common.Base.DataTypes.AtomFontStyle.Normal), Color.Black, Color.Transparent);
            return format;
        }

        private Label label;
        /// <summary>
        /// Filled in creation order by AddButton and read by the select handler.
        /// </summary>
        protected System.Collections.Generic.List<ButtonItem> _buttonList;
        private const int LabelButtonSepY = 20;
        private const int ButtonSepX = 5;
        private const int LabelLeeway = 14;
        /// <summary>
        /// Width limit used to wrap both the message and the button captions.
        /// </summary>
        private const int MaxDialogWd = 500;
        private const string DefaultFontFamily = "Gilroy";
        #endregion
    }
}
