/*
 * Shows a picker of built-in script templates read from a JSON file embedded in the assembly.
 * LoadScripts sorts the entries by their Category text into five observable collections, and each
 * collection is bound to its own list view once the window has loaded. A single click on an item's
 * grid sets SelectedScript. A second click within 300 ms also sets DialogResult to true, which
 * closes the dialog with that script as the result. The nested Script class holds one template
 * entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Reflection;

using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Newtonsoft.Json;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for AddNewScriptDialog.xaml
/// </summary>
internal partial class AddNewScriptDialog : ObdenixWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Backing field for SelectedScript; it stays null until an item is clicked.
    /// </summary>
    Script _selectedScript;
    /// <summary>
    /// Each category collection is empty until LoadScripts fills it once from OnLoaded.
    /// </summary>
    public ObservableCollection<Script> ScriptsTimer { get; set; } = new ObservableCollection<Script>();
    public ObservableCollection<Script> ScriptsUserInteraction { get; set; } = new ObservableCollection<Script>();
    public ObservableCollection<Script> ScriptsSIPPhone { get; set; } = new ObservableCollection<Script>();
    public ObservableCollection<Script> ScriptsGeneric { get; set; } = new ObservableCollection<Script>();
    public ObservableCollection<Script> ScriptsErrorHandling { get; set; } = new ObservableCollection<Script>();
    public Script SelectedScript
    {
        get { return _selectedScript; }
        set
        {
            // Script does not override equality here, so this compares references and skips the
            // notification when the same item is clicked again.
            if (_selectedScript != value)
            {
                _selectedScript = value;
                OnPropertyChanged(nameof(SelectedScript));
            }
        }
    }
    public AddNewScriptDialog(PackageInfoTypes packageType)
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The collections are filled before the list views are bound, so each view receives its
        // full list when ItemsSource is set.
        LoadScripts();
        TimerListView.ItemsSource = ScriptsTimer;
        UserInteractionListView.ItemsSource = ScriptsUserInteraction;
        SIPPhoneListView.ItemsSource = ScriptsSIPPhone;
        GenericListView.ItemsSource = ScriptsGeneric;
        ErrorHandlingListView.ItemsSource = ScriptsErrorHandling;
    }



    private void LoadScripts()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Manifest resource names follow the folder path joined with dots, so the file is looked
        // up as the assembly name, then Resources.Scripts, then scripts.json.
        string resourceName = $"{assembly.GetName().Name}.Resources.Scripts.scripts.json";
        using (var stream = assembly.GetManifestResourceStream(resourceName))
        using (var reader = new StreamReader(stream))
        {
            var serializer = new JsonSerializer();
            // The file is read as a JSON array, and each element is built through Script's
            // JsonConstructor.
            var scripts = (List<Script>)serializer.Deserialize(reader, typeof(List<Script>));
            foreach (var script in scripts)
            {
                // The match is exact and case-sensitive, so an entry whose category is none of
                // these five labels is added to no list.
                switch (script.Category)
                {
                    case "Timer":
                        ScriptsTimer.Add(script);
                        break;
                    case "UserInteraction":
                        ScriptsUserInteraction.Add(script);
                        break;
                    case "SIPPhone":
                        ScriptsSIPPhone.Add(script);
                        break;
                    case "Generic":
                        ScriptsGeneric.Add(script);
                        break;
                    case "ErrorHandling":
                        ScriptsErrorHandling.Add(script);
                        break;
                }
            }
        }
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a window shown with ShowDialog closes it and hands this value
        // back to the caller.
        DialogResult = false;
    }
    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    /// <summary>
    /// Starting at MinValue makes the first click too far from the last one to count as a double
    /// click.
    /// </summary>
    private DateTime _lastClickTime = DateTime.MinValue;
    private const int DoubleClickThreshold = 300; // in milliseconds

    /// <summary>
    /// Double clicks are detected by hand from the time between clicks. For example, clicks at 0 ms
    /// and 250 ms select the item and close the dialog, while a second click at 400 ms only selects
    /// it again.
    /// </summary>
    private void OnSelectScriptClick(object sender, MouseButtonEventArgs e)
    {
        DateTime now = DateTime.Now;
        if ((now - _lastClickTime).TotalMilliseconds <= DoubleClickThreshold)
        {
            // The script is taken from the grid that received this click, so the item returned is
            // always the one under the second click.
            if (sender is ExtendedGrid extendedGrid && extendedGrid.DataContext != null)
            {
                if (extendedGrid.DataContext is Script script)
                {
                    SelectedScript = script;
                    DialogResult = true;
                }
            }
        }
        else
        {
            if (sender is ExtendedGrid extendedGrid && extendedGrid.DataContext != null)
            {
                if (extendedGrid.DataContext is Script script)
                {
                    SelectedScript = script;
                }
            }

        }
        // The time is stored after every click, including one that closes the dialog.
        _lastClickTime = now;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

internal partial class AddNewScriptDialog
{
    public class Script : INotifyPropertyChanged
    {
        string _name;
        string _tag;
        string _category;
        public string _icon;       
        public string _description;
        private int _relevance;

        /// <summary>
        /// Name and Description pass the stored value through ResourcesHelper.GetValue on every
        /// read, while their setters store the raw value unchanged.
        /// </summary>
        public string Name
        {
            get { return ResourcesHelper.GetValue(_name); }
            set { _name = value; }
        }
        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
        public string Description
        {
            get { return ResourcesHelper.GetValue(_description); }
            set { _description = value; }
        }
        public int Relevance
        {
            get { return _relevance; }
            set { _relevance = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Newtonsoft.Json matches JSON property names to these parameter names without regard to
        /// case; a property missing from the JSON gets the type's default value, such as null or 0.
        /// </summary>
        [JsonConstructor]
        public Script(string name, string tag, string category, string icon, string description, int relevance)
        {
            this.Name = name;
            this.Tag = tag;
            this.Category = category;
            this.Icon = icon;
            this.Description = description;
            this.Relevance = relevance;
        }
    }
}
