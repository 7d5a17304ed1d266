/*
 * Checks that syncing a target locale's scope files against the source locale rewrites each target
 * file to follow the source keys, and that scopes missing from the source are handled quietly.
 * Each test builds its own temporary tree with an en-US source and a de-DE target. The expected
 * German output shows the rules: the leading comment line stays, keys come in source order, and a
 * key the target lacks gets a NOT TRANSLATED marker naming its scope and key. A key the source
 * lacks is dropped.
 */
using System.IO;
using NorveVia.Platform.Localization.Build.Git;
using Xunit;

namespace NorveVia.Platform.Localization.Build.Tests
{
    public class SyncLocalizationResourcesTaskTests
    {
        private static TempTree CreateTree()
        {
            var tree = new TempTree();
            tree.Write("en-US/locs/common.lt", "app_name = 'Viewer'\n");
            tree.Write("en-US/locs/main.lt", "a = 'Open'\nb = 'Close'\nc = 'Found ' + $count + {$count: ' file', ' files'}\nd = app_name + ' help'\n");
            tree.Write("de-DE/locs/common.lt", "app_name = 'Betrachter'\n");
            // The German main scope has a comment, lacks b and c, and has z, which the source does
            // not know, so it exercises keeping, filling and dropping in one file.
            tree.Write("de-DE/locs/main.lt", "; German\na = 'Öffnen'\nd = app_name + ' Hilfe'\nz = 'Weg'\n");
            return tree;
        }

        private static SyncLocalizationResourcesTask CreateTask(TempTree tree, BuildEngine buildEngine)
        {
            return new SyncLocalizationResourcesTask { BuildEngine = buildEngine, RootUri = tree.Root, SourceLocale = "en-US", TargetLocaleList = "de-DE" };
        }

        [Fact]
        public void TargetScopesGetTheSourceKeysInOrder()
        {
            using var tree = CreateTree();
            const string expected = "; German\n" +
                                    "a = 'Öffnen'\n" +
                                    "b = '*** NOT TRANSLATED (main::b) ***'\n" +
                                    "c = '*** NOT TRANSLATED (main::c) ***'\n" +
                                    "d = app_name + ' Hilfe'\n";

            Assert.True(CreateTask(tree, new BuildEngine()).Execute());
            Assert.Equal(expected, tree.Read("de-DE/locs/main.lt"));
            Assert.Equal("app_name = 'Betrachter'\n", tree.Read("de-DE/locs/common.lt"));

            // A second run over the first run's output must give the same text, so syncing is
            // idempotent.
            Assert.True(CreateTask(tree, new BuildEngine()).Execute());
            Assert.Equal(expected, tree.Read("de-DE/locs/main.lt"));
        }

        [Fact]
        public void ScopesThatTheSourceLacksAreSkippedAndAListedOneIsWarnedOf()
        {
            using var tree = CreateTree();
            // With the source common scope deleted, the task must still succeed.
            File.Delete(tree.FullPath("en-US/locs/common.lt"));
            var buildEngine = new BuildEngine();
            var task = CreateTask(tree, buildEngine);
            task.ScopeListOption = "Main,nosuch";

            Assert.True(task.Execute());
            Assert.Contains("b = '*** NOT TRANSLATED (main::b) ***'", tree.Read("de-DE/locs/main.lt"));
            // Only 'nosuch' is warned about. The deleted common scope is not listed, and 'Main' is
            // found in the source despite its capital letter.
            Assert.Equal(new[] { "Original scope 'nosuch' does not exist in en-US/locs" }, buildEngine.Warnings);
        }
    }
}
