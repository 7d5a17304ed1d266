using System;
using System.Collections.Generic;
using System.Linq;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Core
{
    /// <summary>
    /// Represents an object that synchronizes all document keys. It allows deleting outdated keys, adding new keys and updating keys with unsatisfied dependencies.
    /// </summary>
    public sealed class DocumentSynchronizer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSynchronizer"/> class.
        /// </summary>
        /// <param name="masterDocument">The master document.</param>
        /// <param name="commonKeySet">The common key set.</param>
        public DocumentSynchronizer([NotNull] IDocument masterDocument, [NotNull] ISet<string> commonKeySet)
            : this(masterDocument, commonKeySet, keyName => masterDocument.GetKeyByName(keyName).Value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSynchronizer"/> class.
        /// </summary>
        /// <param name="masterDocument">The master document.</param>
        /// <param name="commonKeySet">The common key set.</param>
        /// <param name="getValueStubFromKey">A method in response to a request for the value of key. It is used when a new key is added to document.</param>
        public DocumentSynchronizer([NotNull] IDocument masterDocument, [NotNull] ISet<string> commonKeySet, [NotNull] Func<string, string> getValueStubFromKey)
        {
            Guard.ArgumentIsNotNull(masterDocument);
            Guard.ArgumentIsNotNull(commonKeySet);
            Guard.ArgumentIsNotNull(getValueStubFromKey);

            _masterDocument = masterDocument;
            _commonKeySet = commonKeySet;
            _getValueStubFromKey = getValueStubFromKey;
        }

        /// <summary>
        /// Synchronizes all document keys.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="documentSynchronizerOptions">The options specifying what to synchronize and what not to synchronize.</param>
        /// <returns>Synchronized document.</returns>
        public IDocument Synchronize([NotNull] IDocument document, DocumentSynchronizerOptions documentSynchronizerOptions = DocumentSynchronizerOptions.DetectAllChanges)
        {
            Guard.ArgumentIsNotNull(document);

            // This name set is kept current while keys are removed and added, so the later steps
            // see the edited document, not the original.
            var currentKeySet = new HashSet<string>(document.Keys.Select(key => key.Name));
            var documentEditor = document.CreateDocumentEditor();

            if (documentSynchronizerOptions.HasFlag(DocumentSynchronizerOptions.DetectDeletions))
            {
                RemoveOldKeys(document, currentKeySet, documentEditor);
            }

            if (documentSynchronizerOptions.HasFlag(DocumentSynchronizerOptions.DetectAdditions))
            {
                AddNewKeys(document, currentKeySet, documentEditor);
            }


            if (documentSynchronizerOptions.HasFlag(DocumentSynchronizerOptions.DetectUpdates))
            {
                UpdateKeysWithUnsatisfiedDependencies(document, currentKeySet, documentEditor);
            }

            // Returns the input instance unchanged when there were no edits; callers compare
            // references to skip writing.
            if (documentEditor.EditCount == 0)
            {
                return document;
            }
            return documentEditor.SaveChanges();
        }

        private void RemoveOldKeys(
            [NotNull] IDocument document,
            [NotNull] [ItemNotNull] ICollection<string> currentKeySet,
            [NotNull] IDocumentEditor documentEditor)
        {
            // Keys are enumerated from the original document while the editor changes its own
            // copy, so removing during the loop is allowed.
            foreach (var key in document.Keys.Except(_masterDocument.Keys, new KeyNameEqualityComparer()))
            {
                documentEditor.RemoveKey(key);
                currentKeySet.Remove(key.Name);
            }
        }

        private void AddNewKeys(
            [NotNull] IDocument document,
            [NotNull] [ItemNotNull] ICollection<string> currentKeySet,
            [NotNull] IDocumentEditor documentEditor)
        {
            // An explicit enumerator is used so the inner loop can advance past a run of missing
            // keys without the outer loop seeing them again.
            using (var keyEnumerator = _masterDocument.Keys.GetEnumerator())
            {
                while(keyEnumerator.MoveNext())
                {
                    var masterKey = keyEnumerator.Current;
                    
                    if (currentKeySet.Contains(masterKey.Name))
                    {
                        continue;
                    }
                    
                    var newKeys = new List<Core.Key> {masterKey};
                    // After a run of missing master keys, the next key already present becomes the
                    // anchor. For example, master A,B,C,D against target A,D gives the run B,C
                    // with anchor D.
                    bool isHead = keyEnumerator.MoveNext();
                    for (;isHead && !currentKeySet.Contains(keyEnumerator.Current.Name); isHead = keyEnumerator.MoveNext())
                    {
                        newKeys.Add(keyEnumerator.Current);
                    }
                    
                    if (isHead)
                    {
                        // Each insert goes right before the anchor and pushes it down, so
                        // inserting in master order leaves the run in master order. For the
                        // example, B is inserted before D, then C before D, giving A,B,C,D.
                        // The anchor can be a key added by an earlier run. Such a key is in the
                        // name set but not in the original document, so this lookup throws.
                        var tailKey = document.GetKeyByName(keyEnumerator.Current.Name);
                        foreach(var newKey in newKeys)
                        {
                            documentEditor.InsertKey(tailKey, newKey.SetValue(_getValueStubFromKey(newKey.Name)));
                        }
                    }
                    else
                    {
                        // No present key follows the run, so it is appended at the end in master
                        // order.
                        foreach(var newKey in newKeys)
                        {
                            documentEditor.AddKey(newKey.SetValue(_getValueStubFromKey(newKey.Name)));
                        }
                    }

                    // Names are recorded after the run, so later runs can anchor on them.
                    newKeys.ForEach(newKey => currentKeySet.Add(newKey.Name));
                }
            }
        }

        private void UpdateKeysWithUnsatisfiedDependencies(
           [NotNull] IDocument document,
           [NotNull] [ItemNotNull] ICollection<string> currentKeySet,
           [NotNull] IDocumentEditor documentEditor)
        {
            // Intersect yields the master's key objects, so an update takes its name and comment
            // from the master.
            foreach (var masterKey in _masterDocument.Keys.Intersect(document.Keys, new KeyNameEqualityComparer()))
            {
                var keyDependencies = document.GetKeyDependencies(masterKey);
                // A key stays only if it uses no argument the master key lacks and every reference
                // resolves locally or in the common scope; otherwise its value is reset to the
                // stub.
                if (keyDependencies.Args.IsSubsetOf(_masterDocument.GetKeyDependencies(masterKey).Args))
                {
                    if (keyDependencies.Refs.All(keyName => (currentKeySet.Contains(keyName) || _commonKeySet.Contains(keyName))))
                    {
                        continue;
                    }
                }
                documentEditor.UpdateKey(masterKey.SetValue(_getValueStubFromKey(masterKey.Name)));
            }
        }

        [NotNull] private readonly IDocument _masterDocument;
        [NotNull] private readonly ISet<string> _commonKeySet;
        [NotNull] private readonly Func<string, string> _getValueStubFromKey;
    }
}
