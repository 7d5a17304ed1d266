using System;
using System.Collections.Generic;
using NorveVia.Platform.Localization.Build.Core;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Core
{
    /// <summary>
    /// Represents a key. In *.lt file keys are his atomic lines.
    /// </summary>
    public sealed class Key
    {
        /// <summary>
        /// Defines an empty key.
        /// </summary>
        public static readonly Key Empty = new Key();

        /// <summary>
        /// Initializes a new instance of the <see cref="Key"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public Key([NotNull] string name, [NotNull] string value)
           : this(name, value, string.Empty)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Key"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="comment">The comment.</param>
        public Key([NotNull] string name, [NotNull] string value, [NotNull] string comment)
        {
            // Only the public constructors apply this check, so the empty key with a blank name
            // can come only from Empty.
            Guard.ArgumentIsNotNullOrWhiteSpace(name, "name must not be null or white space");
            Guard.ArgumentIsNotNull(value);

            Name = name;
            Value = value;
            // The comment is not checked, so it can be null.
            Comment = comment;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Gets the comment.
        /// </summary>
        public string Comment { get; private set; }

        /// <summary>
        /// Creates new key with preserved <see cref="Name"/> and <see cref="Comment"/> fields and new <see cref="Value">value</see>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A new key.</returns>
        public Key SetValue([NotNull] string value)
        {
            // Passes back through the public constructor, so calling this on Empty throws because
            // the name is blank.
            return new Key(Name, value, Comment);
        }

        private Key()
        {
            // Comment is left null here, unlike the public constructors, which pass an empty
            // string.
            Name = string.Empty;
            Value = string.Empty;
        }
    }

    /// <summary>
    /// Provides equality verification methods for instances of <seealso cref="Key"/> class based on <see cref="Key.Name"/> field.
    /// </summary>
    public sealed class KeyNameEqualityComparer : IEqualityComparer<Key>
    {
        /// <summary>
        /// Determines whether the specified object is equal to the current object. Two keys are equals if their names are equals.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public bool Equals(Key x, Key y)
        {
            // Ordinal, case-sensitive comparison: names that differ only in case are different
            // keys.
            return string.Compare(x.Name, y.Name, StringComparison.Ordinal) == 0;
        }

        /// <summary>
        /// Returns a hash code for this instance based on <see cref="Key.Name"/> field.
        /// </summary>
        /// <param name="key">The object.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(Key key)
        {
            // Uses the default string hash, which agrees with the ordinal equality above.
            return key.Name.GetHashCode();
        }
    }
}
