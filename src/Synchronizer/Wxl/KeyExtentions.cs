/*
 * Builds a WiX localization String element from a key, with its name as the Id attribute and its
 * value in a CDATA section, matching the elements Document reads.
 */
using System.Xml.Linq;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Wxl
{
    public static class KeyExtentions
    {
        public static XElement ToXElement(this Key key)
        {
            var xElement = new XElement(XName.Get("String", "http://schemas.microsoft.com/wix/2006/localization"));
            xElement.Add(new XAttribute(XName.Get("Id"), key.Name));
            xElement.Add(new XCData(key.Value));
            return xElement;
        }
    }
}
