// Stand-in for the parts of NorveVia.UI.Core that the tasks use: argument guards, the null
// annotations, StringExtensions.ReplaceFirst and Option.
using System;

namespace NorveVia.UI.Core
{
    public static class Guard
    {
        public static void ArgumentIsNotNull(object value, string message = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(null, message ?? "Value cannot be null.");
            }
        }

        public static void ArgumentIsNotNullOrWhiteSpace(string text, string message)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException(message);
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemNotNullAttribute : Attribute
    {
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Replaces the first ordinal occurrence of oldValue; without one, the text is returned as
        /// it is.
        /// </summary>
        public static string ReplaceFirst(this string text, string oldValue, string newValue)
        {
            var index = text.IndexOf(oldValue, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
        }
    }

    public struct Option<T>
    {
        private readonly T _value;

        public Option(T value)
        {
            HasValue = true;
            _value = value;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("The option has no value.");
    }

    public static class Option
    {
        public static Option<T> Some<T>(T value)
        {
            return new Option<T>(value);
        }

        public static Option<T> None<T>()
        {
            return default;
        }
    }
}
