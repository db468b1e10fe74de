/*
 * Records one change to a control model's property, named by a string, and replays it by
 * reflection. Undo and Redo both pass through SetValue with the old or new value. SetValue first
 * selects only that model in the designer of the window the undo manager belongs to, switching
 * screens in the main window. It then resolves the property on the model, or on its Padding for
 * names prefixed "Padding.". Finally it assigns the value inside an ObjectContext scope flagged
 * UndoSetCurrentValues.
 */
using System;
using System.Reflection;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer
{
	internal class UpdatedControlPropertyAction : UndoAction
	{
		#region Public

		public int ScreenIndex { get; protected set; }
		public ControlInfo Model { get; protected set; }
		public string PropertyName { get; protected set; }
		public object OldValue { get; protected set; }
		public object NewValue { get; protected set; }

		#endregion

		#region CTor

		public UpdatedControlPropertyAction(int screenIndex, ControlInfo model, string propertyName, object oldValue, object newValue)
		{
			ScreenIndex = screenIndex;
			Model = model;
			PropertyName = propertyName;
			OldValue = oldValue;
			NewValue = newValue;
		}

		#endregion

		#region Methods

		protected override string GetTitle()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				return $"Updated property of {Model.GetDisplayName(true, false, true)} control on screen {ScreenIndex + 1}";
			}
			else
			{
				return $"Updated property of {Model.GetDisplayName(true, false, true)} control";
			}
		}

		public override void Undo()
		{
			SetValue(this.OldValue);
		}

		public override void Redo()
		{
			SetValue(this.NewValue);
		}

		private void SetValue(object value)
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				if (ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
				{
					MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(ScreenIndex);
				}

				// Selecting only this model leaves the changed control as the sole selection.
				MainWindow.Current.Designer.SelectOnly(Model);
			}
			else if (ReferenceEquals(App.UndoManager.Window, EditLiveTileDialog.Current))
			{
				EditLiveTileDialog.Current.Designer.SelectOnly(Model);
			}
			else if (ReferenceEquals(App.UndoManager.Window, EditTemplateDialog.Current))
			{
				EditTemplateDialog.Current.Designer.SelectOnly(Model);
			}

			// Lookup is by exact public property name on the model's runtime type.
			PropertyInfo property = Model.GetType().GetProperty(PropertyName);
			object component = Model;

			// Nested padding values are stored as dotted names. Example: "Padding.Left" is not a
			// property of the model, so "Left" is looked up on Model.Padding and set there.
			if (property == null && PropertyName?.StartsWith("Padding.") == true)
			{
				string paddingPropertyName = PropertyName.Replace("Padding.", string.Empty);
				// With no Padding object the property stays unresolved and nothing is assigned.
				if (Model.Padding != null)
				{
					property = Model.Padding.GetType().GetProperty(paddingPropertyName);
					component = Model.Padding;
				}
			}

			using (ObjectContext.BeginScope())
			{
				// The flag is placed in the scope before the setter runs, so it is present for
				// anything the assignment triggers.
				ObjectContext.Set(ObjectContextID.UndoSetCurrentValues, true);

				// An unresolved name is skipped without error.
				if (property != null)
				{
					property.SetValue(component, value);
				}
			}
		}
		#endregion
	}
}
