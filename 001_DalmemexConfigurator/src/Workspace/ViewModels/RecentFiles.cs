/*
 * Keeps recent project paths in an observable collection for binding. The constructor replays a
 * saved list through AddRecentFile, so loaded data follows the same rules as new entries.
 * GetRecentFileList hands back a separate List for saving.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
  /// <summary>
  /// Keeps a list of distinct recent project files with no more than 255 entries, oldest first.
  /// </summary>
  internal class RecentFiles
  {
    public ObservableCollection<string> FileCollection { get; private set; } = new ObservableCollection<string>();

    public RecentFiles (List<string> recentFileList)
    {
      if (recentFileList != null)
      {
        foreach (string path in recentFileList)
        {
          this.AddRecentFile (path);
        }
      }
    }

    public List<string> GetRecentFileList ()
    {
      return new List<string> (this.FileCollection);
    }

    public void AddRecentFile (string path)
    {
      ThrowIf.Argument.IsNull (path, nameof (path));

      // Comparison is ordinal, so "C:\a.prj" and "c:\a.prj" are both kept. A path already present
      // keeps its old place and is not moved to the end.
      if (this.FileCollection.Contains (path)) return;

      // With 255 entries, index 0 is dropped before the add, so the count stays at 255.
      if (this.FileCollection.Count >= 255) this.FileCollection.RemoveAt (0);
      this.FileCollection.Add (path);
    }
  }
}
