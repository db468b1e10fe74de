using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using System.ComponentModel;
using System.Windows.Documents;
using Path = System.IO.Path;

namespace Obdenix.Designer
{
    /// <summary>
    /// An instance of this class is a dialog window that lists the scripts referencing a flow
    /// and provides links to edit them.
    /// </summary>
    public partial class ShowFlowReferencesDialog
    {
        /// <summary>
        /// Keys are script instances; a script listed twice makes Dictionary.Add throw, so the
        /// caller must pass each script once.
        /// </summary>
        private Dictionary<ScriptInfo, string?> _scriptNameMap;

        /// <summary>
        /// Gets or sets the name of the flow.
        /// </summary>
        public string? FlowName { get; set; }

        /// <summary>
        /// Gets or sets a description for the hint.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowFlowReferencesDialog" /> class.
        /// </summary>
        /// <param name="flowName">The name of the flow.</param>
        /// <param name="scripts">The scripts to show.</param>
        /// <param name="scriptNames">The names of the scripts to show.</param>
        internal ShowFlowReferencesDialog(string flowName, List<ScriptInfo> scripts, List<string?> scriptNames)
        {
            InitializeComponent();

            scripts.ThrowIfNull(nameof(scripts));
            scriptNames.ThrowIfNull(nameof(scriptNames));

            _scriptNameMap = new Dictionary<ScriptInfo, string?>();

            // Names are paired with scripts by index only when both lists have the same length; on
            // any mismatch every supplied name is ignored and each script shows its own Name.
            if (scripts.Count == scriptNames.Count)
            {
                for (int i = 0; i < scripts.Count; ++i)
                {
                    _scriptNameMap.Add(scripts[i], scriptNames[i]);
                }
            }
            else
            {
                foreach (var script in scripts)
                {
                    _scriptNameMap.Add(script, script.Name);
                }
            }

            FlowName = flowName;
            // FlowName is set just above from a non-nullable parameter, so the null-forgiving
            // operator only quiets the nullable property type.
            this.Description = ResourcesHelper.GetValue("General_SectionFlowReferencesDesc_0", FlowName!);

            // The window binds to itself so the Description TextBlock in the XAML resolves against
            // this instance.
            this.DataContext = this;
        }

        /// <summary>
        /// Called, when the window was loaded. Adds the scripts.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Filling the list runs after loading, when ScriptPanel exists; TryRun wraps the work
            // so a failure in one lookup does not escape the Loaded handler.
            this.TryRun(() =>
            {
                this.AddScripts();
            });
        }

        /// <summary>
        /// Called, when the OK button has been clicked. Closes the dialog.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Called, when the dialog should be filled with the scripts.
        /// </summary>
        private void AddScripts()
        {
            // TryFindResource returns null when no LinkButton style exists, and the buttons then
            // fall back to the default button look instead of failing.
            var style = Application.Current.TryFindResource("LinkButton") as Style;

            foreach (var scriptNamePair in _scriptNameMap)
            {
                ScriptInfo script = scriptNamePair.Key;

                StackPanel panel = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                };

                panel.Children.Add(new DisplayImageOrIcon()
                {
                    Source = this.GetIconUriStringForScript(script),
                });

                // The script travels in Tag so the shared click handler can tell which link was
                // pressed.
                Button button = new Button()
                {
                    Content = this.GetDisplayNameForScript(script, scriptNamePair.Value),
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = script,
                    Style = style,
                };

                button.Click += this.OnLinkButtonClickForScript;

                panel.Children.Add(button);

                this.ScriptPanel.Children.Add(panel);
            }
        }

        /// <summary>
        /// Called, when a script button has been clicked.
        /// </summary>
        /// <param name="sender">The button.</param>
        /// <param name="e">Unused.</param>
        private void OnLinkButtonClickForScript(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement button)
            {
                if (button.Tag is ScriptInfo script)
                {
                    // Only Ctrl alone counts; Ctrl with Shift or Alt is treated as a plain click
                    // and closes the dialog.
                    var withControl = Keyboard.Modifiers == ModifierKeys.Control;

                    var window = MainWindow.Current;

                    var item = window.GetScriptItem(script) as TreeViewLeafItem;

                    // The dialog is hidden first so the editor opened next is not covered by it;
                    // with Ctrl it reappears afterwards.
                    this.Hide();
                    
                    window.EditScript(item);

                    if (withControl)
                    {
                        this.Show();
                    }
                    else
                    {
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the icon URI string for a script.
        /// </summary>
        /// <param name="script">The script to get the icon for.</param>
        /// <returns>The icon URI string for the script.</returns>
        private string GetIconUriStringForScript(ScriptInfo script)
        {
            // Checks go from specific subtypes to the generic controls icon, so a new script type
            // without its own branch shows the controls icon.
            if (script is TimerScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/timer.png";
            }

            if (script is FunctionScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/global_function.png";
            }

            if (script is GlobalEventScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/global_event.png";
            }

            if (script is ActivationScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/screen_activation.png";
            }

            if (script is DataEventScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/data_refresh.png";
            }

            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/controls.png";
        }
        /// <summary>
        /// Gets the title for a script with name that is not the name itself (i.e. activation scripts and data event scripts).
        /// </summary>
        /// <param name="script">The script to analyze.</param>
        /// <param name="title">The title from the dictionary.</param>
        /// <returns>The name of the script</returns>
        private string? GetDisplayNameForScript(ScriptInfo script, string? title)
        {
            // Activation and data event scripts are shown under their owning screen title or data
            // element name, ignoring the supplied name; script.Name is the fallback when no owner
            // is found.
            if (script is ActivationScriptInfo)
            {
                return ObdenixProject.Package.Screens.FirstOrDefault(s => s.ActivationScript == script)?.Title ?? script.Name;
            }

            if (script is DataEventScriptInfo)
            {
                return ObdenixProject.Package.Data.Elements.FirstOrDefault(e => e.Events.Any(ev => ev == script))?.Name ?? script.Name;
            }

            // A null name from the caller falls back to the script's own Name, which may still be
            // null.
            return title ?? script.Name;
        }
    }
}
