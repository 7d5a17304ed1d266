using System;

namespace NorveVia.Platform.Localization.Build.Synchronizer.Core
{
  /// <summary>
  /// DetectAdditions is zero, so it is not a testable bit; HasFlag(DetectAdditions) is always true.
  /// </summary>
  [Flags]
  public enum DocumentSynchronizerOptions
  {
    DetectAdditions = 0,
    DetectDeletions = 1,
    DetectUpdates = 2,
    DetectAllChanges = DetectAdditions | DetectDeletions | DetectUpdates
  }
}
