/*
 * An exception that carries a TranslatableString, so a caller can look up a localized message. Its
 * plain Message is the string's fallback text, or the key when no fallback is given.
 */
using System;
using System.Collections.Generic;

namespace Common.NetStandard.RubiconInterface
{
    public class TranslatableException(TranslatableString errorMessage) : Exception(errorMessage.ToString())
    {
        public TranslatableString TranslatableError { get; } = errorMessage;

        public TranslatableException(string key) : this(new TranslatableString(key))
        {
        }

        public TranslatableException(string key, string defaultValue) : this(new TranslatableString(key, defaultValue))
        {
        }

        public TranslatableException(string key, Dictionary<string, object>? replacments, string defaultValue) : this(new TranslatableString(key, replacments, defaultValue)) { }

        /// <summary>
        /// The public properties of the object become the named variables.
        /// </summary>
        public TranslatableException(string key, object? replacments, string defaultValue) : this(new TranslatableString(key, replacments, defaultValue)) { }
    }
}
