/*
 * Lets the user pick one script of the open package through two linked combo boxes: an owner box
 * that filters by category or screen, and a name box listing the matching scripts. ReloadItems
 * walks the package's scripts, derives an owner name and a display label for each, and fills the
 * name box together with two lists kept index-aligned with its items. Selecting a name sets
 * CurrentScript from those lists, loads a file-based script's text from disk and raises
 * CurrentScriptChanged; opening either drop-down raises NameBoxOpened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

using Control = System.Windows.Controls.Control;
using ComboBox = System.Windows.Controls.ComboBox;
using SelectionChangedEventHandler = System.Windows.Controls.SelectionChangedEventHandler;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;


namespace Obdenix.Designer.Controls
{
    internal class ScriptSelector : TemplateControl
    {
        private ComboBox _scriptOwnerBox;
        private ComboBox _scriptNameBox;

        /// <summary>
        /// Parallel to the name box items: entry i is the script shown at index i. Any change to
        /// the name list must keep both lists aligned, or CurrentScript and CurrentObject will
        /// point at the wrong entry.
        /// </summary>
        private readonly List<ScriptInfo> _currentScripts = new List<ScriptInfo>();

        /// <summary>
        /// Same index as _currentScripts; holds the component that owns the script, or its screen
        /// when there is none.
        /// </summary>
        private readonly List<InfoObject> _currentObjects = new List<InfoObject>();

        public static readonly DependencyProperty CurrentScriptProperty = DependencyProperty.Register(
            "CurrentScript", typeof(ScriptInfo), typeof(ScriptSelector), new PropertyMetadata(null));

        public event SelectionChangedEventHandler CurrentScriptChanged;
        public event EventHandler NameBoxOpened;

        public ScriptInfo CurrentScript
        {
            get => (ScriptInfo)GetValue(CurrentScriptProperty);
            set => SetValue(CurrentScriptProperty, value);
        }

        public InfoObject CurrentObject
        {
            get
            {
                if (_scriptNameBox == null || _scriptNameBox.SelectedIndex < 0)
                    return null;

                return _currentObjects[_scriptNameBox.SelectedIndex];
            }
        }

        static ScriptSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScriptSelector), new FrameworkPropertyMetadata(typeof(ScriptSelector)));
        }

        /// <summary>
        /// The five fixed categories come first, and screen names found by ReloadItems are appended
        /// after them. Setting SelectedIndex to 0 selects "All" and raises SelectionChanged, which
        /// fills the name list.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            _scriptOwnerBox = GetTemplateChild("ScriptOwner") as ComboBox;
            _scriptNameBox = GetTemplateChild("ScriptName") as ComboBox;
            _scriptOwnerBox.SelectionChanged += ScriptOwnerBox_SelectionChanged;
            _scriptNameBox.SelectionChanged += ScriptNameBox_SelectionChanged;
            _scriptNameBox.DropDownOpened += Script_DropDownOpened;
            _scriptOwnerBox.DropDownOpened += Script_DropDownOpened;

            _scriptOwnerBox.Items.Add("All");
            _scriptOwnerBox.Items.Add("Data");
            _scriptOwnerBox.Items.Add("Global");
            _scriptOwnerBox.Items.Add("Timer");
            _scriptOwnerBox.Items.Add("Resource");

            _scriptOwnerBox.SelectedIndex = 0;
        }

        private void Script_DropDownOpened(object sender, EventArgs e)
        {
            NameBoxOpened.Invoke(this, e);
        }

        private void ScriptNameBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_scriptNameBox.SelectedIndex >= 0)
            {
                CurrentScript = _currentScripts[_scriptNameBox.SelectedIndex];
                // File scripts have their text reread from disk on every selection, so
                // script.Script reflects the current file.
                if (CurrentScript is FileScriptInfo)
                {
                    ReadScriptFromFile(CurrentScript as FileScriptInfo);
                }
            }
            else
            {
                CurrentScript = null;
            }
            CurrentScriptChanged(this, e);
        }

        private void ReadScriptFromFile(FileScriptInfo script)
        {
            // The path stored on the script is combined with the temporary package resources
            // folder of the main window's view model.
            var filePath = Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, script.Path);
            string content = File.ReadAllText(filePath);
            script.Script = content;
        }

        private void ScriptOwnerBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                ReloadItems();
            });
        }

        public void ReloadItems()
        {
            // Captured first because Items.Clear drops the selection, which raises
            // SelectionChanged and sets CurrentScript to null.
            var selectedScript = CurrentScript;
            _scriptNameBox.Items.Clear();

            var package = ObdenixProject.Package;

            _currentScripts.Clear();
            _currentObjects.Clear();

            foreach (var o in package.GetScripts<ScriptInfo>())
            {
                if (o.Item4 == null)  // continue if component is NOT (sub-)widget
                {
                    // select owner name
                    string ow_ni;
                    if (o.Item3 is DataEventScriptInfo)
                    {
                        ow_ni = "Data";
                    }
                    else if (o.Item3 is GlobalEventScriptInfo)
                    {
                        ow_ni = "Global";
                    }
                    else if (o.Item3 is TimerScriptInfo)
                    {
                        ow_ni = "Timer";
                    }
                    else if (o.Item3 is FileScriptInfo)
                    {
                        ow_ni = "Resource";
                    }
                    else    // in case we are dealing with an info object, add screens etc
                    {
                        // Scripts of other types are grouped under their screen: its Title, or
                        // "Screen N" with N the 1-based position in package.Screens, so the third
                        // untitled screen becomes "Screen 3". New screen names are appended to the
                        // owner box and are not removed here.
                        ow_ni = o.Item1.Title;

                        if (string.IsNullOrEmpty(ow_ni))
                            ow_ni = "Screen " + (package.Screens.IndexOf(o.Item1) + 1);

                        if (!_scriptOwnerBox.Items.Contains(ow_ni))
                            _scriptOwnerBox.Items.Add(ow_ni);
                    }

                    // select component name
                    string cmpnt_name = string.Empty;
                    if (o.Item2 is ControlInfo control)
                    {
                        // A control without a name is labelled by its display name instead.
                        if (control.Name is null || !control.Name.Any())

                            // no configured identifier for control, select type and ID
                            cmpnt_name = " (" + control.GetDisplayName(true, false, true) + ")";
                        else
                            cmpnt_name = " (" + control.Name + ")";
                    }
                    else if (o.Item2 is DataElementInfo dei)
                    {
                        // If this is for a datasource, show its name to the user
                        cmpnt_name = " (" + dei.Name + ")";
                    }

                    // Timer scripts always get the " (Timer)" suffix, replacing any component
                    // name.
                    if (o.Item3 is TimerScriptInfo)
                    {
                        cmpnt_name = " (Timer)";
                    }

                    // add hierarchy information to the control holding the code, if not displayed anyways
                    if (_scriptOwnerBox.SelectedValue.Equals("All"))
                        cmpnt_name = cmpnt_name + " [" + ow_ni + "]";

                    // add script if in the selected category
                    if (_scriptOwnerBox.SelectedValue.Equals("All") || _scriptOwnerBox.SelectedValue.Equals(ow_ni))
                    {
                        // Items, _currentScripts and _currentObjects are appended together so
                        // their indexes stay aligned. Under "All" the label also carries the
                        // owner, so a script OnTap on a control named Start of the second untitled
                        // screen shows as "OnTap (Start) [Screen 2]".
                        _scriptNameBox.Items.Add(o.Item3.Name + cmpnt_name);
                        _currentScripts.Add(o.Item3);
                        // The component is stored when present, otherwise the owner from Item1.
                        _currentObjects.Add((InfoObject)o.Item2 ?? o.Item1);
                    }
                }
            }

            if (selectedScript != null)
            {
                // IndexOf gives -1 when the previous script is not in the new list, which leaves
                // nothing selected.
                _scriptNameBox.SelectedIndex = _currentScripts.IndexOf(selectedScript);
            }
        }
    }
}
