/*
 * Checks that synchronizing a target lt-document against a master keeps target values that still
 * fit, drops keys the master lacks, and fills missing or reset keys in master order.
 */
using System.Collections.Generic;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using Xunit;
using LtDocument = NorveVia.Platform.Localization.Build.Synchronizer.Lt.Document;

namespace NorveVia.Platform.Localization.Build.Tests
{
    public class DocumentSynchronizerTests
    {
        /// <summary>
        /// Every filled key becomes 'stub &lt;key&gt;', so each expected text shows which keys were
        /// filled; commonKeys lists the names a reference may use outside the master.
        /// </summary>
        private static string Synchronize(string master, string target, params string[] commonKeys)
        {
            var synchronizer = new DocumentSynchronizer(new LtDocument(master), new HashSet<string>(commonKeys), key => $"'stub {key}'");
            return synchronizer.Synchronize(new LtDocument(target)).ToString();
        }

        [Fact]
        public void MissingKeysAreInsertedBeforeTheirAnchorInMasterOrder()
        {
            // The target has a and d, plus x, which the master lacks. The expected text drops x,
            // keeps a and d with their lower-case values, fills b, c, e and f, and ends d's line
            // with the break the target lacked.
            const string master = "a = 'A'\nb = 'B'\nc = 'C'\nd = 'D'\ne = 'E'\nf = 'F'\n";

            Assert.Equal(
                "a = 'a'\nb = 'stub b'\nc = 'stub c'\nd = 'd'\ne = 'stub e'\nf = 'stub f'\n",
                Synchronize(master, "x = 'x'\na = 'a'\nd = 'd'"));
        }

        [Theory]
        [InlineData("'y' + $n + other", true)]
        [InlineData("{$n: 'one', 'many'}", true)]
        [InlineData("shared", true)]
        [InlineData("'y' + $m", false)]
        [InlineData("{$m: 'one', 'many'}", false)]
        [InlineData("nowhere", false)]
        public void AKeyIsResetWhenItsArgumentsOrReferencesNoLongerFit(string value, bool kept)
        {
            // Rows that use only $n, the master key other or the common key shared keep k as
            // written. $m, plain or in a plural form, and the unknown name nowhere reset k to its
            // stub.
            const string master = "other = 'O'\nk = 'x' + $n\n";
            var target = $"other = 'o'\nk = {value}\n";

            Assert.Equal(kept ? target : "other = 'o'\nk = 'stub k'\n", Synchronize(master, target, "shared"));
        }
    }
}
