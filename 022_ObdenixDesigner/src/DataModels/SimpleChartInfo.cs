/*
 * Adapts a chart model to a one-series chart by exposing the first entry of Series as flat
 * properties: source, X and Y binding paths, colors, labels, label font and palette. It also hides
 * the multi-series members from the property grid and from JSON. Every flat property reads and
 * writes Series[0], so at least one series must exist before any of them is touched, and the
 * concrete chart classes add one in their constructors. Most setters raise a Series change
 * notification, and multi-selection, cloning and validation work through the same flat properties.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    internal abstract class SimpleChartInfo : SfChartInfo
    {
        /// <summary>
        /// Overridden only to add JsonIgnore, so the series collection is left out of this model's
        /// JSON; the getter and setter pass straight through to the base.
        /// </summary>
        [JsonIgnore]
        public override SfChartSeriesInfoCollection Series
        {
            get => base.Series!;
            set => base.Series = value!;
        }

        /// <summary>
        /// Gets or sets the source binding expression of the series.
        /// </summary>
        [Display(Name = "_General_Source", GroupName = "_General_General", Order = 3, ResourceType = typeof(Obdenix.Resources))]
        [Category("Gen")]
        [Editor(typeof(ListSourceEditor), typeof(ListSourceEditor))]
        public string Source
        {
            // Like every accessor here that indexes Series[0], this throws when the collection is
            // empty.
            get => Series![0].Source;
            set => Series![0].Source = value;
        }
        /// <summary>
        /// Gets or sets the XAxis binding path of the series.
        /// </summary>
        [Display(Name = "_General_XAxis", GroupName = "_General_General", Order = 4, ResourceType = typeof(Obdenix.Resources))]
        [Category("Gen")]
        [Editor(typeof(SfChartSeriesPrimaryAxisListColumnEditor), typeof(SfChartSeriesPrimaryAxisListColumnEditor))]
        public string? XBindingPath
        {
            get => Series![0].XBindingPath;
            set
            {
                Series![0].XBindingPath = value;
                RaisePropertyChanged(nameof(Series)); // To trigger validation.
            }
        }
        /// <summary>
        /// Gets or sets the YAxis binding path of the series.
        /// </summary>
        [Display(Name = "_General_YAxis", GroupName = "_General_General", Order = 5, ResourceType = typeof(Obdenix.Resources))]
        [Category("Gen")]
        [Editor(typeof(SfChartSeriesSecondaryAxisListColumnEditor), typeof(SfChartSeriesSecondaryAxisListColumnEditor))]
        public string? YBindingPath
        {
            get
            {
                // The Y path lives on two unrelated series kinds, so the runtime type of the first
                // series picks which cast is used; any other series kind yields null.
                if (typeof(SfChartAccumulationSeriesInfo).IsAssignableFrom(Series![0].GetType()))
                {
                    return (Series!.First() as SfChartAccumulationSeriesInfo)!.YBindingPath;
                }
                else if (typeof(SfChartXyDataSeriesInfo).IsAssignableFrom(Series![0].GetType()))
                {
                    return (Series!.First() as SfChartXyDataSeriesInfo)!.YBindingPath;
                }
                return null;
            }
            set
            {
                // Mirrors the getter's type checks; for a series of neither kind the value is
                // dropped, yet the Series notification below is still raised.
                if (typeof(SfChartAccumulationSeriesInfo).IsAssignableFrom(Series![0].GetType()))
                {
                    (Series!.First() as SfChartAccumulationSeriesInfo)!.YBindingPath = value;
                }
                else if (typeof(SfChartXyDataSeriesInfo).IsAssignableFrom(Series![0].GetType()))
                {
                    (Series!.First() as SfChartXyDataSeriesInfo)!.YBindingPath = value;
                }
                RaisePropertyChanged(nameof(Series)); // To trigger validation.
            }
        }
        /// <summary>
        /// Gets or sets the custom colors.
        /// </summary>
        [Display(Name = "_General_Colors", GroupName = "_General_Appearance", Order = 1, ResourceType = typeof(Obdenix.Resources))]
        [Category("App")]
        [EditorParameter("CustomColorsOrPalette")]
        public string? CustomColors
        {
            get => Series![0].CustomColors;
            set
            {
                Series![0].CustomColors = value;
                RaisePropertyChanged(nameof(Series)); // To trigger validation.
            }
        }
        /// <summary>
        /// Gets or sets whether the Labels Data should be shown or not.
        /// </summary>
        [Display(Name = "_General_ShowLabel", GroupName = "_General_Appearance", Order = 3, ResourceType = typeof(Obdenix.Resources))]
        [Category("App")]
        public bool ShowLabel
        {
            get => Series![0].ShowLabel;
            set
            {
                Series![0].ShowLabel = value;
                RaisePropertyChanged(nameof(Series)); // To trigger validation.
            }
        }

        /// <summary>
        /// Gets or sets the font of the Labels Data.
        /// </summary>
        [Display(Name = "_General_LabelFont", GroupName = "_General_Appearance", Order = 4, ResourceType = typeof(Obdenix.Resources))]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [Category("App")]
        public string LabelFont
        {
            // Reads through the LabelOptions of the first series, which is assumed non-null here,
            // as it is in the constructors that set its font.
            get => Series![0].LabelOptions!.Font;
            set
            {
                Series![0].LabelOptions!.Font = value;
                RaisePropertyChanged(nameof(Series)); // To trigger validation.
            }
        }

        /// <summary>
        /// Gets or sets the palette type of all series.
        /// </summary>
        public string? Palette
        {
            get { return Series!.First().Palette.ToString(); }
            set
            {
                // If value is null or not a palette name, TryParse leaves paletteType at the
                // enum's default value, and that default is what gets assigned; this setter raises
                // no change notification.
                Enum.TryParse(value, out SfChartSeriesInfoColorPaletteTypes paletteType);
                Series[0].Palette = paletteType;
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false) 
        {
            // Starts from the base list and swaps the general chart entries for the flattened
            // first-series ones: the six names added here replace the axis, legend, series and
            // font entries removed below.
            IList propNames = base.GetPropertiesForGrid(isDragging);
                
            propNames.Add(nameof(Source));
            propNames.Add(nameof(XBindingPath));
            propNames.Add(nameof(YBindingPath));
            propNames.Add(nameof(CustomColors));
            propNames.Add(nameof(ShowLabel));
            propNames.Add(nameof(LabelFont));
                
            propNames.Remove(nameof(Font));
            propNames.Remove(nameof(PrimaryAxisType));
            propNames.Remove(nameof(PrimaryAxis));
            propNames.Remove(nameof(SecondaryAxisType));
            propNames.Remove(nameof(SecondaryAxis));
            propNames.Remove(nameof(Legend));
            propNames.Remove(nameof(Series));
            return propNames;
        }
            
        public override bool TryUsePropertyInMultipleSelection(DesignPropertyInfo multipleSelectionModel, string propertyName, object? propertyValue)
        {
            // The base gets the first chance; only names it does not handle fall through to the
            // cases below, and a name matched by neither returns false.
            if (!base.TryUsePropertyInMultipleSelection(multipleSelectionModel, propertyName, propertyValue))
            {
                switch (propertyName)
                {
                    case nameof(Series):
                        return true;
                    // Same name as the EditorParameter on CustomColors. Example: if the model's
                    // first series has Palette Custom, both Palette and CustomColors are copied,
                    // and the CustomColors setter raises the Series notification. For any other
                    // palette only Palette is copied, so the notification is raised explicitly,
                    // because the Palette setter raises none.
                    case "CustomColorsOrPalette":
                    {
                        // A model that is not a SimpleChartInfo breaks out of the switch and ends
                        // with false.
                        if (multipleSelectionModel is SimpleChartInfo info)
                        {
                            var palette =
                                info.Series[0]
                                    .Palette; //Series[0] at the multipleSelectionModel shows first element in the selection 
                            Palette = palette.ToString();
                            if (palette == SfChartSeriesInfoColorPaletteTypes.Custom)
                            {
                                CustomColors = info.Series[0].CustomColors;
                            }
                            else
                            {
                                RaisePropertyChanged(nameof(Series));
                            }

                            return true;
                        }

                        break;
                    }
                }
                return false;
            }
            return true;
        }
            
        protected override object? CloneProperties(object? clone)
        {
            // Copies the three data bindings onto the clone's first series through its flat
            // properties, then hands the clone to the base to copy the rest. The clone needs a
            // first series of its own, which the subclasses' CloneOverride supplies by
            // constructing a new instance.
            return base.CloneProperties(clone.As<SimpleChartInfo>(c =>
            {
                c.Source = this.Source;
                c.XBindingPath = this.XBindingPath;
                c.YBindingPath = this.YBindingPath;
            })!);
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // Base rules run first; a chart without a Source then gets one extra error, whose text
            // is looked up from the localized resources.
            base.Validate(messages);

            if (Source.IsNullOrWhiteSpace())
                messages.AddError(ResourcesHelper.GetValue("SimpleChartInfo_SourcePropertyMustBeDefinedForTheChart_"));
        }
    }
}
