/*
 * Defines typed settings that can be stored in two forms: a token text format read and written
 * through Tokenizer, and XML. Also supplies a string-based facade over an IUserSettingsProvider
 * and the message that reports changed settings. Each UserSetting subclass owns a value and a
 * name, and changing the value raises PropertyChanged with the setting's name. In XML a subclass
 * element holds a value element and a nested UserSettingBase element carrying the name; subclass
 * Load and Save handle the value and pass the nested element to the base. UserSettings stores each
 * value as a string and parses it on read, falling back to a default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.LWData
{
    /// <summary>
    /// The text is kept in the message field and not passed to the base exception, so Message holds
    /// the default text.
    /// </summary>
    public class UserSettingException : ApplicationException
    {
        public int lineNumber;

        public string message;

        public UserSettingException(int lno, string msg)
        {
            lineNumber = lno;
            message = msg;
        }
    }

    public abstract class UserSetting : IExportable, INotifyPropertyChanged
    {
        /// <summary>
        /// Subclasses declare their own XmlElementName, which hides this one, while base Save still
        /// writes "UserSettingBase".
        /// </summary>
        protected const string XmlElementName = "UserSettingBase";

        protected string _name;

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public abstract void LoadValue(Tokenizer tokenizer);
        public abstract void SaveValue(Tokenizer tokenizer);
        public abstract void SaveType(Tokenizer tokenizer);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subclasses pass _name, so listeners receive the setting's name rather than a property
        /// name of this class.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Expects node to be the UserSettingBase element. It takes the text of a child named name
        /// in any case, and the last such child wins.
        /// </summary>
        public virtual void Load(IXPathNavigable node)
        {
            var settingNodes = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (settingNodes.MoveNext())
            {
                if (settingNodes.Current.Name.Equals(
                    "name", StringComparison.OrdinalIgnoreCase))
                {
                    _name = settingNodes.Current.Value;
                }
            }
        }

        /// <summary>
        /// Writes a UserSettingBase element holding a name element, nested inside whatever element
        /// the subclass has open.
        /// </summary>
        public virtual void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementName);

            xmlWriter.WriteElementString("name", _name);

            xmlWriter.WriteEndElement();
        }
    }

    public class IntegerSetting : UserSetting
    {
        public const string TokenizerString = "Integer";
        public const string XmlElementName = "IntegerUserSetting";
        private int _settingValue;

        public int SettingValue
        {
            get { return _settingValue; }
            set
            {
                var oldValue = _settingValue;
                _settingValue = value;
                // Listeners are told only when the value really changes.
                if (oldValue != _settingValue)
                {
                    OnPropertyChanged(_name);
                }
            }
        }

        public IntegerSetting(string settingName)
        {
            _name = settingName;
            _settingValue = -1;
        }

        /// <summary>
        /// Calls the overriding Load. If the node has no value element, the value stays 0 rather
        /// than the -1 that the name constructor sets.
        /// </summary>
        public IntegerSetting(IXPathNavigable node)
        {
            Load(node);
        }

        /// <summary>
        /// Reads only the value token, so the caller must already have consumed the "Value =" text
        /// that SaveValue writes. A negative such as -5, written as "-5", reads back as -5; any
        /// other token sets -1.
        /// </summary>
        public override void LoadValue(Tokenizer tokenizer)
        {
            if (tokenizer.GetToken() != TokenType.Number)
            {
                _settingValue = -1;
                return;
            }
            _settingValue = tokenizer.Number;
        }

        /// <summary>
        /// Continues a line the caller has started: a comma, CRLF, then an indented "Value = n".
        /// </summary>
        public override void SaveValue(Tokenizer tokenizer)
        {
            tokenizer.Write(",");
            tokenizer.NewLine();
            tokenizer.Write("  Value = ");
            tokenizer.Write(_settingValue);
        }

        public override void SaveType(Tokenizer tokenizer)
        {
            tokenizer.Write(TokenizerString);
        }

        public override void Load(IXPathNavigable node)
        {
            var settingNodes = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (settingNodes.MoveNext())
            {
                if (settingNodes.Current.Name.Equals(
                    "value", StringComparison.OrdinalIgnoreCase))
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text, which propagates
                    // out of Load.
                    _settingValue = Convert.ToInt32(settingNodes.Current.Value);
                }
                else if (settingNodes.Current.Name.Equals(
                    UserSetting.XmlElementName, StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(settingNodes.Current);
                }
            }
        }

        public override void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementName);

            xmlWriter.WriteElementString("value", _settingValue.ToString());
            
            // Nests the base element inside this one, matching what Load expects when it meets
            // UserSettingBase among the children.
            base.Save(xmlWriter);

            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Class for setting strings, like the system path but can
    /// be used for any string
    /// </summary>
    public class StringSetting : UserSetting
    {
        public const string TokenizerString = "String";
        public const string XmlElementName = "StringUserSetting";
        private string _settingValue;

        public string SettingValue
        {
            get { return _settingValue; }
            set
            {
                var oldValue = _settingValue;
                _settingValue = value;
                if (oldValue != _settingValue)
                {
                    OnPropertyChanged(_name);
                }
            }
        }

        public StringSetting(string settingName)
        {
            _name = settingName;
            _settingValue = null;
        }

        /// <summary>
        /// As with the other node constructors, a missing value element leaves the value null.
        /// </summary>
        public StringSetting(IXPathNavigable node)
        {
            Load(node);
        }

        public override void LoadValue(Tokenizer tokenizer)
        {
            // Any token other than a quoted string sets the value to null.
            if (tokenizer.GetToken() != TokenType.String)
            {
                _settingValue = null;
                return;
            }
            _settingValue = tokenizer.Token;
        }

        public override void SaveValue(Tokenizer tokenizer)
        {
            // Null or empty values write nothing, not even the comma, so the text holds no Value
            // entry for them.
            if (_settingValue is null or { Length: <= 0 })
            {
                return;
            }
            tokenizer.Write(",");
            tokenizer.NewLine();
            tokenizer.Write("  Value = \"");
            // Backslashes are doubled before quotes are escaped, because the reverse order would
            // double the backslashes just added. Example: a"b\c becomes a\"b\\c, which GetToken
            // turns back into a"b\c.
            string str = _settingValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
            tokenizer.Write(str);
            tokenizer.Write("\"");
        }

        public override void SaveType(Tokenizer tokenizer)
        {
            tokenizer.Write(TokenizerString);
        }

        public override void Load(IXPathNavigable node)
        {
            var settingNodes = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (settingNodes.MoveNext())
            {
                if (settingNodes.Current.Name.Equals(
                    "value", StringComparison.OrdinalIgnoreCase))
                {
                    _settingValue = settingNodes.Current.Value;
                }
                else if (settingNodes.Current.Name.Equals(
                    UserSetting.XmlElementName, StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(settingNodes.Current);
                }
            }
        }

        public override void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementName);

            // Null is written as an empty element, so it loads back as an empty string rather than
            // null.
            xmlWriter.WriteElementString("value", _settingValue ?? string.Empty);

            base.Save(xmlWriter);

            xmlWriter.WriteEndElement();
        }
    }

    public class BooleanSetting : UserSetting
    {
        public const string TokenizerString = "Boolean";
        public const string XmlElementName = "BooleanUserSetting";
        private bool _settingValue;

        public bool SettingValue
        {
            get { return _settingValue; }
            set
            {
                var oldValue = _settingValue;
                _settingValue = value;
                if (oldValue != _settingValue)
                {
                    OnPropertyChanged(_name);
                }
            }
        }

        public BooleanSetting(string settingName)
        {
            _name = settingName;
            _settingValue = false;
        }

        public BooleanSetting(IXPathNavigable node)
        {
            Load(node);
        }

        public override void LoadValue(Tokenizer tokenizer)
        {
            // Only the exact atom true gives true. True, 1 or any non-atom token give false.
            if (tokenizer.GetToken() != TokenType.Atom)
            {
                _settingValue = false;
                return;
            }
            string token = tokenizer.Token;
            if (token == "true")
            {
                _settingValue = true;
            }
            else
            {
                _settingValue = false;
            }
        }

        public override void SaveValue(Tokenizer tokenizer)
        {
            tokenizer.Write(",");
            tokenizer.NewLine();
            tokenizer.Write("  Value = ");
            if (_settingValue)
            {
                tokenizer.Write("true");
                return;
            }
            tokenizer.Write("false");
        }

        public override void SaveType(Tokenizer tokenizer)
        {
            tokenizer.Write(TokenizerString);
        }

        public override void Load(IXPathNavigable node)
        {
            var settingNodes = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (settingNodes.MoveNext())
            {
                if (settingNodes.Current.Name.Equals(
                    "value", StringComparison.OrdinalIgnoreCase))
                {
                    // Convert.ToBoolean accepts True or False in any case, matching the True or
                    // False text that Save writes. Anything else throws FormatException.
                    _settingValue = Convert.ToBoolean(settingNodes.Current.Value);
                }
                else if (settingNodes.Current.Name.Equals(
                    UserSetting.XmlElementName, StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(settingNodes.Current);
                }
            }
        }

        public override void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementName);

            xmlWriter.WriteElementString("value", _settingValue.ToString());

            base.Save(xmlWriter);

            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Typed layer over the provider, which holds each setting as a string; values are converted on
    /// every get and set.
    /// </summary>
    public class UserSettings
    {
        private readonly IUserSettingsProvider _provider;
        public UserSettings(IUserSettingsProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Handlers go straight to the provider's SettingChanged, and this class keeps no list of
        /// its own.
        /// </summary>
        public void AddSettingsChangeTracker(IWeakMessageHandler<UserSettingsChangedMessage> handler)
        {
            _provider.SettingChanged.Subscribe(handler);
        }

        public void RemoveSettingsChangeTracker(IWeakMessageHandler<UserSettingsChangedMessage> handler)
        {
            _provider.SettingChanged.Unsubscribe(handler);
        }

        public bool HasSetting(string settingName)
        {
            // True whenever the provider has the key, even with a null value.
            return _provider.TryGetSetting(settingName, out var _);
        }

        public int GetInteger(string setting)
        {
            return GetInteger(setting, -1);
        }

        public int GetInteger(string setting, int defaultValue)
        {
            // Absent, null or non-integer text gives the default. For example, a stored "abc"
            // makes the one-argument overload return -1.
            if (_provider.TryGetSetting(setting, out var val) && val != null
                                                              && int.TryParse(val, out var result))
            {
                return result;
            }

            return defaultValue;
        }

        public string GetString(string setting)
        {
            return GetString(setting, null);
        }

        public string GetString(string setting, string defaultValue)
        {
            // A present key returns its value even when that value is null; the default applies
            // only when the key is absent.
            if (_provider.TryGetSetting(setting, out var val))
            {
                return val;
            }

            return defaultValue;
        }

        public bool GetBoolean(string setting)
        {
            return GetBoolean(setting, false);
        }

        public bool GetBoolean(string setting, bool defaultValue)
        {
            // bool.TryParse ignores case, so "True" also parses, while SetBoolean writes
            // lowercase.
            if (_provider.TryGetSetting(setting, out var val) && val != null
                && bool.TryParse(val, out var result))
            {
                return result;
            }

            return defaultValue;
        }

        public TEnum GetEnum<TEnum>(string setting, TEnum defaultValue) where TEnum : struct, Enum
        {
            // An absent setting is passed on as an empty string rather than null.
            return TextConverter.Enum(GetString(setting, ""), defaultValue);
        }

        public void SetEnum<TEnum>(string setting, TEnum value) where TEnum : struct, Enum
        {
            // Stores the enum's ToString text, which is the member name for a defined value.
            _provider.SetSetting(setting, value.ToString());
        }

        public void SetInteger(string setting, int val)
        {
            _provider.SetSetting(setting, val.ToString());
        }

        public void SetString(string setting, string val)
        {
            _provider.SetSetting(setting, val);
        }

        public void SetBoolean(string setting, bool val)
        {
            _provider.SetSetting(setting, val ? "true" : "false");
        }
    }

    public class UserSettingsChangedMessage
    {
        public ChangedUserSettings Changes { get; private set; }

        public UserSettingsChangedMessage(IDictionary<string, string> changes)
        {
            Changes = new ChangedUserSettings(changes);
        }
    }

    public class ChangedUserSettings
    {
        /// <summary>
        /// Holds the given dictionary itself, not a copy, mapping each changed setting name to its
        /// new text.
        /// </summary>
        private readonly IDictionary<string, string> _changes;

        public ChangedUserSettings(IDictionary<string, string> changes)
        {
            _changes = changes;
        }


        /// <summary>
        /// Returns false when no keys are passed.
        /// </summary>
        public bool ContainsAnyKey(params string[] keys)
        {
            return keys.Any(_changes.ContainsKey);
        }

        public bool ContainsKey(string key)
        {
            return _changes.ContainsKey(key);
        }

        /// <summary>
        /// The Try methods return true whenever the key is present, even if its text cannot be
        /// converted; result is then whatever TextConverter gives for it.
        /// </summary>
        public bool TryGetBoolean(string setting, bool defaultValue, out bool result)
        {
            if (_changes.TryGetValue(setting, out var val))
            {
                result = TextConverter.Bool(val, defaultValue);
                return true;
            }

            result = defaultValue;
            return false;
        }

        public bool TryGetString(string setting, string defaultValue, out string result)
        {
            if (_changes.TryGetValue(setting, out var val))
            {
                // A key present with a null value still returns true, with result set to
                // defaultValue.
                if (val == null)
                {
                    result = defaultValue;
                }
                else
                {
                    result = val;
                }

                return true;
            }

            result = defaultValue;
            return false;
        }

        public bool TryGetInteger(string setting, int defaultValue, out int result)
        {
            if (_changes.TryGetValue(setting, out var val))
            {
                result = TextConverter.Int(val, defaultValue);

                return true;
            }

            result = defaultValue;
            return false;
        }

        public bool TryGetEnum<T>(string setting, T defaultValue, out T result) where T : struct, Enum
        {
            if (_changes.TryGetValue(setting, out var str))
            {
                result = TextConverter.Enum(str, defaultValue);

                return true;
            }

            result = defaultValue;
            return false;
        }
    }
}
