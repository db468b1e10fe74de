/*
 * Composite of control property changes on one screen. Its title can be overridden with
 * SetSpecificTitle. After all children are undone or redone, it refreshes the main window's
 * property grid object and adorners for a multiple selection.
 */
namespace Obdenix.Designer
{
	internal class UpdatedMultipleControlPropertyAction : CompositeUndoAction
	{
		private string _title;

		public UpdatedMultipleControlPropertyAction(int screenIndex) : base(screenIndex)
		{
		}

		/// <summary>
		/// Call this before Title is first read, because the base class caches the title.
		/// </summary>
		public void SetSpecificTitle(string title)
		{
			_title = title;
		}

		protected override string GetTitle()
		{
			if (_title.IsNotNullOrWhiteSpace())
			{
				return _title;
			}
			else if (Actions.Count < 2)
			{
				return $"Updated property of control on screen {ScreenIndex + 1}";
			}
			else
			{
				return $"Updated multiple properties of controls on screen {ScreenIndex + 1}";
			}
		}

		protected override void FinalizeUndo()
		{
			MainWindow.Current.RefreshPropertyGridObjectIfMultipleSelection();
			MainWindow.Current.RefreshAdornersIfMultipleSelection();
		}

		protected override void FinalizeRedo()
		{
			MainWindow.Current.RefreshPropertyGridObjectIfMultipleSelection();
			MainWindow.Current.RefreshAdornersIfMultipleSelection();
		}
	}
}
