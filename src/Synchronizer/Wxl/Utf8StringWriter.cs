/*
 * A StringWriter that reports UTF-8 as its encoding, so XML saved through it declares utf-8 rather
 * than utf-16.
 */
using System.IO;
using System.Text;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Wxl
{
    public sealed class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter(StringBuilder stringBuilder)
            : base(stringBuilder)
        {
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
