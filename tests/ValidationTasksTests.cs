/*
 * Checks ValidateLocalizationResources, which compares a culture's .lt scope files with a
 * reference culture. The differences checked are key counts, missing keys, parameter sets and
 * files missing from the culture. A culture file that does not build fails the task and is named
 * by its full path. Other tests check how HashTranslationFile hashes a marker operand, and
 * VerifyTranslationIsValid, which fails when a translated scope lacks source keys. CreateTree puts
 * common, main and help scopes in both cultures and leaves German main to each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nemerle.Collections;
using NorveVia.Platform.Localization.Build.CommonStructs;
using NorveVia.Platform.Localization.Core.Model;
using Xunit;

namespace NorveVia.Platform.Localization.Build.Tests
{
    public class ValidationTasksTests
    {
        private static TempTree CreateTree(string germanMain)
        {
            var tree = new TempTree();
            tree.Write("en-US/locs/common.lt", "greeting = 'Hi ' + $user\n");
            tree.Write("en-US/locs/main.lt", "a = 'Open'\nb = 'Close'\nc = 'Found ' + $count + {$count: ' file', ' files'}\nd = greeting\n");
            tree.Write("en-US/locs/help.lt", "h = 'Help'\n");
            tree.Write("de-DE/locs/common.lt", "greeting = 'Hallo ' + $user\n");
            tree.Write("de-DE/locs/main.lt", germanMain);
            tree.Write("de-DE/locs/help.lt", "h = 'Hilfe'\n");
            return tree;
        }

        private static bool Validate(TempTree tree, BuildEngine buildEngine, string culture = "de-DE", string referenceCulture = "en-US")
        {
            var task = new ValidateLocalizationResources { BuildEngine = buildEngine, RootUri = tree.Root, Culture = culture, ReferenceCulture = referenceCulture };
            // The reference location is set only when a reference culture is given; with null,
            // both the reference culture and its location stay null.
            task.ReferenceCultureUri = referenceCulture == null ? null : tree.Root;
            return task.Execute();
        }

        [Fact]
        public void MatchingCulturesPass()
        {
            // German c puts the selector before $count, and d appends text to greeting, yet
            // validation passes. So operand order and extra text do not matter, only the set of
            // parameters does.
            using var tree = CreateTree("a = 'Öffnen'\nb = 'Schließen'\nc = {$count: ' Datei', ' Dateien'} + $count\nd = greeting + '!'\n");
            var buildEngine = new BuildEngine();

            Assert.True(Validate(tree, buildEngine));
            Assert.Empty(buildEngine.Errors);
        }

        [Fact]
        public void KeysAndParametersThatDifferAreErrorsButTheMarkerIsNot()
        {
            // Three errors are expected: main has fewer keys, d is missing, and c lacks $count
            // because a selector on $count alone does not supply it. b holding the marker is not
            // reported.
            using var tree = CreateTree("a = 'Öffnen'\nb = '*** NOT TRANSLATED (main::b) ***'\nc = {$count: ' Datei', ' Dateien'}\n");
            var buildEngine = new BuildEngine();

            Validate(tree, buildEngine);

            Assert.Equal(3, buildEngine.Errors.Count);
            Assert.Contains(buildEngine.Errors, error => error.Contains("fewer localization keys") && error.Contains("main.lt"));
            Assert.Contains(buildEngine.Errors, error => error.Contains("key: 'c' in file main.lt. List of missing parameters: $count."));
            Assert.Contains(buildEngine.Errors, error => error.Contains("does not contain a localization key 'd' in file main.lt"));
        }

        [Fact]
        public void AMissingFileIsNamedAndTheOthersAreStillCompared()
        {
            // c = $count alone passes. d = 'Hallo' lacks $user, which English d gets through its
            // reference to greeting.
            using var tree = CreateTree("a = 'Öffnen'\nb = 'Schließen'\nc = $count\nd = 'Hallo'\n");
            tree.Write("en-US/locs/about.lt", "v = 'Version'\n");
            // about.lt exists only in the reference culture and about_de.lt only in the German
            // one.
            tree.Write("de-DE/locs/about_de.lt", "w = 'Info'\n");
            var buildEngine = new BuildEngine();

            Validate(tree, buildEngine);

            Assert.Contains("List of missing files: about.lt", buildEngine.Messages);
            // The missing file is only a message, and about_de.lt produces nothing. The single
            // remaining error is d's missing parameter.
            Assert.Equal(new[] { "test.proj: Culture 'de-DE' contains a different set of parameters than reference culture 'en-US'. Error translation key: 'd' in file main.lt. List of missing parameters: $user." }, buildEngine.Errors);
        }

        [Theory]
        [InlineData("a = 'Öffnen' +\n", "Syntax error in line 1")]
        [InlineData("a = nowhere\n", "references 'nowhere', which is no key")]
        [InlineData("a = 'x'\na = 'y'\n", "'a' is defined more than once")]
        public void AFileThatDoesNotBuildFailsTheTaskNamingIt(string germanMain, string message)
        {
            using var tree = CreateTree(germanMain);
            var buildEngine = new BuildEngine();

            Assert.False(Validate(tree, buildEngine));
            Assert.Contains(buildEngine.Errors, error => error.StartsWith(tree.FullPath("de-DE/locs/main.lt")) && error.Contains(message));
        }

        [Fact]
        public void WithoutAReferenceOnlyTheCultureItselfIsParsed()
        {
            // The German main file is broken, but with en-US as the culture and no reference, only
            // en-US is parsed, so the task passes.
            using var tree = CreateTree("a = \n");
            var buildEngine = new BuildEngine();

            Assert.True(Validate(tree, buildEngine, "en-US", null));
            Assert.Empty(buildEngine.Errors);
        }

        [Fact]
        public void OnlyALoneMarkerOperandStandsForAllParameters()
        {
            var file = new TranslationFile("main.lt", new Dictionary<string, Nemerle.Core.list<Operand>>
            {
                ["marker"] = NList.FromArray(new Operand[] { new Operand.Text("*** NOT TRANSLATED (main::marker) ***") }),
                ["both"] = NList.FromArray(new Operand[] { new Operand.Text("NOT TRANSLATED "), new Operand.Param("n") }),
                ["plain"] = NList.FromArray(new Operand[] { new Operand.Text("plain") })
            });

            var hashes = HashTranslationFile.FromTranslationFile(file).ParameterHashesDictionary;

            // Only a key whose single operand is the marker text hashes to "NOT TRANSLATED". Text
            // containing those words next to a parameter hashes to just its parameter, and plain
            // text hashes to nothing.
            Assert.Equal(new[] { "NOT TRANSLATED" }, hashes["marker"]);
            Assert.Equal(new[] { "$n" }, hashes["both"]);
            Assert.Empty(hashes["plain"]);
        }

        [Fact]
        public void VerifyTranslationIsValidFailsForMissingKeys()
        {
            // An extra key in the translation does not fail this check.
            using var tree = CreateTree("a = 'Öffnen'\nb = 'Schließen'\nc = $count\nd = 'Hallo'\nextra = 'E'\n");
            var task = new VerifyTranslationIsValid { BuildEngine = new BuildEngine(), OriginalCulturePath = tree.FullPath("en-US"), TranslationCulturePath = tree.FullPath("de-DE") };
            Assert.True(task.Execute());

            var buildEngine = new BuildEngine();
            // The same task runs again with a fresh engine after b and d are removed. The single
            // error lists them in source order and takes the culture name from the de-DE folder.
            tree.Write("de-DE/locs/main.lt", "a = 'Öffnen'\nc = $count\n");
            task.BuildEngine = buildEngine;

            Assert.False(task.Execute());
            Assert.Equal(new[] { "test.proj: Scope main is not fully translated. The following keys are missing: b, d. Culture name is de-DE." }, buildEngine.Errors);
        }

        [Fact]
        public void VerifyTranslationIsValidRejectsAFolderThatIsNoCulture()
        {
            using var tree = CreateTree("a = 'Öffnen'\n");
            // The xx-YY folder is never written. The task is expected to throw rather than log an
            // error and return false.
            var task = new VerifyTranslationIsValid { BuildEngine = new BuildEngine(), OriginalCulturePath = tree.FullPath("xx-YY"), TranslationCulturePath = tree.FullPath("de-DE") };

            Assert.Throws<ArgumentOutOfRangeException>(() => task.Execute());
        }
    }
}
