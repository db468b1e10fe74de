/*
 * Keeps the project's named text styles in ObdenixProject.Package.Styles in step with WPF Style
 * objects and pushes each change to interested controls. Font controls register under a style name
 * in _controlMap, and shadow frames register in one list and hear only about the title and
 * subtitle styles. Creating or updating a style rewrites its setters, then notifies shadow frames,
 * then the controls registered under that name. A control receives updates only while it is
 * registered, and RenameStyle moves registrations along with a renamed style.
 */
namespace Obdenix.Designer.Core
{
    using System;
    using System.Collections.Generic;
    using Obdenix.Designer.Controls;
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using Obdenix.ExtensionKit;

    internal sealed class FontManager
    {
        #region Fields

        /// <summary>
        /// Keyed by style name. A control registered twice appears twice and then gets UpdateFont
        /// twice per change, and one unregister removes only one occurrence.
        /// </summary>
        private readonly Dictionary<string, List<IFontControl>> _controlMap = new Dictionary<string, List<IFontControl>>();
        private readonly List<IShadowFrameControl> _shadowFrameList = new List<IShadowFrameControl>();

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets or creates the style and then replaces its setters. The model is re-read after Add,
        /// so the returned instance is the one the collection holds.
        /// </summary>
        public StyleInfo CreateStyle(string name, System.Windows.Style style)
        {
            name = name.GetOrThrowIfNullOrEmpty(nameof(name));

            var package = ObdenixProject.Package;
            var model = package.Styles[name];

            if (model == null)
            {
                package.Styles.Add(new StyleInfo { Name = name });
                model = package.Styles[name];
            }

            UpdateStyle(model, style);
            return model;
        }

        /// <summary>
        /// Returns null and creates nothing when no style has that name.
        /// </summary>
        public StyleInfo UpdateStyle(string name, System.Windows.Style style)
        {
            name = name.GetOrThrowIfNullOrEmpty(nameof(name));
            var model = ObdenixProject.Package.Styles[name];

            if (model != null)
            {
                UpdateStyle(model, style);
            }

            return model;
        }

        public void UpdateStyle(StyleInfo model, System.Windows.Style style)
        {
            if (model != null)
            {
                // Setters are cleared before copying, so the model ends up with exactly the
                // style's setters; a null style leaves it with none.
                model.Setters.Clear();

                style = style ?? new System.Windows.Style();

                foreach (System.Windows.Setter setter in style.Setters)
                {
                    // Stores the property name and the value's text; for example, a FontSize
                    // setter of 14 becomes "FontSize" and "14", and a null value stays null.
                    var info = new StyleSetterInfo { Property = setter.Property.Name, Value = setter.Value?.ToString() };
                    model.Setters.Add(info);
                }

                UpdateShadowFrames(model);
                UpdateControls(model);
            }
        }

        /// <summary>
        /// Returns null and registers nothing when the name is empty, the control is null or no
        /// style has that name.
        /// </summary>
        public StyleInfo RegisterControlForCallback(string name, IFontControl control)
        {
            if (!name.IsNullOrEmpty() && control != null)
            {
                StyleInfo model = ObdenixProject.Package.Styles[name];

                if (model != null)
                {
                    return this.RegisterControlForCallback(model, control);
                }
            }

            return null;
        }

        /// <summary>
        /// The first registration under a style name creates its list.
        /// </summary>
        public StyleInfo RegisterControlForCallback(StyleInfo model, IFontControl control)
        {
            if (model != null)
            {
                string key = model.Name;

                if (!_controlMap.ContainsKey(key))
                {
                    _controlMap[key] = new List<IFontControl>();
                }

                _controlMap[key].Add(control);

                return model;
            }

            return null;
        }

        /// <summary>
        /// Returns the style model even when the control was never registered, unlike the model
        /// overload below, which returns null in that case.
        /// </summary>
        public StyleInfo UnregisterControlForCallback(string name, IFontControl control)
        {
            if (!name.IsNullOrEmpty() && control != null)
            {
                if (_controlMap.TryGetValue(name, out List<IFontControl> list))
                {
                    list.Remove(control);
                }

                return ObdenixProject.Package.Styles[name];
            }

            return null;
        }

        /// <summary>
        /// When newName already has registrations, the lists are merged. Controls are refreshed
        /// with the style found under newName, so the style must already carry the new name in
        /// Package.Styles; otherwise the lookup yields null and nothing is refreshed.
        /// </summary>
        public void RenameStyle(string oldName, string newName)
        {
            if (oldName.IsNullOrEmpty() || newName.IsNullOrEmpty() || oldName.Equals(newName))
            {
                return;
            }

            if (_controlMap.TryGetValue(oldName, out List<IFontControl> list))
            {
                _controlMap.Remove(oldName);

                if (_controlMap.TryGetValue(newName, out List<IFontControl> newMap))
                {
                    newMap.AddRange(list);
                }
                else
                {
                    _controlMap[newName] = list;
                }
            }

            UpdateControls(ObdenixProject.Package.Styles[newName]);
        }

        /// <summary>
        /// Returns the model only when the control was found and removed.
        /// </summary>
        public StyleInfo UnregisterControlForCallback(StyleInfo model, IFontControl control)
        {
            if (model != null)
            {
                string key = model.Name;

                if (_controlMap.ContainsKey(key))
                {
                    var list = _controlMap[key];

                    if (list.Contains(control))
                    {
                        list.Remove(control);
                        return model;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// No duplicate check is made, so a frame added twice receives each title or subtitle
        /// update twice.
        /// </summary>
        public void RegisterShadowFrameForCallback(IShadowFrameControl control)
        {
            _shadowFrameList.Add(control);
        }

        public void UnregisterShadowFrameForCallback(IShadowFrameControl control)
        {
            if (_shadowFrameList.Contains(control))
            {
                _shadowFrameList.Remove(control);
            }
        }

        #endregion

        #region Methods

        private void UpdateShadowFrames(StyleInfo model)
        {
            if (model != null)
            {
                foreach (var control in this._shadowFrameList)
                {
                    // Only the title and subtitle styles reach shadow frames. The comparison is
                    // case-sensitive, so a style named "Title" would not match "title".
                    if (model.Name == DefaultFonts.Title)
                    {
                        control.UpdateTitleFont(model);
                    }
                    else if (model.Name == DefaultFonts.SubTitle)
                    {
                        control.UpdateSubtitleFont(model);
                    }
                }
            }
        }

        private void UpdateControls(StyleInfo model)
        {
            if (model != null)
            {
                string key = model.Name;

                if (_controlMap.ContainsKey(key))
                {
                    List<IFontControl> list = _controlMap[key] ?? new List<IFontControl>();

                    // Iterate over a snapshot of the list so we can safely remove broken entries inside the loop,
                    // e.g. stale registrations from controls that have since been removed from the visual tree.
                    foreach (var control in new List<IFontControl>(list))
                    {
                        try
                        {
                            control.UpdateFont(model);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Warning(
                                "FontManager: removing stale font registration for '{0}' ({1}: {2}).",
                                key,
                                control?.GetType().Name,
                                ex.Message);
                            // A control that throws once is dropped for good, so it misses all
                            // later updates unless it registers again.
                            list.Remove(control);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
