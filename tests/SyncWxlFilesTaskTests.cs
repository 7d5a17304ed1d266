/*
 * Checks syncing of WiX localization (.wxl) files between a source and target locales, plus the
 * single-key update of the wxl document editor. Wxl builds a file from id/value pairs. Strings
 * flattens a file to "Id=value" entries so expected contents compare in order.
 */
using System.Linq;
using System.Xml.Linq;
using NorveVia.Platform.Localization.Build.Git;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using NorveVia.Platform.Localization.Build.Synchronizer.Wxl;
using Xunit;

namespace NorveVia.Platform.Localization.Build.Tests
{
    public class SyncWxlFilesTaskTests
    {
        private static string Wxl(params string[] idsAndValues)
        {
            // Pairs are read two at a time, so ("A","Alpha","B","Beta") gives two String elements;
            // an odd trailing argument is ignored.
            var strings = string.Concat(Enumerable.Range(0, idsAndValues.Length / 2)
                .Select(index => $"  <String Id=\"{idsAndValues[2 * index]}\">{idsAndValues[2 * index + 1]}</String>\n"));
            // Every generated file declares Culture="en-US", target files included.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                   "<WixLocalization Culture=\"en-US\" xmlns=\"http://schemas.microsoft.com/wix/2006/localization\">\n" +
                   strings + "</WixLocalization>\n";
        }

        private static string[] Strings(string wxl)
        {
            // Reads every child of the root. An element without an Id attribute would throw here.
            return XDocument.Parse(wxl).Root.Elements().Select(element => element.Attribute("Id").Value + "=" + element.Value).ToArray();
        }

        [Fact]
        public void TargetFilesGetTheSourceIdsAndSizesPositionsKeepsItsOwn()
        {
            using var tree = new TempTree();
            tree.Write("en-US/Setup.wxl", Wxl("A", "Alpha", "B", "Beta", "C", "Gamma"));
            tree.Write("de-DE/Setup.wxl", Wxl("B", "Beta (de)", "X", "Extra"));
            tree.Write("en-US/ui/SizesPositions.wxl", Wxl("Width", "10"));
            tree.Write("de-DE/ui/SizesPositions.wxl", Wxl("Height", "20"));
            tree.Write("fr-FR/Other.wxl", Wxl("Y", "Autre"));

            var task = new SyncWxlFilesTask { BuildEngine = new BuildEngine(), RootUri = tree.Root, SourceLocale = "en-US", TargetLocaleList = "de-DE,fr-FR" };

            Assert.True(task.Execute());
            // The target takes the source ids in source order: B keeps its German value, A and C
            // become "<Id> NOT TRANSLATED", and X, unknown to the source, is dropped.
            Assert.Equal(new[] { "A=A NOT TRANSLATED", "B=Beta (de)", "C=C NOT TRANSLATED" }, Strings(tree.Read("de-DE/Setup.wxl")));
            // The target's ui/SizesPositions.wxl keeps its own Height entry and does not take the
            // source's Width.
            Assert.Equal(new[] { "Height=20" }, Strings(tree.Read("de-DE/ui/SizesPositions.wxl")));
            // fr-FR had no Setup.wxl, and the sync does not create one there.
            Assert.False(tree.Exists("fr-FR/Setup.wxl"));
        }

        [Fact]
        public void AnUpdatedKeyGetsTheNewValue()
        {
            var editor = new Document(Wxl("A", "Alpha", "B", "Beta")).CreateDocumentEditor();

            editor.UpdateKey(new Key("A", "A NOT TRANSLATED"));

            // The updated value replaces A in place, and B stays after it unchanged.
            Assert.Equal(new[] { "A=A NOT TRANSLATED", "B=Beta" }, Strings(editor.SaveChanges().ToString()));
        }
    }
}
