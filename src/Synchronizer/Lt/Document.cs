/*
 * Parses the text of an .lt file into items, requiring the parser to consume the whole text. It
 * exposes the key-value items as Core.Key objects in file order, each with its named parameters
 * and referenced keys. The original text is kept unchanged for ToString. Edits go through a
 * DocumentEditor over a copy of the item list, whose SaveChanges builds and re-parses a new
 * Document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveVia.Platform.Localization.Build.Core;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Lt
{
    /// <summary>
    /// Represents lt-document.
    /// </summary>
    public sealed class Document : Core.IDocument
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Document"/> class.
        /// </summary>
        /// <param name="content">The content of lt-document.</param>
        public Document([NotNull] string content)
        {
            Guard.ArgumentIsNotNull(content);

            var parser = new Parser();
            
            // Field1 of this result is taken as the item list, and Field0 below is the furthest
            // position the parser reached; anything short of the content length is a parse error.
            var tryParseOrNoneFlagPosAndNames = parser.TryParse(content);
            var maxRollbackPos = parser.GetMaxRollbackPosAndNames().Field0;
            
            if (maxRollbackPos != content.Length)
            {
                // The excerpt starts up to 20 characters before the failure and is at most 41
                // long. Failing at 50 in 100 characters shows 30 through 70; failing at 55 in 60
                // characters shows 35 through 59.
                throw new System.IO.InvalidDataException(
                    $"Parse error at {maxRollbackPos}: \"{content.Substring(System.Math.Max(0, maxRollbackPos - 20), System.Math.Min(41, content.Length - System.Math.Max(0, maxRollbackPos - 20)))}\".");
            }
            _content = content;
            _items = tryParseOrNoneFlagPosAndNames.Field1;

            // Only KeyValue items become keys; other items stay only in _items.
            foreach (var zip in _items.Zip(Enumerable.Range(0, int.MaxValue), (item, index) => new {item, index}).Where(zip => zip.item is Item.KeyValue)
                .Select(zip => new {KeyValue = (Item.KeyValue) zip.item, Index = zip.index}))
            {
                var keyValue = zip.KeyValue;
                // The value is the expression's operands joined with " + ", so two operands a and
                // b become "a + b".
                _keys.Add(new Core.Key(keyValue.Name, string.Join(" + ", keyValue.Expression)));
                // Add throws on a repeated key name, so a file that defines a key twice cannot be
                // loaded.
                _keyDependenciesDictionary.Add(keyValue.Name, GetKeyDependencies(keyValue.Expression));
            }
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        public IEnumerable<Core.Key> Keys
        {
            get { return _keys; }
        }

        /// <summary>
        /// Gets dependencies of key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>Dependencies of key.</returns>
        public Core.KeyDependencies GetKeyDependencies(Core.Key key)
        {
            // Reference comparison with the Empty instance; any other key whose name is not in
            // this document makes the lookup throw.
            if (key == Core.Key.Empty)
            {
                return Core.KeyDependencies.None;
            }
            return _keyDependenciesDictionary[key.Name];
        }

        /// <summary>
        /// Creates a document editor to which the current document can be edited.
        /// </summary>
        /// <returns>An <see cref="Core.IDocumentEditor"/>.</returns>
        public Core.IDocumentEditor CreateDocumentEditor()
        {
            // The editor copies the list, so edits leave this document and its text unchanged.
            return new DocumentEditor(this, _items);
        }

        /// <summary>
        /// Returns content of lt-document.
        /// </summary>
        /// <returns>
        /// System.String containing content of lt-document.
        /// </returns>
        public override string ToString()
        {
            // Returns the text as it was passed in, not rebuilt from the items.
            return _content;
        }

        [NotNull]
        private Core.KeyDependencies GetKeyDependencies([NotNull] IEnumerable<Operand> operands)
        {
            // Args gathers parameter names and plural-form parameter names, and refs gathers
            // referenced key names; both become sets, so repeats collapse.
            return new Core.KeyDependencies(
                operands.OfType<Operand.Parameter>().Select(parameter => parameter.Name)
                    .Concat(operands.OfType<Operand.PluralForm>().Select(pluralForm => pluralForm.ParameterName)),
                operands.OfType<Operand.Reference>().Select(reference => reference.Key));
        }

        [NotNull] private readonly string _content;
        [NotNull] private readonly List<Item> _items;
        [NotNull] private readonly IList<Core.Key> _keys = new List<Core.Key>();
        [NotNull] private readonly IDictionary<string, Core.KeyDependencies> _keyDependenciesDictionary = new Dictionary<string, Core.KeyDependencies>();
    }
}
