/*
 * Wraps a Button atom so script actions can create buttons, read and set their type, and insert a
 * button's label, message, picture speech, picture sound or symbol. Hotspot buttons are placed
 * over a parent object from an XML fragment whose x, y, width and height are fractions of the
 * parent's image area. GetButtonHotspotData builds the same kind of fragment from an existing
 * button, so position and size can go both ways. Freeform buttons get their outline from a Polygon
 * point list or from a unit square or unit circle that static fields cache. Most actions come in
 * pairs: an instance form for the wrapped button and a static form for the context's current
 * object.
 */
using PelteMex.Atom;
using System.IO;
using PelteMex.AseActionCommon;
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.AseCore.Engine;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using PelteMex.Core;

namespace PelteMex.AseAtom;

[ActionAttr(null, "this_DescriptionKey", ActionCategory.Buttons)]
public class AtomButtonRef : AtomRef
{
    /// <summary>
    /// The same atom passed to the base, kept here typed as Button so the actions below can call
    /// Button members without a cast.
    /// </summary>
    public Button _button;
    /// <summary>
    /// Shared by every instance and built on first use by GetSquareVertexArrey and
    /// GetCircleVertexArray; later Rectangle and Ellipse hotspots reuse the same arrays.
    /// </summary>
    static VertexArray _square = null;
    static VertexArray _circle = null;

    public AtomButtonRef(Button button) : base(button)
    {
        _button = button;
    }

    /// <summary>
    /// Returns null instead of throwing when the atom is not a Button; `new` hides the AtomRef
    /// factory of the same name.
    /// </summary>
    public static new AtomButtonRef CreateFromAtom(Atom.Atom atom)
    {
        if (atom is not Button button)
            return null;

        return new AtomButtonRef(button);
    }

    [ActionAttr(ActionFlags.LH, "NewButton_DescriptionKey")]
    public static AtomButtonRef NewButton(AtomContext context, [ActionParam("NewButton_name_desc")] string name, [ActionParam("NewButton_rect_desc")] AseRectangle rect)
    {
        // Only the rectangle comes from the caller; the name is set after construction, and the
        // atom is put on the current page before its wrapper is returned.
        var btn = new Button(context.MainWindow, rect, null, "", PelteMex.Atom.SmartSymLayout.TopCenter, null);
        btn.Name = name;

        AddAtomToCurrentPage(context, btn);
        return new AtomButtonRef(btn);
    }

