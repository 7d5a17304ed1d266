/*
 * Runs the example MSBuild project through dotnet over a temporary localization tree, then checks
 * the files its synchronize and validate targets leave behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NorveVia.Platform.Localization.Build.Tests
{
    public class ExampleProjectTests
    {
        [Fact]
        public void MSBuildRunsEveryTaskThroughTheRegistration()
        {
            using var tree = new TempTree();
            // Both cultures get the same baseline files, so the lines below decide every
            // difference the targets must resolve.
            foreach (var culture in new[] { "en-US", "de-DE" })
            {
                tree.Write($"{culture}/locs/common.lt", "app_name = 'Viewer'\n");
                tree.Write($"{culture}/locs/main.lt", "a = 'A'\n");
                tree.Write($"{culture}/Av/locs/main.lt", "a = 'A'\n");
                tree.Write($"{culture}/Setup.wxl", "<WixLocalization xmlns=\"http://schemas.microsoft.com/wix/2006/localization\">\n</WixLocalization>\n");
            }
            // en-US main gains key b, which de-DE lacks, so de-DE must receive b as untranslated.
            tree.Write("en-US/locs/main.lt", "a = 'A'\nb = 'B'\n");
            // The master and target trees differ by key c, for the product-specific
            // synchronization between SourceRootUri and TargetRootUri.
            tree.Write("master/en-US/Av/locs/main.lt", "a = 'A'\nc = 'C'\n");
            tree.Write("target/de-DE/Av/locs/main.lt", "a = 'A'\n");
            tree.Write("en-US/Setup.wxl", "<WixLocalization xmlns=\"http://schemas.microsoft.com/wix/2006/localization\">\n<String Id=\"S\">s</String>\n</WixLocalization>\n");

            // The project is found by climbing four folders from the test's output directory.
            var exampleProject = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../example/Localization.proj"));
            // All six targets run in one msbuild call. The properties point the tasks at this
            // tree, with en-US as source and reference culture and de-DE as target, and Av as the
            // only product.
            var startInfo = new ProcessStartInfo("dotnet")
            {
                ArgumentList =
                {
                    "msbuild", exampleProject, "-nologo", "-nodeReuse:false",
                    "-t:SyncLocalizationResources;SyncProductSpecificLocalization;SyncProductSpecificBaseLocalization;SyncWxlFiles;ValidateLocalizationResources;VerifyTranslationIsValid",
                    "-p:LocalizationTasksDirectory=" + AppContext.BaseDirectory, "-p:RootUri=" + tree.Root, "-p:SourceRootUri=" + tree.FullPath("master"),
                    "-p:TargetRootUri=" + tree.FullPath("target"), "-p:ReferenceCultureUri=" + tree.Root, "-p:SourceLocale=en-US", "-p:TargetLocaleList=de-DE",
                    "-p:ProductNameList=Av", "-p:Culture=de-DE", "-p:ReferenceCulture=en-US", "-p:OriginalCulturePath=" + tree.FullPath("en-US"),
                    "-p:TranslationCulturePath=" + tree.FullPath("de-DE")
                },
                RedirectStandardOutput = true
            };

            using var process = Process.Start(startInfo);
            // The output is read to its end before WaitForExit, so a full output pipe cannot stall
            // the child process.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // The build log is the assertion message, so a failing build shows its errors.
            Assert.True(process.ExitCode == 0, output);
            // The untranslated marker names the key as scope::key, here main::b.
            Assert.Equal("a = 'A'\nb = '*** NOT TRANSLATED (main::b) ***'\n", tree.Read("de-DE/locs/main.lt"));
            Assert.Equal(tree.Read("de-DE/locs/main.lt"), tree.Read("de-DE/Av/locs/main.lt"));
            Assert.Equal("a = 'A'\nc = '*** NOT TRANSLATED (main::c) ***'\n", tree.Read("target/de-DE/Av/locs/main.lt"));
            // The Setup.wxl string S, present only in en-US, must reach de-DE marked as not
            // translated.
            Assert.Contains("S NOT TRANSLATED", tree.Read("de-DE/Setup.wxl"));
        }
    }
}
