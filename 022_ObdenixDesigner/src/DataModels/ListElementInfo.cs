/*
 * Describes a list data source with a set of columns and a collection of rows. Value reads and
 * writes the row collection, Create builds a blank row from the columns, and Add appends a row.
 * Validation requires at least one column unless the object context flag allows otherwise. The XML
 * writer always emits the columns but emits rows only for two exact types. The control menu offers
 * text, table, list and tile controls, plus a chart submenu when the column types allow it.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_staticlist")]
internal class ListElementInfo : DataElementInfo<ObjectElementInfoCollection>, IListElement
{
    private ListElementColumnInfoCollection _columns;
    private ObjectElementInfoCollection _items;

    public ListElementColumnInfoCollection Columns
    {
        get => _columns;
        set => SetProperty(value, ref _columns, nameof(Columns), true);
    }

    [JsonIgnore]
    public ObjectElementInfoCollection Items
    {
        get => _items;
        set => SetProperty(value, ref _items, nameof(Items), true);
    }

    public override object Value
    {
        get => _items;
        set
        {
            // A different reference must be an ObjectElementInfoCollection; anything else, null
            // included, throws InvalidCastException. Setting the same instance skips the Items
            // setter but still reaches the base assignment below.
            if (!ReferenceEquals(_items, value))
            {
                Items = (value as ObjectElementInfoCollection)
                        ?? throw new InvalidCastException(
                            $"A value for the property Value of the {nameof(ListElementInfo)} must be of type {nameof(ObjectElementInfoCollection)}.");
            }

            // The current row collection is always handed to the base Value, so after any set the
            // base holds the same instance as Items.
            base.Value = _items;
        }
    }

    /// <summary>
    /// Items are cloned explicitly in CloneProperties, and this override answers false for the
    /// base's Value cloning switch.
    /// </summary>
    protected override bool CloneValueProperty => false;

    public ListElementInfo() : this(null)
    {
    }

    public ListElementInfo(string name) : base(name)
    {
        // Both collections start empty, so Create, Add and the XML writer have collections to work
        // with right after construction. SetUnchanged runs after these assignments.
        Columns = new ListElementColumnInfoCollection();
        Items = new ObjectElementInfoCollection();
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new ListElementInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<ListElementInfo>(c =>
        {
            // Both collections go through Clone rather than being assigned as they are.
            c.Columns = Columns.Clone() as ListElementColumnInfoCollection;
            c.Items = Items.Clone() as ObjectElementInfoCollection;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // The flag defaults to false, so columns are required unless a caller has set this context
        // flag.
        bool existingDataSourceColumnsCouldBeChanged =
            ObjectContext.Get(ObjectContextID.DoNotCheckForExistingDataSourceColumns, false);

        // With no columns, the items are not validated either. With the flag set, an empty column
        // list passes without any message from this method.
        if (Columns.Count == 0)
        {
            if (!existingDataSourceColumnsCouldBeChanged)
            {
                messages.AddError(ResourcesHelper.GetValue("ListElementInfo_AtLeastOneColumnMustBeDefinedForList_"));
            }
        }
        else
        {
            // Columns are validated before rows, so column messages come first in messages.
            Columns.Validate(messages);
            Items.Validate(messages);
        }
    }

    /// <summary>
    /// Replaces Items with a fresh collection instead of emptying the old one, so code still
    /// holding the old collection keeps its rows. The notification uses this element's Name as the
    /// property name.
    /// </summary>
    public virtual void Clear()
    {
        Items = new ObjectElementInfoCollection();
        RaisePropertyChanged(Name);
    }

    /// <summary>
    /// Builds a row with one default-valued property per column but does not add it; call Add to
    /// put the row into Items.
    /// </summary>
    public virtual ObjectElementInfo Create()
    {
        return Columns.CreateObjectElement();
    }

    public void Add(ObjectElementInfo element)
    {
        Items.Add(element);
    }

    /// <summary>
    /// The base writer is not called. Columns come first through the overridable
    /// WriteXmlElementsForColumns, followed by rows when the exact-type check passes.
    /// </summary>
    protected override void WriteXmlElements(XmlTextWriter writer)
    {
        WriteXmlElementsForColumns(writer);

        // Rows are serialized only for the static lists, this exact type and the variable list; the
        // reloadable sources fetch their rows again and write columns only.
        if (GetType() == typeof(ListElementInfo) || GetType() == typeof(ObdenixListElementInfo))
        {
            // Because the check compares exact types, a class derived from either of these two
            // writes no rows unless it overrides this method.
            Items.ToXml(writer);
        }
    }

    /// <summary>
    /// This hook lets subclasses change or extend how columns are written. By default the
    /// collection writes its Columns element, or nothing when it is empty.
    /// </summary>
    protected virtual void WriteXmlElementsForColumns(XmlTextWriter writer)
    {
        Columns.ToXml(writer);
    }

    public override List<ControlMenuItem> GetControlMenuItems()
    {
        // A new list is built on each call, so overriding classes can insert into it freely. These
        // five entries are always offered.
        var menuItems = new List<ControlMenuItem>
        {
            new ControlMenuItem
            {
                Name = ResourcesHelper.GetValue("_General_Text_1"),
                IconName = "pb_control_text",
                TypeName = "TextBlockItem"
            },
            new ControlMenuItem
            {
                Name = ResourcesHelper.GetValue("MainWindow_TableGrid"),
                IconName = "pb_control_table_grid",
                TypeName = "TableGridItem"
            },
            new ControlMenuItem
            {
                Name = ResourcesHelper.GetValue("MainWindow_ListView"),
                IconName = "pb_control_list_view",
                TypeName = "ListView2Item"
            },
            new ControlMenuItem
            {
                Name = ResourcesHelper.GetValue("MainWindow_TileView"),
                IconName = "pb_control_tile_view",
                TypeName = "TileView2Item"
            },
            new ControlMenuItem
            {
                Name = ResourcesHelper.GetValue("_General_Tile"),
                IconName = "pb_control_tile",
                TypeName = "TileItem"
            }
        };

        // The counts decide the chart entry: it appears with at least one String and one Number
        // column, or with two or more Number columns. For example, String+Number or Number+Number
        // adds it, while String+String or String+Boolean does not; Boolean columns never count.
        var strCount = Columns.Where(x => x.DataType == DataElementInfoTypes.String).Count();
        var numCount = Columns.Where(x => x.DataType == DataElementInfoTypes.Number).Count();
        if ((strCount >= 1 && numCount >= 1) || numCount >= 2)
        {
            // Unlike the other entries, the chart's name is a literal rather than a resource
            // lookup. Its submenu lists 23 series types.
            menuItems.Add(new ControlMenuItem
            {
                Name = "Chart",
                IconName = "pb_control_chart",
                TypeName = "SfChartItem",
                SubMenu = new List<ControlMenuItem>
                {
                    new ControlMenuItem
                        {
                            // Each submenu entry pairs a localized label with an icon name and a
                            // series TypeName, in the same shape as the top-level entries.
                            Name = ResourcesHelper.GetValue("_General_PieChart"),
                            IconName = "pb_chart_pie",
                            TypeName = "SfChartPieSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("SimpleDoughnutChartInfo_DoughnutChart"),
                            IconName = "pb_chart_doughnut",
                            TypeName = "SfChartDoughnutSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_Funnel"),
                            IconName = "pb_chart_funnel",
                            TypeName = "SfChartFunnelSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_Pyramid"),
                            IconName = "pb_chart_pyramid",
                            TypeName = "SfChartPyramidSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_ColumnChart"),
                            IconName = "pb_chart_column",
                            TypeName = "SfChartColumnSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_ColumnRangeChart"),
                            IconName = "pb_chart_column_range",
                            TypeName = "SfChartRangeColumnSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_StackingColumnChart"),
                            IconName = "pb_chart_stacking_column",
                            TypeName = "SfChartStackingColumnSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_StackingColumn100"),
                            IconName = "pb_chart_stacking_column_100",
                            TypeName = "SfChartStackingColumn100SeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_BarChart"),
                            IconName = "pb_chart_bar",
                            TypeName = "SfChartBarSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_StackingBar"),
                            IconName = "pb_chart_stacking_bar",
                            TypeName = "SfChartStackingBarSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_StackingBar100"),
                            IconName = "pb_chart_stacking_bar_100",
                            TypeName = "SfChartStackingBar100SeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_AreaChart"),
                            IconName = "pb_chart_area",
                            TypeName = "SfChartAreaSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_SplineAreaChart"),
                            IconName = "pb_chart_spline_area",
                            TypeName = "SfChartSplineAreaSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_AreaRange"),
                            IconName = "pb_chart_area_range",
                            TypeName = "SfChartRangeAreaSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_StackingArea"),
                            IconName = "pb_chart_stacking_area",
                            TypeName = "SfChartStackingAreaSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_StackingArea100"),
                            IconName = "pb_chart_stacking_area_100",
                            TypeName = "SfChartStackingArea100SeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_StepArea"),
                            IconName = "pb_chart_step_area",
                            TypeName = "SfChartStepAreaSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_LineChart"),
                            IconName = "pb_chart_line",
                            TypeName = "SfChartLineSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_SplineChart"),
                            IconName = "pb_chart_spline",
                            TypeName = "SfChartSplineSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_BubbleChart"),
                            IconName = "pb_chart_bubble",
                            TypeName = "SfChartBubbleSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_ScatterChart"),
                            IconName = "pb_chart_scatter",
                            TypeName = "SfChartScatterSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_CandleChart"),
                            IconName = "pb_chart_candle",
                            TypeName = "SfChartCandleSeriesInfo"
                        },
                        new ControlMenuItem
                        {
                            Name = ResourcesHelper.GetValue("_General_OHLC"),
                            IconName = "pb_chart_ohlc",
                            TypeName = "SfChartHiLoOpenCloseSeriesInfo"
                        }
                }
            });
        }

        // When the chart entry is present, it is always last.
        return menuItems;
    }
}
