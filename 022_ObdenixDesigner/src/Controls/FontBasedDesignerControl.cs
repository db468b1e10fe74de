using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Controls;
using StyleInfo = Obdenix.Designer.DataModels.StyleInfo;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Base class for controls having the <see cref="BaseControl"/>'s FontName dependency property.
/// Registers all parent controls to get updated when there are changes made to the chosen font.
/// </summary>
/// <typeparam name="TBaseControl"></typeparam>
/// <typeparam name="TModel"></typeparam>
internal abstract class FontBasedDesignerControl<TBaseControl, TModel> : DesignerControl<TBaseControl, TModel>, 
	IFontControl 
	where TBaseControl : FrameworkElement
	where TModel : ControlInfo
{
	/// <summary>
	/// Maps a registration id to the font name currently registered for it, so a new registration
	/// can first unregister the old font.
	/// </summary>
	protected StringDictionary OldFontNames { get; } = new StringDictionary();

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="model"></param>
	protected FontBasedDesignerControl(TModel model) : base(model)
	{
	}

	/// <summary>
	/// Unregisters the control for the old font and registers this control for the new fontName
	/// </summary>
	/// <param name="id">The ID for registering in the Dictionary</param>
	/// <param name="newFontName">The fontname for registering <see cref="RegisterControlWithFontChanges(string)"/></param>
	/// <param name="updateAction">The action that gets called <see cref="RegisterControlWithFontChanges(string)"/></param>
	protected virtual void RegisterControlWithFontChanges(
		string id,
		string newFontName,
		Action<Style> updateAction)
	{
		if (id.IsNullOrEmpty())
		{
			LogHelper.Warning("RegisterControlWithFontChanges: Passed parameter 'id' is not defined for control of type '{0}'.", GetType().Name);
			return;
		}
		// Unregisters the old font first, so an id with an empty new font name ends up registered
		// to nothing.
		string oldFontName = OldFontNames[id];
		if (oldFontName != null)
		{
			UnregisterControlWithFontChanges(oldFontName);
			OldFontNames.Remove(id);
		}

		if (newFontName.IsNullOrEmpty())
		{
			LogHelper.Info("RegisterControlWithFontChanges: Passed parameter 'newFontName' is not defined for control of type '{0}'.", GetType().Name);
			return;
		}

		// An unknown font name falls back to "default" and registers under that instead.
		if (GetFontStyleModel(newFontName) == null)
		{
			LogHelper.Warning($"Font {newFontName} does not exist in this packages.", GetType().Name);
			newFontName = "default";
		}
		StyleInfo styleInfo = RegisterControlWithFontChanges(newFontName);
		// If the font manager returns no style, the id stays unrecorded and updateAction is not
		// called.
		if (styleInfo != null)
		{
			OldFontNames[id] = newFontName;
			if (updateAction != null)
				updateAction(styleInfo.ToStyle());
		}
	}

	/// <summary>
	/// Registers this control with the font manager for changes of the given font
	/// </summary>
	/// <param name="fontName"></param>
	protected virtual StyleInfo RegisterControlWithFontChanges(string fontName)
	{
		var styleModel = MainWindow.Current.ViewModel.FontManager.RegisterControlForCallback(fontName, this);
		return styleModel;
	}

	/// <summary>
	/// Registers this control with the font manager for changes of the given style
	/// </summary>
	/// <param name="styleModel"></param>
	protected virtual StyleInfo RegisterControlWithFontChanges(StyleInfo styleModel)
	{
		return MainWindow.Current.ViewModel.FontManager.RegisterControlForCallback(styleModel, this);
	}

	/// <summary>
	/// Unregisters this control from the font manager for changes of the given font
	/// </summary>
	/// <param name="fontName"></param>
	protected virtual StyleInfo UnregisterControlWithFontChanges(string fontName)
	{
		var styleModel = MainWindow.Current.ViewModel.FontManager.UnregisterControlForCallback(fontName, this);
		return styleModel;
	}

	/// <summary>
	/// Unregisters all parent controls that got registered <see cref="UnregisterControlWithFontChanges(string)"/>
	/// </summary>
	protected void UnregisterAllRegisteredFonts()
	{
		// Copies the keys first, since iterating the live key collection directly alongside later
		// mutation would be unsafe; the dictionary is cleared afterwards.
		foreach (string fontName in OldFontNames.Keys.Cast<string>().ToList())
		{
			string oldFontName = OldFontNames[fontName];
			if (!oldFontName.IsNullOrEmpty())
			{
				UnregisterControlWithFontChanges(oldFontName);
			}
		}
		OldFontNames.Clear();
	}

	/// <summary>
	/// Unregisters this control from the font manager for changes of the given style
	/// </summary>
	/// <param name="styleModel"></param>
	protected virtual StyleInfo UnregisterControlWithFontChanges(StyleInfo styleModel)
	{
		return MainWindow.Current.ViewModel.FontManager.UnregisterControlForCallback(styleModel, this);
	}

	/// <summary>
	/// Gets the fontmodel by fontname
	/// </summary>
	/// <param name="fontName"></param>
	/// <returns></returns>
	protected virtual StyleInfo GetFontStyleModel(string fontName)
	{
		return ObdenixProject.Package.Styles[fontName];
	}

	/// <summary>
	/// Gets the WPF style for the chosen font name
	/// </summary>
	/// <param name="fontName"></param>
	/// <returns></returns>
	protected virtual Style GetFontStyle(string fontName)
	{
		var style = ObdenixProject.Package.Styles[fontName];

		if (style == null)
			return null;

		return style.ToStyle();
	}

	protected void SetFontStyle(FrameworkElement baseControl, Style style)
	{
		if (baseControl == null || style == null)
			return;

		// Builds a new style based on the control's current style, so existing setters are kept
		// and the font setters are layered on top.
		Style controlStyle = new Style(baseControl.GetType(), baseControl.Style);
		Setter fontFamilySetter =
			style.Setters.OfType<Setter>().FirstOrDefault(s => s.Property.Name == "FontFamily");

		foreach (SetterBase setter in style.Setters)
		{
			if (setter is Setter gmsSetter)
			{
				if (fontFamilySetter != null)
				{
					if (fontFamilySetter.Value is FontFamily fontFamily)
					{
						// Takes the family name after the last '#', so both a plain name and a
						// "path#Family" source resolve to the family name.
						string localFontName = fontFamily.Source.Split('#').Last();
						// overwrite the FontStyle and FontWeight of local custom fonts to Normal
						if (ObdenixCustomInternalFonts.IsFontALocalItem(localFontName))
						{
							// Changes the Value of a setter from the shared style in place, so the
							// change carries over to every other user of that style object.
							gmsSetter.Value = gmsSetter.Property.Name switch
							{
								"FontStyle" => FontStyles.Normal,
								"FontWeight" => FontWeights.Normal,
								_ => gmsSetter.Value
							};
						}
					}
				}
				controlStyle.Setters.Add(gmsSetter);
			}
		}
		baseControl.Style = controlStyle;
	}

	public virtual void UpdateFont(StyleInfo style)
	{
	}
}
