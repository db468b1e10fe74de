/*
 * Drives the template editing dialog: it keeps a clone of the template plus its size, and exposes
 * commands that do no editing themselves but raise matching handler fields for the dialog to act
 * on. Item-level commands wrap their parameter in TreeViewItemEventArgs; undo, redo, group and
 * ungroup pass no item. Undo and redo availability, and the z-order commands' availability, are
 * read from the static EditTemplateDialog.Current. CreateNewTemplate rebuilds the explorer tree
 * from a template.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Obdenix.Designer.ViewModels
{
	internal class EditTemplateDialogViewModel : ViewModelBase
	{
		#region Fields

		private ObservableCollection<TreeViewNodeItem> _templateExplorerItems;
		#endregion

		#region Events

		/// <summary>
		/// These are public delegate fields, not events, so a subscriber assigns or combines
		/// handlers directly and RaiseEventHandler invokes whatever is assigned.
		/// </summary>
		public EventHandler UndoCommandExecuted;

		public EventHandler RedoCommandExecuted;

		public TreeViewItemEventHandler DeleteControlCommandExecuted;

		public TreeViewItemEventHandler CopyControlCommandExecuted;

		public TreeViewItemEventHandler ShowHideControlCommandExecuted;

		public TreeViewItemEventHandler LockUnlockControlCommandExecuted;

		public TreeViewItemEventHandler BringControlToFrontCommandExecuted;

		public TreeViewItemEventHandler BringControlForwardCommandExecuted;

		public TreeViewItemEventHandler SendControlToBackCommandExecuted;

        public TreeViewItemEventHandler SendControlBackwardCommandExecuted;

        public EventHandler GroupSelectionCommandExecuted;

        public EventHandler UngroupSelectionCommandExecuted;
		#endregion

		#region Commands

		public ICommand UndoCommand { get; }

		public ICommand RedoCommand { get; }

		public ICommand DeleteControlCommand { get; }

		public ICommand CopyControlCommand { get; }

		public ICommand ShowHideControlCommand { get; }

		public ICommand LockUnlockControlCommand { get; }

		public ICommand BringControlToFrontCommand { get; }

		public ICommand BringControlForwardCommand { get; }

		public ICommand SendControlToBackCommand { get; }

        public ICommand SendControlBackwardCommand { get; }

        public ICommand GroupSelectionCommand { get; }

        public ICommand UngroupSelectionCommand { get; }
		#endregion

		#region Constructors

		public EditTemplateDialogViewModel(double templateWidth,
			double templateHeight,
			TemplateInfo template)
		{
			TemplateWidth = templateWidth;
			TemplateHeight = templateHeight;
			// The template is cloned so edits in the dialog do not change the caller's
			// TemplateInfo until the result is copied back.
			Template = template.GetOrThrowIfNull(nameof(template)).Clone() as TemplateInfo;

			// Can-execute reads the current dialog's undo block each time, so the buttons follow
			// the undo history.
			UndoCommand = new RelayCommand(_ => this.RaiseEventHandler(UndoCommandExecuted),
				_ => EditTemplateDialog.Current.UndoBlock.CanUndo);

			RedoCommand = new RelayCommand(_ => this.RaiseEventHandler(RedoCommandExecuted),
				_ => EditTemplateDialog.Current.UndoBlock.CanRedo);

			DeleteControlCommand = new RelayCommand(p => this.RaiseEventHandler(DeleteControlCommandExecuted, new TreeViewItemEventArgs(p)));

			CopyControlCommand = new RelayCommand(p => this.RaiseEventHandler(CopyControlCommandExecuted, new TreeViewItemEventArgs(p)));

			ShowHideControlCommand = new RelayCommand(p => this.RaiseEventHandler(ShowHideControlCommandExecuted, new TreeViewItemEventArgs(p)));

			LockUnlockControlCommand = new RelayCommand(p => this.RaiseEventHandler(LockUnlockControlCommandExecuted, new TreeViewItemEventArgs(p)));

			BringControlToFrontCommand = new RelayCommand(p => this.RaiseEventHandler(BringControlToFrontCommandExecuted, new TreeViewItemEventArgs(p)),
				_ => CanChangeZOrder());

			BringControlForwardCommand = new RelayCommand(p => this.RaiseEventHandler(BringControlForwardCommandExecuted, new TreeViewItemEventArgs(p)),
				_ => CanChangeZOrder());

			SendControlToBackCommand = new RelayCommand(p => this.RaiseEventHandler(SendControlToBackCommandExecuted, new TreeViewItemEventArgs(p)),
				_ => CanChangeZOrder());

            SendControlBackwardCommand = new RelayCommand(p => this.RaiseEventHandler(SendControlBackwardCommandExecuted, new TreeViewItemEventArgs(p)),
                _ => CanChangeZOrder());

            GroupSelectionCommand = new RelayCommand(p => this.RaiseEventHandler(GroupSelectionCommandExecuted));

            UngroupSelectionCommand = new RelayCommand(p => this.RaiseEventHandler(UngroupSelectionCommandExecuted));
		}

		/// <summary>
		/// Z-order changes are allowed only for one selected control, or for exactly one selected
		/// group with no loose controls beside it. Example: two ungrouped controls selected is not
		/// a single selection, and no group is reported, so the answer is false. With no open
		/// dialog or designer it returns false.
		/// </summary>
		private static bool CanChangeZOrder()
		{
			var designer = EditTemplateDialog.Current?.Designer;
			if (designer == null)
				return false;

			if (designer.IsSingleSelection())
				return true;

			return designer.GetSelectedGroupsAndSingleControls(true, out var singleControls).Length == 1 &&
				   singleControls.Length == 0;
		}
		#endregion

		#region Properties

		public double TemplateWidth { get; protected set; }

		public double TemplateHeight { get; protected set; }

		public TemplateInfo Template { get; set; }
		#endregion

		#region ObservableCollections

		public ObservableCollection<TreeViewNodeItem> TemplateExplorerItems
		{
			get => _templateExplorerItems;
			set => SetProperty(value, ref _templateExplorerItems);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Replaces the whole explorer tree with a one-item collection holding the template's root
		/// node, so earlier nodes are discarded.
		/// </summary>
		public void CreateNewTemplate(TemplateInfo template)
		{
			template.ThrowIfNull(nameof(template));
			TemplateExplorerItems = new ObservableCollection<TreeViewNodeItem>() { template.ToTreeViewNode() };
		}
		#endregion
	}
}
