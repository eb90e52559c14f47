/*
 * A Checkbox that also records whether it is a correct answer and links back to the question it
 * belongs to. Save wraps the checkbox's own XML inside an answer element next to a correct child,
 * and Load walks those children, taking correct for itself and passing the nested checkbox element
 * to the base Load. When the check state changes, the answer makes itself the question's selected
 * answer and raises a Selected event.
 */
using System;
using System.Xml.XPath;
using System.Xml;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;

namespace PelteMex.Atom
{
  public class MultipleChoiceAnswer : Checkbox
  {
    public static string XmlNode_Object = "MultipleChoiceAnswer";

    public MultipleChoiceQuestion Question = null;
    public bool Correct = false;

    string XmlVersion = "1.0";
    string XmlNode_Correct = "correct";

    public MultipleChoiceAnswer(MainWindow mainWindow) : base(mainWindow)
    {
      Correct = false;
    }

    public MultipleChoiceAnswer(MainWindow mainWindow, bool correct)
      : base(mainWindow)
    {
      Correct = correct;
    }

    public override string XmlNode_ObjectProp
    {
      get { return XmlNode_Object; }
    }

    public override string FriendlyObjectName
    {
      get { return "Multiple Choice Answer"; }
    }

    public override bool Load(XPathNavigator node, bool bDisplay)
    {
      // The version is read but not used, and Load returns true on every path.
      string version = node.GetAttribute(XmlNode_Version, string.Empty);
      XPathNodeIterator nodeList = node.SelectChildren(XPathNodeType.Element);
      while (nodeList.MoveNext())
      {
        XPathNavigator current = nodeList.Current;
        string name = current.Name;
        string strValue = current.GetAttribute(XmlAttr_Value, string.Empty);
        if (name.Equals(XmlNode_Correct, 
          StringComparison.OrdinalIgnoreCase))
        {
          // XmlConvert.ToBoolean throws FormatException for text other than true, false, 1 or 0,
          // and that exception leaves Load.
          Correct = XmlConvert.ToBoolean(strValue);
        }
        else if (name.Equals(base.XmlNode_ObjectProp, 
          StringComparison.OrdinalIgnoreCase))
        {
          base.Load(current, bDisplay);
        }
      }
      return true;
    }

    public override void Save(XmlWriter writer)
    {
      writer.WriteStartElement(XmlNode_Object);
      writer.WriteAttributeString(XmlNode_Version, XmlVersion);
      writer.WriteAttributeString(XmlNode_Name, _name);
      WriteXmlValue(writer, XmlNode_Correct, XmlConvert.ToString(this.Correct));
      // The checkbox element is nested before WriteEndElement, which is where Load looks for it
      // among the children.
      base.Save(writer);
      writer.WriteEndElement();
    }

    protected override void CopyOrClone(Atom sourceAtom, bool isCopy, 
      bool fullCopy)
    {
      MultipleChoiceAnswer source = sourceAtom as MultipleChoiceAnswer;
      // A plain Checkbox source copies only checkbox state and leaves Correct unchanged, while any
      // other source type copies nothing.
      if (null == source)
      {
        Checkbox c = sourceAtom as Checkbox;
        if (null != c)
          base.CopyOrClone(c, isCopy, fullCopy);
        return;
      }

      base.CopyOrClone(source, isCopy, fullCopy);
      this.Correct = source.Correct;
    }

    protected override void PostCheckChanged()
    {
      if (null != Question)
      {
        // A radio button answer reports on every change, while a checkbox reports only when it
        // becomes checked.
        if ((CheckboxType.RadioButton == CheckboxType) || Checked)
        {
          Question.SelectedAnswer = this;
          Question.HandleEvent(ScriptEventType.Selected);
        }
      }
    }
  }
}
