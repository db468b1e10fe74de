/*
 * Shows a designer preview of a tile list: each row of a bound list element is drawn as a tile,
 * built from the model's template or from a rule-based template. Model changes go through
 * UpdateVisualOnModelChanged, which rebuilds the binding in UpdateSource. Setting that binding
 * fires OnItemsSourceChanged, and UpdateItemsSource then fills BaseControl with one Grid per row.
 * The fields _binding and _bindingText are shared between UpdateSource and UpdateItemsSource, so
 * the binding must be built before the tiles are filled. Double-clicking opens the template
 * editor, and dropping a list element sets the source.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    internal class TileView2Item : DesignerControl<System.Windows.Controls.ItemsControl, DataModels.TileView2Info>, IResizeAction
    {
        /// <summary>
        /// Binding built by the last UpdateSource call, or null when Source is empty;
        /// UpdateItemsSource reads it to find which collection to draw.
        /// </summary>
        private System.Windows.Data.BindingBase _binding;
        /// <summary>
        /// Element name with parameters from the designer binding; a binding is applied only when
        /// this text is non-empty.
        /// </summary>
        private string _bindingText;
        private UniversalWrapPanel _itemsPanel;

        public static readonly System.Windows.DependencyProperty ItemsSourceProperty =
            System.Windows.DependencyProperty.Register(
                "ItemsSource",
                typeof(System.Collections.IEnumerable),
                typeof(TileView2Item),
                new System.Windows.PropertyMetadata(
                    null,
                    new System.Windows.PropertyChangedCallback(OnItemsSourcePropertyChanged)));

        public System.Collections.IEnumerable ItemsSource
        {
            get
            {
                return (System.Collections.IEnumerable)this.GetValue(TileView2Item.ItemsSourceProperty);
            }
            set
            {
                this.SetValue(TileView2Item.ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Routes the WPF static change callback to the overridable instance method.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(
            System.Windows.DependencyObject d,
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((TileView2Item)d).OnItemsSourceChanged(
                (System.Collections.IEnumerable)e.OldValue,
                (System.Collections.IEnumerable)e.NewValue);
        }

        /// <summary>
        /// Tiles are rebuilt only after the template is applied, because BaseControl comes from it;
        /// the gap update is harmless before that, since ItemsPanel then yields null.
        /// </summary>
        protected virtual void OnItemsSourceChanged(
            System.Collections.IEnumerable oldValue,
            System.Collections.IEnumerable newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateItemsSource();
            }
            this.UpdateColumnAndRowGap();
        }

        protected System.Windows.Controls.ScrollViewer ScrollViewer { get; set; }

        protected System.Windows.Controls.Grid MessagePanel { get; set; }

        protected System.Windows.Controls.TextBlock MessageTextBlock { get; set; }

        /// <summary>
        /// Points the default style key at this type so the theme style that holds the ScrollViewer
        /// and message parts is used.
        /// </summary>
        static TileView2Item()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TileView2Item),
                        new FrameworkPropertyMetadata(typeof(TileView2Item)));
        }

        public TileView2Item() : this(new DataModels.TileView2Info(true))
        {
        }

        public TileView2Item(DataModels.TileView2Info model) : base(model)
        {
        }

        /// <summary>
        /// Looks up the named template parts and drops the cached wrap panel, because a newly
        /// applied template has a new visual tree that must be searched again.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            this.ScrollViewer = (this.GetTemplateChild("ScrollViewer") as System.Windows.Controls.ScrollViewer);
            this.MessagePanel = (this.GetTemplateChild("MessagePanel") as System.Windows.Controls.Grid);
            this.MessageTextBlock = (this.GetTemplateChild("MessageTextBlock") as System.Windows.Controls.TextBlock);

            _itemsPanel = null;

            if (this.BaseControl != null)
            {
                // Unsubscribing first keeps the handler attached only once when the template is
                // applied more than once.
                this.BaseControl.SizeChanged -= this.OnBaseControlSizeChanged;
                this.BaseControl.SizeChanged += this.OnBaseControlSizeChanged;
            }
        }

        private void OnBaseControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateColumnAndRowGap();
        }

        /// <summary>
        /// Rebuilds the binding without rewriting template bindings, then refreshes the visuals.
        /// Gaps come last, after the tiles exist. Any exception is caught and dropped, so the steps
        /// after the one that threw do not run.
        /// </summary>
        protected override void UpdateVisual()
        {
            try
            {
                base.UpdateVisual();
                this.UpdateSource(false);
                this.UpdateEmptyState();
                this.UpdateBackground();
                this.UpdateScrollable();
                this.UpdateBounds();
                this.UpdateColumnAndRowGap();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Source changes rebind and rewrite the template bindings. An empty template gets a
        /// default one, and tiles are then drawn from the new binding.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == "Source")
            {
                this.UpdateSource(true);
                if (this.Model.Template.Controls.Count == 0)
                {
                    this.CreateDefaultTemplate();
                    this.UpdateItemsSource();
                }

                this.UpdateEmptyState();
                this.UpdateColumnAndRowGap();
            }
            else if (new string[] { "ColumnGap", "RowGap" }.Contains(propertyName))
            {
                this.UpdateColumnAndRowGap();
            }
            else if (new string[] { "Template", "Background" }.Contains(propertyName))
            {
                this.UpdateItemsSource();
                this.UpdateEmptyState();
                this.UpdateColumnAndRowGap();
                this.UpdateBackground();
            }
            else if (propertyName == "Scrollable")
            {
                this.UpdateScrollable();
            }
        }

        /// <summary>
        /// Copies the model gaps onto the wrap panel. Nothing happens when the panel has not been
        /// generated yet.
        /// </summary>
        protected void UpdateColumnAndRowGap()
        {
            var panel = this.ItemsPanel;
            if (panel != null)
            {
                panel.ColumnGap = this.Model.ColumnGap;
                panel.RowGap = this.Model.RowGap;
            }
        }

        /// <summary>
        /// Fits the width to a whole number of tiles when a left or right thumb is double-clicked;
        /// other thumbs and an empty control change nothing. Example: tile width 200, gap 10,
        /// actual width 650 gives (650+10)/(200+10) = 3.14, so 3 tiles and width 3*200 + 2*10 + 1 =
        /// 621. A control narrower than one tile gets 201.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            if (this.BaseControl.Items.Count < 1)
            {
            }
            else
            {
                var isHorizontalThumb = false;

                if ((thumb == ResizeThumbs.CenterLeft) || (thumb == ResizeThumbs.CenterRight))
                {
                    isHorizontalThumb = true;
                }

                if (isHorizontalThumb)
                {
                    // Items are the Grids made by AddNewItemToBaseControl, so the first one gives
                    // the tile width.
                    var width = ((System.Windows.Controls.Grid)this.BaseControl.Items[0]).Width;

                    // Falls back to the model width while the control has not been measured yet
                    // and ActualWidth is still 0.
                    var maxCount = (int)((((this.BaseControl.ActualWidth == 0 ? this.Model.Width : this.BaseControl.ActualWidth) + this.Model.ColumnGap) / (width + this.Model.ColumnGap)));
                    if (maxCount > 0)
                    {
                        this.Model.Width = maxCount * width + (maxCount - 1) * this.Model.ColumnGap + 1;
                    }
                    else
                    {
                        this.Model.Width = width + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Clears any earlier binding before building a new one from Source. The update flag
        /// controls whether template control bindings are rewritten to the source name;
        /// UpdateVisual passes false and a Source change passes true.
        /// </summary>
        protected virtual void UpdateSource(bool update = true)
        {
            _binding = null;
            _bindingText = null;

            if (System.Windows.Data.BindingOperations.IsDataBound(this, TileView2Item.ItemsSourceProperty))
            {
                System.Windows.Data.BindingOperations.ClearBinding(this, TileView2Item.ItemsSourceProperty);
            }

            if (StringExtensions.IsNotNullOrEmpty(this.Model.Source))
            {
                this.ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                var subItm = Core.ObjectContext.Get<DataModels.ObjectElementInfo>(Core.ObjectContextID.TemplateDesignerSubItm);
                // Inside the template designer, this gives the control the current sub item's
                // properties as row 0 data, unless template data is already set.
                if(subItm is not null && TemplateData == null)
                {
                    TemplateData = new DesignerTemplateData { ItemIndex = 0, Parameters = subItm.Properties.ToDictionary() };
                }
                var binding = this.ContainingDesigner.GetBindingBase(this.Model.Source, false, false, UpdateItemIndexAndParametersForTemplateGeneration);
                _binding = binding.Binding;
                _bindingText = binding.DesignerBinding?.ElementNameWithParameters;

                if (_binding != null && StringExtensions.IsNotNullOrEmpty(_bindingText))
                {
                    if (update)
                    {
                        var name = (binding.Source as DataModels.ListElementInfo)?.Name;
                        if (_binding is MultiBinding)
                        {
                            // For a multi-binding the name comes from Source with its braces
                            // removed and any trailing parenthesised part cut off. For example,
                            // "{Orders(x)}" becomes "Orders".
                            name = this.Model.Source.TrimStart('{').TrimEnd('}');
                            if (name.EndsWith(")"))
                            {
                                var index = name.LastIndexOf("(");
                                if (index > -1)
                                {
                                    name = name.Substring(0, index);
                                }
                            }
                        }

                        foreach (DataModels.ControlInfo control in this.Model.Template.Controls)
                        {
                            ControlInfoExtensions.UpdateControlBindingForTemplate(control, name, 0);
                        }
                    }
                    // Setting the binding changes ItemsSource, which in turn runs
                    // OnItemsSourceChanged.
                    this.SetBinding(TileView2Item.ItemsSourceProperty, _binding);
                }
            }
        }

        /// <summary>
        /// Empties the tiles and chooses the collection. A plain Binding whose source is a list
        /// element uses that list's Items. A MultiBinding uses the current ItemsSource value.
        /// </summary>
        protected virtual void UpdateItemsSource()
        {
            this.BaseControl.Items.Clear();
            if (_binding != null)
            {
                DataModels.ObjectElementInfoCollection items = null;
                var b = _binding as System.Windows.Data.Binding;
                if (b != null && b.Source is DataModels.ListElementInfo d)
                {
                    items = d.Items;
                }
                else
                {
                    var mb = _binding as MultiBinding;
                    if (mb != null)
                    {
                        items = this.ItemsSource as DataModels.ObjectElementInfoCollection;

                        // A collection still in edit mode is drawn later. Once EditCompleted
                        // finishes without being cancelled or faulted, the UI dispatcher registers
                        // it as a hidden list element under the ConverterParameter text before the
                        // first '?'. It then redraws, and the early return leaves the control
                        // empty until that happens.
                        if (items is DataModels.AwaitableObjectElementInfoCollection awaitable && awaitable.InEditMode)
                        {
                            awaitable.EditCompleted.ContinueWith(task =>
                            {
                                if ((!task.IsCanceled) && (!task.IsFaulted))
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        var id = (mb.ConverterParameter as string).Split('?')[0];
                                        Core.ObdenixProject.Package.Data.AddOrUpdateHiddenListElement(id, _bindingText, items);
                                        this.BaseControl.Items.Clear();
                                        this.UpdateItemsSource(items);
                                    });
                                }
                            });

                            return;
                        }
                    }
                }

                this.UpdateItemsSource(items);
            }
        }

        /// <summary>
        /// Draws at most the first 20 rows. With no rows, no model or an empty template, only the
        /// background is refreshed.
        /// </summary>
        protected virtual void UpdateItemsSource(DataModels.ObjectElementInfoCollection items)
        {
            if (items != null && items.Count > 0 && this.Model != null && this.Model.Template.Controls.Count > 0)
            {
                if (this.Model.RuleBasedTemplates == null || this.Model.RuleBasedTemplates.Count == 0)
                {
                    for (int j = 0; j < System.Math.Min(20, items.Count); j++)
                    {
                        var item = items[j];
                        this.AddNewItemToBaseControl(item, this.Model.Template, j);
                    }
                }
                else
                {
                    // Rule sets are named Template1, Template2 and so on, in list order, and each
                    // is parsed from "name#rules" so a match reports its name.
                    var count = 1;
                    var templates = new Dictionary<string, Tuple<DataModels.TemplateInfo, ObdenixTemplateSelectorBlockCollection>>();
                    foreach (var template in this.Model.RuleBasedTemplates)
                    {
                        var name = $"Template{count++}";
                        templates.Add(name, new Tuple<DataModels.TemplateInfo, ObdenixTemplateSelectorBlockCollection>(template.Template, ObdenixTemplateSelectorBlockCollection.Parse(name + "#" + template.Rules)));
                    }

                    for (int j = 0; j < System.Math.Min(20, items.Count); j++)
                    {
                        var item = items[j];
                        var data = item.Properties;
                        DataModels.TemplateInfo templateInfo = null;
                        string templateName = null;
                        // The first template whose rules succeed for the row's properties stops
                        // the search. A name that stays null falls back to the model's default
                        // template.
                        foreach (var template in templates)
                        {
                            if (template.Value.Item2 != null && template.Value.Item2.TryExecute(data, out templateName))
                            {
                                break;
                            }
                        }

                        if (templateName == null)
                        {
                            templateInfo = this.Model.Template;
                        }
                        else
                        {
                            templateInfo = templates[templateName].Item1;
                        }

                        this.AddNewItemToBaseControl(item, templateInfo, j);
                    }
                }
            }
            else
            {
                this.UpdateBackground();
            }
        }

        /// <summary>
        /// Without Source the message prompts to add a source; with Source but no template controls
        /// it prompts to add a template. The message and the tiles swap visibility based only on
        /// whether the template has controls.
        /// </summary>
        protected void UpdateEmptyState()
        {
            if (StringExtensions.IsNullOrEmpty(this.Model.Source))
            {
                this.MessageTextBlock.Text = ResourcesHelper.GetValue("Controls_DoubleClickToAddSource");
            }
            else if (!this.Model.Template.Controls.Any())
            {
                this.MessageTextBlock.Text = ResourcesHelper.GetValue("Controls_DoubleClickToAddTemplate");
            }

            this.MessagePanel.Visibility = this.Model.Template.Controls.Any() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.BaseControl.Visibility = this.Model.Template.Controls.Any() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        protected void UpdateScrollable()
        {
            // When Scrollable is off, the vertical scroll bar is disabled, not just hidden.
            this.ScrollViewer.VerticalScrollBarVisibility = this.Model.Scrollable ? System.Windows.Controls.ScrollBarVisibility.Auto : System.Windows.Controls.ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// An empty or whitespace background shows AliceBlue. Otherwise the string is parsed by
        /// ColorConverter, for example "#FF0000".
        /// </summary>
        protected void UpdateBackground()
        {
            if (StringExtensions.IsNullOrWhiteSpace(this.Model.Background))
            {
                this.BaseControl.Background = System.Windows.Media.Brushes.AliceBlue;
            }
            else
            {
                this.BaseControl.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(this.Model.Background));
            }
        }

        /// <summary>
        /// Data, query and variable drags are accepted only when the dragged key names a list
        /// element; other drag types go to the base control.
        /// </summary>
        protected override bool IsDropPossible(Core.DragData dragData)
        {
            if (dragData.Type == Core.DragDataTypes.Data ||
                dragData.Type == Core.DragDataTypes.Query ||
                dragData.Type == Core.DragDataTypes.Variable)
            {
                var data = Core.ObdenixProject.Package.Data.Elements[dragData.Value1];
                if (data != null && data is DataModels.ListElementInfo)
                {
                    return true;
                }
                return false;
            }

            return base.IsDropPossible(dragData);
        }

        /// <summary>
        /// Sets Source to the element name in braces inside an undo-collecting scope. The property
        /// changes collected there are then added as one undo step titled with this control's name.
        /// </summary>
        protected override bool DoDrop(Core.DragData dragData)
        {
            if (dragData.Type == Core.DragDataTypes.Data ||
                dragData.Type == Core.DragDataTypes.Query ||
                dragData.Type == Core.DragDataTypes.Variable)
            {

                var data = Core.ObdenixProject.Package.Data.Elements[dragData.Value1];

                using (Core.ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex, true))
                {
                    this.Model.Source = "{" + data.Name + "}";

                    var action = Core.ObjectContext.Get<UpdatedMultipleControlPropertyAction>(Core.ObjectContextID.UndoCollectCPActions);
                    action.SetSpecificTitle("Updated " + this.Model.GetDisplayName(true, false, true) + " source");
                    App.UndoManager.Add(action, false);
                }
                return true;
            }

            return base.DoDrop(dragData);
        }

        /// <summary>
        /// Opens the template editor when Source binds to a list element and returns true in that
        /// case, even if the dialog is cancelled.
        /// </summary>
        public override bool CustomAction()
        {
            bool handled = false;

            if (StringExtensions.IsNotNullOrEmpty(this.Model.Source))
            {
                var binding = this.ContainingDesigner.GetBindingBase(this.Model.Source);

                if (binding.Binding != null)
                {
                    if (binding.Source is DataModels.ListElementInfo itemSource)
                    {
                        // The current template-designer flag and model are read before the scope
                        // and stored under the Sub keys inside it, so an editor opened from inside
                        // another keeps a reference to the outer state.
                        var tmplDesigner = Core.ObjectContext.Get<bool>(Core.ObjectContextID.TemplateDesignerActive, false);
                        var tmplModel = Core.ObjectContext.Get<object>(Core.ObjectContextID.TemplateDesignerSModel, null);
                        var subIt = Core.ObjectContext.Get<DataModels.ObjectElementInfo>(Core.ObjectContextID.TemplateDesignerSubItm);
                        using (Core.ObjectContext.BeginScope())
                        {
                            Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerActive, true);
                            Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerAcTile, false);
                            Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerSource, itemSource);
                            Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerSModel, this.Model);
                            Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerSrcIdx, 0);
                            Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerSubDes, tmplDesigner);
                            Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerSubMdl, tmplModel);
                            // The sample row for editing is kept if one is already set; otherwise
                            // it is the list's first row, or a newly created row when the list is
                            // empty.
                            if (subIt == null)
                            {
                                var init = itemSource.Items.Count > 0 ? itemSource.Items[0] : itemSource.Create();
                                Core.ObjectContext.Set(Core.ObjectContextID.TemplateDesignerSubItm, init);
                            }

                            if (this.Model.Template.Controls.Count == 0)
                            {
                                this.CreateDefaultTemplate();
                                this.UpdateItemsSource();
                            }

                            var model = this.Model;
                            // The editor gets the control's size and current template; only a
                            // dialog result of true replaces the template.
                            var dlg = new EditTemplateDialog(this.Model.Width, this.Model.Height, this.Model.Template)
                            {
                                Owner = MainWindow.Current
                            };
                            if (dlg.ShowDialog() == true)
                            {
                                model.Template = dlg.ViewModel.Template;
                            }
                        }

                        handled = true;
                    }
                }
            }


            return handled;
        }

        /// <summary>
        /// Marks the double-click as handled only when CustomAction opened the editor.
        /// </summary>
        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = this.CustomAction();
            base.OnMouseDoubleClick(e);
        }

        public static DataModels.ControlInfo CreateModel()
        {
            return new DataModels.TileView2Info(true);
        }

        /// <summary>
        /// Builds a 200 by 100 tile with gaps of 10. The 190 by 90 text block leaves 10 units each
        /// way of the tile for its 5-unit margin.
        /// </summary>
        private void CreateDefaultTemplate()
        {
            this.Model.Template.Width = 200.0;
            this.Model.Template.Height = 100.0;
            this.Model.Template.Background = PackageThemeService.TileView.TemplateBackgroundColor;
            this.Model.ColumnGap = 10;
            this.Model.RowGap = 10;

            var textBlock = new DataModels.TextBlockInfo();
            textBlock.Height = 90.0;
            textBlock.Width = 190.0;
            textBlock.Align = System.Windows.TextAlignment.Center;
            textBlock.VAlign = System.Windows.VerticalAlignment.Center;
            textBlock.Margin = new ThicknessInfo(5.0, 5.0);
            textBlock.Background = PackageThemeService.TileView.TextBlockBackgroundColor;

            // The default text binds to the first row's first column. If Source does not name a
            // list, sizes and gaps are still set but no control is added.
            var list = MainWindow.Current?.ViewModel?.Package?.Data?.Elements[this.Model.Source.TrimStart('{').TrimEnd('}')] as DataModels.ListElementInfo;
            if (list != null)
            {
                textBlock.Text = "{" + list.Name + "[0]" + DesignerBinding.FormatColumnAccessor(list.Columns[0].ElementName) + "}";
                this.Model.Template.Controls.Add(textBlock);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first UniversalWrapPanel met, or
        /// null.
        /// </summary>
        private static UniversalWrapPanel FindItemsPanel(System.Windows.DependencyObject parent)
        {
            if (parent == null)
                return null;

            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                if (child is UniversalWrapPanel panel)
                    return panel;

                var result = FindItemsPanel(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        protected UniversalWrapPanel ItemsPanel
        {
            get
            {
                // A null result is not cached, so the search runs again until the items panel has
                // been generated.
                return _itemsPanel ?? (_itemsPanel = FindItemsPanel(this.BaseControl));
            }
        }

        /// <summary>
        /// Wraps one row in a Grid sized and coloured from the template. Width and height are set
        /// only when positive, and the rounded clip is added only for a non-default corner radius.
        /// </summary>
        private void AddNewItemToBaseControl(
            DataModels.ObjectElementInfo item,
            DataModels.TemplateInfo template,
            int index)
        {
            System.Windows.Controls.Grid newBaseControl = new System.Windows.Controls.Grid();
            if (template.Width > 0.0)
            {
                newBaseControl.Width = template.Width;
            }
            if (template.Height > 0.0)
            {
                newBaseControl.Height = template.Height;
            }
            if (StringExtensions.IsNotNullOrWhiteSpace(template.Background))
            {
                newBaseControl.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(template.Background));
            }
            if (!template.CornerRadius.Equals(new System.Windows.CornerRadius()))
            {
                Obdenix.Controls.Helpers.RoundedClipHelper.AttachRoundedClip(newBaseControl, template.CornerRadius);
            }

            foreach (DataModels.ControlInfo model in template.Controls)
            {
                var control = model.CreateControlFromModel();
                bool received = false;
                if (item != null)
                {
                    var listModel = model as DataModels.ListView2Info;
                    var tileModel = model as DataModels.TileView2Info;

                    // Nested list or tile views whose Source contains "=~" also get the row's
                    // properties as parameters; every other child gets only the row index.
                    if (listModel?.Source?.Contains("=~") ?? false)
                    {
                        received = true;
                    }
                    else if (tileModel?.Source?.Contains("=~") ?? false)
                    {
                        received = true;
                    }
                }

                if (received)
                    control.TemplateData = new DesignerTemplateData { ItemIndex = index, Parameters = item.Properties.ToDictionary() };
                else
                    control.TemplateData = new DesignerTemplateData { ItemIndex = index };

                newBaseControl.Children.Add(control);
            }

            this.BaseControl.Items.Add(newBaseControl);
        }
    }
}
