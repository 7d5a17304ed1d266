/*
 * Checks, as an MSBuild task, that a translated locale directory has every key of an original one,
 * scope by scope. Each path's last folder name is taken as its culture and its parent folder as
 * the root for a localization manager; scope names come from the .lt files directly in the
 * original's lookup folder, not its subfolders. Keys missing from a translated scope are logged as
 * errors, and the result is false once any error has been logged.
 */
using System;
using System.IO;
using System.Linq;
using NorveVia.Platform.Localization.Core;
using NorveVia.Platform.Localization.Core.Model;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Localization.Engine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace NorveVia.Platform.Localization.Build
{
    public sealed class VerifyTranslationIsValid : Task
    {
        [Required]
        public string OriginalCulturePath { get; set; }

        [Required]
        public string TranslationCulturePath { get; set; }

        public override bool Execute()
        {
            var originalManager = CreateLocalizationManager(OriginalCulturePath);
            var translationManager = CreateLocalizationManager(TranslationCulturePath);

            var scopeNames = Directory.EnumerateFiles(originalManager.GetLookupLocsFolder(), "*.lt")
                                      .Select(Path.GetFileNameWithoutExtension)
                                      .ToArray();
            
            // An original without .lt files is only a warning, and the task succeeds.
            if (!scopeNames.Any())
            {
                Log.LogWarning("There are no {0} files under {1}.", ".lt", OriginalCulturePath);
                return true;
            }
            foreach (var scopeName in scopeNames)
            {
                // Only keys missing from the translation count; extra translated keys are ignored.
                var notTranslatedKeys = originalManager.GetScopeDictionary(scopeName)
                                                       .Keys
                                                       .Except(translationManager.GetScopeDictionary(scopeName)
                                                       .Keys)
                                                       .ToArray();

                if(notTranslatedKeys.Any())
                {
                    Log.LogError("Scope {0} is not fully translated. The following keys are missing: {1}. Culture name is {2}.",
                        scopeName, string.Join(", ", notTranslatedKeys), Path.GetFileName(TranslationCulturePath));
                }
            }
            return !Log.HasLoggedErrors;
        }

        private LocalizationManager CreateLocalizationManager(string localeDirectory)
        {
            var cultureDirectoryName = Path.GetFileName(localeDirectory);
            // A path ending in a separator has an empty last name and is rejected, as is one whose
            // first culture part is unsupported.
            if(string.IsNullOrWhiteSpace(cultureDirectoryName))
            {
                throw new ArgumentOutOfRangeException("localeDirectory", localeDirectory, string.Empty);
            }

            // For "C:\locs\de-DE" the parts are ["de", "DE"], and "de" must equal a non-blank
            // supported culture, ignoring case.
            var cultureParts = cultureDirectoryName.Split('-');

            var supportedCulturesList = SupportedCulturesListProvider.GetSupportedCulturesList();

            if (supportedCulturesList.All(
                    supportedCulture => string.IsNullOrWhiteSpace(supportedCulture) || string.Compare(cultureParts[0], supportedCulture,
                                                                                                      StringComparison.OrdinalIgnoreCase) != 0))
            {
                throw new ArgumentOutOfRangeException("localeDirectory", localeDirectory, string.Empty);
            }

            var cultureWithCustomTail = CultureWithCustomTailParser.Parse(cultureDirectoryName);

            // The parent folder, C:\locs in that example, becomes the root, with no product
            // directory.
            return LocalizationPropertiesManager.CreateLocalizationManager(Path.GetDirectoryName(localeDirectory),
                cultureWithCustomTail.CultureName,
                cultureWithCustomTail.CustomTail,
                null);
        }
    }
}
