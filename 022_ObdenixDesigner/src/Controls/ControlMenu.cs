/*
 * Shows a popup menu for choosing which designer control to create for a data element dropped on
 * the design surface, then creates it. The constructor looks up the element named by the drag data
 * and collects its menu items. List elements with a Number column also get two gauge entries. With
 * exactly one item, that control is created at once; otherwise the menu binds to itself and
 * positions its submenu from the cursor's screen position. Hovering a top-level item fills
 * SelectedSubItems with that item's submenu and moves the parent popup. A top-level click adds a
 * control bound to the element, and a submenu click builds a chart whose single series is bound to
 * list columns. Both click paths finish by calling the caller's close callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using ColorConverter = System.Windows.Media.ColorConverter;
using Cursor = System.Windows.Forms.Cursor;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace Obdenix.Designer.Controls
{
    public partial class ControlMenu : System.Windows.Controls.UserControl, INotifyPropertyChanged 
    {
        /// <summary>
        /// Receives every control created from this menu.
        /// </summary>
        private Designer _designer;
        /// <summary>
        /// Value1 is the name of the dropped data element; it is used both for the lookup and
        /// inside every "{...}" binding text written below.
        /// </summary>
        private DragData _dragData;
        /// <summary>
        /// Drop point where the new control is placed; for charts it becomes the left and top
        /// margin.
        /// </summary>
        private Point _position;
        /// <summary>
        /// Called after each control is created so the owner can dismiss the popup.
        /// </summary>
        private Func<bool> _closePopup;
        /// <summary>
        /// Type name handed to Activator.CreateInstance in HandleDrop; the instance is only used to
        /// obtain its runtime type for branching.
        /// </summary>
        private string _variableType;

        /// <summary>
        /// The hosting popup; its VerticalOffset is changed while the user hovers items.
        /// </summary>
        private Popup _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        
        /// <summary>
        /// Raises PropertyChanged so that bindings pick up new values; the setters below call it
        /// once for each name whose value changes.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each member has the same integer value as a PopupAnimation member, so casting
        /// SubMenuRenderPositionInt to PopupAnimation gives Fade for Top and Scroll for Bottom.
        /// </summary>
        public enum SubMenuPosition
        {
            Top = (int)PopupAnimation.Fade,
            Bottom = (int)PopupAnimation.Scroll
        }

        private SubMenuPosition _subMenuRenderPosition = SubMenuPosition.Bottom;

        /// <summary>
        /// SubMenuRenderPositionInt and VAlignment are computed from the same field, so the setter
        /// also announces them; otherwise bindings to them would keep their old values.
        /// </summary>
        public SubMenuPosition SubMenuRenderPosition
        {
            get => _subMenuRenderPosition;
            set
            {
                _subMenuRenderPosition = value;
                OnPropertyChanged("SubMenuRenderPosition");
                OnPropertyChanged("SubMenuRenderPositionInt");
                OnPropertyChanged("VAlignment");
            }
        }

        public int SubMenuRenderPositionInt => (int) _subMenuRenderPosition;

        /// <summary>
        /// Gives the opposite side as text: Top yields "Bottom" and Bottom yields "Top".
        /// </summary>
        public string VAlignment => _subMenuRenderPosition == SubMenuPosition.Top ? "Bottom" : "Top";

        /// <summary>
        /// The constructor replaces Items with a new collection. SelectedSubItems holds the submenu
        /// of the top-level item last hovered.
        /// </summary>
        public ObservableCollection<ControlMenuItem> Items { get; set; } = new ObservableCollection<ControlMenuItem>();
        public ObservableCollection<ControlMenuItem> SelectedSubItems { get; set; } = new ObservableCollection<ControlMenuItem>();

        private string _hoverName = "";

        /// <summary>
        /// Name of the item under the pointer, or empty when the pointer is on none.
        /// </summary>
        public string HoverName
        {
            get => this._hoverName;
            set
            {
                this._hoverName = value;
                OnPropertyChanged("HoverName");
            }
        }

        /// <summary>
        /// Throws ArgumentException when the element is unknown or offers no items.
        /// </summary>
        internal ControlMenu(
            Popup parent,
            Designer designer,
            Func<bool> closePopup,
            DragData dragData,
            Point position,
            string variableType
        )
        {
            this._designer = designer;
            this._dragData = dragData;
            this._position = position;
            this._closePopup = closePopup;
            this._variableType = variableType;

            this._parent = parent;

            // Matches on Name and takes the first hit, so when names are duplicated the earlier
            // element wins.
            var element = ObdenixProject.Package.Data.Elements.Where(i => i.Name == dragData.Value1).FirstOrDefault();
            if (element == null)
            {
                throw new ArgumentException($"Data element '{dragData.Value1}' not found");
            }

            // The element supplies its own list of controls.
            this.Items = new ObservableCollection<ControlMenuItem>(element.GetControlMenuItems());

            // Gauges are offered only when the list has at least one Number column, because
            // HandleDrop binds gauges to the first such column.
            if (element is ListElementInfo listElement)
            {
              if ((listElement.Columns.Where(x=>x.DataType == DataElementInfoTypes.Number)).FirstOrDefault() != null)
              {
                this.Items.Add(new ControlMenuItem() { Name = ResourcesHelper.GetValue("_General_LinearGauge"), IconName = "pb_control_linear_gauge", TypeName = "SfLinearGaugeItem" });
                this.Items.Add(new ControlMenuItem() { Name = ResourcesHelper.GetValue("_General_CircularGauge"), IconName = "pb_control_circular_gauge", TypeName = "SfCircularGaugeItem" });
              }
            }

            // Stops before any UI is built when there is nothing to offer.
            if (this.Items == null || this.Items.Count < 1)
            {
              throw new ArgumentException($"Missing control menu items");
            }

            // With a single choice, the control is created and the popup closed right away. The
            // return skips DataContext, InitializeComponent and positioning, so no menu UI is
            // built.
            if (this.Items.Count == 1)
            {
              this.HandleItemClick(Items[0]);
              return;
            }

            DataContext = this;

            InitializeComponent();

            // Must follow InitializeComponent because the setter raises change notifications that
            // the bound template reads.
            DetermineSubMenuRenderPosition();

            // The submenu panel is shown only while the hovered item has entries. Hidden still
            // keeps its layout space, so the menu does not resize.
            this.SelectedSubItems.CollectionChanged += (_, _) =>
            {
                this.SubItems.Visibility = this.SelectedSubItems.Count > 0
                    ? Visibility.Visible : Visibility.Hidden;
            };
        }

        /// <summary>
        /// Bounds, in screen pixels, of the monitor that contains the mouse pointer.
        /// </summary>
        public System.Drawing.Rectangle GetCurrentDisplaySize()
        {
            return Screen.FromPoint(System.Windows.Forms.Cursor.Position).Bounds;
        }

        public System.Drawing.Point GetCurrentCursorPosition()
        {
            return System.Windows.Forms.Cursor.Position;
        }

        /// <summary>
        /// Assumed height of the menu in pixels when checking whether it fits below the cursor.
        /// </summary>
        const int DropDownMenuMaxHeight = 215;

        /// <summary>
        /// Worked example: a monitor at Y 0 with height 1080 gives a limit of 1080. A cursor at Y
        /// 900 gives 900 + 215 = 1115, which exceeds the limit, so Top. A cursor at Y 800 gives
        /// 1015, which fits, so Bottom.
        /// </summary>
        private void DetermineSubMenuRenderPosition()
        {
            System.Drawing.Size controlMenuSize = new System.Drawing.Size(150, DropDownMenuMaxHeight);

            System.Drawing.Rectangle displaySize = this.GetCurrentDisplaySize();
            int maxScreenHeight = displaySize.Y + displaySize.Height; // Gives us the maximal position in Y axis

            System.Drawing.Point cursorPostion = this.GetCurrentCursorPosition();

            int cursorBottomPosition = cursorPostion.Y;
            if (cursorBottomPosition + controlMenuSize.Height > maxScreenHeight)
            {
                // Render the submenu above
                this.SubMenuRenderPosition = SubMenuPosition.Top;
            }
            else
            {
                // Render the submenu below
                this.SubMenuRenderPosition = SubMenuPosition.Bottom;
            }
        }

        /// <summary>
        /// Replaces the submenu with the hovered item's SubMenu, then shifts the popup. The result
        /// is +30 only when rendering at Top and the submenu has entries; Top with an empty
        /// submenu, and every Bottom case, give -30.
        /// </summary>
        private void OnItemMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var menuItem = (ControlMenuItem)((FrameworkElement)sender).DataContext;
            this.HoverName = menuItem.Name;
            this.SelectedSubItems.Clear();

            this.SelectedSubItems.AddRange(menuItem.SubMenu, false);

            int verticalMoveOffset = -30;
            if (this.SubMenuRenderPosition == SubMenuPosition.Top)
            {
                if (this.SelectedSubItems.Count > 0)
                {
                    verticalMoveOffset = +30;
                }
            }
            else
            {
                verticalMoveOffset = -30;
            }

            this._parent.VerticalOffset = verticalMoveOffset;
        }

        /// <summary>
        /// Only the hover text is cleared, so SelectedSubItems keeps its entries after the pointer
        /// leaves the item.
        /// </summary>
        private void OnItemMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.HoverName = "";
        }

        /// <summary>
        /// Updates the hover text for a submenu entry without changing which submenu is shown.
        /// </summary>
        private void OnSubItemMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var chartType = (ControlMenuItem)((FrameworkElement)sender).DataContext;
            this.HoverName = chartType.Name;
        }

        private void OnSubItemMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.HoverName = "";
        }

        /// <summary>
        /// TypeName is the control type that the designer should create.
        /// </summary>
        private void HandleItemClick(ControlMenuItem menuItem)
        {
            HandleDrop(_designer, menuItem.TypeName, this._position, this._dragData, this._variableType);
            _closePopup();
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
          var menuItem = (ControlMenuItem)((FrameworkElement)sender).DataContext;
          HandleItemClick(menuItem);
        }

        /// <summary>
        /// variableName carries the menu item's TypeName. AddControl places that control at the
        /// position and calls the lambda with its model, which the lambda fills according to the
        /// model's type. Each branch writes binding text such as "{Speed}" for an element named
        /// Speed.
        /// </summary>
        private void HandleDrop(Designer designer, string variableName, Point position, DragData dragData, string variableType)
        {
                var control = designer.AddControl(variableName, position, model =>
                {
                    // The assembly-qualified overload needs the full type name. Only the type of
                    // the created object is used, to choose list or scalar binding.
                    var t = (DataElementInfo)Activator.CreateInstance(
                        Assembly.GetExecutingAssembly().FullName, variableType).Unwrap();
                    
                    var type = t.GetType();

                    if (model is TextBlockInfo textBlock)
                    {
                        // Elements whose type is ListElementInfo or derives from it bind to row 0
                        // and the first column. For a list "Cars" whose first column is "Name",
                        // the text is "{Cars[0]" followed by FormatColumnAccessor("Name") and "}".
                        if (typeof(ListElementInfo).IsAssignableFrom(type))
                        {
                            var item = (ListElementInfo)ObdenixProject.Package.Data.Elements
                                .Where(i => i is ListElementInfo)
                                .Where(i => i.Name == dragData.Value1)
                                .FirstOrDefault();

                            textBlock.Text = $"{{{dragData.Value1}[0]{DesignerBinding.FormatColumnAccessor(item.Columns[0].Name)}}}";
                        }
                        else if (type == typeof(ObdenixHUBDsListElementInfo))
                        {
                            // Reached only when the type does not derive from ListElementInfo; it
                            // builds the same row 0, first column binding.
                            var item = (ObdenixHUBDsListElementInfo)ObdenixProject.Package.Data.Elements
                                .Where(i => i is ObdenixHUBDsListElementInfo)
                                .Where(i => i.Name == dragData.Value1)
                                .FirstOrDefault();

                            textBlock.Text = $"{{{dragData.Value1}[0]{DesignerBinding.FormatColumnAccessor(item.Columns[0].Name)}}}";
                        }
                        else
                        {
                            // Scalar elements bind the whole value, for example "{Speed}".
                            textBlock.Text = "{" + dragData.Value1 + "}";
                        }
                    }
                    else if (model is TextBoxInfo textBox)
                    {
                        textBox.Text = "{" + dragData.Value1 + "}";
                    }
                    else if (model is TextTickerInfo textTicker)
                    {
                        textTicker.Text = "{" + dragData.Value1 + "}";
                    }
                    else if (model is SfLinearGaugeInfo linearGauge)
                    {
                        // A gauge on a list binds row 0 of the first Number column. The
                        // constructor offers gauges for lists only when such a column exists.
                        if (typeof(ListElementInfo).IsAssignableFrom(type))
                        {
                            var item = (ListElementInfo)ObdenixProject.Package.Data.Elements
                                .Where(i => i is ListElementInfo)
                                .Where(i => i.Name == dragData.Value1)
                                .FirstOrDefault();

                            var firstNumberElement = item.Columns.Where(x => x.DataType == DataElementInfoTypes.Number).First();
                            if (firstNumberElement != null)
                            {
                              // The lookup returns the position of the first Number column, which
                              // is then used to read that column's name for the accessor.
                              var firstListIndex = item.Columns.IndexOf(firstNumberElement);
                              linearGauge.Value = $"{{{dragData.Value1}[0]{DesignerBinding.FormatColumnAccessor(item.Columns[firstListIndex].Name)}}}";
                            }
                        }
                        else
                        {
                            linearGauge.Value = "{" + dragData.Value1 + "}";
                        }
                    }
                    else if (model is SfCircularGaugeInfo circularGauge)
                    {
                        if (typeof(ListElementInfo).IsAssignableFrom(type))
                        {
                            var item = (ListElementInfo)ObdenixProject.Package.Data.Elements
                                .Where(i => i is ListElementInfo)
                                .Where(i => i.Name == dragData.Value1)
                                .FirstOrDefault();

                            var firstNumberElement = item.Columns.Where(x => x.DataType == DataElementInfoTypes.Number).First();
                            var firstListIndex = item.Columns.IndexOf(firstNumberElement);
                            circularGauge.Value = $"{{{dragData.Value1}[0]{DesignerBinding.FormatColumnAccessor(item.Columns[firstListIndex].Name)}}}";
                        }
                        else
                        {
                            circularGauge.Value = "{" + dragData.Value1 + "}";
                        }
                    }
                    else if (model is SliderInfo slider)
                    {
                        // The slider's value and its header are both bound to the same element.
                        slider.Value = "{" + dragData.Value1 + "}";
                        slider.Header = "{" + dragData.Value1 + "}";
                    }
                    else if (model is CheckBoxInfo checkBox)
                    {
                        checkBox.IsChecked = "{" + dragData.Value1 + "}";
                    }
                    else if (model is ToggleSwitchInfo toggleSwitch)
                    {
                        toggleSwitch.IsOn = "{" + dragData.Value1 + "}";
                    }
                    else if (model is RadioButtonInfo radioButton)
                    {
                        radioButton.IsChecked = "{" + dragData.Value1 + "}";
                    }
                    else if (model is TableGridInfo grid)
                    {
                        // Collection controls bind Source to the whole element, not to a single
                        // row or column.
                        grid.Source = "{" + dragData.Value1 + "}";
                    }
                    else if (model is ListView2Info listView)
                    {
                        listView.Source = "{" + dragData.Value1 + "}";
                    }
                    else if (model is TileView2Info tileView)
                    {
                        tileView.Source = "{" + dragData.Value1 + "}";
                    }
                    else if (model is TileInfo tile)
                    {
                        tile.Source = "{" + dragData.Value1 + "}";
                    }
                    else if (model is SchedulerInfo scheduler)
                    {
                        scheduler.Source = "{" + dragData.Value1 + "}";
                    }
                });

            // Controls flagged UseCustomActionOnDrag run their custom action synchronously on the
            // application's UI dispatcher; a null result from AddControl skips this.
            if (control != null && control.UseCustomActionOnDrag)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    control.CustomAction();
                });
            }
        }

        /// <summary>
        /// The submenu TypeName is the class name of a chart series in the DataModels namespace.
        /// The series Source is bound to the whole list, and its paths come from the first suitable
        /// columns.
        /// </summary>
        private void OnSubMenuItemClick(object sender, RoutedEventArgs e)
        {
            var menuItem = (ControlMenuItem)((FrameworkElement)sender).DataContext;
            var chartSeriesElement =
                (SfChartSeriesInfo)Activator.CreateInstance(Assembly.GetExecutingAssembly().FullName,
                    "Obdenix.Designer.DataModels." + menuItem.TypeName).Unwrap();
            var type = chartSeriesElement.GetType();

            chartSeriesElement.Source = "{" + this._dragData.Value1 + "}";

            var item = (ListElementInfo)ObdenixProject.Package.Data.Elements
                .Where(i => i is ListElementInfo)
                .Where(i => i.Name == this._dragData.Value1)
                .FirstOrDefault();

            // Picks the first Number column, then the first String or Number column other than
            // that one.
            var firstNumberElement =
                item.Columns.Where(x => x.DataType == DataElementInfoTypes.Number)
                .FirstOrDefault();

            var firstEitherNumberOrStringElement =
                item.Columns.Where(x =>
                    (x.DataType == DataElementInfoTypes.String || x.DataType == DataElementInfoTypes.Number) &&
                    !x.Equals(firstNumberElement))
                .FirstOrDefault();

            // For example, a list whose only column is a single Number cannot form a chart, so the
            // user gets a MessageException.
            if (firstNumberElement == null || firstEitherNumberOrStringElement == null)
            {
                throw new MessageException("For charts, at least one number column and one other column is necessary.");
            }

            // Examples: [Name:String, Sales:Number] gives X=Name and Y=Sales; [Sales:Number,
            // Name:String] also gives X=Name and Y=Sales; [Year:Number, Sales:Number] gives X=Year
            // and Y=Sales.
            ListElementColumnInfo xAxisElement = firstEitherNumberOrStringElement.DataType == DataElementInfoTypes.String
                ? firstEitherNumberOrStringElement : firstNumberElement;

            ListElementColumnInfo yAxisElement = firstEitherNumberOrStringElement.DataType == DataElementInfoTypes.String
                ? firstNumberElement : firstEitherNumberOrStringElement;

            // The checks run in order and the first matching base type wins. Bubble series also
            // size by the Y column. Financial series map open, high, low and close all to Y, and
            // range series map low and high to Y. Any other series gets only the X path.
            if (typeof(SfChartAccumulationSeriesInfo).IsAssignableFrom(type))
            {
                ((SfChartAccumulationSeriesInfo) chartSeriesElement).XBindingPath = xAxisElement.ElementName;
                ((SfChartAccumulationSeriesInfo) chartSeriesElement).YBindingPath = yAxisElement.ElementName;
            }
            else if (typeof(SfChartBubbleSeriesInfo).IsAssignableFrom(type))
            {
                ((SfChartBubbleSeriesInfo) chartSeriesElement).XBindingPath = xAxisElement.ElementName;
                ((SfChartBubbleSeriesInfo) chartSeriesElement).YBindingPath = yAxisElement.ElementName;
                ((SfChartBubbleSeriesInfo) chartSeriesElement).SizePath = yAxisElement.ElementName;
            }
            else if (typeof(SfChartXyDataSeriesInfo).IsAssignableFrom(type))
            {
                ((SfChartXyDataSeriesInfo) chartSeriesElement).XBindingPath = xAxisElement.ElementName;
                ((SfChartXyDataSeriesInfo) chartSeriesElement).YBindingPath = yAxisElement.ElementName;
            }
            else if (typeof(SfChartFinancialSeriesInfo).IsAssignableFrom(type))
            {
                ((SfChartFinancialSeriesInfo) chartSeriesElement).XBindingPath = xAxisElement.ElementName;
                ((SfChartFinancialSeriesInfo) chartSeriesElement).OpenBindingPath = yAxisElement.ElementName;
                ((SfChartFinancialSeriesInfo) chartSeriesElement).HighBindingPath = yAxisElement.ElementName;
                ((SfChartFinancialSeriesInfo) chartSeriesElement).LowBindingPath = yAxisElement.ElementName;
                ((SfChartFinancialSeriesInfo) chartSeriesElement).CloseBindingPath = yAxisElement.ElementName;
            }
            else if (typeof(SfChartRangeSeriesInfo).IsAssignableFrom(type))
            {
                ((SfChartRangeSeriesInfo) chartSeriesElement).XBindingPath = xAxisElement.ElementName;
                ((SfChartRangeSeriesInfo) chartSeriesElement).LowBindingPath = yAxisElement.ElementName;
                ((SfChartRangeSeriesInfo) chartSeriesElement).HighBindingPath = yAxisElement.ElementName;
            }
            else
            {
                chartSeriesElement.XBindingPath = xAxisElement.ElementName;
            }

            // The drop point becomes the left and top margin, with right and bottom at zero.
            // Math.Round rounds halves to even, so 10.5 becomes 10.
            var chart = new SfChartInfo
            {
                Margin = new ThicknessInfo(
                    Math.Round(this._position.X),
                    Math.Round(this._position.Y),
                    0,
                    0
                ),
                Series = new SfChartSeriesInfoCollection()
                {
                    chartSeriesElement
                }
            };

            // This overload takes a ready-built model rather than a type name, so no initializer
            // lambda runs.
            _designer.AddControl(chart);
            _closePopup();
        }
    }

    /// <summary>
    /// A single TypeName field serves two roles: a control type name for top-level entries, and a
    /// series class name for submenu entries.
    /// </summary>
    public class ControlMenuItem
    {
        public string Name { get; set; }
        public string IconName { get; set; }
        public string TypeName { get; set; }

        /// <summary>
        /// Starts empty rather than null, so hover handling can copy it without checking.
        /// </summary>
        public List<ControlMenuItem> SubMenu { get; set; } = new List<ControlMenuItem>();
    }
}
