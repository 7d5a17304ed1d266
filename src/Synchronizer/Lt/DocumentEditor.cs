using System;
using System.Collections.Generic;
using System.Linq;
using NorveVia.Platform.Localization.Build.Core;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Lt
{
    /// <summary>
    /// Represents a document editor to which lt-document can be edited.
    /// </summary>
    public sealed class DocumentEditor : Core.IDocumentEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentEditor"/> class.
        /// </summary>
        /// <param name="document">The lt-document.</param>
        /// <param name="items">The items.</param>
        public DocumentEditor([NotNull] Document document, [NotNull] [ItemNotNull] IEnumerable<Item> items)
        {
            Guard.ArgumentIsNotNull(document);

            _document = document;
            // The items are copied into a private list, so edits leave the source document
            // untouched.
            _items = items.ToList();
        }

        /// <summary>
        /// Gets the number of edits.
        /// </summary>
        public int EditCount { get; private set; }

        /// <summary>
        /// Adds a key to the end of document.
        /// </summary>
        /// <param name="key">The key.</param>
        public void AddKey([NotNull] Core.Key key)
        {
            _items.Add(CreateKeyValue(key));
            ++EditCount;
        }

        /// <summary>
        /// Inserts a key before specified position in document.
        /// </summary>
        /// <param name="position">The position. After this operation position will be shited down for one key.</param>
        /// <param name="key">The key.</param>
        public void InsertKey([NotNull] Core.Key position, [NotNull] Core.Key key)
        {
            // Inserting at the position's index pushes that key down by one, so new keys land in
            // front of it.
            _items.Insert(IndexOf(position), CreateKeyValue(key));
            ++EditCount;
        }

        /// <summary>
        /// Updates a key in document.
        /// </summary>
        /// <param name="key">The key with specified name.</param>
        public void UpdateKey([NotNull] Core.Key key)
        {
            _items[IndexOf(key)] = CreateKeyValue(key);
            ++EditCount;
        }

        /// <summary>
        /// Removes a key from document.
        /// </summary>
        /// <param name="key">The key.</param>
        public void RemoveKey(Core.Key key)
        {
            _items.RemoveAt(IndexOf(key));
            ++EditCount;
        }

        /// <summary>
        /// Saves changes to document.
        /// </summary>
        /// <returns>The edited document.</returns>
        public Core.IDocument SaveChanges()
        {
            // The new document is built by re-joining item texts and parsing them again, so an
            // edit that renders badly fails here with a parse error.
            return new Document(string.Join(string.Empty, _items));
        }

        [NotNull]
        private int IndexOf([NotNull] Core.Key key)
        {
            // The first item whose name matches wins; a later duplicate is never reached.
            for (int index = 0; index < _items.Count; ++index)
            {
                var keyValue = _items[index] as Item.KeyValue;
                if (keyValue != null && keyValue.Name == key.Name)
                {
                    return index;
                }
            }
            // A name not found in the current items throws instead of editing the wrong place.
            throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
        }

        [NotNull]
        private Item.KeyValue CreateKeyValue([NotNull] Core.Key key)
        {
            // The replacement keeps the key's comment but holds the whole value as one literal
            // operand, so parameters, plurals and references from the earlier text are not kept.
            return new Item.KeyValue(key.Name, Nemerle.Collections.NList.FromArray(new Operand[] { new Operand.Literal(key.Value) }), key.Comment);
        }

        [NotNull] private readonly Document _document;
        [NotNull] private readonly List<Item> _items;
    }
}
