/*
 * Records one property change on a root model, either a screen or another root, and replays it by
 * reflection. Undo assigns the old value and Redo the new one through SetValue. When the undo
 * manager belongs to the main window, SetValue first switches to the recorded screen. It does not
 * select anything or handle Padding names.
 */
using System.Reflection;
using Obdenix.Designer.DataModels;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer
{
	internal class UpdatedRootPropertyAction : UndoAction
	{
		#region Public

		public int ScreenIndex { get; protected set; }
		public RootInfo Model { get; protected set; }
		public string PropertyName { get; protected set; }
		public object OldValue { get; protected set; }
		public object NewValue { get; protected set; }

		#endregion

		#region CTor

		public UpdatedRootPropertyAction(int screenIndex, RootInfo model, string propertyName, object oldValue, object newValue)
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
			// Screens are named by their one-based number; other roots use their display name.
			if (Model is ScreenInfo)
			{
				return $"Updated property of screen {ScreenIndex + 1}";
			}
			else
			{
				return $"Updated property of {Model.GetDisplayName()}";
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
			}

			// PropertyName must name a public property of the model's runtime type, matched
			// exactly.
			PropertyInfo property = Model.GetType().GetProperty(PropertyName);
			property.SetValue(Model, value);
		}
		#endregion
	}
}
