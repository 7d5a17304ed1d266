/*
 * MSBuild task that, for every target locale and product, synchronizes a product's own .lt files
 * against the central files under RootUri. For each scope found in the product's locs folder,
 * common first, the first existing central file is synced into the product file. When no central
 * file exists, the product file is deleted unless SyncExistingFilesOnly is set. Once common has
 * been synced, its product key names are passed to the synchronizers of the later scopes. Success
 * is reported as the absence of logged errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveVia.Platform.Localization.Build.Synchronizer.Lt;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Localization.Engine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace NorveVia.Platform.Localization.Build.Git
{
  public sealed class SyncProductSpecificLocalizationTask : Task
  {
    public string RepositoryUri { get; set; }

    public override bool Execute()
    {
      return Run();
    }

    /// <summary>
    /// Путь к центральной иерархии.
    /// </summary>
    [Required]
    public string RootUri { get; set; }

    /// <summary>
    /// Список локалей, не включая исходную, через запятую.
    /// </summary>
    [Required]
    public string TargetLocaleList { get; set; }

    /// <summary>
    /// Автономный продукт. Метод выполняется в корне переданной системы
    /// и синхронизирует локализацию только над переданным скоупом.
    /// </summary>
    [Required]
    public string ProductNameList { get; set; }

    /// <summary>
    /// Номер задачи jira, к которой привязаны выполненные действия с локализацией.
    /// </summary>
    public string AssociatedWorkitems { get; set; }

    /// <summary>
    /// Флаг, определяющий, синхронизируются только существующие, но устаревшие файлы локализации или все.
    /// </summary>
    public bool SyncExistingFilesOnly { get; set; }

    private bool Run()
    {
      using var logListener = new AddTraceListener(new TaskTraceListener(Log));

      // Paths from the localization managers and File calls resolve against RootUri for the whole
      // run.
      using (new SetCurrentDirectory(RootUri))
      {
        var targetLocaleList = Helpers.SplitNameList(TargetLocaleList);
        var productList = Helpers.SplitNameList(ProductNameList);

        foreach (var targetLocale in targetLocaleList)
        foreach (var product in productList)
        {
          Run(targetLocale, product);
        }
      }

      // Returns false when any error was logged during the run. Exceptions from Run(locale,
      // product) are not caught here.
      return !Log.HasLoggedErrors;
    }

    private void Run(string localeName, string productSpecificDirectoryName)
    {
      // Empty entries from the split lists fail here.
      Guard.ArgumentIsNotNullOrWhiteSpace(localeName, "localeName must not be null or white space");
      Guard.ArgumentIsNotNullOrWhiteSpace(productSpecificDirectoryName, "productSpecificDirectoryName must not be null or white space");

      // The locale name is split into a culture name and a custom tail, which both managers need.
      var cultureWithCustomTail = CultureWithCustomTailParser.Parse(localeName);

      // A null product name gives the central manager; the second manager resolves paths for the
      // given product.
      var centralLocalizationManager = LocalizationPropertiesManager.CreateLocalizationManager(RootUri,
        cultureWithCustomTail.CultureName, cultureWithCustomTail.CustomTail, null);

      var productLocalizationManager = LocalizationPropertiesManager.CreateLocalizationManager(RootUri,
        cultureWithCustomTail.CultureName, cultureWithCustomTail.CustomTail, productSpecificDirectoryName);


      var commonScopeKeyNames = new HashSet<string>();
      foreach (var scopeName in GetScopeList(cultureWithCustomTail, productSpecificDirectoryName))
      {
        // Empty string when no central candidate exists.
        var centralFilePath = centralLocalizationManager.GetScopeFilePathLookupSequence(scopeName).FirstOrDefault(File.Exists) ?? String.Empty;

        var curFilePath = productLocalizationManager.GetScopeFilePath(scopeName);

        // If the product path is the central file itself, there is nothing to sync against. The
        // comparison ignores case.
        if (string.Equals(centralFilePath, curFilePath, StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }

        if (string.IsNullOrEmpty(centralFilePath))
        {
          if (!SyncExistingFilesOnly)
          {
            // No central file means the product file has nothing to follow, so it is removed.
            // File.Delete does nothing when the file is absent.
            File.Delete(curFilePath);
          }

          continue;
        }

        // For common, this set is still empty. After common it holds that scope's product keys,
        // which is why GetScopeList puts common first.
        var fileSynchronizer = new FileSynchronizer(centralFilePath, commonScopeKeyNames);
        fileSynchronizer.Synchronize(curFilePath);

        // The name check is case-sensitive, and the scope names here keep the case of the file
        // names.
        if (scopeName == "common")
        {
          commonScopeKeyNames =
            new HashSet<string>(productLocalizationManager.GetScopeDictionary("common").Keys);
        }
      }
    }

    private static IEnumerable<string> GetScopeList(CultureWithCustomTail cultureWithCustomTail, string customProductName)
    {
      // The first existing root directory is used. First throws when none exists.
      var curRootDirectory = new DirectoryStructure(string.Empty, cultureWithCustomTail.CultureName, cultureWithCustomTail.CustomTail, customProductName)
        .RootDirectoryPathLookupList.First(Directory.Exists);

      var textResourcePath = Path.Combine(curRootDirectory, "locs");
      if (!Directory.Exists(textResourcePath))
        return Enumerable.Empty<string>();

      // All .lt files under locs, including those in subfolders, give the scope names.
      var textResourceFileScopes = Directory.GetFiles(textResourcePath, "*.lt", SearchOption.AllDirectories)
        .Select(name => Path.GetFileNameWithoutExtension(name));

      return Helpers.PlaceCommonScopeFirst(textResourceFileScopes);
    }
  }
}
