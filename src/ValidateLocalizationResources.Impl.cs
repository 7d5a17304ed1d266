/*
 * Checks, as an MSBuild task, that a culture's .lt localization resources load and, when a
 * reference culture root is given, that they match the reference culture file by file and key by
 * key, once or once per product directory. Execute parses the cultures and runs
 * ValidateLocalization for each product. Loading goes through
 * GetTranslationFilesForSpecificCulture, which parses the common scope first and builds every
 * other scope against it; any file that fails to parse is logged as an error and makes the
 * culture's whole file set null. Loaded files become hash files whose per-key parameter sets are
 * compared, and missing files, missing keys and differing parameter sets are logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveVia.Platform.Localization.Build.CommonStructs;
using NorveVia.Platform.Localization.Core;
using NorveVia.Platform.Localization.Core.Model;
using NorveVia.Platform.Localization.Core.Pipeline;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Localization.Engine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Nemerle.Core;

namespace NorveVia.Platform.Localization.Build
{
    public class ValidateLocalizationResources : Task
    {
        [Required]
        public string Culture { get; set; }
        [Required]
        public string RootUri { get; set; }

        /// <summary>
        /// Used only when ReferenceCultureUri is set; otherwise it is never parsed and only the
        /// Culture root is checked.
        /// </summary>
        public string ReferenceCulture { get; set; }

        public string ReferenceCultureUri { get; set; }

        /// <summary>
        /// Comma-separated product directory names; when set, each name is validated in turn as a
        /// product-specific directory.
        /// </summary>
        public string ProductNameListOption { get; set; }

        public override bool Execute()
        {
            var validateСulture = CultureWithCustomTailParser.Parse(Culture);
            // Without a reference root, ReferenceCulture is not parsed; the pair built from "-"
            // and "-" goes unused, since ValidateLocalization then checks only the culture itself.
            var referenceCulture = string.IsNullOrWhiteSpace(ReferenceCultureUri) ? new CultureWithCustomTail("-", "-") :
                                                                                     CultureWithCustomTailParser.Parse(ReferenceCulture);

            if (string.IsNullOrWhiteSpace(ProductNameListOption))
            {
                return ValidateLocalization(validateСulture, referenceCulture);
            }

            // The list is split on commas only, and entries are passed on as they are, without
            // trimming.
            var productNameSet = ProductNameListOption.Split(new []{','});
            // All stops at the first product that returns false, so later products are not
            // checked.
            return productNameSet.All(productName => ValidateLocalization(validateСulture, referenceCulture, productName));
        }

        /// <summary>
        /// Returns false only when a culture's files cannot be loaded; key and parameter mismatches
        /// are reported through Log.LogError instead.
        /// </summary>
        private bool ValidateLocalization(CultureWithCustomTail validateСulture, CultureWithCustomTail referenceCulture, string productSpecificDirectory = null)
        {
            // Without a reference root, or when the reference is the same culture and tail, the
            // only check is that the culture's files load.
            if (string.IsNullOrWhiteSpace(ReferenceCultureUri) ||
                validateСulture.CultureName == referenceCulture.CultureName && validateСulture.CustomTail == referenceCulture.CustomTail)
            {
                // Validate default culture
                return GetHashTranslationFilesForSpecificCulture(validateСulture, false, productSpecificDirectory) != null;
            }

            // The reference culture is loaded first, from ReferenceCultureUri; if it fails, the
            // validated culture is not loaded at all.
            var referenceHashTranslationFiles = GetHashTranslationFilesForSpecificCulture(referenceCulture, true, productSpecificDirectory);
            if (referenceHashTranslationFiles == null)
            {
                return false;
            }
            var hashTranslationFiles = GetHashTranslationFilesForSpecificCulture(validateСulture, false, productSpecificDirectory);
            if (hashTranslationFiles == null)
            {
                return false;
            }

            // Except and Intersect match files by name, the equality that HashTranslationFile defines.
            if (referenceHashTranslationFiles.Except(hashTranslationFiles).Any())
            {
                // Missing files are logged as a High-importance message, not an error, and then
                // left out of the comparison.
                Log.LogMessage(MessageImportance.High, "Culture '{0}' contains fewer localization files than reference culture '{1}'.", validateСulture.FullName, referenceCulture.FullName);

                var missingFiles = referenceHashTranslationFiles
                    .Except(hashTranslationFiles)
                    .Select((missingFile) => missingFile.FileName)
                    .ToArray();

                Log.LogMessage(MessageImportance.High, "List of missing files: {0}", string.Join(", ", missingFiles));

                referenceHashTranslationFiles = referenceHashTranslationFiles.Intersect(hashTranslationFiles);
            }

            // Each reference file is paired with the culture's file of the same name; after the
            // intersection above, the culture has one for every reference file.
            var refrenceEnumerator = referenceHashTranslationFiles.GetEnumerator();

            var hasMore = refrenceEnumerator.MoveNext();
            while(hasMore)
            {
                var hashTranslationFile = hashTranslationFiles.First(file => file.Equals(refrenceEnumerator.Current));
                var referenceHashDictionary = refrenceEnumerator.Current.ParameterHashesDictionary;
                var hashDictionary = hashTranslationFile.ParameterHashesDictionary;

                var referenceFileName = refrenceEnumerator.Current.FileName;
                var fileName = hashTranslationFile.FileName;

                // A differing key count is reported once per file, before the keys are checked one
                // by one.
                if (referenceHashDictionary.Count != hashDictionary.Count)
                {
                    Log.LogError("Culture '{0}' contains fewer localization keys than reference culture '{1}' in file {2}.", validateСulture.FullName, referenceCulture.FullName, fileName);
                }

                // Only reference keys are visited, so keys found only in the validated culture are
                // not reported.
                foreach (var referenceKeyAndHashes in referenceHashDictionary)
                {
                    if (!hashDictionary.ContainsKey(referenceKeyAndHashes.Key))
                    {
                        Log.LogError("Culture '{0}' does not contain a localization key '{1}' in file {2}.", validateСulture.FullName, referenceKeyAndHashes.Key, fileName);
                    }
                    else if (hashDictionary[referenceKeyAndHashes.Key].Count != 1 || !hashDictionary[referenceKeyAndHashes.Key].Contains(TranslationConstants.NotTranslated))
                    {
                        // The same skip applies when the reference's set is exactly
                        // {NotTranslated}.
                        if (referenceKeyAndHashes.Value.Count != 1 || !referenceKeyAndHashes.Value.Contains(TranslationConstants.NotTranslated))
                        {
                            // SetEquals ignores order, so {a, b} and {b, a} match.
                            if (!referenceKeyAndHashes.Value.SetEquals(hashDictionary[referenceKeyAndHashes.Key]))
                            {
                                var hashes = hashDictionary[referenceKeyAndHashes.Key];
                                var referenceHashes = referenceKeyAndHashes.Value;
                                // Parameters found in only one of the two sets are listed, larger
                                // set's first; for example, {a,b} against {a,c} reports "b, c".
                                var shorterList = hashes.Count > referenceHashes.Count ? referenceHashes : hashes;
                                var longerList = hashes.Count > referenceHashes.Count ? hashes : referenceHashes;
                                var diff = longerList.Except(shorterList).Concat(shorterList.Except(longerList)).ToArray();

                                Log.LogError(@"Culture '{0}' contains a different set of parameters than reference culture '{1}'."
                                    +  " Error translation key: '{2}' in file {3}."
                                    + " List of missing parameters: {4}.", validateСulture.FullName, referenceCulture.FullName, referenceKeyAndHashes.Key, fileName, string.Join(", ", diff));
                            }
                        }
                    }
                }

                hasMore = refrenceEnumerator.MoveNext();
            }
            return true;
        }        
        
        /// <summary>
        /// Returns null when the culture's files fail to load; ToList hashes each file once, so the
        /// later Except, Intersect and First calls reuse the same objects.
        /// </summary>
        private IEnumerable<HashTranslationFile> GetHashTranslationFilesForSpecificCulture(CultureWithCustomTail specificCulture, bool isReferenceCulture, string productSpecificDirectory = null)
        {
            var translationFiles = GetTranslationFilesForSpecificCulture(specificCulture, isReferenceCulture, productSpecificDirectory);
            if (translationFiles == null)
            {
                return null;
            }
            return translationFiles.Select((translationFile) => HashTranslationFile.FromTranslationFile(translationFile)).ToList();
        }

        private IEnumerable<TranslationFile> GetTranslationFilesForSpecificCulture(CultureWithCustomTail specificCulture, bool isReferenceCulture, string productSpecificDirectory = null)
        {
            // The reference culture is read from ReferenceCultureUri and the validated one from
            // RootUri, with the product directory passed on when one is given.
            var localizationManager = LocalizationPropertiesManager.CreateLocalizationManager(
                isReferenceCulture ? ReferenceCultureUri : RootUri,
                specificCulture.CultureName,
                specificCulture.CustomTail,
                productSpecificDirectory);

            Log.LogMessage(MessageImportance.Normal, "Parsed culture is '{0}'.", specificCulture.CultureName);
            Log.LogMessage(MessageImportance.Normal, "Parsed culture custom tail is '{0}'.", specificCulture.CustomTail);

            var commonScopeFilePath = localizationManager.GetScopeFilePath("common");
            var lookupFolder = localizationManager.GetLookupLocsFolder();

            Log.LogMessage(MessageImportance.Normal, "Common scope file path is '{0}'.", commonScopeFilePath);
            Log.LogMessage(MessageImportance.Normal, "Lookup folder for resource files is '{0}'.", lookupFolder);

            // The common scope is parsed first because every other scope dictionary is built
            // against it; if it fails, no other file is read.
            var commonScopeDictionaryOption = TryGetCommonDictionary(commonScopeFilePath, isReferenceCulture);
            if (!commonScopeDictionaryOption.HasValue)
            {
                return null;
            }
            
            // The search covers subfolders and also returns the common file when it lies under the
            // lookup folder, which the loop skips.
            var resourceFiles = GetResourceFiles(lookupFolder);
            var translationFiles = new List<TranslationFile>();

            foreach (var resourceFile in resourceFiles)
            {
                if (!IsSamePath(resourceFile, commonScopeFilePath))
                {
                    // Files are named by file name alone, without their subfolder.
                    var relativeFilePath = Path.GetFileName(resourceFile);
                    var scopeDictionaryOption = TryGetScopeDictionary(resourceFile, isReferenceCulture, commonScopeDictionaryOption.Value);
                    if (!scopeDictionaryOption.HasValue)
                    {
                        // One failing file drops the whole culture; its error has already been
                        // logged.
                        return null;
                    }
                    translationFiles.Add(new TranslationFile(relativeFilePath, scopeDictionaryOption.Value));
                }
            }

            return translationFiles;
        }

        private static bool IsSamePath(string path1, string path2)
        {
            // Compares full paths case-insensitively after trimming trailing backslashes; with
            // current directory C:\root, "locs\Common.lt" and "C:\root\locs\common.lt" are the
            // same.
            return StringComparer.InvariantCultureIgnoreCase.Equals(Path.GetFullPath(path1).TrimEnd('\\'), Path.GetFullPath(path2).TrimEnd('\\'));
        }

        private static IEnumerable<string> GetResourceFiles(string resourceFolder)
        {
            return Directory.GetFiles(resourceFolder, "*.lt", SearchOption.AllDirectories);
        }

        private Option<Dictionary<string, list<Operand>>> TryGetCommonDictionary(string commonScopeFilePath, bool isReferenceCulture)
        {
            // The culture info comes from the raw ReferenceCulture or Culture string, not the
            // parsed culture name.
            return TryGetResourceDictionary(commonScopeFilePath, commonScopeFileContent => DictionaryBuilder.BuildCommon(commonScopeFileContent, GetCultureInfo(isReferenceCulture)));
        }

        private Option<Dictionary<string, list<Operand>>> TryGetScopeDictionary(string scopeFilePath, bool isReferenceCulture, Dictionary<string, list<Operand>> commonDictionary)
        {
            return TryGetResourceDictionary(scopeFilePath, scopeFileContent => DictionaryBuilder.BuildScope(scopeFileContent, commonDictionary, GetCultureInfo(isReferenceCulture)));
        }

        private Option<Dictionary<string, list<Operand>>> TryGetResourceDictionary(
            string scopeFilePath,
            Func<string, Dictionary<string, list<Operand>>> buildDictionary)
        {
            // Any exception from reading or building, such as a missing file or a parse error, is
            // logged as an error against the file path and turned into None.
            try
            {
                var dictionary = buildDictionary(File.ReadAllText(scopeFilePath));
                Log.LogMessage(MessageImportance.Normal, "'{0}' file validated.", Path.GetFileName(scopeFilePath));
                return Option.Some(dictionary);
            }
            catch (Exception exception)
            {
                Log.LogErrorFromException(exception, false, false, scopeFilePath);
                return Option.None<Dictionary<string, list<Operand>>>();
            }
        }

        private System.Globalization.CultureInfo GetCultureInfo(bool isReferenceCulture)
        {
            var toBeResolvedСultureName = isReferenceCulture ? ReferenceCulture : Culture;
            // "neutral" in any case gives the invariant culture; any other name goes to
            // CreateSpecificCulture, so "de" becomes de-DE, and an unknown name throws
            // CultureNotFoundException, which TryGetResourceDictionary catches and logs since this
            // runs inside its build call.
            return StringComparer.OrdinalIgnoreCase.Equals(toBeResolvedСultureName, "neutral") ?
                System.Globalization.CultureInfo.InvariantCulture : System.Globalization.CultureInfo.CreateSpecificCulture(toBeResolvedСultureName);
        }
    }
}
