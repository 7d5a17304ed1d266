/*
 * Checks two tasks that sync product folders laid out as <locale>/<product>/locs.
 * SyncProductSpecificLocalizationTask aligns each product scope with the same locale's central
 * locs folder. The product's own values are kept, keys it lacks are copied with their central
 * values rather than markers, and keys the central scope lacks, such as z, are dropped. A product
 * scope with no central file is deleted unless SyncExistingFilesOnly is set.
 * SyncProductSpecificBaseLocalizationTask instead aligns a target locale's product folder with a
 * master locale held under a different root.
 */
using NorveVia.Platform.Localization.Build.Git;
using Xunit;

namespace NorveVia.Platform.Localization.Build.Tests
{
    public class SyncProductSpecificTasksTests
    {
        private static TempTree CreateProductTree()
        {
            var tree = new TempTree();
            tree.Write("de-DE/locs/common.lt", "app_name = 'Betrachter'\n");
            tree.Write("de-DE/locs/main.lt", "a = 'A'\nb = 'B'\nc = 'C'\n");
            tree.Write("de-DE/Av/locs/main.lt", "a = 'A (Av)'\nz = 'Z'\n");
            // gone.lt has no central de-DE/locs counterpart; the tests use it to show that the
            // file is deleted by default and kept when only existing files are synced.
            tree.Write("de-DE/Av/locs/gone.lt", "g = 'G'\n");
            return tree;
        }

        private static SyncProductSpecificLocalizationTask CreateTask(TempTree tree, string localeList, string productList)
        {
            return new SyncProductSpecificLocalizationTask { BuildEngine = new BuildEngine(), RootUri = tree.Root, TargetLocaleList = localeList, ProductNameList = productList };
        }

        [Fact]
        public void AProductScopeIsSyncedWithTheCentralOneOrDeleted()
        {
            using var tree = CreateProductTree();

            Assert.True(CreateTask(tree, "de-DE", "Av").Execute());
            // Traced: a keeps 'A (Av)', b and c come from central main.lt, and z is gone because
            // central main.lt has no z.
            Assert.Equal("a = 'A (Av)'\nb = 'B'\nc = 'C'\n", tree.Read("de-DE/Av/locs/main.lt"));
            Assert.False(tree.Exists("de-DE/Av/locs/gone.lt"));
        }

        [Fact]
        public void SyncingExistingFilesOnlyKeepsAScopeWithoutCentralFile()
        {
            using var tree = CreateProductTree();
            var task = CreateTask(tree, "de-DE", "Av");
            task.SyncExistingFilesOnly = true;

            Assert.True(task.Execute());
            Assert.True(tree.Exists("de-DE/Av/locs/gone.lt"));
        }

        [Fact]
        public void SpacesAndATrailingSeparatorInTheListsAreSkipped()
        {
            using var tree = CreateProductTree();

            // A leading space in the locale list and a trailing separator with a space in the
            // product list must not produce empty or unknown entries. The expected result matches
            // the plain "de-DE"/"Av" run.
            Assert.True(CreateTask(tree, " de-DE;", "Av, ").Execute());
            Assert.Equal("a = 'A (Av)'\nb = 'B'\nc = 'C'\n", tree.Read("de-DE/Av/locs/main.lt"));
        }

        [Fact]
        public void ACustomTailsCentralScopeComesBeforeThePlainCulturesOne()
        {
            using var tree = CreateProductTree();
            // The de-DE-oem central scope has an extra key, oem. Its presence in the result shows
            // the de-DE-oem locs folder was used as the central scope rather than de-DE's.
            tree.Write("de-DE-oem/locs/main.lt", "a = 'A'\nb = 'B'\nc = 'C'\noem = 'OEM'\n");
            tree.Write("de-DE-oem/Av/locs/main.lt", "a = 'A (Av)'\n");

            Assert.True(CreateTask(tree, "de-DE-oem", "Av").Execute());
            Assert.Equal("a = 'A (Av)'\nb = 'B'\nc = 'C'\noem = 'OEM'\n", tree.Read("de-DE-oem/Av/locs/main.lt"));
        }

        [Fact]
        public void ProductScopesOfATargetLocaleFollowTheMasterLocaleBothWays()
        {
            using var master = new TempTree();
            using var target = new TempTree();
            // In the master locale, b carries the parameter $n, and extra.lt exists only in the
            // master.
            master.Write("en-US/Av/locs/main.lt", "a = 'A'\nb = 'B' + $n\nc = 'C'\n");
            master.Write("en-US/Av/locs/extra.lt", "x = 'X'\n");
            target.Write("de-DE/Av/locs/main.lt", "a = 'A (de)'\nc = 'C (de)'\n");
            target.Write("de-DE/Av/locs/old.lt", "o = 'O'\n");
            var task = new SyncProductSpecificBaseLocalizationTask
            {
                BuildEngine = new BuildEngine(), SourceRootUri = master.Root, TargetRootUri = target.Root, SourceLocale = "en-US", TargetLocaleList = "de-DE", ProductNameList = "Av"
            };

            Assert.True(task.Execute());
            // The target gets markers, not master values, for the keys it lacks. Its own
            // translations of a and c stay.
            Assert.Equal("a = 'A (de)'\nb = '*** NOT TRANSLATED (main::b) ***'\nc = 'C (de)'\n", target.Read("de-DE/Av/locs/main.lt"));
            Assert.Equal("x = '*** NOT TRANSLATED (extra::x) ***'\n", target.Read("de-DE/Av/locs/extra.lt"));
            // old.lt exists only in the target, so it is removed. extra.lt exists only in the
            // master, so it is created with every key marked.
            Assert.False(target.Exists("de-DE/Av/locs/old.lt"));
        }
    }
}
