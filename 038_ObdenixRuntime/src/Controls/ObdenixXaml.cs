/*
 * Defines XAML attached properties that add runtime behaviour to UI elements. Most properties,
 * such as Name, Group, the script strings and RuleChangerData, only store a value. The others
 * react when their value changes. ClipToBounds and CornerRadius recompute a clip on Loaded and
 * SizeChanged. StyleBinding finds an ancestor on load and subscribes to one of its dependency
 * properties. SolidOrGradientSetting sets a brush property through reflection, and
 * ConditionalFormatting hands the element to the current page's manager. The chart ItemsSource
 * keeps a static map from collections to series, so each collection's Changed event refreshes
 * every series bound to it.
 */
using Obdenix.Common.Logging;
using Obdenix.Controls.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    ///     自定义的 xaml 附加属性
    /// </summary>
    public class ObdenixXaml : DependencyObject
    {
        #region 添加 NameSearch 属性，用于指定元素的搜索类型

        /// <summary>
        /// Stores the search kind with a default of None and no change callback; nothing in this
        /// class reads the value back.
        /// </summary>
        public static readonly DependencyProperty NameSearchProperty =
            DependencyProperty.RegisterAttached("NameSearch", typeof(ObdenixXamlNameSearch), typeof(ObdenixXaml),
                new PropertyMetadata(ObdenixXamlNameSearch.None));

        public static void SetNameSearch(UIElement element, ObdenixXamlNameSearch value)
        {
            element.SetValue(NameSearchProperty, value);
        }

        public static ObdenixXamlNameSearch GetNameSearch(UIElement element)
        {
            return (ObdenixXamlNameSearch)element.GetValue(NameSearchProperty);
        }

        #endregion


        #region 添加 Name 属性，用于元素查找

        /// <summary>
        /// Registered on ObdenixXaml rather than the element, so it is separate from
        /// FrameworkElement.Name and defaults to null when unset.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), typeof(ObdenixXaml), new PropertyMetadata(null));

        public static void SetName(UIElement element, string value)
        {
            element.SetValue(NameProperty, value);
        }

        public static string GetName(UIElement element)
        {
            return (string)element.GetValue(NameProperty);
        }

        #endregion


        #region 添加 group 属性，用于自动分配 group id

        /// <summary>
        /// Plain integer storage with default 0; no callback runs when it changes.
        /// </summary>
        public static readonly DependencyProperty GroupProperty =
            DependencyProperty.RegisterAttached("Group", typeof(int), typeof(ObdenixXaml), new PropertyMetadata(0));

        public static void SetGroup(UIElement element, int value)
        {
            element.SetValue(GroupProperty, value);
        }

        public static int GetGroup(UIElement element)
        {
            return (int)element.GetValue(GroupProperty);
        }

        #endregion


        #region 添加 PropertyScripts 属性

        /// <summary>
        /// The default is an empty string, not null, so GetPropertyScripts returns "" on an element
        /// where nothing was set.
        /// </summary>
        public static readonly DependencyProperty PropertyScriptsProperty =
            DependencyProperty.RegisterAttached("PropertyScripts", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata(string.Empty, OnPropertyScriptsPropertyChanged));

        public static void SetPropertyScripts(UIElement element, string value)
        {
            element.SetValue(PropertyScriptsProperty, value);
        }

        public static string GetPropertyScripts(UIElement element)
        {
            return (string)element.GetValue(PropertyScriptsProperty);
        }

        private static void OnPropertyScriptsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion


        #region 添加 EventScripts 属性

        /// <summary>
        /// Like PropertyScripts, the default is an empty string, so an unset element yields ""
        /// rather than null.
        /// </summary>
        public static readonly DependencyProperty EventScriptsProperty =
            DependencyProperty.RegisterAttached("EventScripts", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata(string.Empty, OnEventScriptsPropertyChanged));

        public static void SetEventScripts(UIElement element, string value)
        {
            element.SetValue(EventScriptsProperty, value);
        }

        public static string GetEventScripts(UIElement element)
        {
            return (string)element.GetValue(EventScriptsProperty);
        }

        private static void OnEventScriptsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region 添加 ClipToBounds 属性

        // 添加ClipToBounds 属性，用于设置元素是否裁剪到自身边界
        public static readonly DependencyProperty ClipToBoundsProperty =
            DependencyProperty.RegisterAttached("ClipToBounds", typeof(bool), typeof(ObdenixXaml),
                new PropertyMetadata(false, OnClipToBoundsChanged));


        public static void SetClipToBounds(UIElement element, bool value)
        {
            element.SetValue(ClipToBoundsProperty, value);
        }

        public static bool GetClipToBounds(UIElement element)
        {
            return (bool)element.GetValue(ClipToBoundsProperty);
        }

        /// <summary>
        /// Each change of the value adds another Loaded and SizeChanged pair, and this method
        /// removes none of them. No clip is applied immediately, so the first clip appears at the
        /// next Loaded or SizeChanged. The handlers call ClipElement, which reads the current
        /// value, so after a switch to false they leave element.Clip as it already is.
        /// </summary>
        private static void OnClipToBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {

                element.Loaded += (s, evt) =>
                {
                    ClipElement(element);
                };

                element.SizeChanged += (s, evt) =>
                {
                    ClipElement(element);
                };
            }
        }

        #endregion

        #region 添加 CornerRadius 属性
        /// <summary>
        /// The default is default(CornerRadius), with all four corners at zero.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached(
                "CornerRadius",
                typeof(CornerRadius),
                typeof(ObdenixXaml),
                new PropertyMetadata(default(CornerRadius), OnCornerRadiusChanged));

        public static void SetCornerRadius(UIElement element, CornerRadius value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }

        public static CornerRadius GetCornerRadius(UIElement element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        /// <summary>
        /// Unlike ClipToBounds, the clip is also applied right away, so an element that is already
        /// loaded gets it without waiting for the next Loaded or resize.
        /// </summary>
        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                element.Loaded += (s, evt) =>
                {
                    ClipToCornerRadius(element);
                };
                element.SizeChanged += (s, evt) =>
                {
                    ClipToCornerRadius(element);
                };

                // 初始化裁剪
                ClipToCornerRadius(element);
            }
        }

        /// <summary>
        /// Reads the attached value from the element instead of taking it from the event args, so
        /// every accumulated handler applies the latest radius.
        /// </summary>
        private static void ClipToCornerRadius(FrameworkElement element)
        {
            RoundedClipHelper.ApplyRoundedClip(element, GetCornerRadius(element));
        }
        #endregion


        #region 添加 StyleBinding 属性

        /// <summary>
        /// Expected format is two space-separated words, "TypeName PropertyName", which
        /// OnControlLoaded parses; null is the default and means no binding.
        /// </summary>
        public static readonly DependencyProperty StyleBindingProperty =
            DependencyProperty.RegisterAttached("StyleBinding", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata(null, OnStyleBindingPropertyChanged));

        public static void SetStyleBinding(UIElement element, string value)
        {
            element.SetValue(StyleBindingProperty, value);
        }

        public static string GetStyleBinding(UIElement element)
        {
            return (string)element.GetValue(StyleBindingProperty);
        }

        /// <summary>
        /// Removing before adding keeps exactly one Loaded and one Unloaded subscription, however
        /// often the value changes. Removing a handler that is not attached does nothing.
        /// </summary>
        private static void OnStyleBindingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement frameworkElement)
            {
                frameworkElement.Loaded -= OnControlLoaded;
                frameworkElement.Unloaded -= OnControlUnloaded;
                frameworkElement.Loaded += OnControlLoaded;
                frameworkElement.Unloaded += OnControlUnloaded;
            }
        }

        private static void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is FrameworkElement frameworkElement)
                {
                    string styleBinding = GetStyleBinding(frameworkElement);
                    if (string.IsNullOrEmpty(styleBinding))
                    {
                        return;
                    }

                    // Runs of spaces collapse, so "Panel  Text" still yields two parts. One word
                    // or three words make the whole binding be ignored.
                    string[] parts = styleBinding.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2)
                    {
                        return;
                    }

                    // The first word is qualified with this class's namespace. For example,
                    // "Panel" becomes "Obdenix.Runtime.Controls.Panel". Because the name is not
                    // assembly-qualified, Type.GetType searches only the calling assembly and the
                    // core library, and returns null otherwise.
                    Type parentType = Type.GetType($"{typeof(ObdenixXaml).Namespace}.{parts[0]}");
                    if (parentType == default)
                    {
                        return;
                    }

                    // An ancestor of the resolved type is needed; if GetParent finds none, the
                    // method stops without subscribing.
                    object parentObject = frameworkElement.GetParent(parentType);
                    if (parentObject == default)
                    {
                        return;
                    }

                    TypeInfo parentTypeInfo = parentObject.GetType().GetTypeInfo();

                    // DeclaredProperties covers only members declared on the exact runtime type,
                    // not inherited ones. The property must also be readable and typed string.
                    PropertyInfo parentFontProperty = parentTypeInfo.DeclaredProperties
                        .Where(p => p.Name == parts[1] && p.CanRead && p.PropertyType == typeof(string))
                        .FirstOrDefault();

                    if (parentFontProperty == default)
                    {
                        return;
                    }


                    // The dependency property field is found by the "Name" + "Property" convention
                    // on the same runtime type. If no such field exists, FirstOrDefault yields
                    // null and GetValue throws a NullReferenceException, which the empty catch
                    // swallows. The callback registered next is added on every Loaded that gets
                    // this far.
                    string parentFontDpName = parts[1] + "Property";
                    DependencyProperty parentFontDP = parentTypeInfo.DeclaredFields
                            .Where(p => p.Name == parentFontDpName && p.FieldType == typeof(DependencyProperty))
                            .FirstOrDefault()
                            .GetValue(null) as DependencyProperty;

                    (parentObject as DependencyObject).RegisterPropertyChangedCallback(parentFontDP, OnFontDependencyPropertyChanged);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaching both handlers on unload means a reload does no lookup until StyleBinding is
        /// set again.
        /// </summary>
        private static void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is FrameworkElement frameworkElement)
                {
                    frameworkElement.Loaded -= OnControlLoaded;
                    frameworkElement.Unloaded -= OnControlUnloaded;
                }
            }
            catch (Exception)
            {
            }
        }

        private static void OnFontDependencyPropertyChanged(object sender, EventArgs e)
        {
        }
        #endregion


        #region 添加 Animation 属性

        /// <summary>
        /// The default is the string "None"; no callback runs on change.
        /// </summary>
        public static readonly DependencyProperty AnimationProperty =
            DependencyProperty.RegisterAttached("Animation", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata("None"));

        /// <summary>
        /// Both the setter and the getter wrap element access in DispatcherHelper.Run; the getter
        /// uses the overload that returns the delegate's value.
        /// </summary>
        public static void SetAnimation(UIElement element, string value)
        {
            DispatcherHelper.Run(() =>
            {
                element.SetValue(AnimationProperty, value);
            });
        }

        public static string GetAnimation(UIElement element)
        {
            return DispatcherHelper.Run(() =>
            {
                return (string)element.GetValue(AnimationProperty);
            });
        }
        #endregion

        #region 添加 AnimationLoopType 属性

        /// <summary>
        /// The default is "RunOnce". Unlike Animation, access goes straight to the element without
        /// DispatcherHelper.
        /// </summary>
        public static readonly DependencyProperty AnimationLoopTypeProperty =
            DependencyProperty.RegisterAttached("AnimationLoopType", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata("RunOnce"));

        public static void SetAnimationLoopType(UIElement element, string value)
        {
            element.SetValue(AnimationLoopTypeProperty, value);
        }

        public static string GetAnimationLoopType(UIElement element)
        {
            return (string)element.GetValue(AnimationLoopTypeProperty);
        }

        #endregion

        #region 添加 SolidOrGradientSetting 属性

        /// <summary>
        /// Expected format is "PropertyName:colourText". The part before the colon names a property
        /// on the element, and the rest is converted by ColorHelper.
        /// </summary>
        public static readonly DependencyProperty SolidOrGradientSettingProperty =
            DependencyProperty.RegisterAttached("SolidOrGradientSetting", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata(string.Empty, OnSolidOrGradientSettingPropertyChanged));


        private static void OnSolidOrGradientSettingPropertyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // Acts only on FrameworkElements whose new value passes IsNoneNullOrEmpty; other
            // values leave the element unchanged.
            if (element is FrameworkElement && (e.NewValue.ToString()).IsNoneNullOrEmpty())
            {
                var setting = e.NewValue.ToString();
                // Only the first colon splits. For example, "Background:a:b" gives property
                // "Background" and passes "a:b" to ColorHelper. A value without a colon is
                // ignored.
                var index = setting.IndexOf(':');
                if (index < 0)
                {
                    return;
                }

                var property = setting.Substring(0, index);
                var value = ColorHelper.GetSolidColorOrGradientFromAString(setting.Substring(index + 1));
                // The name is matched against the public properties of the element's runtime type.
                // An unknown name is silently skipped, while a value the property cannot accept
                // makes SetValue throw.
                var propInfo = element.GetType().GetProperty(property);
                if (propInfo != null)
                {
                    propInfo.SetValue(element, value);
                }
            }
        }

        /// <summary>
        /// The setter goes through DispatcherHelper.Run, but the getter reads the element directly.
        /// </summary>
        public static void SetSolidOrGradientSetting(UIElement element, string value)
        {
            DispatcherHelper.Run(() =>
            {
                element.SetValue(SolidOrGradientSettingProperty, value);
            });
        }

        public static string GetSolidOrGradientSetting(UIElement element)
        {
            return (string)element.GetValue(SolidOrGradientSettingProperty);
        }

        #endregion

        #region 添加 ConditionalFormatting 属性

        public static readonly DependencyProperty ConditionalFormattingProperty =
            DependencyProperty.RegisterAttached("ConditionalFormatting", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata(null, ConditionalFormattingChanged));

        /// <summary>
        /// Needs RuntimePage.Current and its ViewerEngine to exist when the value changes. A target
        /// that is not a FrameworkElement reaches TryAddControl as null through the as cast.
        /// </summary>
        private static void ConditionalFormattingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewerEngine = RuntimePage.Current.ViewerEngine;
            var conditionalFormattingManager = viewerEngine.ConditionalFormattingManager;
            conditionalFormattingManager.TryAddControl(d as FrameworkElement, (string)e.NewValue);
        }

        public static void SetConditionalFormatting(UIElement element, string value)
        {
            element.SetValue(ConditionalFormattingProperty, value);
        }

        public static string GetConditionalFormatting(UIElement element)
        {
            return (string)element.GetValue(ConditionalFormattingProperty);
        }


        #endregion


        #region ObdenixChartSeriesBindingPaths

        /// <summary>
        /// Holds a string array, default null, with no callback; only storage happens here.
        /// </summary>
        public static readonly DependencyProperty ObdenixChartSeriesBindingPathsProperty =
            DependencyProperty.RegisterAttached("ObdenixChartSeriesBindingPaths", typeof(string[]), typeof(ObdenixXaml),
                new PropertyMetadata(null));

        public static void SetObdenixChartSeriesBindingPaths(UIElement element, string[] value)
        {
            element.SetValue(ObdenixChartSeriesBindingPathsProperty, value);
        }

        public static string[] GetObdenixChartSeriesBindingPaths(UIElement element)
        {
            return (string[])element.GetValue(ObdenixChartSeriesBindingPathsProperty);
        }

        #endregion


        #region ObdenixChartSeriesItemsSource

        /// <summary>
        /// Only IObdenixChartSeries targets react to a change; on any other element the value is
        /// just stored.
        /// </summary>
        public static readonly DependencyProperty ObdenixChartSeriesItemsSourceProperty =
            DependencyProperty.RegisterAttached("ObdenixChartSeriesItemsSource", typeof(IEnumerable),
                typeof(ObdenixXaml), new PropertyMetadata(null, OnObdenixChartSeriesItemsSourceChanged));

        public static void SetObdenixChartSeriesItemsSource(UIElement element, IEnumerable value)
        {
            element.SetValue(ObdenixChartSeriesItemsSourceProperty, value);
        }

        public static IEnumerable GetObdenixChartSeriesItemsSource(UIElement element)
        {
            return (IEnumerable)element.GetValue(ObdenixChartSeriesItemsSourceProperty);
        }

        /// <summary>
        /// The series is first fed the new source, even when it is null or not a collection. The
        /// map is then updated: the series leaves the old collection's list and joins the new
        /// one's. This way a later Changed event on the new collection refreshes the series.
        /// </summary>
        private static void OnObdenixChartSeriesItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IObdenixChartSeries obdenixChartSeries)
            {
                obdenixChartSeries.UpdateFromSpecialSource(e.NewValue as IEnumerable);
                // Removes this series from the old collection's list, and detaches the collection
                // from the shared map and its Changed event once no series remain on it.
                if (e.OldValue is ObjectElementCollection oldCollection && _dataSourcesAttachedToChartSeries.ContainsKey(oldCollection))
                {
                    _dataSourcesAttachedToChartSeries[oldCollection]?.Remove(obdenixChartSeries);
                    if (_dataSourcesAttachedToChartSeries[oldCollection] == null || _dataSourcesAttachedToChartSeries[oldCollection].Count == 0)
                    {
                        _dataSourcesAttachedToChartSeries.Remove(oldCollection);
                        oldCollection.Changed -= OnCollectionChanged;
                    }
                }
                if (e.NewValue is ObjectElementCollection newCollection)
                {

                    // The first series for a collection creates its list and subscribes Changed
                    // once. Later series are only appended, so each collection holds a single
                    // subscription no matter how many series share it.
                    if (!_dataSourcesAttachedToChartSeries.ContainsKey(newCollection))
                    {
                        _dataSourcesAttachedToChartSeries[newCollection] = new List<object>() { obdenixChartSeries };
                        newCollection.Changed += OnCollectionChanged;
                    }
                    else
                    {
                        _dataSourcesAttachedToChartSeries[newCollection].Add(obdenixChartSeries);
                    }

                    // Only series that are Controls get Unloaded cleanup. Other series stay in the
                    // map until their ItemsSource changes to another value.
                    if (obdenixChartSeries is Control obdenixChartSeriesControl)
                    {
                        obdenixChartSeriesControl.Unloaded += OnChartSeriesControlUnloaded;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the unloaded control from every collection's list, because the handler does not
        /// know which collection it was attached to.
        /// </summary>
        private static void OnChartSeriesControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is Control control)
            {
                control.Unloaded -= OnChartSeriesControlUnloaded;
                foreach (KeyValuePair<ObjectElementCollection, IList<object>> a in _dataSourcesAttachedToChartSeries)
                {
                    a.Value?.Remove(sender);
                }
                // Changed is dropped only for collections whose list is empty or null. Those keys
                // also leave the map.
                foreach (var collection in _dataSourcesAttachedToChartSeries.Where(a => a.Value == null || a.Value.Count == 0)
                    .Select(a => a.Key).ToList())
                {
                    // Removing keys during this loop is allowed only because ToList copied them
                    // first. Changing the dictionary while enumerating it directly would throw
                    // InvalidOperationException.
                    collection.Changed -= OnCollectionChanged;
                    _dataSourcesAttachedToChartSeries.Remove(collection);
                }
            }
        }

        /// <summary>
        /// Shared by every element in the process. A collection stays a key, and keeps its Changed
        /// subscription, while at least one series is listed for it.
        /// </summary>
        private static readonly Dictionary<ObjectElementCollection, IList<object>> _dataSourcesAttachedToChartSeries =
            new Dictionary<ObjectElementCollection, IList<object>>();

        /// <summary>
        /// Pushes the whole collection again to each series registered for it. For example, two
        /// series bound to one collection both get UpdateFromSpecialSource with the same sender.
        /// </summary>
        private static void OnCollectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(sender is ObjectElementCollection collection))
                {
                    return;
                }

                // A sender that is not a key makes the indexer throw KeyNotFoundException. The
                // catch below logs it, as it does any failure from a series update.
                foreach (var obdenixChartSeries in _dataSourcesAttachedToChartSeries[collection])
                {
                    if (obdenixChartSeries is IObdenixChartSeries chartSeries)
                    {
                        chartSeries.UpdateFromSpecialSource(sender as IEnumerable);
                    }
                }
            }
            catch
            {
                Log.Error("Chart series data refresh on collection change failed.");
            }
        }

        #endregion


        #region RuleChangerData 属性

        /// <summary>
        ///     用于规则改变数据的属性
        /// </summary>
        public static readonly DependencyProperty RuleChangerDataProperty =
            DependencyProperty.RegisterAttached("RuleChangerData", typeof(string), typeof(ObdenixXaml),
                new PropertyMetadata(null));

        /// <summary>
        /// Stores the string on the element with a default of null; no callback processes it here.
        /// </summary>
        public static void SetRuleChangerData(UIElement element, string value)
        {
            element.SetValue(RuleChangerDataProperty, value);
        }

        public static string GetRuleChangerData(UIElement element)
        {
            return (string)element.GetValue(RuleChangerDataProperty);
        }

        #endregion

        /// <summary>
        /// The clip rectangle starts at the element's origin and matches its current ActualWidth
        /// and ActualHeight. For example, a 200 by 50 element gets Rect(0, 0, 200, 50). This is why
        /// the SizeChanged handler rebuilds the clip after each resize. When the value is false,
        /// nothing is assigned.
        /// </summary>
        private static void ClipElement(FrameworkElement element)
        {
            if (GetClipToBounds(element))
            {
                var clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, element.ActualWidth, element.ActualHeight)
                };
                element.Clip = clip;
            }
        }
    }
}
