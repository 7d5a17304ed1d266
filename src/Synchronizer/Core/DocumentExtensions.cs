/*
 * Gives IDocument a lookup by exact key name, which throws when no key matches, and a save that
 * writes the document's text to a file as UTF-8.
 */
using System.IO;
using System.Linq;
using System.Text;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Core
{
    public static class DocumentExtensions
    {
        public static Key GetKeyByName(this IDocument document, string keyName)
        {
            Guard.ArgumentIsNotNull(document);
            Guard.ArgumentIsNotNull(keyName);

            // Ordinal comparison; the first matching key wins.
            return document.Keys.First(k => k.Name == keyName);
        }

        public static void SaveTo(this IDocument document, string filePath)
        {
            Guard.ArgumentIsNotNull(document);
            Guard.ArgumentIsNotNullOrWhiteSpace(filePath, "filePath must not be null or white space");

            File.WriteAllText(filePath, document.ToString(), Encoding.UTF8);
        }
    }
}
