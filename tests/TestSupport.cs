/*
 * Support shared by the tests. BuildEngine stands in for MSBuild's engine and records logged
 * errors, warnings and messages in lists the tests assert on. TempTree gives each test a fresh
 * folder under the temporary path, with helpers taking paths relative to it, and deletes the
 * folder when disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Framework;
using Xunit;

// The tasks change the process's current directory and trace listeners, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorveVia.Platform.Localization.Build.Tests
{
    /// <summary>
    /// A build engine that records what a task logs.
    /// </summary>
    public sealed class BuildEngine : IBuildEngine
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();

        public bool ContinueOnError => false;
        public int LineNumberOfTaskNode => 0;
        public int ColumnNumberOfTaskNode => 0;
        /// <summary>
        /// Several expected error strings begin with "test.proj: ", which matches this value.
        /// </summary>
        public string ProjectFileOfTaskNode => "test.proj";

        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
        {
            // Building another project is not supported; a task that tries fails with
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Custom events are dropped and never reach any list.
        /// </summary>
        public void LogCustomEvent(CustomBuildEventArgs e)
        {
        }

        public void LogErrorEvent(BuildErrorEventArgs e)
        {
            // The file is prefixed so tests can check which file an error concerns; a null File
            // leaves just the ": " prefix.
            Errors.Add(e.File + ": " + e.Message);
        }

        public void LogWarningEvent(BuildWarningEventArgs e)
        {
            // Warnings keep only the message text, so tests can compare them exactly.
            Warnings.Add(e.Message);
        }

        public void LogMessageEvent(BuildMessageEventArgs e)
        {
            Messages.Add(e.Message);
        }
    }

    /// <summary>
    /// A new folder under the temporary path; disposing deletes it.
    /// </summary>
    public sealed class TempTree : IDisposable
    {
        public TempTree()
        {
            // A random folder name keeps trees from different tests apart.
            Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string FullPath(string relativePath)
        {
            return Path.Combine(Root, relativePath);
        }

        public void Write(string relativePath, string text)
        {
            // Parent folders are created first, so one call can write a nested path such as
            // de-DE/Av/locs/main.lt.
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath(relativePath)));
            File.WriteAllText(FullPath(relativePath), text);
        }

        public string Read(string relativePath)
        {
            return File.ReadAllText(FullPath(relativePath));
        }

        public bool Exists(string relativePath)
        {
            return File.Exists(FullPath(relativePath));
        }

        public void Dispose()
        {
            // The recursive delete also removes everything the tasks wrote inside the tree.
            Directory.Delete(Root, true);
        }
    }
}
