/*
 * Supplies pieces for MSBuild tasks: two disposable scopes that change process-wide state for the
 * length of a using block and undo it on Dispose, a trace listener that forwards
 * System.Diagnostics.Trace output into a task's log, and string helpers for task parameters.
 * Wrapping a TaskTraceListener in AddTraceListener sends Trace calls made inside the block to the
 * build log. The helpers split name and number lists and reorder scope lists so that the common
 * scope comes first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NorveVia.Platform.Localization.Core;
using NorveVia.Platform.Localization.Core.Model;
using NorveVia.Platform.Localization.Core.Pipeline;
using NorveVia.Platform.Localization.Build.CommonStructs;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Localization.Engine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace NorveVia.Platform.Localization.Build
{
    /// <summary>
    /// Trace.Listeners is shared by the whole process, so while this object lives, Trace output
    /// from any thread also reaches the listener; dispose it to stop that.
    /// </summary>
    public sealed class AddTraceListener : IDisposable
    {
        private readonly TraceListener _traceListener;

        public AddTraceListener(TraceListener traceListener)
        {
            _traceListener = traceListener;
            Trace.Listeners.Add(_traceListener);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(_traceListener);
        }
    }

    public sealed class SetCurrentDirectory : IDisposable
    {
        private readonly string _oldCurrentDirectory;

        public SetCurrentDirectory(string currentDirectory)
        {
            // The old directory is read before the change so that Dispose can restore it; the
            // current directory is process-wide, so relative paths anywhere in the process resolve
            // against the new one until then.
            _oldCurrentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(currentDirectory);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_oldCurrentDirectory);
        }
    }

    public class TaskTraceListener : TraceListener
    {
        private readonly TaskLoggingHelper _taskLoggingHelper;

        public TaskTraceListener(TaskLoggingHelper taskLoggingHelper)
        {
            Guard.ArgumentIsNotNull(taskLoggingHelper);

            _taskLoggingHelper = taskLoggingHelper;
        }

        public override void Write(string message)
        {
            // Write logs at High importance, while WriteLine uses the default, Normal.
            _taskLoggingHelper.LogMessage(MessageImportance.High, message);
        }

        public override void WriteLine(string message)
        {
            _taskLoggingHelper.LogMessage(message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Warnings and errors become MSBuild warnings and errors, so an Error event makes the
            // task's HasLoggedErrors true; Information becomes a High-importance message.
            switch (eventType)
            {
                case TraceEventType.Warning:
                    _taskLoggingHelper.LogWarning(format, args);
                    return;
                case TraceEventType.Error:
                    _taskLoggingHelper.LogError(format, args);
                    return;
                case TraceEventType.Information:
                    _taskLoggingHelper.LogMessage(MessageImportance.High, format, args);
                    return;
                default:
                    // Any other event type, such as Verbose or Critical, throws instead of being
                    // logged.
                    throw new InvalidEnumArgumentException("eventType", (int) eventType, typeof (TraceEventType));
            }
        }
    }

    public static class Helpers
    {
        /// <summary>
        /// Moves the first scope, or scope file path, named "common" (any case) to the front and
        /// keeps the others in order; for example, [a, Common, b] becomes [Common, a, b]. Without
        /// it, the input order is returned unchanged.
        /// </summary>
        public static IEnumerable<string> PlaceCommonScopeFirst(this IEnumerable<string> scopes)
        {
            var scopesList = scopes.ToList();
            // The list is built once so that FindIndex, Take and Skip see the same items;
            // comparing the name without folder or extension lets a path such as locs\Common.lt
            // match.
            var commonScopeIndex = scopesList.FindIndex(scope => string.Compare(Path.GetFileNameWithoutExtension(scope), "common", StringComparison.OrdinalIgnoreCase) == 0);
            if (commonScopeIndex != -1)
            {
                var value1 = scopesList[commonScopeIndex];

                var beforeCommonScope = scopesList.Take(commonScopeIndex);
                var afterCommonScope = scopesList.Skip(commonScopeIndex + 1);
                
                var firstArray = new[] { value1 };     

                var concat1 = firstArray.Concat(beforeCommonScope);
                return concat1.Concat(afterCommonScope);
            }
            return scopesList;
        }

        /// <summary>
        /// Splits a list of names, such as locales or products, on commas and semicolons; names are
        /// trimmed and empty ones skipped, so "de-DE, fr-FR;" gives [de-DE, fr-FR].
        /// </summary>
        public static string[] SplitNameList(string nameList)
        {
            return nameList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// Parses "1, 2,3" to [1, 2, 3], since int.Parse accepts surrounding spaces; an empty
        /// entry, as in "1,,2" or after a trailing comma, throws FormatException.
        /// </summary>
        public static int[] ParseIntegerCommaSeparatedList(string integerList)
        {
            return integerList
                      .Split(new [] { ',' })
                      .Select(int.Parse)
                      .ToArray();
        }
    }
}
