// Stand-in for the parts of NorveVia.UI.Core.Localization.Engine that the tasks use: culture names
// with a custom tail, the folder layout of a localization tree and the scope lookup over it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Nemerle.Core;
using NorveVia.Platform.Localization.Core.Model;
using NorveVia.Platform.Localization.Core.Pipeline;

namespace NorveVia.UI.Core.Localization.Engine
{
    /// <summary>
    /// A culture name such as "de-DE" with an optional custom tail such as "oem".
    /// </summary>
    public sealed class CultureWithCustomTail
    {
        public CultureWithCustomTail(string cultureName, string customTail)
        {
            CultureName = cultureName;
            CustomTail = customTail;
        }

        public string CultureName { get; }

        public string CustomTail { get; }

        public string FullName => string.IsNullOrEmpty(CustomTail) ? CultureName : CultureName + "-" + CustomTail;
    }

    public static class CultureWithCustomTailParser
    {
        private static readonly HashSet<string> KnownCultures =
            new HashSet<string>(CultureInfo.GetCultures(CultureTypes.AllCultures).Select(culture => culture.Name), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The longest leading dash-separated part that is a known culture is the culture and the
        /// rest the tail; without a known part the whole name is the culture.
        /// </summary>
        public static CultureWithCustomTail Parse(string name)
        {
            var parts = name.Split('-');
            for (var count = parts.Length; count > 0; count--)
            {
                var cultureName = string.Join("-", parts, 0, count);
                if (KnownCultures.Contains(cultureName))
                {
                    return new CultureWithCustomTail(cultureName, string.Join("-", parts, count, parts.Length - count));
                }
            }
            return new CultureWithCustomTail(name, string.Empty);
        }
    }

    /// <summary>
    /// The folders of one culture, most specific first: root/culture[-tail]/product before
    /// root/culture[-tail], and culture-tail before culture.
    /// </summary>
    public sealed class DirectoryStructure
    {
        public DirectoryStructure(string locale)
            : this(CultureWithCustomTailParser.Parse(locale))
        {
        }

        public DirectoryStructure(string root, string cultureName, string customTail, string productName)
        {
            var cultureFolders = string.IsNullOrEmpty(customTail) ? new[] { cultureName } : new[] { cultureName + "-" + customTail, cultureName };
            var productFolders = string.IsNullOrEmpty(productName) ? new[] { string.Empty } : new[] { productName, string.Empty };
            RootDirectoryPathLookupList = productFolders
                .SelectMany(productFolder => cultureFolders.Select(cultureFolder => Path.Combine(root, cultureFolder, productFolder)))
                .ToArray();
        }

        private DirectoryStructure(CultureWithCustomTail cultureWithCustomTail)
            : this(string.Empty, cultureWithCustomTail.CultureName, cultureWithCustomTail.CustomTail, null)
        {
        }

        public IEnumerable<string> RootDirectoryPathLookupList { get; }

        public string RootDirectoryPathWithoutFallback => RootDirectoryPathLookupList.First();

        public IEnumerable<string> GetTextResourceDirectoryPathLookupList()
        {
            return RootDirectoryPathLookupList.Select(rootDirectoryPath => Path.Combine(rootDirectoryPath, "locs"));
        }

        public IEnumerable<string> GetTextFilePathLookupList(string fileName)
        {
            return GetTextResourceDirectoryPathLookupList().Select(directoryPath => Path.Combine(directoryPath, fileName));
        }
    }

    public static class LocalizationPropertiesManager
    {
        public static LocalizationManager CreateLocalizationManager(string root, string cultureName, string customTail, string productName)
        {
            return new LocalizationManager(new DirectoryStructure(root, cultureName, customTail, productName), CultureInfo.GetCultureInfo(cultureName));
        }
    }

    /// <summary>
    /// Finds the scope files of one culture (and product) and builds their dictionaries.
    /// </summary>
    public sealed class LocalizationManager
    {
        private readonly DirectoryStructure _directoryStructure;
        private readonly CultureInfo _culture;

        public LocalizationManager(DirectoryStructure directoryStructure, CultureInfo culture)
        {
            _directoryStructure = directoryStructure;
            _culture = culture;
        }

        public IEnumerable<string> GetScopeFilePathLookupSequence(string scope)
        {
            return _directoryStructure.GetTextFilePathLookupList(scope + ".lt");
        }

        /// <summary>
        /// The first candidate that exists, else the most specific one.
        /// </summary>
        public string GetScopeFilePath(string scope)
        {
            return GetScopeFilePathLookupSequence(scope).FirstOrDefault(File.Exists) ?? GetScopeFilePathWithoutFallback(scope);
        }

        public string GetScopeFilePathWithoutFallback(string scope)
        {
            return GetScopeFilePathLookupSequence(scope).First();
        }

        public string GetLookupLocsFolder()
        {
            var folders = _directoryStructure.GetTextResourceDirectoryPathLookupList();
            return folders.FirstOrDefault(Directory.Exists) ?? folders.First();
        }

        /// <summary>
        /// Builds the scope against the common scope; a scope without a file has no keys.
        /// </summary>
        public Dictionary<string, list<Operand>> GetScopeDictionary(string scope)
        {
            var commonDictionary = DictionaryBuilder.BuildCommon(ReadScope("common"), _culture);
            return string.Equals(scope, "common", StringComparison.OrdinalIgnoreCase)
                ? commonDictionary
                : DictionaryBuilder.BuildScope(ReadScope(scope), commonDictionary, _culture);
        }

        private string ReadScope(string scope)
        {
            var filePath = GetScopeFilePath(scope);
            return File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
        }
    }

    public static class SupportedCulturesListProvider
    {
        /// <summary>
        /// The names of the neutral cultures, the invariant culture's empty name among them.
        /// </summary>
        public static IEnumerable<string> GetSupportedCulturesList()
        {
            return CultureInfo.GetCultures(CultureTypes.NeutralCultures).Select(culture => culture.Name);
        }
    }
}
