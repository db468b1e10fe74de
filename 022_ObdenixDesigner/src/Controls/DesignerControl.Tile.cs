/*
 * Shows a design-time preview of one entry of a list data element inside a Grid, built from the
 * tile model's template controls. When Source or SourceIndex changes, the ItemsSource binding is
 * re-established through the containing designer, and an ItemsSource change rebuilds the grid
 * children from the template once the control template is applied. The _binding field links the
 * steps: UpdateSource writes it and UpdateItemsSource reads it, so the source must be refreshed
 * before the rebuild. Dropping a list element sets the source as one undoable action, and a double
 * click opens the template editor, seeding a default template first when it is empty.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Obdenix.Designer;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;
using Obdenix.Designer.UI;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.Controls
{
    internal class TileItem : DesignerControl<Grid, TileInfo>
    {
        protected Grid MessagePanel { get; set; }
        protected TextBlock MessageTextBlock { get; set; }
        /// <summary>
        /// Binding last resolved for Model.Source. It is null when the source is empty or
        /// unresolved, which makes UpdateItemsSource fall back to the plain background.
        /// </summary>
        private Binding _binding = null;

        public static readonly DependencyProperty ItemsSourceProperty;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TileItem)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
        }

        /// <summary>
        /// Changes that arrive before the template is applied are dropped here and do not rebuild
        /// the grid.
        /// </summary>
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (TemplateApplied)
            {
                UpdateItemsSource();
            }
        }

        static TileItem()
        {
            // Default value is null, and each change is routed to the instance's
            // OnItemsSourceChanged.
            ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(TileItem), new PropertyMetadata(null, new PropertyChangedCallback(OnItemsSourcePropertyChanged)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TileItem), new FrameworkPropertyMetadata(typeof(TileItem)));
        }


        public TileItem() : this(new TileInfo())
        {
        }


        public TileItem(TileInfo model) : base(model)
        {
        }


        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // Both parts come from "as" casts. UpdateEmptyState uses them without a null check, so
            // the control template must supply a Grid and a TextBlock under these names.
            MessagePanel = GetTemplateChild("MessagePanel") as Grid;
            MessageTextBlock = GetTemplateChild("MessageTextBlock") as TextBlock;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // false keeps the template controls' own bindings as they are and only re-attaches
            // ItemsSource.
            UpdateSource(false);
            UpdateEmptyState();
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == nameof(Model.Source) || propertyName == nameof(Model.SourceIndex))
            {
                // An empty template gets a default one before rebinding, so a newly chosen list
                // has something to show.
                if (Model.Template.Controls.Count == 0)
                {
                    CreateDefaultTemplate();
                }

                UpdateSource();
                UpdateEmptyState();
            }
            else if (propertyName == nameof(Model.Template) || propertyName == nameof(Model.Background))
            {
                // Template or background changes only rebuild the children and leave the current
                // binding in place.
                UpdateItemsSource();
                UpdateEmptyState();
            }
        }


        protected virtual void UpdateSource(bool update = true)
        {
            // The old binding is dropped first, so an empty or unresolvable new source leaves
            // nothing bound.
            _binding = null;
            if (BindingOperations.IsDataBound(this, ItemsSourceProperty))
            {
                BindingOperations.ClearBinding(this, ItemsSourceProperty);
            }

            if (Model.Source.IsNotNullOrEmpty())
            {
                // Raised for any nonempty source before resolution, so it fires even when
                // GetBinding returns null.
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);

                _binding = ContainingDesigner.GetBinding(Model.Source);
                if (_binding != null)
                {
                    if (update)
                    {
                        // Points every template control at the list's name and the current
                        // SourceIndex. The name passed is null when the binding source is not a
                        // ListElementInfo.
                        foreach (ControlInfo model in Model.Template.Controls)
                        {
                            model.UpdateControlBindingForTileTemplate((_binding.Source as ListElementInfo)?.Name, Model.SourceIndex);
                        }
                    }

                    SetBinding(ItemsSourceProperty, _binding);
                }
            }
        }


        protected virtual void UpdateItemsSource()
        {
            // Children are rebuilt from scratch on each call. When no template is rendered, only a
            // background remains.
            BaseControl.Children.Clear();

            if (_binding != null)
            {
                ListElementInfo list = _binding.Source as ListElementInfo;
                // Rendering needs all three: a resolved list, at least one item in it, and at
                // least one template control.
                if (list != null && list.Items.Count > 0 && Model.Template.Controls.Count > 0)
                {
                    if (Model.Template.Background.IsNotNullOrWhiteSpace())
                    {
                        // Only set when a template background is given; otherwise the grid keeps
                        // its previous brush. ColorConverter throws on text it cannot parse.
                        BaseControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Template.Background));
                    }

                    foreach (ControlInfo model in Model.Template.Controls)
                    {
                        DesignerControl c = model.CreateControlFromModel();
                        // Each created control is told which list entry to show through ItemIndex,
                        // which is the tile's SourceIndex.
                        c.TemplateData = new DesignerTemplateData() { ItemIndex = Model.SourceIndex };

                        BaseControl.Children.Add(c);
                    }

                    // Returning here skips the fallback background below.
                    return;
                }
            }

            if (Model.Background.IsNullOrWhiteSpace())
            {
                BaseControl.Background = Brushes.AliceBlue;
            }
            else
            {
                BaseControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background));
            }
        }


        protected void UpdateEmptyState()
        {
            // The message depends on state: no source asks for a source, a source with no template
            // controls asks for a template, and otherwise the text is left unchanged.
            if (Model.Source.IsNullOrEmpty())
            {
                MessageTextBlock.Text = ResourcesHelper.GetValue("Controls_DoubleClickToAddSource");
            }
            else if (!Model.Template.Controls.Any())
            {
                MessageTextBlock.Text = ResourcesHelper.GetValue("Controls_DoubleClickToAddTemplate");
            }
            // The message panel and the grid are mutually exclusive, and only the presence of
            // template controls decides which one shows.
            MessagePanel.Visibility = Model.Template.Controls.Any() ? Visibility.Collapsed : Visibility.Visible;
            BaseControl.Visibility = Model.Template.Controls.Any() ? Visibility.Visible : Visibility.Collapsed;
        }


        protected override bool IsDropPossible(DragData dragData)
        {
            if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable)
            {
                // Only list elements are accepted. Other Data, Query or Variable drags are refused
                // here and are not passed on to the base class.
                DataElementInfo binding = ObdenixProject.Package.Data.Elements[dragData.Value1];
                if (binding != null)
                {
                    if (binding is ListElementInfo)
                    {
                        return true;
                    }
                }

                return false;
            }

            return base.IsDropPossible(dragData);
        }


        protected override bool DoDrop(DragData dragData)
        {
            if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable)
            {
                DataElementInfo binding = ObdenixProject.Package.Data.Elements[dragData.Value1];
                // Property changes made inside this scope are collected for the current screen,
                // then titled and registered as a single undo entry.
                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex))
                {
                    // Stored in braces form, for example list "Orders" gives "{Orders}".
                    // CreateDefaultTemplate strips the braces again to find the element.
                    Model.Source = "{" + binding!.Name + "}";
                    UpdatedMultipleControlPropertyAction action = ObjectContext.Get<UpdatedMultipleControlPropertyAction>(ObjectContextID.UndoCollectCPActions, null);
                    action!.SetSpecificTitle("Updated " + Model.GetDisplayName() + " source");
                    App.UndoManager.Add(action, false);
                }
                return true;
            }

            return base.DoDrop(dragData);
        }

        /// <summary>
        /// Returns true whenever tile.Source resolves to any binding, even a non-list one for which
        /// no dialog opens. OnMouseDoubleClick uses the result as Handled.
        /// </summary>
        public override bool CustomAction()
        {
            bool result = false;

            TileInfo tile = Model;
            if (tile is not null)
            {
                Binding binding = BindingHelper.GetBinding(tile.Source);
                if (binding != null)
                {
                    ListElementInfo bindingSource = binding.Source as ListElementInfo;
                    if (bindingSource != null)
                    {
                        // Read before the new scope opens, so the enclosing context's values can
                        // be stored as TemplateDesignerSubDes and TemplateDesignerSubMdl.
                        bool subDes = ObjectContext.Get(ObjectContextID.TemplateDesignerActive, false);
                        object subMdl = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSModel, null);

                        // The scope stays open around the dialog, so these settings hold while the
                        // template is being edited.
                        using (ObjectContext.BeginScope(false))
                        {
                            ObjectContext.Set(ObjectContextID.TemplateDesignerActive, true);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerAcTile, true);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSource, bindingSource);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSrcIdx, Model.SourceIndex);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSubDes, subDes);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSubMdl, subMdl);

                            // An empty template is seeded and the grid rebuilt before editing, so
                            // the dialog starts with a default text block.
                            if (Model.Template.Controls.Count == 0)
                            {
                                CreateDefaultTemplate();
                                UpdateItemsSource();
                            }

                            TileInfo model = Model;
                            EditTemplateDialog dialog = new EditTemplateDialog(tile.Width, tile.Height, Model.Template) { Owner = MainWindow.Current };
                            if (dialog.ShowDialog() == true)
                            {
                                // Only a true dialog result replaces the template. Cancelling or
                                // closing keeps the old one.
                                model.Template = dialog.ViewModel.Template;
                            }
                        }
                    }

                    result = true;
                }
            }

            return result;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Handled is set before the base handler runs.
            e.Handled = CustomAction();
            base.OnMouseDoubleClick(e);
        }

        private void CreateDefaultTemplate()
        {
            // The default template is the theme background plus one centered 290 by 190 text
            // block. The text block is added only when the source resolves to a list with columns.
            Model.Template.Background = PackageThemeService.TileView.TemplateBackgroundColor;
            TextBlockInfo textBlid = new TextBlockInfo();
            textBlid.Height = 190d;
            textBlid.Width = 290d;
            textBlid.Align = TextAlignment.Center;
            textBlid.VAlign = VerticalAlignment.Center;
            textBlid.Margin = new ThicknessInfo(5d, 5d);
            textBlid.Background = PackageThemeService.TileView.TextBlockBackgroundColor;

            // Strips the braces to get the element name, so "{Orders}" looks up "Orders". An empty
            // source or a missing window, view model, package or data gives null.
            ListElementInfo listElement = Model.Source.IsNullOrEmpty() ? null : MainWindow.Current?.ViewModel?.Package?.Data?.Elements[Model.Source.TrimStart('{').TrimEnd('}')] as ListElementInfo;
            if (listElement is not null && listElement.Columns.Any())
            {
                // Builds a binding expression to the first column of the entry at SourceIndex,
                // e.g. list "Orders", index 2 gives "{Orders[2]" plus the column accessor and "}".
                // A list with no columns gets no text block.
                textBlid.Text = $"{{{listElement.Name}[{Model.SourceIndex}]{DesignerBinding.FormatColumnAccessor(listElement.Columns[0].ElementName)}}}";
                Model.Template.Controls.Add(textBlid);
            }
        }

        /// <summary>
        /// Factory for a fresh tile model with default values.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new TileInfo();
        }
    }
}
