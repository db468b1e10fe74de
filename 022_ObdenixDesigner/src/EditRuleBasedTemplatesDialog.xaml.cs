using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Obdenix.Designer
{
    /// <summary>
    /// A dialog for editing rule based templates.
    /// </summary>
    
    internal partial class EditRuleBasedTemplatesDialog : ObdenixWindow
    {
        /// <summary>
        /// A rule based tilte binding for the  designer's edit rules based template dialog.
        /// </summary>
        
        public class RuleBasedTemplateBinding : NotifyableObject
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>The name.</value>
            
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the template.
            /// </summary>
            /// <value>The template.</value>
            
            public TemplateInfo Template { get; set; }

            /// <summary>
            /// Gets or sets the rules.
            /// </summary>
            /// <value>The rules.</value>
            
            public ObdenixTemplateSelectorRuleCollection Rules { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is new.
            /// </summary>
            /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
            
            public bool IsNew { get; set; }

            /// <summary>
            /// Gets the rules text.
            /// </summary>
            /// <value>The rules text.</value>
            
            public string RulesText
            {
                get
                {
                    return $"{this.Rules?.Count ?? 0} rule(s) defined";
                }
            }
        }


        #region Fields (6)
        private bool _continueWithDialog;
        private double _width;
        private double _height;
        private TemplateInfo _masterTemplate;
        private ControlInfo _control;
        private ListElementInfo _listElement;
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EditRuleBasedTemplatesDialog"/> class.
        /// </summary>
        /// <param name="ruleBasedTemplates">The rule based templates.</param>
        /// <param name="control">The control.</param>
        /// <exception cref="MessageException">MessageException</exception>
        
        public EditRuleBasedTemplatesDialog(RuleBasedTemplateInfoCollection ruleBasedTemplates, ControlInfo control)
        {
            // Runs the whole setup through TryRun so a MessageException thrown below is reported
            // and leaves _continueWithDialog false, which makes OnLoaded close the window.
            WindowExtensions.TryRun(this, () =>
            {
                // initialize the designer
                this.InitializeComponent();
                
                // check control info
                _control = control.GetOrThrowIfNull(nameof(control));

                // determine width, height and source
                double width = 0;
                double height = 0;
                string source = null;
                TemplateInfo masterTemplate = null;
                // Only ListView2Info, TileView2Info and TileInfo supply a size, source and master
                // template; any other control leaves source null, so the binding check below
                // rejects it.
                ListView2Info listview2 = control as ListView2Info;
                if (listview2 != null)
                {
                    width = listview2.Width;
                    height = listview2.Height;
                    source = listview2.Source;
                    masterTemplate = listview2.Template;
                }
                else
                {
                    TileView2Info tileview2 = control as TileView2Info;
                    if (tileview2 != null)
                    {
                        width = tileview2.Width;
                        height = tileview2.Height;
                        source = tileview2.Source;
                        masterTemplate = tileview2.Template;
                    }
                    else
                    {
                        TileInfo tile = control as TileInfo;
                        if (tile != null)
                        {
                            width = tile.Width;
                            height = tile.Height;
                            source = tile.Source;
                            masterTemplate = tile.Template;
                            // Only a TileInfo sets the TemplateDesignerAcTile flag;
                            // OpenEditTemplateDialog reads it back and carries it into the scope
                            // it opens for the template editor.
                            ObjectContext.Set(ObjectContextID.TemplateDesignerAcTile, true);
                        }
                    }
                }

                // make sure source is a valid listview binding
                BindingInfo bindingInfo = BindingHelper.GetBindingInfo(source);
                // Both a missing binding and a source that is not a ListElementInfo are reported
                // with the same message, so the user only sees that no valid data source is
                // chosen.
                if (bindingInfo.Binding == null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_PleaseSelectAValidDataSourceFirst_"));
                }
                else if (!(bindingInfo.Source is ListElementInfo))
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_PleaseSelectAValidDataSourceFirst_"));
                }
                
                ListElementInfo listElement = null;

                // make sure to get the right hidden list element (if any)
                if (bindingInfo.Binding is MultiBinding multiBinding)
                {
                    // For a MultiBinding the list is named by its ConverterParameter; a hidden
                    // list element with that name wins over the visible element of the same name.
                    string sourceIdent = multiBinding.ConverterParameter as string;
                    listElement = ObdenixProject.Package.Data.GetHiddenListElement(sourceIdent);
                    if (listElement == null)
                    {
                        listElement = ObdenixProject.Package.Data.Elements[sourceIdent] as ListElementInfo;
                    }
                }

                // Falls back to the binding's own source when there is no MultiBinding or neither
                // lookup found a list element.
                if (listElement == null)
                {
                    listElement = bindingInfo.Source as ListElementInfo;
                }

                if (listElement == null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_PleaseSelectAValidDataSourceFirst_"));
                }

                // save width and height
                _width = width;
                _height = height;
                _listElement = listElement;
                _masterTemplate = masterTemplate;

                // add the inital binding
                this.RuleBasedTemplateBindings = new ObservableCollection<RuleBasedTemplateBinding>();
                // A null or empty collection yields an empty list; the user can still add layouts
                // before pressing OK.
                if ((ruleBasedTemplates != null) && (ruleBasedTemplates.Count > 0))
                {
                    foreach (RuleBasedTemplateInfo template in ruleBasedTemplates)
                    {
                        // An entry whose rules fail to parse is dropped from the list without
                        // notice, so pressing OK writes the collection back without it.
                        try
                        {
                            RuleBasedTemplateBinding templateBinding = new RuleBasedTemplateBinding()
                            {
                                Name = template.Name,
                                Rules = ObdenixTemplateSelectorRuleCollection.Parse(template.Rules),
                                Template = template.Template
                            };
                            this.RuleBasedTemplateBindings.Add(templateBinding);
                        }
                        catch { }
                    }
                }
                
                // continue with dialog
                _continueWithDialog = true;
            });
        }


        #endregion Constructor


        #region Properties (2)


        /// <summary>
        /// Gets or sets the rule based templates.
        /// </summary>
        /// <value>The rule based templates.</value>
        
        public RuleBasedTemplateInfoCollection RuleBasedTemplates { get; set; }

        /// <summary>
        /// Gets or sets the rule based title bindings.
        /// </summary>
        /// <value>The rule based title bindings.</value>
        
        public ObservableCollection<RuleBasedTemplateBinding> RuleBasedTemplateBindings { get; set; }


        #endregion Properties


        #region Event/UI handlers (10)


        /// <summary>
        /// Handles the load event of the form.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Close is called but the method does not return, so the TryRun below still runs and
            // assigns the items source.
            if (!_continueWithDialog)
            {
                this.Close();
            }

            WindowExtensions.TryRun(this, async () =>
            {
                this.RuleBasedTemplatesBox.ItemsSource = this.RuleBasedTemplateBindings;
            });
        }


        /// <summary>
        /// Called when the edit rule-based template button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRuleBasedTemplatesBoxEditTemplateButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // extract business context
                Button button = sender as Button;
                // The button sits inside an item template, so its ListBoxItem ancestor carries the
                // layout it belongs to.
                ListBoxItem item = button.GetParent<ListBoxItem>();
                RuleBasedTemplateBinding templateBinding = item.Content as RuleBasedTemplateBinding;
                if (templateBinding != null)
                {
                    this.OpenEditTemplateDialog(templateBinding);
                }
            });
        }


        /// <summary>
        /// Opens the edit template dialog.
        /// </summary>
        /// <param name="templateBinding">The template binding.</param>
        private void OpenEditTemplateDialog(RuleBasedTemplateBinding templateBinding)
        {
            // These values are read before BeginScope so the outer designer state can be handed to
            // the nested template editor as its parent context.
            object oldTemplateDesignerAcTile = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerAcTile, false);
            bool oldTemplateDesignerActive = ObjectContext.Get<bool>(ObjectContextID.TemplateDesignerActive);
            object oldTemplateDesignerSModel = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSModel);
            using (ObjectContext.BeginScope())
            {
                ObjectContext.Set(ObjectContextID.TemplateDesignerActive, true);
                ObjectContext.Set(ObjectContextID.TemplateDesignerAcTile, oldTemplateDesignerAcTile);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSource, _listElement);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSModel, _control);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSrcIdx, 0);
                // Records whether a template designer was already active, so the editor knows it
                // runs as a sub-designer of that one.
                ObjectContext.Set(ObjectContextID.TemplateDesignerSubDes, oldTemplateDesignerActive);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSubMdl, oldTemplateDesignerSModel);

                // A layout that has never been edited starts from the control's master template
                // instead of its own empty TemplateInfo.
                TemplateInfo rootTemplate = templateBinding.IsNew ? _masterTemplate : templateBinding.Template;
                EditTemplateDialog dialog = new EditTemplateDialog(_width, _height, rootTemplate)
                {
                    Owner = MainWindow.Current
                };
                if (dialog.ShowDialog() == true)
                {
                    templateBinding.Template = dialog.ViewModel.Template;
                    // After the first accepted edit the layout keeps its own template and no
                    // longer falls back to the master template.
                    templateBinding.IsNew = false;
                }
            }
        }


        /// <summary>
        /// Called when the edit rules button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRuleBasedTemplatesBoxEditRulesButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // extract business context
                Button button = sender as Button;
                ListBoxItem item = button.GetParent<ListBoxItem>();
                // Unlike the other handlers there is no null check here, so an item whose content
                // is not a RuleBasedTemplateBinding throws inside TryRun.
                RuleBasedTemplateBinding templateBinding = item.Content as RuleBasedTemplateBinding;

                // display dialog
                EditRuleBasedTemplatesRulesDialog dialog = new EditRuleBasedTemplatesRulesDialog(templateBinding.Rules, _listElement.Columns)
                {
                    Owner = MainWindow.Current
                };
                if (dialog.ShowDialog() == true)
                {
                    // clear old rules
                    templateBinding.Rules.Clear();
                    dialog.Rules.ForEach(r => templateBinding.Rules.Add(r));

                    // update rules text
                    templateBinding.RaisePropertyChanged(nameof(templateBinding.RulesText));
                }
            });
        }


        /// <summary>
        /// Called when the delete button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRuleBasedTemplatesBoxDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // extract business context
                Button button = sender as Button;
                ListBoxItem item = button.GetParent<ListBoxItem>();
                var templateBinding = item.Content as RuleBasedTemplateBinding;
                if (templateBinding != null)
                {
                    this.RuleBasedTemplateBindings.Remove(templateBinding);
                }
            });
        }


        private void OnRuleBasedTemplatesBoxMoveButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                Button button = sender as Button;
                string mode = button.Tag as string;
                ListBoxItem item = button.GetParent<ListBoxItem>();
                RuleBasedTemplateBinding templateBinding = item.Content as RuleBasedTemplateBinding;
                // Index is -1 when the item is not in the list; MoveUp then does nothing, while
                // MoveDown would call Move with -1.
                int index = RuleBasedTemplateBindings.IndexOf(templateBinding);

                if (mode == "MoveUp")
                {
                    if (index > 0)
                    {
                        RuleBasedTemplateBindings.Move(index, index - 1);
                    }
                }
                else if (mode == "MoveDown")
                {
                    // The order of the layouts is the order written on OK, so moving changes which
                    // layout's rules are tried first.
                    if (index < RuleBasedTemplateBindings.Count - 1)
                    {
                        RuleBasedTemplateBindings.Move(index, index + 1);
                    }
                }
            });
        }


        /// <summary>
        /// Called when the add title binding button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        
        private void OnAddRuleBasedTemplateButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                RuleBasedTemplateBinding templateBinding = new RuleBasedTemplateBinding();

                // add new title binding
                templateBinding.Name = "Template";
                // A new layout starts with no rules, so OK is refused until at least one rule is
                // added through Edit rules.
                templateBinding.Rules = new ObdenixTemplateSelectorRuleCollection();
                templateBinding.Template = new TemplateInfo();
                // IsNew makes the first Edit template open on the master template rather than on
                // this empty TemplateInfo.
                templateBinding.IsNew = true;
                this.RuleBasedTemplateBindings.Add(templateBinding);
            });
        }


        /// <summary>
        /// Called when the OK button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // make sure that all rule based titles have at least one rule
                if (this.RuleBasedTemplateBindings.Any(s => { return (s.Rules == null) || (s.Rules.Count == 0); }))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditRuleBasedTemplatesDialog_AtLeastOneTemplateHasNotDefinedAnyRules_"));
                    this.RuleBasedTemplatesBox.Focus();
                    return;
                }

                // set template collection
                this.RuleBasedTemplates = new RuleBasedTemplateInfoCollection();
                foreach (RuleBasedTemplateBinding templateBinding in this.RuleBasedTemplateBindings)
                {
                    RuleBasedTemplateInfo template = new RuleBasedTemplateInfo()
                    {
                        Name = templateBinding.Name,
                        Rules = templateBinding.Rules.ToStringRepresentation(),
                        Template = templateBinding.Template
                    };
                    this.RuleBasedTemplates.Add(template);
                }

                // set dialog result
                this.DialogResult = true;
            });
        }


        /// <summary>
        /// Called when the cancel button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                this.DialogResult = false;
            });
        }
        
        
        /// <summary>
        /// Called when the users double clicks an item in the rule base template list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>

        private void RuleBasedTemplatesBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // check wether the event source is a text box ... then ignore it
            DependencyObject source = e.OriginalSource as DependencyObject;
            // Double-clicks inside the name TextBox are for editing text, so they must not open
            // the template editor.
            if (source.GetParent<TextBox>() != null)
            {
                return;
            }

            // get the selected list view item
            ListBoxItem listViewItem = source.GetParent<ListBoxItem>();
            if (listViewItem != null)
            {
                RuleBasedTemplateBinding templateBinding = (listViewItem as ListBoxItem).Content as RuleBasedTemplateBinding;
                if (templateBinding != null)
                {
                    this.OpenEditTemplateDialog(templateBinding);
                }
            }
        }


        #endregion Event/UI handlers
    }
}
