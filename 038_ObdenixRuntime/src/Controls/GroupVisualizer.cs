namespace Obdenix.Runtime.Controls
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Shows or hides the children of a ObdenixGrid that belong to GroupID, following IsVisible.
	/// </summary>
	public class GroupVisualizer : Obdenix.Controls.TemplateControl
	{
		// Using a DependencyProperty as the backing store for GroupID.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty GroupIDProperty =
			DependencyProperty.Register("GroupID", typeof(int), typeof(GroupVisualizer),
				new PropertyMetadata(-1, OnGroupIDPropertyChanged));

		private ScreenView _screenView;

		internal ScreenView ContainingScreenView => _screenView ?? (_screenView = this.GetParent<ScreenView>());

		public int GroupID
		{
			get { return (int)GetValue(GroupIDProperty); }
			set { SetValue(GroupIDProperty, value); }
		}

		private static void OnGroupIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _this = ((GroupVisualizer)d);
			_this.OnGroupIDChanged((int)e.OldValue, (int)e.NewValue);
		}
		/// <summary>
		/// Before the template is applied, nothing happens here; UpdateVisual applies the
		/// visibility later.
		/// </summary>
		protected virtual void OnGroupIDChanged(int oldValue, int newValue)
		{
			if (TemplateApplied)
			{
				UpdateGroupVisibility();
			}
		}

		// Using a DependencyProperty as the backing store for IsVisible.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IsVisibleProperty =
			DependencyProperty.Register("IsVisible", typeof(bool), typeof(GroupVisualizer),
				new PropertyMetadata(true, OnIsVisiblePropertyChanged));

		public bool IsVisible
		{
			get { return (bool)GetValue(IsVisibleProperty); }
			set { SetValue(IsVisibleProperty, value); }
		}

		private static void OnIsVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _this = ((GroupVisualizer)d);
			_this.OnIsVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
		}
		protected virtual void OnIsVisibleChanged(bool oldValue, bool newValue)
		{
			if (TemplateApplied)
			{
				UpdateGroupVisibility();
			}
		}

		public GroupVisualizer()
		{
			DefaultStyleKey = typeof(GroupVisualizer);
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();
			UpdateGroupVisibility();
		}

		protected virtual void UpdateGroupVisibility()
		{
			// The default of -1 means no group, and then child visibility is left unchanged.
			if (GroupID > -1)
			{
				var parent = this.GetParent<ObdenixGrid>();

				if (parent != null)
				{
					// The screen context index selects among the active screens, not all screens.
					var screenIndex = ContainingScreenView.Context.Index;
					var group = ContainingScreenView
						.Context
						.ViewerEngine
						.Obdenix
						.Screens
						.GetActiveScreens()[screenIndex]
						.Groups
						.FirstOrDefault(g => g.ID == GroupID);

					// If no group has this ID, there are no subgroups, and only the children of
					// GroupID itself follow IsVisible.
					var groupedChildren = parent.GetGroupedChildren(
						GroupID,
						group?.Subgroups ?? Array.Empty<int>());

					foreach (FrameworkElement child in groupedChildren)
					{
						// Collapsed rather than Hidden, so hidden children give up their layout
						// space.
						child.Visibility = IsVisible
							? Visibility.Visible
							: Visibility.Collapsed;
					}
				}
			}
		}
	}
}
