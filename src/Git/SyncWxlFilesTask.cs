using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using NorveVia.Platform.Localization.Build.Synchronizer.Core;
using NorveVia.Platform.Localization.Build.Synchronizer.Wxl;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Localization.Engine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace NorveVia.Platform.Localization.Build.Git
{
    /// <summary>
    /// ms-build task that synchronizes the *.wxl files.
    /// </summary>
    public class SyncWxlFilesTask : Task
    {
        /// <summary>
        /// The root path to the culture directory of master locale.
        /// </summary>
        [Required]
        public string RootUri { get; set; }

        /// <summary>
        /// The root path to the culture directory of source locales.
        /// </summary>
        public string RootUriSourceLocale { get; set; }

        /// <summary>
        /// The source locale name.
        /// </summary>
        [Required]
        public string SourceLocale { get; set; }

        /// <summary>
        /// The target locale name list.
        /// Locale names must be separated by comma.
        /// </summary>
        [Required]
        public string TargetLocaleList { get; set; }

        /// <summary>
        /// The associated with a culture directory workitems for all scopes (optional).
        /// </summary>
        public string AssociatedWorkitems { get; set; }

        /// <summary>
        /// Executes current <see cref="Task"/>.
        /// </summary>
        /// <returns>true if the task successfully executed; otherwise, false.</returns>
        public override bool Execute()
        {
            var taskTraceListener = new TaskTraceListener(Log);            
            Trace.Listeners.Add(taskTraceListener);
            try
            {
                Synchronize();
            }
            finally
            {
                Trace.Listeners.Remove(taskTraceListener);
            }
            // Always reports success; any exception thrown during synchronization leaves Execute
            // instead.
            return true;
        }

        private string GetRootUri()
        {
            // The optional source root takes precedence; without it, sources are read from the
            // same root as the targets.
            if (string.IsNullOrWhiteSpace(RootUriSourceLocale))
                return RootUri;

            return RootUriSourceLocale;
        }

        private void Synchronize()
        {           
            var sourceLocaleRootUri = Path.Combine(GetRootUri(), SourceLocale);
            foreach (var filePath in Directory.EnumerateFiles(sourceLocaleRootUri, "*.wxl", SearchOption.AllDirectories))
            {
                // One master document is parsed per source file and shared by every target locale,
                // with no common keys.
                var synchronizer = new DocumentSynchronizer(
                    new Document(File.ReadAllText(filePath, Encoding.UTF8)), 
                    new HashSet<string>(),
                    keyName => keyName + " NOT TRANSLATED");

                foreach (var targetLocale in TargetLocaleList.Split(',', StringSplitOptions.TrimEntries))
                {
                    // The path relative to the source locale root is rebuilt under each target
                    // locale. For example, root/en/a/b.wxl becomes root/de/a/b.wxl for the de
                    // locale.
                    Synchronize(synchronizer, Path.Combine(RootUri, targetLocale, filePath.Substring(sourceLocaleRootUri.Length + 1)));
                }
            }
        }

        private void Synchronize(DocumentSynchronizer documentSynchronizer, string filePath)
        {
            if (!File.Exists(filePath))
            {
                // Target files that do not exist are never created here, only synced when present.
                return;
            }
            var document = new Document(File.ReadAllText(filePath, Encoding.UTF8));
            // For SizesPositions.wxl only the update step runs, so keys are neither added nor
            // removed in that file.
            var editedDocument = documentSynchronizer.Synchronize(
                document,
                string.Compare(Path.GetFileName(filePath), "SizesPositions.wxl", StringComparison.OrdinalIgnoreCase) == 0
                    ? DocumentSynchronizerOptions.DetectUpdates 
                    : DocumentSynchronizerOptions.DetectAllChanges);
            if (ReferenceEquals(editedDocument, document))
            {
                return;
            }
            editedDocument.SaveTo(filePath);
        }
    }
}
