using System;
using System.Collections.Generic;
using System.IO;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Lt
{
    /// <summary>
    /// Represents an object that synchronizes all keys between *.lt files on disk. It allows deleting outdated keys, adding new keys and updating keys with unsatisfied dependencies.
    /// </summary>
    public sealed class FileSynchronizer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileSynchronizer"/> class.
        /// </summary>
        /// <param name="filePath">The source file path.</param>
        /// <param name="commonKeySet">The common key set.</param>
        public FileSynchronizer([NotNull] string filePath, [NotNull] ISet<string> commonKeySet)
        {
            // The master file is read and parsed once here and reused for every Synchronize call.
            _documentSynchronizer = new Core.DocumentSynchronizer(new Document(File.ReadAllText(filePath)), commonKeySet);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSynchronizer"/> class.
        /// </summary>
        /// <param name="filePath">The source file path.</param>
        /// <param name="commonKeySet">The common key set.</param>
        /// <param name="getValueStubFromKey">A method in response to a request for the value of key. It is used when a new key is added to document.</param>
        public FileSynchronizer([NotNull] string filePath, [NotNull] ISet<string> commonKeySet, [NotNull] Func<string, string> getValueStubFromKey)
        {
            _documentSynchronizer = new Core.DocumentSynchronizer(new Document(File.ReadAllText(filePath)), commonKeySet, getValueStubFromKey);
        }
        /// <summary>
        /// Synchronizes all keys between *.lt files on disk. It allows deleting outdated keys, adding new keys and updating keys with unsatisfied dependencies.
        /// </summary>
        /// <param name="filePath">The destination file path. If file dosn't exist then it will be created new one.</param>
        public void Synchronize(string filePath)
        {
            // A missing destination file is treated as empty, so every master key is added to it.
            var document = new Document(File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty);            
            var editedDocument = _documentSynchronizer.Synchronize(document, DocumentSynchronizerOptions.DetectAllChanges);
            // The synchronizer returns the same instance when nothing was edited, so an unchanged
            // file is not rewritten.
            if (ReferenceEquals(editedDocument, document))
            {
                return;
            }
            // The file is written as UTF-8, whether it existed before or not.
            editedDocument.SaveTo(filePath);
        }

        [NotNull] private readonly Core.DocumentSynchronizer _documentSynchronizer;
    }
}
