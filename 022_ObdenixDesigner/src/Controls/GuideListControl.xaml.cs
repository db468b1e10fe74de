/*
 * A start-page list of seven guide entries, built in code in a fixed order and set as the list
 * box's items. Each entry gets a localized title and description through resource keys, an image,
 * a target and a Category tag. On Loaded, the Update entry's visibility is bound to the view
 * model's NewProductVersion. A left click on an entry acts on its tag: a Uri entry opens its
 * BrowserUrl, Connect shows the box management dialog, and Update asks for confirmation and then
 * runs the designer update.
 */
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Administration.ManageBoxViews;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls
{
    public partial class GuideListControl : UserControl
    {
        /// <summary>
        /// Kept so the Loaded handler can bind this one entry's visibility.
        /// </summary>
        readonly CategoryItem _updateCategoryItem;

        public GuideListControl()
        {
            this.InitializeComponent();


            var categoryItems = new List<CategoryItem>();

            var gettingStartedItem = new CategoryItem();
            // Ties each localized property to a resource key instead of a fixed string; the URL
            // properties of most entries are set the same way.
            LocalizationManager.SetResourceValue(LocalizationManager.Property(gettingStartedItem, CategoryItem.TitleProperty), "GuideListControl_GettingStarted");
            LocalizationManager.SetResourceValue(LocalizationManager.Property(gettingStartedItem, CategoryItem.DescriptionProperty), "GuideListControl_LearnHowToUseObdenixFromScratch");
            gettingStartedItem.ImageUrl = "/Obdenix.Designer;component/Resources/Images/Icon_Get_Started.png";
            LocalizationManager.SetResourceValue(LocalizationManager.Property(gettingStartedItem, CategoryItem.BrowserUrlProperty), "GuideListControl_Https_obdenix_rocks_designer_get_started");
            gettingStartedItem.Tag = Category.Uri;
            categoryItems.Add(gettingStartedItem);

            var helpCenterItem = new CategoryItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(helpCenterItem, CategoryItem.TitleProperty), "_General_HelpCenter");
            LocalizationManager.SetResourceValue(LocalizationManager.Property(helpCenterItem, CategoryItem.DescriptionProperty), "GuideListControl_SeeTheCompleteDocumentation");
            helpCenterItem.ImageUrl = "/Obdenix.Designer;component/Resources/Images/Icon_Help_Center.png";
            LocalizationManager.SetResourceValue(LocalizationManager.Property(helpCenterItem, CategoryItem.BrowserUrlProperty), "_General_Https_help_obdenix_com_en_");
            helpCenterItem.Tag = Category.Uri;
            categoryItems.Add(helpCenterItem);

            var videoTutorialsItem = new CategoryItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(videoTutorialsItem, CategoryItem.TitleProperty), "_General_VideoTutorials");
            LocalizationManager.SetResourceValue(LocalizationManager.Property(videoTutorialsItem, CategoryItem.DescriptionProperty), "GuideListControl_ViewSomeInterestingVideosWithinOurYouTubeChannel");
            videoTutorialsItem.ImageUrl = "/Obdenix.Designer;component/Resources/Images/Icon_Video_Tutorial.png";
            LocalizationManager.SetResourceValue(LocalizationManager.Property(videoTutorialsItem, CategoryItem.BrowserUrlProperty), "VideosIntroduction_Https_www_youtube_com_playlist_list_PLw2o2jZ6sp2U6XHE0gpMqvX");
            videoTutorialsItem.Tag = Category.Uri;
            categoryItems.Add(videoTutorialsItem);

            var templatesItem = new CategoryItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(templatesItem, CategoryItem.TitleProperty), "_General_Templates");
            LocalizationManager.SetResourceValue(LocalizationManager.Property(templatesItem, CategoryItem.DescriptionProperty), "GuideListControl_GetInspiredAboutTheObdenixPossibilitiesInOurTemplatePortal");
            templatesItem.ImageUrl = "/Obdenix.Designer;component/Resources/Images/Icon_Templates.png";
            LocalizationManager.SetResourceValue(LocalizationManager.Property(templatesItem, CategoryItem.BrowserUrlProperty), "_General_Https_obdenix_rocks_designer_templates_en");
            templatesItem.Tag = Category.Uri;
            categoryItems.Add(templatesItem);

            var supportItem = new CategoryItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(supportItem, CategoryItem.TitleProperty), "_General_Support");
            LocalizationManager.SetResourceValue(LocalizationManager.Property(supportItem, CategoryItem.DescriptionProperty), "GuideListControl_YouNeedAdditionalHelp_GetInTouchWithUs");
            supportItem.ImageUrl = "/Obdenix.Designer;component/Resources/Images/Icon_Support.png";
            // This entry sets its mail link directly rather than through a resource key.
            supportItem.BrowserUrl = "mailto:support@helpdesk.example";
            supportItem.Tag = Category.Uri;
            categoryItems.Add(supportItem);

            var connectItem = new CategoryItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(connectItem, CategoryItem.TitleProperty), "_General_Connect_1_2_3");
            LocalizationManager.SetResourceValue(LocalizationManager.Property(connectItem, CategoryItem.DescriptionProperty), "GuideListControl_ConnectYourObdenixBoxWithTheObdenixDesigner");
            connectItem.ImageUrl = "/Obdenix.Designer;component/Resources/Images/TopMenu/manage.png";
            // Empty because a Connect entry opens a dialog rather than a link.
            connectItem.BrowserUrl = string.Empty;
            connectItem.Tag = Category.Connect;
            categoryItems.Add(connectItem);

            var updateItem = new CategoryItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(updateItem, CategoryItem.TitleProperty), "GuideListControl_Update");
            LocalizationManager.SetResourceValue(LocalizationManager.Property(updateItem, CategoryItem.DescriptionProperty), "GuideListControl_CheckForTheLatestVersionToHaveTheNewestFeatures");
            updateItem.ImageUrl = "/Obdenix.Designer;component/Resources/Images/Icon_Update.png";
            // Empty because an Update entry starts the updater rather than opening a link.
            updateItem.BrowserUrl = string.Empty;
            updateItem.Tag = Category.Update;
            _updateCategoryItem = updateItem;
            categoryItems.Add(updateItem);

            // The order of additions is the order shown.
            this.GuideListBox.ItemsSource = categoryItems;

            this.Loaded += this.GuideListControl_Loaded;
        }

        private void GuideListControl_Loaded(object? sender, EventArgs e)
        {
            // Done in Loaded rather than in the constructor so that DataContext can be read.
            // Source is the DataContext object at that moment, not a binding to DataContext, so a
            // later DataContext change is not followed.
            Binding binding = new Binding();
            binding.Source = this.DataContext;
            binding.Path = new PropertyPath(nameof(ViewModels.MainWindowViewModel.NewProductVersion));
            binding.Converter = NullToVisibilityConverter.Instance;

            // Only the Update entry is bound; every other entry keeps IsItemVisible at its Visible
            // default.
            _updateCategoryItem.SetBinding(CategoryItem.IsItemVisibleProperty, binding);

        }

        public async void ListViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores clicks whose sender is not a ListViewItem or whose DataContext is not a
            // CategoryItem.
            var item = (sender as ListViewItem)?.DataContext as CategoryItem;
            if (item == null)
            {
                return;
            }

            switch (item.Tag)
            {
                case Category.Uri:
                    // A Uri entry with a blank BrowserUrl does nothing.
                    if (item.BrowserUrl.IsNotNullOrWhiteSpace())
                    {
                        Obdenix.Common.Helpers.ProcessHelper.OpenPath(item.BrowserUrl);
                    }
                    break;
                case Category.Connect:
                    // The dialog is modal and owned by the application's main window, and runs
                    // through that window's dispatcher.
                    Application.Current.MainWindow.TryRunWithDispatcher(() =>
                    {
                        var view = new ObdenixBoxManageDialog() { Owner = Application.Current.MainWindow };
                        view.ShowDialog();
                        return;
                    });
                    break;
                case Category.Update:
                    // If the user declines, the handler returns before the update starts.
                    if (!MessageBoxHelper.Confirm(Application.Current.MainWindow,
                            $"{ResourcesHelper.GetValue("DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa", "\n")}"))
                    {
                        return;
                    }

                    // Awaited so the handler continues only once the update call returns; the
                    // method is async void because it is an event handler.
                    await Application.Current.MainWindow.TryRunWithDispatcherAsync(async () =>
                    {
                        await DesignerHelper.UpdateDesignerAsync(Application.Current.MainWindow);
                        return;
                    });
                    break;
            }
        }

        /// <summary>
        /// One row's data. Each value is a dependency property, so it can take a localized resource
        /// binding or, for IsItemVisible, a data binding.
        /// </summary>
        class CategoryItem : ListView2Item
        {
            public static readonly DependencyProperty TitleProperty =
                DependencyProperty.RegisterAttached(nameof(Title), typeof(string), typeof(CategoryItem), new PropertyMetadata(null));

            public string Title
            {
                get { return (string)GetValue(TitleProperty); }
                set { SetValue(TitleProperty, value); }
            }

            public static readonly DependencyProperty DescriptionProperty =
                DependencyProperty.RegisterAttached(nameof(Description), typeof(string), typeof(CategoryItem), new PropertyMetadata(null));

            public string Description
            {
                get { return (string)GetValue(DescriptionProperty); }
                set { SetValue(DescriptionProperty, value); }
            }

            public static readonly DependencyProperty ImageUrlProperty =
                DependencyProperty.RegisterAttached(nameof(ImageUrl), typeof(string), typeof(CategoryItem), new PropertyMetadata(null));

            public string ImageUrl
            {
                get { return (string)GetValue(ImageUrlProperty); }
                set { SetValue(ImageUrlProperty, value); }
            }

            public static readonly DependencyProperty BrowserUrlProperty =
                DependencyProperty.RegisterAttached("BrowserUrl", typeof(string), typeof(CategoryItem), new PropertyMetadata(null));

            public string BrowserUrl
            {
                get { return (string)GetValue(BrowserUrlProperty); }
                set { SetValue(BrowserUrlProperty, value); }
            }

            /// <summary>
            /// Tag defaults to Category.Connect, so an entry whose tag is never set would open the
            /// management dialog when clicked.
            /// </summary>
            public static readonly DependencyProperty TagProperty =
                DependencyProperty.RegisterAttached("Tag", typeof(Category), typeof(CategoryItem), new PropertyMetadata(Category.Connect));

            public Category Tag
            {
                get { return (Category)GetValue(TagProperty); }
                set { SetValue(TagProperty, value); }
            }

            /// <summary>
            /// Visibility rather than a bool, so the bound value can be used directly.
            /// </summary>
            public static readonly DependencyProperty IsItemVisibleProperty =
                DependencyProperty.Register(nameof(IsItemVisible), typeof(Visibility), typeof(CategoryItem), new PropertyMetadata(Visibility.Visible));

            public Visibility IsItemVisible
            {
                get { return (Visibility)GetValue(IsItemVisibleProperty); }
                set { SetValue(IsItemVisibleProperty, value); }
            }
        }
    }
}
