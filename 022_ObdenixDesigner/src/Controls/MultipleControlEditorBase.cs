using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer.Controls;

public abstract class MultipleControlEditorBase : ControlEditorBase
{
	/// <summary>
	/// Holds the objects being edited together; each assignment rebuilds the shared object through
	/// the change callback.
	/// </summary>
	public List<DesignPropertyInfo>
		PropertiesInfoList
		{
		get => (List<DesignPropertyInfo>) GetValue(PropertiesInfoListProperty); set => SetValue(PropertiesInfoListProperty, value);
	}

	public static readonly DependencyProperty PropertiesInfoListProperty = DependencyProperty.Register(
		nameof(PropertiesInfoList), typeof(List<DesignPropertyInfo>), typeof(MultipleControlEditorBase),
		new UIPropertyMetadata(null, PropertiesInfoListChanged));

	private static void PropertiesInfoListChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
	{
		if (o is not MultipleControlEditorBase editor)
		{
			return;
		}

		editor.OnPropertyInfoPropertyChanged((List<DesignPropertyInfo>)e.OldValue, (List<DesignPropertyInfo>)e.NewValue);
	}

	/// <summary>
	/// Derived editors can override this to react to a new list; the base version rebuilds the
	/// shared object.
	/// </summary>
	protected virtual void OnPropertyInfoPropertyChanged(List<DesignPropertyInfo> oldValue, List<DesignPropertyInfo> newValue)
	{
		UpdatePropertyInfo();
	}

	private void UpdatePropertyInfo()
	{
		// Skip(1).Any() is false for zero or one item, so fewer than two objects are never passed
		// to ObjectComparer.GetDifferences, which throws below two.
		if (PropertiesInfoList == null || PropertiesInfoList.Skip(1).Any() == false)
		{
			return;
		}

		// Editing a clone leaves the real items unchanged until the PropertyChanged handler copies
		// values onto them.
		var info = PropertiesInfoList[0].Clone() as DesignPropertyInfo;

		if (info == null)
		{
			return;
		}

		var nullableInfo = NullableObjectConverter.ConvertToNullable(info);

		DataContext = nullableInfo;

		// Only properties with differing values are cleared; for example, widths 10, 10 and 20
		// clear Width, while a shared value stays as cloned. These nulls are written before the
		// handler is subscribed, so they are never copied back to the items.
		foreach (var result in ObjectComparer.GetDifferences(PropertiesInfoList).Where(res => res.DifferingValues != null).ToList())
		{
			// Looked up by name on the converted object's own type; a missing or read-only
			// property is left as is.
			PropertyInfo? property = nullableInfo.GetType().GetProperty(result.PropertyName, BindingFlags.Public | BindingFlags.Instance);
			
			if (property != null && property.CanWrite)
			{
				property.SetValue(nullableInfo, null);
			}
		}

		((INotifyPropertyChanged)nullableInfo).PropertyChanged += PropertyChangedOnPropertyChanged;
	}

	/// <summary>
	/// Copies one change from the shared object to every selected item and records undo entries for
	/// it.
	/// </summary>
	private void PropertyChangedOnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Reads the new value from the sender by property name; an unknown name ends the method
		// with nothing copied.
		var changedProperty = sender.GetType().GetProperties().Where(p => p.Name == e.PropertyName).Select(p => new
		{
			p.Name,
			Value = p.GetValue(sender)
		}).FirstOrDefault();

		if (changedProperty == null)
		{
			return;
		}

		// The scope lives until the method returns, so every per-item undo entry below is gathered
		// into the action read next.
		using var _ = ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex, true);

		var action = ObjectContext.Get<UpdatedMultipleControlPropertyAction?>(ObjectContextID.UndoCollectCPActions, null);

		foreach (var designPropertyInfo in PropertiesInfoList)
		{
			var property = designPropertyInfo.GetType().GetProperty(changedProperty.Name, BindingFlags.Public | BindingFlags.Instance);
			
			if (property == null)
			{
				continue;
			}

			var oldValue = property.GetValue(designPropertyInfo);

			// Read-only properties and items that already hold the value are skipped, so unchanged
			// items add no undo entries.
			if (property.CanWrite == false || Equals(oldValue, changedProperty?.Value))
			{
				continue;
			}

			property.SetValue(designPropertyInfo, changedProperty?.Value);

			// Only ControlInfo items get undo entries, although any item's value can be set.
			if (designPropertyInfo is ControlInfo info)
			{
				App.UndoManager.AddPropertyUndoAction(info, changedProperty.Name, oldValue, changedProperty?.Value);
			}
		}

		// The collected action is registered only if at least one property change was gathered.
		if (action is {ActionCount: > 0})
		{
			App.UndoManager.Add(action, false);
		}
	}
}
