/*
 * Serializes an XDocument to a string that keeps its XML declaration, which XDocument.ToString
 * leaves out, writing through Utf8StringWriter so the declaration names utf-8.
 */
using System.Text;
using System.Xml.Linq;
using NorveVia.UI.Core;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Wxl
{
    public static class XDocumentExtensions
    {
        public static string ToStringWithDeclaration(this XDocument xDocument)
        {
            Guard.ArgumentIsNotNull(xDocument);
            var stringBuilder = new StringBuilder();
            using (var utf8StringWriter = new Utf8StringWriter(stringBuilder))
            {
                xDocument.Save(utf8StringWriter);
            }
            return stringBuilder.ToString();
        }
    }
}
