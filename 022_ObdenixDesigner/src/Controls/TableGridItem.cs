/*
 * Hosts a table grid inside the designer surface and keeps it in sync with a TableGridInfo model:
 * UpdateVisual pushes every model value onto the grid, and UpdateVisualOnModelChanged reapplies
 * only the property that changed. The Source property names a list data element in braces.
 * UpdateSource binds the grid to that element and, when no columns are stored yet, generates
 * column definitions from it. A template ScrollViewer wraps the grid, and the frame and clip
 * helpers redraw its rounded border and clip whenever the scroller's size or extent changes.
 * Dropping a list element onto the control sets Source inside an undo scope, and a double-click
 * opens the column editor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    internal class TableGridItem : FontBasedDesignerControl<TableGrid, TableGridInfo>
    {
        /// <summary>
        /// Template part named "Scroll". It stays null if the template lacks it, and the frame and
        /// clip helpers check for null before using it.
        /// </summary>
        private ScrollViewer _scroller;
        private Border _scrollFrame;

        /// <summary>
        /// Overlay shown instead of the grid while Source is empty; UpdateSource toggles it against
        /// the grid's visibility.
        /// </summary>
        protected Grid MessagePanel { get; set; }
        /// <summary>
        /// The default drag behaviour applies only while no data source is bound.
        /// </summary>
        public override bool UseDefaultActionOnDrag => this.Model.Source == null;

        public override bool UseCustomActionOnDrag => false;
        static TableGridItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TableGridItem), new FrameworkPropertyMetadata(typeof(TableGridItem)));
        }

        public TableGridItem()
            : this(new TableGridInfo())
        {
        }

        public TableGridItem(TableGridInfo model)
            : base(model)
        {
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // Template parts are looked up by name, so renaming an element in the control template
            // leaves these fields null.
            this._scroller = GetTemplateChild("Scroll") as ScrollViewer;
            this._scrollFrame = this.GetTemplateChild("ScrollFrame") as Border;
            this.MessagePanel = GetTemplateChild("MessagePanel") as Grid;

            if (this._scroller != null)
            {
                // A resize can change the viewport or the extent without any model change, so the
                // frame and clip are recomputed here too.
                this._scroller.SizeChanged += (_, _) => this.UpdateScrollFrame();
                this._scroller.ScrollChanged += this.OnScrollerScrollChanged;
            }
        }


        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            this.BaseControl.ShowHeader = this.Model.ShowHeader;
            this.BaseControl.MaxRows = this.Model.MaxRows;
            this.BaseControl.ShowBorder = this.Model.ShowBorder;
            this.BaseControl.ShowVerticalLines = this.Model.ShowVerticalLines;
            this.BaseControl.ShowHorizontalLines = this.Model.ShowHorizontalLines;
            this.BaseControl.CornerRadius = this.Model.CornerRadius;
            this.ShadowFrame.CornerRadius = this.Model.CornerRadius;
            // Negative or NaN border sizes collapse to zero; for example -2 becomes 0, while 1.5
            // passes through unchanged.
            this.BaseControl.BorderSize = this.Model.BorderSize < 0 || double.IsNaN(this.Model.BorderSize) ? 0 : this.Model.BorderSize;
            this.BaseControl.CellPadding = this.Model.CellPadding.ToThickness();
            this.BaseControl.ColumnsDefinition = this.Model.Columns;
            // Color strings are parsed with ColorConverter. A null value leaves the grid's current
            // brush in place rather than clearing it.
            if (this.Model.BorderBrush != null)
            {
                this.BaseControl.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.BorderBrush));
            }
            if (this.Model.HeaderBackground != null)
            {
                this.BaseControl.HeaderBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.HeaderBackground));
            }
            if (this.Model.BodyBackground != null)
            {
                this.BaseControl.BodyBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.BodyBackground));
            }
            if (this.Model.Background != null)
            {
                this.ShadowFrame.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.Background));
            }
            if (this.Model.HeaderFont != null)
            {
                this.UpdateHeaderStyle();
            }
            if (this.Model.BodyFont != null)
            {
                this.UpdateBodyStyle();
            }
            if (this.Model.Columns != null)
            {
                this.UpdateColumnStyle();
            }
            // Runs after BorderBrush is set, because UpdateScrollFrame copies the grid's brush
            // onto the scroll frame.
            this.UpdateScrollbars();
            // Runs last so that column generation can see the Columns value applied above.
            this.UpdateSource();
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            // HasChanges and Margin changes trigger no visual refresh here.
            if (propertyName != "HasChanges" && propertyName != "Margin")
            {
                // Source, Columns and MaxRows need a full UpdateVisual, because binding and column
                // generation depend on all three.
                if (propertyName == "Source" || propertyName == "Columns" || propertyName == "MaxRows")
                {
                    if (propertyName == "Source")
                    {
                        // The displayed name depends on Source, so listeners are told to refresh
                        // it.
                        ContainingDesigner.RaiseDisplayNameChangedEvent(this);

                        // While the data source value is being refreshed, stored column
                        // definitions are kept.
                        if (!ObjectContext.Get<bool>("RefreshingDataSourceValue"))
                        {
                            // Finds the data element whose list items are the same object the grid
                            // is currently bound to, skipping elements in the default category.
                            DataElementInfo listElementInfo = MainWindow.Current.ViewModel.Package.Data.Elements.FirstOrDefault(x => x.GetElementCategory() != default(DataElementInfoCategories) && ((x as ListElementInfo)?.Items.Equals(this.BaseControl.Source) ?? false));
                            //当选择绑定了datasoruce以外的数据时，清空column内的数据，以便自动重设列数
                            if (("{" + listElementInfo?.Name + "}") != this.Model.Source)
                            {
                                // A null Columns value makes UpdateSource rebuild the definitions
                                // from the new list element on the UpdateVisual call below.
                                this.Model.Columns = null;
                            }
                        }
                    }

                   
                    this.UpdateVisual();
                }
                else if (propertyName == "ShowHeader")
                {
                    this.BaseControl.ShowHeader = this.Model.ShowHeader;
                }
                else if (propertyName == "MaxRows")
                {
                    this.BaseControl.MaxRows = this.Model.MaxRows;
                }
                else if (propertyName == "ShowBorder")
                {
                    this.BaseControl.ShowBorder = this.Model.ShowBorder;
                }
                else if (propertyName == "ShowVerticalLines")
                {
                    this.BaseControl.ShowVerticalLines = this.Model.ShowVerticalLines;
                }
                else if (propertyName == "ShowHorizontalLines")
                {
                    this.BaseControl.ShowHorizontalLines = this.Model.ShowHorizontalLines;
                }
                else if (propertyName == "CornerRadius")
                {
                    this.BaseControl.CornerRadius = this.Model.CornerRadius;
                    this.ShadowFrame.CornerRadius = this.Model.CornerRadius;
                }
                else if (propertyName == "BorderSize")
                {
                    this.BaseControl.BorderSize = this.Model.BorderSize < 0 || double.IsNaN(this.Model.BorderSize) ? 0 : this.Model.BorderSize;
                }
                else if (propertyName == "CellPadding")
                {
                    this.BaseControl.CellPadding = this.Model.CellPadding.ToThickness();
                }
                else if (propertyName == "Scrollable")
                {
                    this.UpdateScrollbars();
                }
                else if (propertyName == "BorderBrush" && this.Model.BorderBrush != null)
                {
                    this.BaseControl.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.BorderBrush));
                }
                else if (propertyName == "HeaderBackground" && this.Model.HeaderBackground != null)
                {
                    this.BaseControl.HeaderBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.HeaderBackground));
                }
                else if (propertyName == "Background" && this.Model.Background != null)
                {
                    this.ShadowFrame.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.Background));
                }
                else if (propertyName == "BodyBackground" && this.Model.BodyBackground != null)
                {
                    this.BaseControl.BodyBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.BodyBackground));
                }
                else if (propertyName == "HeaderFont")
                {
                    this.UpdateHeaderStyle();
                }
                else if (propertyName == "BodyFont")
                {
                    this.UpdateBodyStyle();
                }

                // Every handled change ends by redrawing the scroll frame and refreshing the grid,
                // since border, radius and brush all feed into the frame.
                this.UpdateScrollFrame();
                this.BaseControl.Update();
            }
        }

        protected void UpdateHeaderStyle()
        {
            // The key "HeaderFont" ties the callback to the header slot, so later changes to the
            // named style reapply it to the grid.
            this.RegisterControlWithFontChanges("HeaderFont", this.Model.HeaderFont, style =>
            {
                this.BaseControl.HeaderFont = style;
            });
        }

        protected void UpdateBodyStyle()
        {
            this.RegisterControlWithFontChanges("BodyFont", this.Model.BodyFont, style =>
            {
                this.BaseControl.BodyFont = style;
            });
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Releases the header and body registrations made by UpdateHeaderStyle and
            // UpdateBodyStyle.
            this.UnregisterControlWithFontChanges(this.Model.HeaderFont);
            this.UnregisterControlWithFontChanges(this.Model.BodyFont);

            base.OnUnloaded(sender, e);
        }

        protected void UpdateColumnStyle()
        {
            // Columns holds a JSON array of column objects. A null string gives a null array,
            // which the loop below treats as empty.
            JArray jarray = JsonConvert.DeserializeObject<JArray>(this.Model.Columns);

            int index = 0;
            // The index counts every entry, including entries without a font, so the key matches
            // the column's position in the array.
            foreach (JToken item in jarray ?? new JArray())
            {
                // The cast expects each array entry to be a JSON object.
                if (((JObject)item).TryGetValue("Font", out var value))
                {
                    if (value is JValue { Value: not null } jvalue)
                    {
                        // Each column font is registered under "__Col" plus its position, for
                        // example "__Col2" for the third column, with no callback.
                        this.RegisterControlWithFontChanges("__Col" + index, jvalue.Value as string, null);
                    }
                }

                index++;
            }
        }

        protected void UpdateScrollbars()
        {
            // The grid is given the scroller so it can work with the surrounding ScrollViewer.
            this.BaseControl.ScrollOwner = this._scroller;
            this.BaseControl.Scrollable = this.Model.Scrollable;

            // Auto shows scrollbars only when content overflows; Disabled removes them and gives
            // the content the viewport size.
            if (this.Model.Scrollable)
            {
                this._scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                this._scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else
            {
                this._scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                this._scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }

            this.UpdateScrollFrame();
        }

        private void UpdateScrollFrame()
        {
            if (this._scrollFrame != null)
            {
                this._scrollFrame.CornerRadius = this.Model.CornerRadius;
                this._scrollFrame.BorderBrush = this.BaseControl.BorderBrush;
                // The frame only draws a border when scrolling is enabled, ShowBorder is on and
                // the content overflows vertically; otherwise its thickness is zero.
                this._scrollFrame.BorderThickness = this.Model.Scrollable && this.Model.ShowBorder && IsScrolling
                    ? new Thickness(this.BaseControl.BorderSize)
                    : new Thickness(0);
            }

            // The clip depends on the same viewport sizes, so it is rebuilt together with the
            // frame.
            this.UpdateScrollClip();
        }

        /// <summary>
        /// Overflow counts only when the extent exceeds the viewport by more than half a unit, so
        /// an extent of 300.4 against a viewport of 300 is not treated as scrolling.
        /// </summary>
        private bool IsScrolling => this._scroller != null && this._scroller.ExtentHeight - this._scroller.ViewportHeight > 0.5;

        private void OnScrollerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Plain offset changes while scrolling are ignored; only size changes affect the frame
            // and clip.
            if (e.ViewportWidthChange != 0 || e.ViewportHeightChange != 0 || e.ExtentHeightChange != 0)
            {
                this.UpdateScrollFrame();
            }
        }

        private void UpdateScrollClip()
        {
            if (this._scroller == null)
            {
                return;
            }

            // A null clip removes clipping entirely when scrolling is off.
            this._scroller.Clip = this.Model.Scrollable ? this.CreateScrollClip() : null;
        }

        private Geometry CreateScrollClip()
        {
            double width = this._scroller.ActualWidth;
            double height = this._scroller.ActualHeight;
            // Before layout the scroller has no size, and returning null leaves it unclipped.
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            // The viewport excludes the scrollbars, so it is narrower than the actual width when a
            // vertical bar is shown; a zero viewport falls back to the full size.
            double visibleWidth = this._scroller.ViewportWidth > 0 ? Math.Min(this._scroller.ViewportWidth, width) : width;
            double visibleHeight = this._scroller.ViewportHeight > 0 ? Math.Min(this._scroller.ViewportHeight, height) : height;

            var geometry = new GeometryGroup();
            // The rounded rectangle covers only the content area. For a 200x100 scroller with a
            // 183-wide viewport it spans 183x100.
            geometry.Children.Add(GeometryHelper.CreateRoundedRectangleGeometry(new Rect(0, 0, visibleWidth, visibleHeight), this.Model.CornerRadius));

            // Adds the strip holding the vertical scrollbar, for example x=183 and 17 wide, so the
            // bar is not cut off by the rounded corners.
            if (width > visibleWidth)
            {
                geometry.Children.Add(new RectangleGeometry(new Rect(visibleWidth, 0, width - visibleWidth, height)));
            }

            // Likewise keeps the horizontal scrollbar strip below the viewport visible across the
            // full width.
            if (height > visibleHeight)
            {
                geometry.Children.Add(new RectangleGeometry(new Rect(0, visibleHeight, width, height - visibleHeight)));
            }

            return geometry;
        }

        public override void UpdateFont(StyleInfo style)
        {
            // Called when a named style changes. Header and body are checked separately, so one
            // style used for both updates both.
            if (style.Name == this.Model.HeaderFont)
            {
                this.BaseControl.HeaderFont = this.GetFontStyle(this.Model.HeaderFont);
            }
            if (style.Name == this.Model.BodyFont)
            {
                this.BaseControl.BodyFont = this.GetFontStyle(this.Model.BodyFont);
            }

            this.BaseControl.Update();
        }

        protected void UpdateSource()
        {
            // The existing binding is removed first, so an empty Source leaves the grid unbound
            // instead of showing the previous list.
            if (BindingOperations.IsDataBound(this.BaseControl, TableGrid.SourceProperty))
            {
                BindingOperations.ClearBinding(this.BaseControl, TableGrid.SourceProperty);
            }

            // Only a Source that resolves to a binding over a ListElementInfo binds the grid; any
            // other source leaves it unbound.
            if (this.Model.Source != null)
            {
                BindingInfo bindingInfo = ContainingDesigner.GetBindingBase(this.Model.Source);

                if (bindingInfo.Binding != null)
                {
                    ListElementInfo listElement = bindingInfo.Source as ListElementInfo;

                    if (listElement != null)
                    {
                        // The list element is stored in Tag next to the binding.
                        this.BaseControl.Tag = listElement;
                        this.BaseControl.SetBinding(TableGrid.SourceProperty, bindingInfo.Binding);

                        var columns = new System.Collections.ObjectModel.ObservableCollection<TableGridColumn>();

                        // Columns are generated only when none are stored, so user-edited
                        // definitions survive rebinding.
                        if (String.IsNullOrWhiteSpace(this.Model.Columns))
                        {
                            // At most 20 columns are generated. A list with 25 columns yields 20
                            // entries, each captioned with its element name and given a star
                            // width.
                            for (int index = 0; index < Math.Min(20, listElement?.Columns.Count ?? 0); index++)
                            {
                                var element = listElement?.Columns[index];
                                columns.Add
                                (
                                    new TableGridColumn
                                    {
                                        DataElementName = element.Name,
                                        Caption = element.Name,
                                        Width = "*"
                                    }
                                );
                            }

                            // The generated definitions are written back to the model as JSON, so
                            // they persist and later calls skip generation.
                            this.Model.Columns = JsonConvert.SerializeObject(columns);
                            this.BaseControl.ColumnsDefinition = this.Model.Columns;
                        }
                    }
                }
            }

            // Exactly one of the message panel and the grid is visible, decided by whether Source
            // is empty.
            this.MessagePanel.Visibility = this.Model.Source.IsNullOrEmpty() ? Visibility.Visible : Visibility.Collapsed;
            this.BaseControl.Visibility = this.Model.Source.IsNullOrEmpty() ? Visibility.Collapsed : Visibility.Visible;
        }

        public override bool CustomAction()
        {
            bool bRet = false;
            if (this.Model.Source.IsNotNullOrEmpty())
            {
                BindingInfo bindingInfo = ContainingDesigner.GetBindingBase(this.Model.Source);
                // The column dialog only opens for a source that binds to a list element, matching
                // what UpdateSource can display.
                if (bindingInfo.Binding != null && bindingInfo.Source is ListElementInfo)
                {
                    var dialog = new TableGridColumnsModelDialog(this.Model)
                    {
                        Owner = MainWindow.Current
                    };
                    dialog.ShowDialog();
                    // The return value reports whether the dialog was shown.
                    bRet = true;
                }
            }
            return bRet;
        }

        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The double-click is marked handled only when the column dialog actually opened.
            e.Handled = this.CustomAction();
            base.OnMouseDoubleClick(e);
        }

        protected override bool IsDropPossible(DragData dragData)
        {
            // Data, query and variable drags are accepted only for list elements; every other drag
            // type falls through to the base rules.
            if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable)
            {
                // The dragged element is looked up by the name carried in Value1.
                DataElementInfo dataElementInfo = ObdenixProject.Package.Data.Elements[dragData.Value1];

                if (dataElementInfo != null)
                {
                    if (dataElementInfo is ListElementInfo)
                    {
                        return true;
                    }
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
                DataElementInfo dataElementInfo = ObdenixProject.Package.Data.Elements[dragData.Value1];
                // The scope gathers the property changes made inside it into a single undo action
                // for the current screen.
                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex, true))
                {
                    // The braced form is the same one UpdateVisualOnModelChanged compares against
                    // when deciding whether to clear columns.
                    this.Model.Source = "{" + dataElementInfo.Name + "}";

                    // Reads the undo action gathered by the open scope, then gives it a readable
                    // title before it is added to the undo manager.
                    var undoControlPropertyAction = ObjectContext.Get(ObjectContextID.UndoCollectCPActions, (UpdatedMultipleControlPropertyAction)null);
                    undoControlPropertyAction.SetSpecificTitle("Updated " + ControlInfoExtensions.GetDisplayName(this.Model, true, false, true) + " source");

                    var undoManager = App.UndoManager;
                    undoManager.Add(undoControlPropertyAction, false);
                }

                return true;
            }
            else
            {
                return base.DoDrop(dragData);
            }
        }

        public static ControlInfo CreateModel()
        {
            return new TableGridInfo();
        }
    }
}
