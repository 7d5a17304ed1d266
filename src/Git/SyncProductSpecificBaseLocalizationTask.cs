/*
 * Brings each target locale's product-specific .lt scope files in line with the base locale, for
 * every pairing of a target locale with a product. Each pairing runs two passes. The first walks
 * the scopes the target already has and either deletes them or re-synchronizes them against the
 * source. The second walks the source's scopes and creates any the target lacks.
 * Helpers.PlaceCommonScopeFirst orders scope names, and once the common scope is handled its key
 * set goes to later scopes, so their references to common keys count as satisfied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using NorveVia.Platform.Localization.Build.Synchronizer.Lt;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Localization.Engine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace NorveVia.Platform.Localization.Build.Git
{
    /// <summary>
    /// ms-build task that synchronizes the product-specific localization of *.lt files with product-specific base localization.
    /// </summary>
    public sealed class SyncProductSpecificBaseLocalizationTask : Task
    {
        /// <summary>
        /// The root path to the culture directory of master locale.
        /// </summary>
        [Required]
        public string SourceRootUri { get; set; }

        /// <summary>
        /// The root path to the culture directory of target locale.
        /// </summary>
        [Required]
        public string TargetRootUri { get; set; }

        /// <summary>
        /// The target locale name list.
        /// Locale names must be separated by comma or semicolon.
        /// </summary>
        [Required]
        public string TargetLocaleList { get; set; }

        /// <summary>
        /// The base locale name.
        /// </summary>
        [Required]
        public string SourceLocale { get; set; }

        /// <summary>
        /// The product name list.
        /// Product names must be separated by comma or semicolon. Example: "Av,Tsc,Klnagent,Wks,Wat".
        /// </summary>
        [Required]
        public string ProductNameList { get; set; }

        /// <summary>
        /// Executes current <see cref="Task"/>.
        /// </summary>
        /// <returns>true if the task successfully executed; otherwise, false.</returns>
        public override bool Execute()
        {
            return Run();
        }

        private bool Run()
        {
            // TaskTraceListener is given this task's Log, and the AddTraceListener wrapper is
            // disposed when the block ends, even if a pairing throws.
            using (new AddTraceListener(new TaskTraceListener(Log)))
            {
                // The nested loops call Run once per locale and product pair, all products of one
                // locale before the next locale.
                foreach (var localeName in Helpers.SplitNameList(TargetLocaleList))
                {
                    foreach (var productName in Helpers.SplitNameList(ProductNameList))
                    {
                        Run(localeName, productName);
                    }
                }
            }
            // Success depends only on whether an error was logged; exceptions from a pairing are
            // not caught here and end the loop before the remaining pairings run.
            return !Log.HasLoggedErrors;
        }

        private void Run(string localeName, string productName)
        {
            // A name that is empty or white space throws here and stops the whole task.
            Guard.ArgumentIsNotNullOrWhiteSpace(localeName, "localeName must not be null or white space");
            Guard.ArgumentIsNotNullOrWhiteSpace(productName, "productName must not be null or white space");

            var commonKeySet = new HashSet<string>();
            // The source culture and manager are rebuilt for every pairing because the manager
            // also depends on the product name.
            var sourceCultureWithCustomTail = CultureWithCustomTailParser.Parse(SourceLocale);
            var sourceLocalizationManager = LocalizationPropertiesManager.CreateLocalizationManager(SourceRootUri, sourceCultureWithCustomTail.CultureName, sourceCultureWithCustomTail.CustomTail, productName);
            var targetCultureWithCustomTail = CultureWithCustomTailParser.Parse(localeName);
            var targetLocalizationManager = LocalizationPropertiesManager.CreateLocalizationManager(TargetRootUri, targetCultureWithCustomTail.CultureName, targetCultureWithCustomTail.CustomTail, productName);

            // Type3 -> Type1 synchronization
            using (new SetCurrentDirectory(TargetRootUri))
            {
                // Scopes come from files inside the target's product locs directory, so this pass
                // only visits scope files the target already has.
                foreach (var scope in GetScopeList(targetCultureWithCustomTail, productName))
                {
                    // An empty string here means the file does not exist, which is what the branch
                    // below tests.
                    var sourceScopeFilePath = GetScopeFilePath(sourceLocalizationManager, scope);
                    var targetScopeFilePath = GetScopeFilePath(targetLocalizationManager, scope);

                    if (string.IsNullOrEmpty(sourceScopeFilePath))
                    {
                        // A target scope with no source counterpart is removed.
                        File.Delete(targetScopeFilePath);
                    }
                    else
                    {
                        // Source keys missing from the target get a NOT TRANSLATED stub, and
                        // target keys absent from the source are dropped. Keys whose arguments are
                        // not among the source's, or whose references are unknown, also get the
                        // stub. The file is rewritten only when something changed.
                        SyncLocalization(CreateSyncerDictionary(scope, sourceScopeFilePath, commonKeySet), targetScopeFilePath);

                        if (string.Equals(scope, "common", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The common scope is handled first with an empty common set. After
                            // it, its resulting keys are read from the target and become the
                            // common set for the later scopes of this pass.
                            commonKeySet = BuildCommonKeySet(targetLocalizationManager, scope);
                        }
                    }
                }
            }

            // This empties the set object last built from the target, so the second pass starts
            // with no common keys until it reaches its own common scope.
            commonKeySet.Clear();
            // Type1 -> Type3 synchronization
            using (new SetCurrentDirectory(SourceRootUri))
            {
                // This pass acts only where the target scope file is missing, so scopes the first
                // pass synchronized are not synchronized again.
                foreach (var scope in GetScopeList(sourceCultureWithCustomTail, productName))
                {
                    var sourceScopeFilePath = GetScopeFilePath(sourceLocalizationManager, scope);
                    var targetScopeFilePath = GetScopeFilePath(targetLocalizationManager, scope);

                    if (string.IsNullOrEmpty(targetScopeFilePath))
                    {
                        // GetPathToSpecificProductLocalization checks a path built on an empty
                        // root, so it is evaluated with the target root as current directory.
                        using (new SetCurrentDirectory(TargetRootUri))
                        {
                            var pathToSpecificProductLocalization = GetPathToSpecificProductLocalization(targetCultureWithCustomTail, productName);
                            // If the target has no product directory for this culture, the scope
                            // is not created.
                            if (!string.IsNullOrEmpty(pathToSpecificProductLocalization))
                            {
                                // For scope Dialogs and locs path P the new file is
                                // TargetRootUri/P/Dialogs.lt, placed directly in locs even if the
                                // source file sits in a subdirectory.
                                targetScopeFilePath = Path.Combine(TargetRootUri, pathToSpecificProductLocalization, scope + ".lt");
                                // Close releases the handle of the new empty file before the
                                // synchronizer reads it and writes every source key into it as a
                                // stub.
                                File.Create(targetScopeFilePath).Close();
                                SyncLocalization(CreateSyncerDictionary(scope, sourceScopeFilePath, commonKeySet), targetScopeFilePath);
                            }
                        }
                    }

                    if (string.Equals(scope, "common", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // In this pass the common set is read from the source manager, whether or
                        // not a target file was just created.
                        commonKeySet = BuildCommonKeySet(sourceLocalizationManager, scope);
                    }
                }
            }
        }

        private static string GetScopeFilePath(LocalizationManager localizationManager, string scope)
        {
            var result = localizationManager.GetScopeFilePathWithoutFallback(scope);
            // File.Exists on a relative result depends on the current directory the caller has
            // set.
            return File.Exists(result) ? result : string.Empty;
        }

        private static HashSet<string> BuildCommonKeySet(LocalizationManager localizationManager, string scope)
        {
            // The set holds the key names of the manager's common scope dictionary.
            return new HashSet<string>(localizationManager.GetScopeDictionary("common").Keys);
        }

        private static void SyncLocalization(IDictionary<string, FileSynchronizer> syncerDictionary, string targetFilePath)
        {
            // The keys iterated here are those of CreateSyncerDictionary, which holds a single
            // source file path.
            foreach (var scope in Helpers.PlaceCommonScopeFirst(syncerDictionary.Keys))
            {
                try
                {
                    syncerDictionary[scope].Synchronize(targetFilePath);
                }
                catch (Exception exception)
                {
                    // Any failure is rethrown with the target path as the message and the original
                    // as inner exception, so the log shows which file failed.
                    throw new ArgumentOutOfRangeException(targetFilePath, exception);
                }
            }
        }

        private IDictionary<string, FileSynchronizer> CreateSyncerDictionary(string scope, string sourceScopeFilePath, HashSet<string> commonKeySet)
        {
            // The single entry is keyed by source path, compared case-insensitively, and its
            // FileSynchronizer reads and parses the source file as it is built. A missing key
            // Title in scope common gets the value '*** NOT TRANSLATED (common::Title) ***',
            // quotes included.
            return new Dictionary<string, FileSynchronizer>(StringComparer.InvariantCultureIgnoreCase)
            {
                { 
                    sourceScopeFilePath, 
                    new FileSynchronizer(sourceScopeFilePath, commonKeySet, absentKey => $"'*** NOT TRANSLATED ({scope}::{absentKey}) ***'"
                    )
                }
            };
        }

        private static string GetPathToSpecificProductLocalization(CultureWithCustomTail cultureWithCustomTail, string productName)
        {
            // The structure is built on an empty root, so a relative result is checked against the
            // current directory.
            var rootDirectoryPathWithoutFallback = new DirectoryStructure(string.Empty, cultureWithCustomTail.CultureName, cultureWithCustomTail.CustomTail, productName).RootDirectoryPathWithoutFallback;
            if (string.IsNullOrEmpty(rootDirectoryPathWithoutFallback) || !Directory.Exists(rootDirectoryPathWithoutFallback))
            {
                return string.Empty;
            }

            return Path.Combine(rootDirectoryPathWithoutFallback, "locs");
        }

        private static IEnumerable<string> GetScopeList(CultureWithCustomTail cultureWithCustomTail, string productName)
        {
            var locsPath = GetPathToSpecificProductLocalization(cultureWithCustomTail, productName);
            if (string.IsNullOrEmpty(locsPath))
            {
                // No product directory means no scopes, so the calling pass does nothing for this
                // pairing.
                return Enumerable.Empty<string>();
            }

            // Scope names are file names without extension gathered from all subdirectories, so
            // same-named files in two folders yield the same scope twice.
            return Helpers.PlaceCommonScopeFirst(Directory.GetFiles(locsPath, "*.lt", SearchOption.AllDirectories).Select(Path.GetFileNameWithoutExtension));
        }
    }
}
