using System.Collections.Generic;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Core
{
    /// <summary>
    /// Represents a keys of dependencies for a specified key.
    /// </summary>
    public sealed class KeyDependencies
    {
        /// <summary>
        /// The key has empty set of arguments and references.
        /// </summary>
        public static KeyDependencies None = new KeyDependencies();

        /// <summary>
        /// Initializes instance of <see cref="KeyDependencies"/>.
        /// </summary>
        public KeyDependencies()
            : this(new string[0], new string[0])
        {
        }

        /// <summary>
        /// Initializes instance of <see cref="KeyDependencies"/>.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="refs">The references.</param>
        public KeyDependencies([NotNull] IEnumerable<string> args, [NotNull] IEnumerable<string> refs)
            : this(new HashSet<string>(args), new HashSet<string>(refs))
        {
            // These checks run after the chained constructor has already used the arguments, so a
            // null argument fails there first.
            Guard.ArgumentIsNotNull(args, "args must be not null");
            Guard.ArgumentIsNotNull(refs, "refs must not be null");
        }

        /// <summary>
        /// Initializes instance of <see cref="KeyDependencies"/>.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="refs">The references.</param>
        public KeyDependencies([NotNull] ISet<string> args, [NotNull] ISet<string> refs)
        {
            Guard.ArgumentIsNotNull(args, "args must be not null");
            Guard.ArgumentIsNotNull(refs, "refs must not be null");

            // The sets are stored as given, not copied, so later changes to them show through.
            Args = args;
            Refs = refs;
        }
       
        /// <summary>
        /// Gets or sets the set of named arguments of the key.
        /// </summary>
        public ISet<string> Args { get; set; }

        /// <summary>
        /// Gets or sets the set of keys referenced by the key.
        /// </summary>
        public ISet<string> Refs { get; set; }
    }
}
