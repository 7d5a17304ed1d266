using System;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Core
{
  /// <summary>
  /// Each step is a bit of its own, so any of them can be left out.
  /// </summary>
  [Flags]
  public enum DocumentSynchronizerOptions
  {
    DetectAdditions = 4,
    DetectDeletions = 1,
    DetectUpdates = 2,
    DetectAllChanges = DetectAdditions | DetectDeletions | DetectUpdates
  }
}
