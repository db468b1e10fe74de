using System;
using System.IO;
using System.Linq;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;

namespace Obdenix.Designer.Core;

/// <summary>
/// Keeps the recent-file list in the user settings (as the XML of <see cref="RecentFileList"/>), newest first.
/// </summary>
internal class RecentFileListManager
{
    public static RecentFileListManager Instance { get; } = new RecentFileListManager();

    public RecentFileList List { get; private set; } = new RecentFileList();

    public bool IsLoaded { get; private set; }

    /// <summary>
    /// The folder of the workspace templates and their placeholder image.
    /// </summary>
    public string TemplateFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");

    public void Load()
    {
        var xml = Settings.Default.RecentFileList;
        try
        {
            List = string.IsNullOrWhiteSpace(xml) ? new RecentFileList() : RecentFileList.CreateFromXml(xml);
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
            List = new RecentFileList();
        }

        IsLoaded = true;
    }

    public void Save()
    {
        Settings.Default.RecentFileList = List.ToXml();
        Settings.Default.Save();
    }

    public RecentFile Find(Predicate<RecentFile> match)
    {
        return List.FirstOrDefault(f => match(f));
    }

    /// <summary>
    /// Adds the file at the top; an entry for the same file is replaced.
    /// </summary>
    public void Add(RecentFile file)
    {
        List.Remove(file);
        List.Insert(0, file);
    }

    public void Remove(RecentFile file)
    {
        if (file != null)
        {
            List.Remove(file);
        }
    }

    /// <summary>
    /// Orders the list newest first.
    /// </summary>
    public void Sort()
    {
        var sorted = List.OrderByDescending(f => f.LastAccessed).ToList();
        List.Clear();
        foreach (var file in sorted)
        {
            List.Add(file);
        }
    }
}
