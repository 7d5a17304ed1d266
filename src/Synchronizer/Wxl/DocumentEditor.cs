/*
 * Edits a WiX localization XDocument in place: the constructor indexes the root's String elements
 * by Id once, the add, insert, update and remove methods change the tree and count each edit, and
 * SaveChanges wraps the current tree in a new Document. Because lookups use that one index, only
 * keys present at construction can serve as a position or be updated or removed; other names throw
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Wxl
{
    public sealed class DocumentEditor : IDocumentEditor
    {
        private readonly XDocument _xDocument;
        private readonly XElement _root;
        private readonly IDictionary<string, XElement> _xElementDictionary;
        private int _editCount;

        public DocumentEditor(XDocument xDocument)
        {
            Guard.ArgumentIsNotNull(xDocument);
            _xDocument = xDocument;
            var xElement = xDocument.Root;
            _root = xElement;
            Guard.ArgumentIsNotNull(_root);
            // Two String elements with the same Id make ToDictionary throw ArgumentException.
            _xElementDictionary = _root.Elements()
                                      .Where(
                                          element =>
                                          element.Name == XName.Get("String", "http://schemas.microsoft.com/wix/2006/localization"))
                                      .ToDictionary(stringElement => stringElement.Attribute(XName.Get("Id")).Value,
                                          stringElement => stringElement);
        }

        public int EditCount
        {
            get { return _editCount; }
        }

        public void AddKey(Key key)
        {
            _root.Add(key.ToXElement());
            // A newline and two spaces after each appended element keep one String per line at the
            // end of the root.
            _root.Add(Environment.NewLine + "  ");
            _editCount++;
        }

        public void InsertKey(Key position, Key key)
        {
            var xElement = GetXElement(position);
            xElement.AddBeforeSelf(key.ToXElement());
            // Both nodes go before the position, so the new element is followed by the line break
            // and then the position element.
            xElement.AddBeforeSelf(Environment.NewLine + "  ");
            _editCount++;
        }

        public void UpdateKey(Key key)
        {
            // All child nodes are replaced by one CDATA section holding the new value.
            GetXElement(key).ReplaceNodes(new XCData(key.Value));
            _editCount++;
        }

        public void RemoveKey(Key key)
        {
            // Only the element goes; whitespace around it stays in the tree.
            GetXElement(key).Remove();
            _editCount++;
        }

        public IDocument SaveChanges()
        {
            return new Document(_xDocument);
        }

        private XElement GetXElement(Key key)
        {
            return _xElementDictionary[key.Name];
        }
    }
}
