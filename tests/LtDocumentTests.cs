/*
 * Checks the lt parser and document on one text that uses every line and operand form, and checks
 * the position where each kind of syntax error is reported.
 */
using System.IO;
using System.Linq;
using NorveVia.Platform.Localization.Build.Core;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using Xunit;
using LtDocument = NorveVia.Platform.Localization.Build.Synchronizer.Lt.Document;

namespace NorveVia.Platform.Localization.Build.Tests
{
    public class LtDocumentTests
    {
        [Fact]
        public void ItemsGiveTheTextBackAndKeysHoldTheirOperands()
        {
            // The text has a comment line, a blank line, escaped quotes with a ';' inside a
            // literal, a trailing comment, a plural form and a reference.
            const string text = "; a comment line\n" +
                                "\n" +
                                "app_name = 'Report \\'Viewer\\'; 2'\n" +
                                "greeting = 'Hello, ' + $user + '!' ; after a key\n" +
                                "files = $count + {$count: ' file', ' files'}\n" +
                                "title = app_name + ' setup'\n";

            var parser = new Parser();
            var result = parser.TryParse(text);

            // On success, both the parse result and the furthest position equal the text's length.
            Assert.Equal(text.Length, result.Field0);
            Assert.Equal(text.Length, parser.GetMaxRollbackPosAndNames().Field0);
            Assert.Equal(text, string.Join(string.Empty, result.Field1));

            var document = new LtDocument(text);
            Assert.Equal(new[] { "app_name", "greeting", "files", "title" }, document.Keys.Select(key => key.Name));
            Assert.Equal("$count + {$count: ' file', ' files'}", document.GetKeyByName("files").Value);
            var dependencies = document.GetKeyDependencies(document.GetKeyByName("greeting"));
            // Args come from parameters and Refs from references. For files, $count appears both
            // plainly and in the plural form, yet is expected once.
            Assert.Equal(new[] { "user" }, dependencies.Args);
            Assert.Equal(new[] { "count" }, document.GetKeyDependencies(document.GetKeyByName("files")).Args);
            Assert.Equal(new[] { "app_name" }, document.GetKeyDependencies(document.GetKeyByName("title")).Refs);
        }

        /// <summary>
        /// In each row the parser stops where the text first breaks the grammar. In the second row
        /// the break is at the text's end, so it is reported at its line's start (8). The digit in
        /// the last row makes its line a non-key line that fails at 0.
        /// </summary>
        [Theory]
        [InlineData("a = 'x' +\nb = 'y'\n", 9)]
        [InlineData("a = 'x'\nb = 'y' +", 8)]
        [InlineData("a 'x'\n", 2)]
        [InlineData("a = 'open\n", 9)]
        [InlineData("a = {$n 'x'}\n", 8)]
        [InlineData("a = 'x' 'y'\n", 8)]
        [InlineData("1a = 'x'\n", 0)]
        public void ASyntaxErrorIsReportedAtThePositionReached(string text, int position)
        {
            var parser = new Parser();

            Assert.Equal(-1, parser.TryParse(text).Field0);
            Assert.Equal(position, parser.GetMaxRollbackPosAndNames().Field0);
            // LtDocument is expected to turn the same failure into an InvalidDataException that
            // names the position.
            var exception = Assert.Throws<InvalidDataException>(() => new LtDocument(text));
            Assert.StartsWith($"Parse error at {position}: ", exception.Message);
        }
    }
}
