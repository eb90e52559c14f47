using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common.NetStandard.RubiconInterface
{
    public class TranslatableString
    {
        public TranslatableString()
        { }

        /// <summary>
        /// The cast picks the fallback constructor, so the fallback is null and ToString returns
        /// the key.
        /// </summary>
        public TranslatableString(string key) : this(key, (string?)null) { }

        /// <summary>
        /// Creates a TranslatableString without any variables
        /// </summary>
        /// <param name="key">The key to use to look up a translation.</param>
        /// <param name="fallback">The message to default to if none is found for the requested language.</param>
        public TranslatableString(string key, string? fallback) : this(key, null, fallback) { }
        
        /// <summary>
        /// Uses the key as the fallback text.
        /// </summary>
        public TranslatableString(string key, Dictionary<string, object>? replacements) : this(key, replacements, key) { }

        public TranslatableString(string key, Dictionary<string, object>? replacements, string? defaultValue)
        {
            Key = key;
            Replacements = replacements;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Uses an object's properties as variables
        /// </summary>
        /// <param name="key">The key to use to look up a translation.</param>
        /// <param name="replacements">The variables to add to the string.</param>
        /// <param name="defaultValue">The message to default to if none is found for the requested language.</param>
        public TranslatableString(string key, object? replacements, string? defaultValue)
        {
            Key = key;

            Replacements = replacements?.GetType().GetProperties()
                .ToDictionary<PropertyInfo, string, object>(p => p.Name, p =>
                {
                    object? val = p.GetValue(replacements);
                    return val is TranslatableString sub
                        ? sub
                        : new TranslatableString(null, val?.ToString());
                });

            DefaultValue = defaultValue;
        }

        public string? Key { get; set; }
        
        public Dictionary<string, object>? Replacements { get; set; }

        public string? DefaultValue { get; set; }

        public override string ToString()
        {
            // Returns null when both are unset, as after the parameterless constructor.
            return DefaultValue ?? Key;
        }

        /// <summary>
        /// Lets a plain string be passed where a TranslatableString is expected; the string is
        /// taken as the key.
        /// </summary>
        public static implicit operator TranslatableString(string key)
        {
            return new TranslatableString(key);
        }
    }
}
