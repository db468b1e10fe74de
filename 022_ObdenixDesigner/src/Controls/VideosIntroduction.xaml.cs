/*
 * Shows a section of introductory videos and fills it from the network. On construction, and again
 * from DoLanguageChange, the control probes YouTube with a HEAD request unless internet access is
 * off in settings. It then downloads a plain-text list of links, keeps the German or English part
 * for the current culture, and turns up to 20 links into VideoElements with thumbnail addresses.
 * IsVideosSectionAvailable and IsVideosSectionVisible drive the bindings, and the converters below
 * turn widths and flags into layout values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

using Obdenix.Common.Helpers;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System.Collections.ObjectModel;

namespace Obdenix.Designer.Controls
{
    public partial class VideosIntroduction : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Group 1 captures 11 letters, digits, underscores or hyphens after a marker such as ?v=,
        /// &amp;v=, /v/ or youtu.be/. A link holding ?v= followed by such an id yields those 11
        /// characters.
        /// </summary>
        private const string YoutubeLinkRegex = @"(?:.+?)?(?:\/v\/|watch\/|\?v=|\&v=|youtu\.be\/|\/v=|^youtu\.be\/)([a-zA-Z0-9_-]{11})+";
        private static readonly Regex _regexExtractId = new Regex(YoutubeLinkRegex);
        /// <summary>
        /// These are compared with the lowercased authority, so a link on any other host gets a
        /// null id.
        /// </summary>
        private static readonly string[] _validAuthorities = { "youtube.com", "www.youtube.com", "youtu.be", "www.youtu.be" };
        private const string YoutubeImageLink = @"https://img.youtube.com/vi/{0}/maxresdefault.jpg";

        private bool _isVideosSectionVisible;
        private bool _isVideosSectionAvailable;
        private ObservableCollection<VideoElement> _videosList;

        public bool IsVideosSectionAvailable
        {
            get => _isVideosSectionAvailable;
            set
            {
                _isVideosSectionAvailable = value;
                OnPropertyChanged(nameof(IsVideosSectionAvailable));
            }
        }

        public bool IsVideosSectionVisible
        {
            // The section is visible only when it is also available. Setting Available raises no
            // notification for this property, so callers set Available first and Visible after it.
            get => IsVideosSectionAvailable && _isVideosSectionVisible;
            set
            {
                _isVideosSectionVisible = value;
                OnPropertyChanged(nameof(IsVideosSectionVisible));
            }
        }

        public ObservableCollection<VideoElement> VideoList
        {
            get => _videosList;
            set
            {
                _videosList = value;
                OnPropertyChanged(nameof(VideoList));
            }
        }

        public VideosIntroduction()
        {
            InitializeComponent();

            IsVideosSectionVisible = false;
            VideoList = new ObservableCollection<VideoElement>();

            // The async lambda's task is not awaited, so the constructor returns at the first
            // pending await, and the remaining steps run when the network calls complete.
            Dispatcher.Invoke(
                async () =>
                {
                    if (await CheckYoutubeWebsiteAvailability())
                    {
                        IsVideosSectionAvailable = true;
                        IsVideosSectionVisible = SettingsHelper.ReadShowVideosSectionOnStartup();
                    

                        var listevid = await UpdateLinksAsync();
                        if (listevid != null)
                        {
                            VideoList.AddRange(listevid);
                        }
                        else
                        {
                            // A failed list download hides the section but leaves it marked
                            // available.
                            IsVideosSectionVisible = false;
                        }
                    }
                }
                 );
        }

        private async Task<bool> CheckYoutubeWebsiteAvailability()
        {
            // With internet disabled in settings, no request is made and the section stays
            // unavailable.
            if (SettingsHelper.ReadDisableInternet())
                return false;
            try
            {
                using (var httpClient = new GetOnlyHeadsClient())
                {
                    string url = "https://www.youtube.com/";
                    // Runs on a worker thread; GetOnlyHeadsClient turns the
                    // GET into a HEAD, so no page body is downloaded.
                    await Task.Run(() => httpClient.DownloadData(url));
                }

                return true;
            }
            catch
            {
                // Any exception, including an error status from the server, counts as unreachable.
                return false;
            }
        }

        private async Task<ObservableCollection<VideoElement>> UpdateLinksAsync()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var cult = LocalizationManager.CurrentCulture;
                    ObservableCollection<VideoElement> videoList = new ObservableCollection<VideoElement>();
                    HttpResponseMessage response = await httpClient.GetAsync("https://downloads.example/download/youtube.txt");
                    // A non-success status throws here, which ends in the null return below.
                    response.EnsureSuccessStatusCode();
                    string textfile = await response.Content.ReadAsStringAsync();


                    IEnumerable<string> lines = null;

                    // Only the exact tag de selects German; any other tag, including a regional
                    // form such as de-DE, gets the English part.
                    if(cult.IetfLanguageTag == "de")
                    {
                        // German links are the non-blank lines between the # DE header and the #
                        // EN header, capped at 20.
                        lines = textfile.Split('\n')
                                    .SkipWhile(line => !line.StartsWith("# DE"))
                                    .Skip(1)
                                    .TakeWhile(line => !line.StartsWith("# EN"))
                                    .Where(line => !string.IsNullOrWhiteSpace(line))
                                    .Take(20);

                    }
                    else
                    {
                        // English links run from the # EN header to the end of the text. If that
                        // header is absent the result is empty rather than null, so the section
                        // stays visible with no videos.
                        lines = textfile.Split('\n')
                                    .SkipWhile(line => !line.StartsWith("# EN"))
                                    .Skip(1)
                                    .Where(line => !string.IsNullOrWhiteSpace(line))
                                    .Take(20);
                    }

                    foreach(string url in lines)
                    {
                        // A line the Uri constructor rejects throws, and the catch then discards
                        // the whole list instead of skipping that line.
                        var v_id = ExtractVideoIdFromUri(new Uri(url));
                        VideoElement v = new VideoElement()
                        {
                            Id = v_id,
                            Link = url,
                            Source = new BitmapImage(new Uri(string.Format(CultureInfo.InvariantCulture, YoutubeImageLink, v_id))),
                        };
                        videoList.Add(v);
                    }

                    return videoList;
                }
            }
            catch
            {
                // Both callers treat null as a reason to hide the section.
                return null;
            }
        }

        private void GoToYouTubeChannel_Button_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.OpenPath(ResourcesHelper.GetValue("VideosIntroduction_Https_www_youtube_com_playlist_list_PLw2o2jZ6sp2U6XHE0gpMqvX"));
        }

        private static string ExtractVideoIdFromUri(Uri uri)
        {
            // Lowercasing the authority makes the host check ignore case.
            string authority = new UriBuilder(uri).Uri.Authority.ToLowerInvariant();
            if (_validAuthorities.Contains(authority))
            {
                Match regRes = _regexExtractId.Match(uri.ToString());
                if (regRes.Success)
                {
                    // Because the group is repeated, Groups[1].Value holds its last capture.
                    return regRes.Groups[1].Value;
                }
            }

            return null;
        }

        private void OpenVideoWindow_Button_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.OpenPath((sender as Button).Tag as string);
        }

        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            // The saved choice keeps the section hidden on later starts; availability is left
            // unchanged.
            SettingsHelper.SaveShowVideosSectionOnStartup(false);
            IsVideosSectionVisible = false;
        }

        internal async void DoLanguageChange()
        {
            // Repeats the constructor's probe and download. If YouTube is unreachable, nothing
            // changes and the previous list and flags remain.
            if (await CheckYoutubeWebsiteAvailability())
            {
                IsVideosSectionAvailable = true;
                IsVideosSectionVisible = SettingsHelper.ReadShowVideosSectionOnStartup();


                var listevid = await UpdateLinksAsync();
                if (listevid != null)
                {
                    // The list is cleared only after a successful download, so a failure keeps the
                    // old videos while hiding the section.
                    VideoList.Clear();
                    VideoList.AddRange(listevid);
                }
                else
                {
                    IsVideosSectionVisible = false;
                }
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// Converting the image size to a fixed 'ratio'.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class VideoThumbnailWidthConverter : IValueConverter
    {
        public static VideoThumbnailWidthConverter Instance = new VideoThumbnailWidthConverter();

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For a width of 700, the play parameter yields 700 / 7 = 100, and anything else
            // yields 700 / 2 - 10 = 340. A null value passes through.
            if (value != null)
            {
                if ((string)parameter == "play")
                    return (double)value / 7d;
                return ((double)value / 2d) - 10d;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


    internal class GetOnlyHeadsClient : System.Net.WebClient
    {
        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            var req = base.GetWebRequest(address);

            // Only GET is switched to HEAD; requests using any other method keep their method.
            if (req.Method == "GET")
                req.Method = "HEAD";

            return req;
        }
    }

    [ValueConversion(typeof(bool), typeof(int))]
    public class VideosIntroductionColumnSpanConverter : IValueConverter
    {
        public static VideosIntroductionColumnSpanConverter Instance = new VideosIntroductionColumnSpanConverter();

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // true gives a column span of 1, and false gives 3.
            return (bool)value ? 1 : 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class VideoAvailabilityToVisibilityConverter : IMultiValueConverter
    {
        public static VideoAvailabilityToVisibilityConverter Instance = new VideoAvailabilityToVisibilityConverter();

        #region IMultiValueConverter Members
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // value[1] is a gate: when it is false the result is Collapsed whatever value[0] or
            // the parameter is. Otherwise value[0] decides: true gives Collapsed, or Visible with
            // Reverse, and false gives the opposite. Non-bool inputs give null.
            if (value[0] is bool v1 && value[1] is bool v2)
            {
                var hiddenValue = v1 && v2;
                if (!v2)
                {
                    return Visibility.Collapsed;
                }

                if (parameter?.ToString() == "Reverse")
                {
                    return hiddenValue ? Visibility.Visible : Visibility.Collapsed;
                }

                return hiddenValue ? Visibility.Collapsed : Visibility.Visible;
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