    /// <summary>
    /// Reads x, y, width and height from the root element of hotspotData as fractions of the
    /// parent's image area, and a type plus Point children for freeform outlines. It logs through
    /// DbPrint and returns null if the parent is null, the data is empty or parsing fails; in those
    /// cases nothing is added to the page.
    /// </summary>
    [ActionAttr(ActionFlags.PowerUser, "NewHotspotButton_Action")]
    public static AtomButtonRef NewHotspotButton(
        AtomContext context,
        [ActionParam(ActionParamType.ScreenObject, "NewHotspotButton_param_parent")] AtomRef parentObject,
        [ActionParam("NewButton_name_desc")] string name,
        [ActionParam(ActionParamType.Enum, "NewHotspotButton_param_style")] ButtonStyle buttonStyle,
        [ActionParam("NewHotspotButton_param_hotspotData")] string hotspotData
        )
    {
        if (parentObject == null)
        {
            EngineFuncs.DbPrint(context, $"NewHotspotButton: ERROR: parentObject is null.");
            return null;
        }

        if (string.IsNullOrEmpty(hotspotData))
        {
            EngineFuncs.DbPrint(context, $"NewHotspotButton: ERROR: hotspotData is null or empty.");
            return null;
        }

        // By default the image area is the parent's own position and size.
        double imageLeft = parentObject.Position.Xpos;
        double imageTop = parentObject.Position.Ypos;
        double imageWidth = parentObject.Size.Width;
        double imageHeight = parentObject.Size.Height;

        // For a symbol, the area is the symbol's image rectangle offset by the parent's position,
        // so the fractions refer to the drawn picture and not the whole object box.
        if (parentObject is AtomSymbolRef parentSymbol)
        {
            imageLeft = parentSymbol._pic.SymImageRect.X + parentObject.Position.Xpos;
            imageTop = parentSymbol._pic.SymImageRect.Y + parentObject.Position.Ypos;
            imageWidth = parentSymbol._pic.SymImageRect.Width;
            imageHeight = parentSymbol._pic.SymImageRect.Height;
        }

        Button button = null;

        // Picks the atom subclass from the style; any other enum value logs a warning and falls
        // back to FreeformHotspot.
        if (buttonStyle == ButtonStyle.FreeformHotspot)
            button = new FreeformHotspot(context.MainWindow);

        else if (buttonStyle == ButtonStyle.Freeform)
            button = new FreeformButton(context.MainWindow);

        else if (buttonStyle == ButtonStyle.Hotspot)
            button = new Hotspot(context.MainWindow);

        else if (buttonStyle == ButtonStyle.Standard)
            button = new Button(context.MainWindow);

        else
        {
            EngineFuncs.DbPrint(context, $"NewHotspotButton: WARNING: '{buttonStyle}' is not a valid button style, defaulting to FreeformHotspot");
            button = new FreeformHotspot(context.MainWindow);
        }

        button.Name = name;
        // Starts at the parent's position; SetPosition below replaces this once the XML parses.
        button.Position = parentObject.Position;

        try
        {
            XmlReaderSettings xset = new XmlReaderSettings();
            xset.IgnoreComments = true;
            xset.IgnoreWhitespace = true;

            // MoveToChild takes the navigator from the document node to the root element, whose
            // attributes the lines below read.
            XPathDocument xd = new XPathDocument(XmlReader.Create(new StringReader(hotspotData), xset));
            XPathNavigator xn = xd.CreateNavigator();
            xn.MoveToChild(XPathNodeType.Element);

            var hotspotLeft = XmlConvert.ToDouble(xn.GetAttribute("x", string.Empty));
            var hotspotTop = XmlConvert.ToDouble(xn.GetAttribute("y", string.Empty));
            var hotspotWidth = XmlConvert.ToDouble(xn.GetAttribute("width", string.Empty));
            var hotspotHeight = XmlConvert.ToDouble(xn.GetAttribute("height", string.Empty));
            // Example: imageLeft 100, imageWidth 200, x 0.25 gives buttonLeft 100 + 0.25 × 200 =
            // 150; a width of 0.5 gives a 100‑pixel button.
            double buttonLeft = imageLeft + hotspotLeft * imageWidth;
            double buttonTop = imageTop + hotspotTop * imageHeight;

            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even value,
            // and throws OverflowException when out of range, which the catch also handles.
            button.SetPosition(new Point(Convert.ToInt32(buttonLeft), Convert.ToInt32(buttonTop)), HorizontalJust.Left, VerticalJust.Top);
            button.Resize(Convert.ToInt32(hotspotWidth * imageWidth), Convert.ToInt32(hotspotHeight * imageHeight));

            // Only buttons that are FreeformButton instances get an outline; any other created
            // button keeps its plain shape.
            if (button is FreeformButton fb)
            {
                var style = xn.GetAttribute("type", string.Empty);

                switch (style)
                {
                    case "Polygon":
                        // Point coordinates are used as written, without scaling by the image
                        // size; the built-in square and circle also use coordinates from 0 to 1.
                        var points = new List<PointF>();
                        var controls = new List<byte>();

                        foreach (XPathNavigator pointNode in xn.Select("Point"))
                        {
                            var x = XmlConvert.ToSingle(pointNode.GetAttribute("x", string.Empty));
                            var y = XmlConvert.ToSingle(pointNode.GetAttribute("y", string.Empty));
                            points.Add(new PointF(x, y));
                            // The first point gets control byte 0 and every later point 1, the
                            // same pattern as the square and circle arrays; no Point children give
                            // empty arrays.
                            controls.Add(controls.Count == 0 ? (byte)0 : (byte)1);
                        }

                        VertexArray va = new VertexArray();
                        va.SetArray(points.ToArray(), controls.ToArray());
                        fb.SetVerticies(va);
                        break;
                    case "Ellipse":
                        // Ellipse and Rectangle hand over the cached static arrays instead of
                        // building new ones for each button.
                        fb.SetVerticies(GetCircleVertexArray());
                        break;
                    case "Rectangle":
                        fb.SetVerticies(GetSquareVertexArrey());
                        break;
                    default:
                        EngineFuncs.DbPrint(context, $"NewHotspotButton: WARNING: '{style}' is not a known hotspot type, defaulting to Rectangle");
                        fb.SetVerticies(GetSquareVertexArrey());
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure while parsing, converting or shaping ends here; the message is logged
            // and the half-built button is dropped.
            EngineFuncs.DbPrint(context, $"NewHotspotButton: ERROR: {ex.Message}");
            return null;
        }

        // Reached only after the XML has parsed, so the button has its final position, size and
        // outline.
        AddAtomToCurrentPage(context, button);
        return new AtomButtonRef(button);
    }

    /// <summary>
    /// Computes the inverse of NewHotspotButton's layout math for a button over a parent. It
    /// returns null when either argument is null, when the atom is not a button, or when the image
    /// area has zero width or height.
    /// </summary>
    [ActionAttr(ActionFlags.PowerUser, "GetButtonHotspotData_Action")]
    /// <summary>
    /// Gets the xml for a hotspot button relative to its parent object
    /// </summary> 
    public static string GetButtonHotspotData(
        AtomContext context,
        [ActionParam(ActionParamType.ScreenObject, "NewHotspotButton_param_parent")] AtomRef parentObject,
        [ActionParam(ActionParamType.ScreenObject, "GetButtonHotspotData_param_buttonObject")] AtomRef buttonObject)
    {
        if (parentObject == null)
        {
            EngineFuncs.DbPrint(context, $"GetButtonHotspotData: ERROR: parentObject is null.");
            return null;
        }

        if (buttonObject == null)
        {
            EngineFuncs.DbPrint(context, $"GetButtonHotspotData: ERROR: buttonObject is null.");
            return null;
        }

        // fb being non-null is what selects Polygon output and the Point list below; a button that
        // only passes the first cast is written as a Rectangle.
        Button buttonAtom = buttonObject._atom as Button;
        FreeformButton fb = buttonObject._atom as FreeformButton;

        if (fb == null && buttonAtom == null)
        {
            EngineFuncs.DbPrint(context, $"GetButtonHotspotData: ERROR: buttonObject is a '{(buttonObject._atom == null ? "null" : buttonObject._atom.GetType().ToString())}', which is not a valid button type.");
            return null;
        }

        // The parent area is worked out exactly as in NewHotspotButton, so a fragment written here
        // maps back to the same place there.
        double imageLeft = parentObject.Position.Xpos;
        double imageTop = parentObject.Position.Ypos;
        double imageWidth = parentObject.Size.Width;
        double imageHeight = parentObject.Size.Height;

        if (parentObject is AtomSymbolRef parentSymbol)
        {
            imageLeft = parentSymbol._pic.SymImageRect.X + parentObject.Position.Xpos;
            imageTop = parentSymbol._pic.SymImageRect.Y + parentObject.Position.Ypos;
            imageWidth = parentSymbol._pic.SymImageRect.Width;
            imageHeight = parentSymbol._pic.SymImageRect.Height;
        }

        // Stops a division by zero, which would turn every fraction into Infinity or NaN.
        if (imageWidth == 0 || imageHeight == 0)
        {
            EngineFuncs.DbPrint(context, $"GetButtonHotspotData: ERROR: height or width of symbol is zero.");
            return null;
        }

        // aspect is written for information only; NewHotspotButton never reads it.
        double aspectRatio = imageWidth / imageHeight;
        // Example: a button at x 150 over an image starting at 100 and 200 wide gives (150 − 100)
        // / 200 = 0.25.
        double hotspotLeft = (buttonObject.Position.Xpos - imageLeft) / imageWidth;
        double hotspotTop = (buttonObject.Position.Ypos - imageTop) / imageHeight;
        double hotspotWidth = buttonObject.Size.Width / imageWidth;
        double hotspotHeight = buttonObject.Size.Height / imageHeight;

        // No declaration and no indentation, so the result is a single-line fragment that can be
        // passed straight to NewHotspotButton.
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Encoding = Encoding.UTF8;
        settings.Indent = false;
        settings.OmitXmlDeclaration = true;

        StringBuilder sb = new StringBuilder();
        using XmlWriter xw = XmlWriter.Create(sb, settings);

        xw.WriteStartElement("HotSpot");
        // Freeform outlines are always written as Polygon with their points, so NewHotspotButton
        // rebuilds them point by point even if they began as an Ellipse.
        xw.WriteAttributeString("type", fb != null ? "Polygon" : "Rectangle");
        xw.WriteAttributeString("x", XmlConvert.ToString(hotspotLeft));
        xw.WriteAttributeString("y", XmlConvert.ToString(hotspotTop));
        xw.WriteAttributeString("width", XmlConvert.ToString(hotspotWidth));
        xw.WriteAttributeString("height", XmlConvert.ToString(hotspotHeight));
        xw.WriteAttributeString("aspect", XmlConvert.ToString(aspectRatio));

        if (fb != null)
        {
            // Only X and Y are written; the reader makes the control bytes again as 0 then 1.
            for (int i = 0; i < fb.VertexArray.Length; ++i)
            {
                double x = fb.VertexArray[i].X;
                double y = fb.VertexArray[i].Y;
                xw.WriteStartElement("Point");
                xw.WriteAttributeString("x", XmlConvert.ToString(x));
                xw.WriteAttributeString("y", XmlConvert.ToString(y));
                xw.WriteEndElement();
            }
        }

        xw.WriteEndElement();
        // Flush is needed before reading the StringBuilder because the using declaration only
        // disposes the writer when the method ends.
        xw.Flush();

        return sb.ToString();
    }

    /// <summary>
    /// Builds once a closed unit square of five points whose last point repeats the first, with
    /// control bytes 0 then four 1s.
    /// </summary>
    private static VertexArray GetSquareVertexArrey()
    {
        if (_square == null)
        {
            PointF[] pa = new PointF[5];
            byte[] ba = [ 0, 1, 1, 1, 1 ];

            pa[0] = new PointF(0, 0);
            pa[1] = new PointF(1, 0);
            pa[2] = new PointF(1, 1);
            pa[3] = new PointF(0, 1);
            pa[4] = new PointF(0, 0);

            _square = new VertexArray();
            _square.SetArray(pa, ba);
        }
        return _square;
    }

    private static VertexArray GetCircleVertexArray()
    {
        if (_circle == null)
        {
            // Sixty points, one every 6 degrees from 0 to 354, plus a 61st slot that closes the
            // loop. The radius is 0.5 around (0.5, 0.5), so the circle fills the unit box; for
            // example, 90 degrees gives (0.5, 1.0).
            PointF[] pa = new PointF[61];
            byte[] ba = new byte[61];
            ba[0] = 0;

            double centerX = 0.5;
            double centerY = 0.5;
            int index = 0;

            for (int i = 0; i < 360; i += 6)
            {
                double angleR = i * (Math.PI / 180.0);
                double left = Math.Cos(angleR) * 0.5 + centerX;
                double top = Math.Sin(angleR) * 0.5 + centerY;
                pa[index] = new PointF(Convert.ToSingle(left), Convert.ToSingle(top));

                // ba[0] stays 0, which marks the first point like the other shapes.
                if (index > 0)
                    ba[index] = 1;

                index += 1;
            }

            // After the loop index is 60, so slot 60 repeats the first point and closes the
            // outline.
            ba[60] = 1;
            pa[60] = pa[0];

            _circle = new VertexArray();
            _circle.SetArray(pa, ba);
        }
        return _circle;
    }

    /// <summary>
    /// Returns null when there is no current object or it is not an AtomButtonRef, so the static
    /// actions that use it do nothing in that case.
    /// </summary>
    private static Button ThisButton(AtomContext context)
    {
        if (context.ThisObject == null)
            return null;

        if (context.ThisObject is AtomButtonRef atomRef)
            return atomRef._button;

        return null;
    }

    /// <summary>
    /// Reads and writes straight through to the wrapped button's type.
    /// </summary>
    public ButtonType ButtonType { [ActionAttr(null, "GetButtonType_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "GetButtonType_object_desc")] get => _button.ButtonType; [ActionAttr(null, "SetButtonType_DescriptionKey")][ActionParam(ActionParamType.ScreenObject, "SetButtonType_object_desc")][param: ActionParam(ActionParamType.Enum, "SetButtonType_value_desc")] set => _button.ButtonType = value; }

    /// <summary>
    /// Instance form, which acts on the wrapped button; the static overload below acts on the
    /// context's current object.
    /// </summary>
    [ActionAttr(ActionFlags.Rubicon, "InsertLabel1_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "InsertLabel1_object_desc")]
    public void InsertLabel()
    {
        _button.InsertLabel();
    }

    [ActionAttr(ActionFlags.Rubicon, "InsertLabel0_DescriptionKey")]
    public static void InsertLabel(AtomContext context)
    {
        Button button = ThisButton(context);
        button?.InsertLabel();
    }

    [ActionAttr(ActionFlags.PowerUser, "InsertMessage1_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "InsertMessage1_object_desc")]
    public void InsertMessage()
    {
        // The message goes into the main window's message window; when there is none, the call
        // does nothing.
        var wnd = _button.MainWindow.MsgWnd;
        if (wnd == null)
            return;

        wnd.InsertText(_button.Message, false, SymbolateType.Default);
    }

    [ActionAttr(ActionFlags.PowerUser, "InsertMessage0_DescriptionKey")]
    public static void InsertMessage(AtomContext context)
    {
        // Unlike the other static actions, this one checks for null explicitly because it needs
        // the button's main window before it can insert anything.
        Button button = ThisButton(context);
        if (button == null)
            return;

        var wnd = button.MainWindow.MsgWnd;
        if (wnd == null)
            return;

        wnd.InsertText(button.Message, false, SymbolateType.Default);
    }

    [ActionAttr(ActionFlags.Rubicon, "PictureSpeech2_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "PictureSpeech2_object_desc")]
    public void PictureSpeech([ActionParam("PictureSpeech2_speechText_desc")] string speechText)
    {
        // The speech text is passed to the button unchanged.
        _button.InsertPictureSpeech(speechText);
    }

    [ActionAttr(null, "PictureSpeech1_DescriptionKey")]
    public static void PictureSpeech(AtomContext context, [ActionParam("PictureSpeech1_speechText_desc")] string speechText)
    {
        Button button = ThisButton(context);
        button?.InsertPictureSpeech(speechText);
    }

    [ActionAttr(ActionFlags.Rubicon, "PictureSound2_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "PictureSound2_object_desc")]
    public void PictureSound([ActionParam(ActionParamType.AudioFile, "PictureSound2_soundId_desc")] string soundId)
    {
        // The sound id is passed to the button unchanged.
        _button.InsertPictureSound(soundId);
    }

    [ActionAttr(null, "PictureSound1_DescriptionKey")]
    public static void PictureSound(AtomContext context, [ActionParam(ActionParamType.AudioFile, "PictureSound1_soundId_desc")] string soundId)
    {
        Button button = ThisButton(context);
        button?.InsertPictureSound(soundId);
    }

    [ActionAttr(ActionFlags.Rubicon, "InsertSymbol1_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "InsertSymbol1_object_desc")]
    public void InsertSymbol()
    {
        _button.InsertSymbol();
    }

    [ActionAttr(ActionFlags.Rubicon, "InsertSymbol0_DescriptionKey")]
    public static void InsertSymbol(AtomContext context)
    {
        Button button = ThisButton(context);
        button?.InsertSymbol();
    }

}
