/*
 * MSBuild task that brings each target locale's .lt files in line with the source locale's. Run
 * first builds one FileSynchronizer per scope file, resolving source paths under
 * RootUriSourceLocale or RootUri. Then, for every target locale, it maps each source path to a
 * target path by swapping in that locale and synchronizes it under RootUri. Scopes come from
 * ScopeListOption or from every .lt file in the source text resource directory. The keys of the
 * source common scope are passed to every synchronizer.
 */
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using NorveVia.Platform.Localization.Build.Synchronizer.Lt;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Localization.Engine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace NorveVia.Platform.Localization.Build.Git
{
  public sealed class SyncLocalizationResourcesTask : Task
  {
    #region Input Parameters

    public string RepositoryUri { get; set; }

    /// <summary>
    /// Run always returns true, so a failure reaches MSBuild only as a thrown exception.
    /// </summary>
    public override bool Execute()
    {
      return Run();
    }

    /// <summary>
    /// Путь к корневой папке проекта.
    /// </summary>
    [Required]
    public string RootUri { get; set; }

    /// <summary>
    /// Путь к корневой папке проекта с локализацией исходного языка.
    /// </summary>
    public string RootUriSourceLocale { get; set; }

    /// <summary>
    /// Локаль исходника.
    /// </summary>
    [Required]
    public string SourceLocale { get; set; }

    /// <summary>
    /// Список локалей, не включая исходную, через запятую.
    /// </summary>
    [Required]
    public string TargetLocaleList { get; set; }

    /// <summary>
    /// Выполняет синхронизацию локализации над перечисленными скоупами, не включая стандартный абсолютный скоуп common.
    /// </summary>
    public string ScopeListOption { get; set; }

    /// <summary>
    /// Номер задачи jira, к которой привязаны выполненные действия с локализацией.
    /// </summary>
    public string AssociatedWorkitems { get; set; }

    /// <summary>
    /// Флаг, определяющий, синхронизируются только существующие, но устаревшие файлы локализации или все.
    /// </summary>
    public bool SyncExistingFilesOnly { get; set; }

    /// <summary>
    /// Whitespace or null RootUriSourceLocale falls back to RootUri, so source and target trees can
    /// share one root.
    /// </summary>
    private string GetRootUri()
    {
      if (String.IsNullOrWhiteSpace(RootUriSourceLocale))
      {
        return RootUri;
      }

      return RootUriSourceLocale;
    }

    private bool Run()
    {
      // Trace output written during the run, such as the missing-scope warnings, is routed to the
      // task log while this listener is in scope.
      using var logListener = new AddTraceListener(new TaskTraceListener(Log));

      IDictionary<string, FileSynchronizer> syncerDictionary;
      // Source files are looked up and checked with File.Exists while the source root is the
      // current directory. Targets are resolved in the next block under RootUri.
      using (new SetCurrentDirectory(GetRootUri()))
      {
        syncerDictionary = CreateSyncerDictionary();
      }

      using (new SetCurrentDirectory(RootUri))
      {
        var targetLocaleList = Helpers.SplitNameList(TargetLocaleList);

        foreach (var targetLocale in targetLocaleList)
        {
          SyncLocalization(syncerDictionary, targetLocale);
        }
      }

      return true;
    }

    private IDictionary<string, FileSynchronizer> CreateSyncerDictionary()
    {
      // Keys are file paths compared ignoring case. Two scopes that resolve to the same path make
      // Add throw.
      var result = new Dictionary<string, FileSynchronizer>(StringComparer.InvariantCultureIgnoreCase);

      var commonKeySet = GetCommonKeySet();

      var directoryStructure = new DirectoryStructure(SourceLocale);

      foreach (var scope in GetScopeList())
      {
        var filePath = GetScopeFilePath(directoryStructure, scope);
        // A scope with no source file is warned about and skipped, so no target is synchronized
        // for it.
        if (!File.Exists(filePath))
        {
          Trace.TraceWarning("Original scope '{0}' does not exist in {1}",
            Path.GetFileNameWithoutExtension(filePath),
            Path.GetDirectoryName(filePath));
          continue;
        }

        // The lambda captures this per-iteration copy. For scope "menu" and key "title" the
        // placeholder is '*** NOT TRANSLATED (menu::title) ***', which contains the NotTranslated
        // marker text.
        var currentScope = scope;
        result.Add(
          filePath,
          new FileSynchronizer(
            filePath,
            commonKeySet,
            absentKey => $"'*** NOT TRANSLATED ({currentScope}::{absentKey}) ***'"));
      }

      return result;
    }

    private void SyncLocalization(IDictionary<string, FileSynchronizer> syncerDictionary, string locale)
    {
      // The common scope is placed ahead of the other scope paths.
      foreach (var searchPath in Helpers.PlaceCommonScopeFirst(syncerDictionary.Keys))
      {
        // For example, with SourceLocale "en-US" and locale "de-DE", the first "en-US" in the
        // source path becomes "de-DE".
        var targetPath = StringExtensions.ReplaceFirst(searchPath, SourceLocale, locale);

        // With SyncExistingFilesOnly, missing target files are not created.
        if (SyncExistingFilesOnly && !File.Exists(targetPath))
        {
          continue;
        }

        try
        {
          syncerDictionary[searchPath].Synchronize(targetPath);
        }
        catch (Exception e)
        {
          // The target path becomes the exception message and the original error its inner
          // exception. The loop stops at the first failure.
          throw new ArgumentOutOfRangeException(targetPath, e);
        }
      }
    }

    private const string ExtensionPostfix = ".lt";

    private static string GetScopeFilePath(DirectoryStructure directoryStructure, string scope)
    {
      // Without an existing candidate, the most specific one is returned; callers check File.Exists.
      var lookupList = directoryStructure.GetTextFilePathLookupList(scope + ExtensionPostfix);
      return lookupList.FirstOrDefault(File.Exists) ?? lookupList.First();
    }

    private ISet<string> GetCommonKeySet()
    {
      // Keys of the source common scope, or an empty set when no common.lt exists.
      var commonPath = GetScopeFilePath(new DirectoryStructure(this.SourceLocale), "common");

      return new HashSet<string>(
        File.Exists(commonPath)
          ? new Document(File.ReadAllText(commonPath)).Keys.Select(key => key.Name)
          : Enumerable.Empty<string>());
    }

    private IEnumerable<string> GetScopeList()
    {
      if (!string.IsNullOrWhiteSpace(this.ScopeListOption))
      {
        // Entries are lowercased but not trimmed.
        return this.ScopeListOption.Split(',').Select(scope => scope.ToLower());
      }

      // Uses the first resource directory in the lookup list that exists. If none exists, no
      // scopes are returned and nothing is synchronized.
      var rootOriginalPath =
        new DirectoryStructure(this.SourceLocale).GetTextResourceDirectoryPathLookupList().FirstOrDefault(Directory.Exists);

      if (rootOriginalPath == null)
        return Enumerable.Empty<string>();

      // Searches subfolders too. Only file names are kept, lowercased, so the same name in two
      // folders appears twice.
      return Directory.GetFiles(rootOriginalPath, "*" + ExtensionPostfix, SearchOption.AllDirectories)
        .Select(Path.GetFileNameWithoutExtension)
        .Select(scope => scope.ToLower());
    }

    #endregion
  }
}
