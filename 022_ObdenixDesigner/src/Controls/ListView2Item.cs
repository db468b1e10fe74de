/*
 * Previews a list data source on the designer surface by rendering up to 20 items into an
 * ItemsControl, each item built as a Grid from the item template or from a rule-selected template.
 * Model property changes arrive in UpdateVisualOnModelChanged, which routes them to UpdateSource
 * to rebuild the binding and set ItemsSource, and to UpdateItemsSource to clear and rebuild the
 * rendered items. The fields _binding and _bindingText are shared by the two: UpdateItemsSource
 * renders nothing unless UpdateSource has produced both. Double-clicking opens a template editor
 * inside an ObjectContext scope, and dropping a list element sets Source under one undo entry.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Controls.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obdenix.Designer.Controls
{
    internal class ListView2Item : DesignerControl<ItemsControl, ListView2Info>, IResizeAction
    {
        /// <summary>
        /// Binding built by UpdateSource from Model.Source: a Binding whose Source may be a
        /// ListElementInfo, or a MultiBinding. It is reset to null at the start of every
        /// UpdateSource call, so a failed resolution leaves no stale binding behind.
        /// </summary>
        private BindingBase _binding;

        /// <summary>
        /// Element name with parameters from the resolved designer binding. Together with _binding
        /// it gates UpdateSource's SetBinding and every rebuild in UpdateItemsSource.
        /// </summary>
        private string _bindingText;

        /// <summary>
        /// Assigned only through SetBinding in UpdateSource; its change callback rebuilds the
        /// rendered items.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView2Item),
                new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }


        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((ListView2Item)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);

        /// <summary>
        /// Rebuilding is skipped until TemplateApplied is true, so a binding update that fires
        /// before the template exists does not touch the template parts.
        /// </summary>
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (TemplateApplied)
            {
                UpdateItemsSource();
            }
        }

        protected ScrollViewer ScrollViewer { get; set; }

        protected Grid MessagePanel { get; set; }

        protected TextBlock MessageTextBlock { get; set; }

        /// <summary>
        /// Points the default style key at this type so the control's own style and template supply
        /// the named parts read in InitializeTemplate.
        /// </summary>
        static ListView2Item()
            => DefaultStyleKeyProperty.OverrideMetadata(typeof(ListView2Item), new FrameworkPropertyMetadata(typeof(ListView2Item)));

        public ListView2Item()
            : this(new ListView2Info(true))
        {
        }

        public ListView2Item(ListView2Info model)
            : base(model)
        {

        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The parts are looked up by name and cast with as, so a missing or mistyped part
            // becomes null; the Update methods later dereference these properties without null
            // checks.
            ScrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
            MessagePanel = GetTemplateChild("MessagePanel") as Grid;
            MessageTextBlock = GetTemplateChild("MessageTextBlock") as TextBlock;
        }

        /// <summary>
        /// The order matters: UpdateOrientation ends by calling UpdateSource, so the binding is
        /// rebuilt after the other visuals are set. Any exception is swallowed, which means a
        /// failing step silently skips every step after it.
        /// </summary>
        protected override void UpdateVisual()
        {
            try
            {
                base.UpdateVisual();
                UpdateEmptyState();
                UpdateBackground();
                UpdateScrollable();
                UpdateOrientation();
            }
            catch
            {
            }
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            // A new Source rebuilds the binding first. An empty template is then filled with a
            // default one and the items are rendered explicitly; otherwise the SetBinding inside
            // UpdateSource drives the rebuild through the ItemsSource change callback.
            if (propertyName == nameof(ListView2Info.Source))
            {
                UpdateSource();

                if (Model.Template.Controls.Count == 0)
                {
                    CreateDefaultTemplate();

                    UpdateItemsSource();
                }
                UpdateEmptyState();
            }
            else if (propertyName == nameof(ListView2Info.Template)
                  || propertyName == nameof(ListView2Info.Background)
                  || propertyName == nameof(ListView2Info.RuleBasedTemplates))
            {
                // Template, background and rule changes need a full item rebuild, because each
                // rendered Grid copies its size, gap and background when it is created.
                UpdateItemsSource();
                UpdateEmptyState();
                UpdateCellGap();
                UpdateBackground();
            }
            else if (propertyName == nameof(ListView2Info.Height)
                   || propertyName == nameof(ListView2Info.Margin)
                   || propertyName == nameof(ListView2Info.CellGap))
            {
                // Size and gap changes only re-margin the existing item Grids and do not rebuild
                // them.
                UpdateCellGap();
            }
            else if (propertyName == nameof(ListView2Info.Orientation))
            {
                // The new panel orientation also changes which scroll axis is active and which
                // side of each item carries the gap.
                UpdateOrientation();
                UpdateScrollable();
                UpdateCellGap();
            }
            else if (propertyName == nameof(ListView2Info.Scrollable))
            {
                UpdateScrollable();
            }
        }

        /// <summary>
        /// Clears the previous binding before resolving the new one. When update is true, the
        /// template controls' bindings are rewritten to point at the new source name.
        /// </summary>
        protected virtual void UpdateSource(bool update = true)
        {
            _binding = null;
            _bindingText = null;
            if (BindingOperations.IsDataBound(this, ItemsSourceProperty))
            {
                BindingOperations.ClearBinding(this, ItemsSourceProperty);
            }

            if (Model.Source.IsNotNullOrEmpty())
            {
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);

                // Define the data path by replacing the Designer.DataContext with the TemplateDesignerInstance.DataContext
                {
                    // Inside a nested template designer, the current sub item seeds TemplateData
                    // with index 0 and its properties. This happens only when TemplateData is not
                    // set yet, so an assignment made by a parent list is kept.
                    var dbItm = ObjectContext.Get<ObjectElementInfo>(ObjectContextID.TemplateDesignerSubItm, null);
                    if (dbItm != null && TemplateData == null)
                    {
                        TemplateData = new DesignerTemplateData
                        {
                            ItemIndex = 0,
                            Parameters = dbItm.Properties.ToDictionary()
                        };
                    }
                }
                var bindingInfo = ContainingDesigner.GetBindingBase(Model.Source, false, false, UpdateItemIndexAndParametersForTemplateGeneration);

                _binding = bindingInfo.Binding;
                _bindingText = bindingInfo.DesignerBinding?.ElementNameWithParameters;
                if (_binding != null && _bindingText.IsNotNullOrEmpty())
                {
                    if (update)
                    {
                        var newSourceName = (bindingInfo.Source as ListElementInfo)?.Name;

                        if (_binding is MultiBinding)
                        {
                            // A MultiBinding has no ListElementInfo source, so the name comes from
                            // the Source text. Example: "{Orders(Id)}" trims to "Orders(Id)", ends
                            // with ")", LastIndexOf("(") is 6, and the name becomes "Orders".
                            newSourceName = Model.Source.TrimStart('{').TrimEnd('}');
                            if (newSourceName.EndsWith(")"))
                            {
                                var index = newSourceName.LastIndexOf("(");
                                if (index > -1)
                                {
                                    newSourceName = newSourceName.Substring(0, index);
                                }
                            }
                        }

                        // Every template control is re-pointed at the new source name for item
                        // index 0.
                        foreach (var cInfo in Model.Template.Controls)
                        {
                            cInfo.UpdateControlBindingForTemplate(newSourceName, 0);
                        }
                    }
                    // Setting the binding changes ItemsSource, which in turn calls
                    // UpdateItemsSource once the template is applied.
                    SetBinding(ItemsSourceProperty, _binding);
                }
            }
        }

        protected virtual void UpdateItemsSource()
        {
            // The items are always cleared first, so a missing binding leaves the list empty
            // rather than stale.
            BaseControl.Items.Clear();
            if (_binding != null && _bindingText.IsNotNullOrEmpty())
            {
                ObjectElementInfoCollection items = null;
                // For a plain binding the items are read directly from the list element, not from
                // the bound ItemsSource value.
                if (_binding is Binding binding && binding.Source is ListElementInfo lEInfo)
                {
                    items = lEInfo.Items;
                }
                else if (_binding is MultiBinding mb)
                {
                    // For a MultiBinding the resolved ItemsSource value is used. A value that is
                    // not an ObjectElementInfoCollection becomes null, and rendering then falls
                    // through to the background-only branch.
                    items = ItemsSource as ObjectElementInfoCollection;

                    if (items is AwaitableObjectElementInfoCollection aOEIC && aOEIC.InEditMode)
                    {
                        // While the collection is still being edited, rendering is deferred. The
                        // continuation may run off the UI thread, so it marshals through the
                        // dispatcher and skips canceled or faulted edits. The data name is the
                        // converter parameter text before the first '?', so "Orders?x=1" gives
                        // "Orders". The items are cleared again before rendering because the list
                        // may have been filled in the meantime.
                        aOEIC.EditCompleted.ContinueWith(task =>
                        {
                            if (!task.IsCanceled && !task.IsFaulted)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    var dataName = (mb.ConverterParameter as string).Split('?')[0];
                                    ObdenixProject.Package.Data.AddOrUpdateHiddenListElement(dataName, _bindingText, items);
                                    BaseControl.Items.Clear();
                                    UpdateItemsSource(items);
                                });
                            }
                        });
                        // The list stays empty until the continuation above renders the items.
                        return; //if in EditMode wait bis changes are ready
                    }
                }
                UpdateItemsSource(items);
            }
        }

        /// <summary>
        /// Renders at most 20 items. For example, with 35 items cItems is 20 and the last index
        /// passed is 19, which is the one item that gets no gap.
        /// </summary>
        protected virtual void UpdateItemsSource(ObjectElementInfoCollection items)
        {
            if (items != null && items.Count > 0 && Model != null && Model.Template.Controls.Count > 0)
            {
                var cItems = Math.Min(20, items.Count);
                if (Model.RuleBasedTemplates == null || Model.RuleBasedTemplates.Count == 0)
                {
                    for (int i = 0; i < cItems; i++)
                    {
                        var item = items[i];

                        this.AddNewItemToBaseControl(item, Model.Template, i, cItems - 1);
                    }
                }
                else
                {
                    // parse rules - parse once before iteration
                    var templateNumber = 1;
                    // Each rule set is parsed once, under generated names Template1, Template2 and
                    // so on in list order. The parser receives the text "name#rules", and the name
                    // it reports back is the key used to look up the template.
                    var ruleBasedTemplatesMap = new Dictionary<string, Tuple<TemplateInfo, ObdenixTemplateSelectorBlockCollection>>();
                    foreach (var rbt in Model.RuleBasedTemplates)
                    {
                        var name = $"Template{templateNumber++}";
                        ruleBasedTemplatesMap.Add(name, new Tuple<TemplateInfo, ObdenixTemplateSelectorBlockCollection>(
                            rbt.Template, ObdenixTemplateSelectorBlockCollection.Parse($"{name}#{rbt.Rules}")));
                    }

                    // build items
                    for (int i = 0; i < cItems; i++)
                    {
                        var item = items[i];
                        var dataColumnNames = item.Properties;

                        TemplateInfo template = null;
                        string resultKey = null;
                        // The first map entry whose rules execute successfully supplies resultKey.
                        // Entries whose parse returned null are skipped.
                        foreach (var kpv in ruleBasedTemplatesMap)
                        {
                            if (kpv.Value.Item2 != null && kpv.Value.Item2.TryExecute(dataColumnNames, out resultKey))
                            {
                                break;
                            }
                        }

                        // When no rule produced a key, the item falls back to the default
                        // Model.Template.
                        if (resultKey == null)
                        {
                            template = Model.Template;
                        }
                        else
                        {
                            template = ruleBasedTemplatesMap[resultKey].Item1;
                        }

                        this.AddNewItemToBaseControl(item, template, i, cItems - 1);
                    }
                }
            }
            else
            {
                // With nothing to render, only the background is refreshed.
                UpdateBackground();
            }
        }

        /// <summary>
        /// The missing-source message takes priority over the missing-template message. Panel
        /// visibility depends only on whether the template has controls, so the message is hidden
        /// as soon as a template exists, even when Source is empty.
        /// </summary>
        protected void UpdateEmptyState()
        {
            if (Model.Source.IsNullOrEmpty())
            {
                MessageTextBlock.Text = ResourcesHelper.GetValue("Controls_DoubleClickToAddSource");
            }
            else if (!Model.Template.Controls.Any())
            {
                MessageTextBlock.Text = ResourcesHelper.GetValue("Controls_DoubleClickToAddTemplate");
            }

            MessagePanel.Visibility = Model.Template.Controls.Any() ? Visibility.Collapsed : Visibility.Visible;
            BaseControl.Visibility = Model.Template.Controls.Any() ? Visibility.Visible : Visibility.Collapsed;
        }

        protected void UpdateOrientation()
        {
            // A fresh StackPanel items panel is parsed from XAML on each call, with Orientation
            // written as the enum's text.
            var itemsPanelTemplate = XamlReader.Parse(
            $@"<ItemsPanelTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                            <StackPanel Orientation=""{Model.Orientation}""/>
                         </ItemsPanelTemplate>") as ItemsPanelTemplate;
            BaseControl.ItemsPanel = itemsPanelTemplate;
            // Re-running UpdateSource here rebuilds the binding and re-sets ItemsSource after the
            // panel has been replaced.
            UpdateSource();
        }

        protected void UpdateScrollable()
        {
            // Scrolling is allowed only along the stacking axis; the cross axis is always
            // disabled.
            if (Model.Orientation == ListViewInfoOrientations.Vertical)
            {
                ScrollViewer.VerticalScrollBarVisibility = Model.Scrollable ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
                ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                ScrollViewer.HorizontalScrollBarVisibility = Model.Scrollable ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            }
        }

        protected void UpdateBackground()
        {
            // Without a model or a color string the background falls back to AliceBlue. Otherwise
            // the string is parsed by ColorConverter, for example "#FF3366" or "Red", and
            // ConvertFromString throws on text it cannot parse.
            if (Model == null || Model.Background.IsNullOrWhiteSpace())
            {
                BaseControl.Background = Brushes.AliceBlue;


            }
            else
            {
                BaseControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background));
            }
        }

        /// <summary>
        /// Mirrors the gap rule in AddNewItemToBaseControl: every item except the last gets the gap
        /// on its trailing side. Example: with 3 items and a gap of 10, items 0 and 1 get a bottom
        /// margin of 10 when vertical. Each item is cast to Grid because only Grids are added to
        /// the list.
        /// </summary>
        protected void UpdateCellGap()
        {
            int cItems = BaseControl.Items.Count;
            if (cItems < 1)
            {
                return;
            }

            for (int i = 0; i < cItems - 1; i++)
            {
                if (Model.Orientation == ListViewInfoOrientations.Vertical)
                {
                    ((Grid)BaseControl.Items[i]).Margin = new Thickness(0, 0, 0, Model.CellGap);
                }
                else if (Model.Orientation == ListViewInfoOrientations.Horizontal)
                {
                    ((Grid)BaseControl.Items[i]).Margin = new Thickness(0, 0, Model.CellGap, 0);
                }
            }
        }
        /// <summary>
        /// Shrinks the control's cross-axis size to that of the first rendered item. It does
        /// nothing when there are no items or the item has no explicit positive size. Example:
        /// vertical list, width 300, item width 200, left thumb: the offset is 100, the width
        /// becomes 200 and Left grows by 100, so the right edge stays in place.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            if (BaseControl.Items.Count < 1)
            {
                return;
            }
            if (Model.Orientation == ListViewInfoOrientations.Vertical)
            {
                var itemWidth = ((Grid)BaseControl.Items[0]).Width;
                if (itemWidth <= 0 || double.IsNaN(itemWidth))
                {
                    return;
                }

                if (thumb == ResizeThumbs.CenterRight)
                {
                    Model.Width = itemWidth;
                }
                else if (thumb == ResizeThumbs.CenterLeft)
                {
                    var offset = Model.Width - itemWidth;
                    Model.Width = itemWidth;
                    Model.Left += offset;
                }
            }
            else
            {
                // Horizontal case: a top-thumb resize moves Top down by the removed height, which
                // keeps the bottom edge fixed.
                var itemHeight = ((Grid)BaseControl.Items[0]).Height;
                if (itemHeight <= 0 || double.IsNaN(itemHeight))
                {
                    return;
                }

                if (thumb == ResizeThumbs.BottomCenter)
                {
                    Model.Height = itemHeight;
                }
                else if (thumb == ResizeThumbs.TopCenter)
                {
                    var offset = Model.Height - itemHeight;
                    Model.Height = itemHeight;
                    Model.Top += offset;
                }
            }
        }

        /// <summary>
        /// Data, query and variable drags are accepted only when the named element is a list; every
        /// other drag type defers to the base rules.
        /// </summary>
        protected override bool IsDropPossible(DragData dragData)
        {
            if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable)
            {
                var e = ObdenixProject.Package.Data.Elements[dragData.Value1];
                if (e != null && e is ListElementInfo)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return base.IsDropPossible(dragData);
            }
        }

        protected override bool DoDrop(DragData dragData)
        {
            if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable)
            {
                var e = ObdenixProject.Package.Data.Elements[dragData.Value1];
                // The Source change is collected in an undo scope and registered as a single
                // action with a source-specific title. The element name is wrapped in braces,
                // giving for example "{Orders}".
                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex))
                {
                    Model.Source = "{" + e.Name + "}";
                    var uMCPropertyAction = ObjectContext.Get<UpdatedMultipleControlPropertyAction>(ObjectContextID.UndoCollectCPActions);
                    uMCPropertyAction.SetSpecificTitle("Updated " + Model.GetDisplayName(true, false, true) + " source");
                    App.UndoManager.Add(uMCPropertyAction);
                }
                return true;
            }
            else
            {
                return base.DoDrop(dragData);
            }
        }

        /// <summary>
        /// Returns true only when Source resolves to a list element. The outer template-designer
        /// context values are read before the new scope opens, so a nested editor can record its
        /// parent designer and model. The sub item is set only if no outer designer set one, using
        /// the first list item or a newly created one when the list is empty.
        /// </summary>
        public override bool CustomAction()
        {
            var handled = false;
            if (Model.Source.IsNotNullOrEmpty())
            {
                var bindingInfo = ContainingDesigner.GetBindingBase(Model.Source);
                if (bindingInfo.Binding != null)
                {
                    if (bindingInfo.Source is ListElementInfo sourceList)
                    {
                        var isSubDesigner = ObjectContext.Get<bool>(ObjectContextID.TemplateDesignerActive, false);
                        var subModel = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSModel, null);
                        var subItem = ObjectContext.Get<ObjectElementInfo>(ObjectContextID.TemplateDesignerSubItm, null);
                        using (ObjectContext.BeginScope())
                        {
                            ObjectContext.Set(ObjectContextID.TemplateDesignerActive, true);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerAcTile, false);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSource, sourceList);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSModel, Model);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSrcIdx, 0);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSubDes, isSubDesigner);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSubMdl, subModel);
                            if (subItem == null)
                            {
                                var item = sourceList.Items.Count > 0 ? sourceList.Items[0] : sourceList.Create();
                                ObjectContext.Set(ObjectContextID.TemplateDesignerSubItm, item);
                            }

                            if (Model.Template.Controls.Count == 0)
                            {
                                CreateDefaultTemplate();
                                UpdateItemsSource();
                            }


                            var value = Model;
                            var dialog = new EditTemplateDialog(Model.Width, Model.Height, Model.Template) { Owner = MainWindow.Current };
                            // The template is replaced only when the dialog returns true;
                            // cancelling leaves the model unchanged.
                            if (dialog.ShowDialog() == true)
                            {
                                value.Template = dialog.ViewModel.Template;
                            }
                        }
                        handled = true;
                    }
                }
            }

            return handled;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Handled reflects whether CustomAction opened the editor, and it is set before the
            // base handler runs.
            e.Handled = CustomAction();
            base.OnMouseDoubleClick(e);
        }

        public static ControlInfo CreateModel()
        {
            return new ListView2Info(true);
        }

        /// <summary>
        /// Builds a one-tile template 100 high with a gap of 10, holding a 90-high text block with
        /// a margin of 5 so that it fits the tile. The block shows the first column of item 0, for
        /// example "{Orders[0]" + column accessor + "}". It is added only when Source names a list
        /// element; otherwise the height, background and gap are still changed but the template
        /// stays empty.
        /// </summary>
        private void CreateDefaultTemplate()
        {
            Model.Template.Height = 100;
            Model.Template.Background = PackageThemeService.TileView.TemplateBackgroundColor;

            //add some sapace between Tiles
            Model.CellGap = 10;

            TextBlockInfo tb = new TextBlockInfo();
            tb.Height = 90;
            tb.Width = Width - 10;
            tb.Align = TextAlignment.Center;
            tb.VAlign = VerticalAlignment.Center;
            tb.Margin = new ThicknessInfo(5, 5);
            tb.Background = PackageThemeService.TileView.TextBlockBackgroundColor;
            if ((MainWindow.Current?.ViewModel?.Package?.Data?.Elements[Model.Source.TrimStart('{').TrimEnd('}')] is ListElementInfo sourceElementInfo))
            {
                tb.Text = $"{{{sourceElementInfo.Name}[0]{DesignerBinding.FormatColumnAccessor(sourceElementInfo.Columns[0].ElementName)}}}";
                Model.Template.Controls.Add(tb);
            }
        }

        /// <summary>
        /// Wraps one item in a Grid sized from the template where the template size is positive.
        /// The Grid gets a trailing gap unless it is the last item, a background when one is given,
        /// and a rounded clip when the corner radius is not the default.
        /// </summary>
        private void AddNewItemToBaseControl(ObjectElementInfo item, TemplateInfo template, int index, int maxIndex)
        {
            var baseGrid = new Grid();
            if (template.Width > 0)
            {
                baseGrid.Width = template.Width;
            }
            if (template.Height > 0)
            {
                baseGrid.Height = template.Height;
            }
            if (Model.CellGap > 0 && index < maxIndex)
            {
                if (Model.Orientation == ListViewInfoOrientations.Vertical)
                {
                    baseGrid.Margin = new Thickness(0, 0, 0, Model.CellGap);
                }
                else
                {
                    baseGrid.Margin = new Thickness(0, 0, Model.CellGap, 0);
                }
            }

            if (template.Background.IsNotNullOrWhiteSpace())
            {
                baseGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(template.Background));
            }
            if (template.CornerRadius != new CornerRadius())
            {
                RoundedClipHelper.AttachRoundedClip(baseGrid, template.CornerRadius);
            }

            Dictionary<string, object> dataParameters = null;
            // This control's own template parameters are passed on to child controls only when at
            // least one parameter is present.
            if (this.TemplateData != null && this.TemplateData.Parameters != null && this.TemplateData.Parameters.Count > 0)
            {
                dataParameters = this.TemplateData.Parameters;
            }

            foreach (var control in template.Controls)
            {
                var designerControl = control.CreateControlFromModel();

                bool updateWithDataParam = false;
                if (item != null)
                {
                    // Nested list and tile views whose Source contains "=~" receive the current
                    // item's properties as parameters; all other child controls inherit this
                    // control's parameters. Every child gets the current item index.
                    if (control is ListView2Info lv2Info && lv2Info.Source?.Contains("=~") == true)
                    {
                        updateWithDataParam = true;
                    }
                    else if (control is TileView2Info tv2Info && tv2Info.Source?.Contains("=~") == true)
                    {
                        updateWithDataParam = true;
                    }
                }

                if (updateWithDataParam)
                {
                    designerControl.TemplateData = new DesignerTemplateData
                    {
                        ItemIndex = index,
                        Parameters = item.Properties.ToDictionary()
                    };
                }
                else
                {
                    designerControl.TemplateData = new DesignerTemplateData
                    {
                        ItemIndex = index,
                        Parameters = dataParameters
                    };
                }

                baseGrid.Children.Add(designerControl);
            }

            BaseControl.Items.Add(baseGrid);
        }
    }
}
