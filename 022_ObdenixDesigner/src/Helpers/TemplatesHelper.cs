/*
 * Finds the sample templates in JSON files under the Samples folder beside the application,
 * preferring a culture-specific subfolder, and builds cards for recently opened files.
 * LoadTemplates picks the localized folder through GetLocalizedSampleDirectory, then reads it and
 * the root folder through LoadTemplatesFromDirectory, sharing one name set so the first copy of a
 * template wins. Recent entries whose path starts with "/" are hub files, whose thumbnails come
 * from ObdenixHUBHelper. All other entries are local archives, whose card image is the thumb.png
 * inside the archive or a stock icon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer.Helpers
{
  internal class TemplatesHelper
  {
    /// <summary>
    /// Maps localized sub-category labels to the English tags the sample list is filtered on.
    /// Comma-separated values are mapped token by token; unknown tokens pass through unchanged.
    /// </summary>
    private static readonly Dictionary<string, string> _subCategoryFilterTags = new(StringComparer.OrdinalIgnoreCase)
    {
      // Variants of the "All" pseudo-filter.
      { "All", "All" },
      { "Alle", "All" },
      { "Administration", "Administration" },
      { "Lean Management", "Lean Management" },
      { "Logistics", "Logistics" },
      { "Logistik", "Logistics" },
      { "Logistk", "Logistics" }, // Misspelled variant.
      { "Production", "Production" },
      { "Produktion", "Production" },
      { "Shopfloor", "Shopfloor" },
      { "Scripting", "Scripting" },
    };

    /// <summary>
    /// Null or empty input is returned unchanged. Otherwise each comma-separated token is trimmed
    /// and mapped, and the tokens are joined with a bare comma: for example, "Logistik, Produktion"
    /// becomes "Logistics,Production".
    /// </summary>
    private static string NormalizeSubCategory(string? subCategory)
    {
      if (string.IsNullOrEmpty(subCategory))
        return subCategory!;

      return string.Join(",", subCategory.Split(',').Select(token =>
          _subCategoryFilterTags.TryGetValue(token.Trim(), out var canonicalTag) ? canonicalTag : token.Trim()));
    }

    internal static List<ObdenixTemplateFile>? LoadTemplates()
    {
      try
      {
        var templates = new List<ObdenixTemplateFile>();
        // The set ignores case and is filled in load order, so a localized file whose Ref matches
        // a root file hides the root copy.
        var loadedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Try culture-specific folder first (e.g. Samples/de/)
        var localizedDir = GetLocalizedSampleDirectory();
        // For English, or when the culture has no subfolder, this is the root folder itself, and
        // the check below keeps it from being read twice.
        LoadTemplatesFromDirectory(localizedDir, templates, loadedNames);

        // For non-English locales: samples that only live in the root folder
        // are included as well, even when a localized folder exists.
        if (!localizedDir.Equals(_templateFileDirectory, StringComparison.OrdinalIgnoreCase))
          LoadTemplatesFromDirectory(_templateFileDirectory, templates, loadedNames);

        return templates;
      }
      catch (Exception ex)
      {
        LogHelper.Error(ex);
        // Returning null rather than an empty list lets callers tell a failed load from a folder
        // with no samples.
        return null;
      }
    }

    private static void LoadTemplatesFromDirectory(string directory, List<ObdenixTemplateFile> templates, HashSet<string> loadedNames)
    {
      // A missing folder adds nothing and is not an error.
      if (!Directory.Exists(directory))
        return;

      var root = new DirectoryInfo(directory);
      var templateFiles = root.GetFiles("*.json");

      foreach (var templateFile in templateFiles)
      {
        // Each file has its own try block, so a malformed file, or one missing Ref, Weight or
        // Category, is logged and skipped while the remaining files still load.
        try
        {
          var json = File.ReadAllText(templateFile.FullName);
          var jObject = JObject.Parse(json);

          var description = jObject["Description"]?.ToString();

          var template = new ObdenixTemplateFile();
          template.Description = description;
          template.Title = jObject["Title"]?.ToString();
          template.Name = jObject["Ref"]!.ToString();
          template.Weight = int.Parse(jObject["Weight"]!.ToString());

          // The comparison is ordinal and case-sensitive, and Scripting templates get no
          // SubCategory.
          if (jObject["Category"]!.ToString().Equals("Scripting"))
          {
            template.Category = ObdenixTemplateCategory.Script;
          }
          else
          {
            template.Category = ObdenixTemplateCategory.UseCase;
            template.SubCategory = NormalizeSubCategory(jObject["SubCategory"]?.ToString());
          }

          // EmptyTemplate is never listed, and HashSet.Add returns false for a name already
          // loaded, which drops the later duplicate.
          if (template.Name != "EmptyTemplate" && loadedNames.Add(template.Name))
          {
            template.CanDelete = false;
            templates.Add(template);
          }
        }
        catch (Exception e)
        {
          LogHelper.Error(e);
        }
      }
    }

    internal static async Task LoadRecentlyFiles(ObservableCollection<ObdenixTemplate> templates)
    {
      // The collection is cleared and the manager reloaded, so repeated calls rebuild the list
      // instead of appending to it.
      templates.Clear();
      RecentFileListManager.Instance.Load();

      foreach (var recent in RecentFileListManager.Instance.List)
      {
        // Entries under the hub temp file path are left out of the recent list.
        if (recent.Path!.StartsWith(Constants.ObdenixHubTempFilePath))
          continue;

        // A leading "/" marks a hub path. Such entries are loaded and added through the main
        // window's Dispatcher.
        if (recent.Path.StartsWith("/"))
        {
          await MainWindow.Current.Dispatcher.TryRunAsync(async () =>
          {
            var template = await LoadRecentHubFile(recent);

            if (template != null)
            {
              templates.Add(template);
            }
          });
        }
        else
        {
          var template = LoadRecentLocalFile(recent);

          if (template != null)
          {
            templates.Add(template);
          }
        }

      }

      // Raised once after the loop so bindings to RecentTemplates refresh with the whole list.
      MainWindow.Current.ViewModel.RaisePropertyChanged(nameof(ViewModels.MainWindowViewModel.RecentTemplates));
    }

    public static async Task<ObdenixTemplateRecentFile?> LoadRecentFile(RecentFile recent)
    {
      if (recent.Path!.StartsWith("/"))
      {
        return await LoadRecentHubFile(recent);
      }
      else
      {
        return LoadRecentLocalFile(recent);
      }
    }

    private static ObdenixTemplateRecentFile? LoadRecentLocalFile(RecentFile recent)
    {
      // Local entries keep the folder and file name separately, so they are joined with a
      // backslash.
      var path = recent.Path + "\\" + recent.Name;

      if (File.Exists(path))
      {
        try
        {
          using (var zip = ZipFile.OpenRead(path))
          {
            bool thumbLoaded = false;

            // Entries are matched on Name, not FullName, so a thumb.png in any folder of the
            // archive counts, and the first match is used.
            if (zip.Entries.Any(e => e.Name.Equals("thumb.png")))
            {
              var thumb = zip.Entries.FirstOrDefault(e => e.Name.Equals("thumb.png"));

              if (thumb != null)
              {
                try
                {
                  BitmapImage? thumbImg = null;

                  // The entry is copied into a MemoryStream because the zip stream is closed at
                  // the end of the using block. Position is reset to 0 so the decoder reads from
                  // the start.
                  var ms = new MemoryStream();

                  using (var stream = thumb.Open())
                  {
                    stream.CopyTo(ms);
                  }

                  ms.Position = 0;

                  thumbImg = new BitmapImage();
                  thumbImg.BeginInit();
                  // OnLoad decodes the whole image during EndInit, so the image does not read from
                  // the stream afterwards.
                  thumbImg.CacheOption = BitmapCacheOption.OnLoad;
                  thumbImg.StreamSource = ms;
                  thumbImg.EndInit();

                  if (thumbImg.CanFreeze)
                  {
                    // Freezing makes the image read-only, so it can be used from threads other
                    // than the one that created it.
                    thumbImg.Freeze();
                  }

                  thumbLoaded = true;

                  return new ObdenixTemplateRecentFile()
                  {
                    Title = recent.Name,
                    Path = path,
                    Description = path,
                    CardImage = thumbImg
                  };
                }
                catch (Exception ex)
                {
                  LogHelper.Error(ex);
                }
              }
            }

            // This is reached when there is no thumb.png or it failed to decode. .pbfx files get
            // the flows icon and all other files get the unknown icon.
            if (!thumbLoaded)
            {
              BitmapImage? def = null;

              if (recent.Name != null && recent.Name.EndsWith(".pbfx", StringComparison.InvariantCultureIgnoreCase))
              {
                def = new BitmapImage(new Uri("pack://application:,,,/Obdenix.Designer;component/Resources/Images/Backstage/flows.png", UriKind.Absolute));
              }
              else
              {
                def = new BitmapImage(new Uri("pack://application:,,,/Obdenix.Designer;component/Resources/Images/Backstage/unknown.png", UriKind.Absolute));
              }

              return new ObdenixTemplateRecentFile()
              {
                Title = recent.Name,
                Path = path,
                Description = path,
                CardImage = def
              };
            }
          }
        }
        catch (Exception e)
        {
          LogHelper.Error(e);
        }
      }

      // Null means the file is missing or the archive could not be opened.
      return null;
    }

    private static async Task<ObdenixTemplateRecentFile?> LoadRecentHubFile(RecentFile recent)
    {
      // Collapses the doubled slash when Path already ends in "/": "/team/" + "/" + "a.pbmx"
      // becomes "/team/a.pbmx".
      var path = (recent.Path + "/" + recent.Name).Replace("//", "/");

      try
      {
        var url = MainWindow.Current.ViewModel.ObdenixHubInfo!.HubUrl!;
        var userGroupKey = MainWindow.Current.ViewModel.ObdenixHubInfo!.UserGroupKey!;

        BitmapImage? thumb = null;

        if (recent.Name.EndsWith(".pbfx"))
        {
          thumb = new BitmapImage(new Uri("pack://application:,,,/Obdenix.Designer;component/Resources/Images/Backstage/flows.png", UriKind.Absolute));
        }
        else
        {
          // Only non-.pbfx files ask the hub for a thumbnail. Any failure, including missing hub
          // info, is swallowed and the method returns null.
          thumb = await ObdenixHUBHelper.GetPbmxThumb(url, userGroupKey, path ?? "", System.Threading.CancellationToken.None);
        }

        return new ObdenixTemplateRecentFile()
        {
          Title = recent.Name,
          Path = path,
          Description = path,
          CardImage = thumb
        };
      }
      catch
      {
        // ignored
      }

      return default;
    }

    internal static string GetCurrentLanguageFolderName()
    {
      // A null culture or English maps to an empty name, which callers treat as "use the root
      // Samples folder".
      var twoLetter = LocalizationManager.CurrentCulture?.TwoLetterISOLanguageName;
      if (!string.IsNullOrEmpty(twoLetter) && !twoLetter.Equals("en", StringComparison.OrdinalIgnoreCase))
        return twoLetter.ToLowerInvariant();

      return string.Empty;
    }

    internal static string GetLocalizedSampleDirectory()
    {
      var folderName = GetCurrentLanguageFolderName();
      if (!string.IsNullOrEmpty(folderName))
      {
        // A subfolder such as Samples/de is used only if it exists, so an unsupported language
        // falls back to the root folder.
        var localizedDir = Path.Combine(_templateFileDirectory, folderName);
        if (Directory.Exists(localizedDir))
          return localizedDir;
      }

      return _templateFileDirectory;
    }

    internal static string ResolveLocalizedSamplePath(string name, string extension)
    {
      var localizedDir = GetLocalizedSampleDirectory();

      // Only use localized file if it differs from the root directory
      if (!localizedDir.Equals(_templateFileDirectory, StringComparison.OrdinalIgnoreCase))
      {
        // The file is looked up by name plus extension, for example "Demo" and "json" give
        // Demo.json. The localized copy is preferred and the root path is returned even when that
        // file is missing.
        var localized = Path.Combine(localizedDir, name + "." + extension);
        if (File.Exists(localized))
          return localized;
      }

      return Path.Combine(_templateFileDirectory, name + "." + extension);
    }

    private static readonly string _templateFileDirectory = AppDomain.CurrentDomain.BaseDirectory + @"\Samples";
  }
}
