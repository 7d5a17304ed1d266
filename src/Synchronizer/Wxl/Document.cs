/*
 * Wraps a WiX localization (.wxl) XML document, parsed from text with whitespace kept or given as
 * an XDocument, and exposes its String elements as keys; edits go through a DocumentEditor working
 * on a copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Wxl
{
    public sealed class Document : IDocument
    {
        private readonly string _text;
        private readonly XDocument _xDocument;

        public Document(string text)
            : this(XDocument.Parse(text, LoadOptions.PreserveWhitespace))
        {
        }

        public Document(XDocument xDocument)
        {
            Guard.ArgumentIsNotNull(xDocument);
            // The text is serialized once here, so ToString keeps returning this form even if the
            // XDocument changes later.
            _text = xDocument.ToStringWithDeclaration();
            _xDocument = xDocument;
            var xElement = xDocument.Root;
            Guard.ArgumentIsNotNull(xElement);
            // Only direct children of the root in the WiX localization namespace count; each needs
            // an Id attribute, or reading its Value throws NullReferenceException, and the key's
            // value is the element's whole text.
            Keys = xElement
                .Elements()
                .Where(element => element.Name == XName.Get("String", "http://schemas.microsoft.com/wix/2006/localization"))
                .Select(stringElement => new Key(stringElement.Attribute(XName.Get("Id")).Value, stringElement.Value))
                .ToArray();
        }

        public IEnumerable<Key> Keys { get; private set; }

        public KeyDependencies GetKeyDependencies(Key key)
        {
            return KeyDependencies.None;
        }

        public IDocumentEditor CreateDocumentEditor()
        {
            // The copy keeps this document's tree unchanged by the editor's edits.
            return new DocumentEditor(new XDocument(_xDocument));
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
