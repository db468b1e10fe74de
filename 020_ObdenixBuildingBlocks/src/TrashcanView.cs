/*
 * A panel that lists trashcan block previews with the newest on top, built from the trashcan's XML
 * map, and closes itself when the user clicks elsewhere in the window. Show sizes and reveals it
 * and hooks the window's preview left-button-down event; Hide collapses it to zero size and
 * unhooks; DuckAway only drops its opacity. Most public methods apply the template first when
 * needed, so they work before the panel is first shown. It also passes variable renames to the
 * previews and removes previews that reference a given variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
	public class TrashcanView : TemplatedControl
	{
        protected ScrollViewer ScrollViewer { get; set; }
        /// <summary>
        /// Template part that holds the TrashcanBlockContainer previews looked up by name in
        /// InitializeTemplate.
        /// </summary>
        protected StackPanel BlockPanel { get; set; }

		public TrashcanView()
        {
	        DefaultStyleKey = typeof(TrashcanView);

			Unloaded += OnUnloaded;
        }

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();

			ScrollViewer = GetTemplateChild(nameof(ScrollViewer)) as ScrollViewer;
			BlockPanel = GetTemplateChild(nameof(BlockPanel)) as StackPanel;
		}
        
		public bool IsActive()
		{
			return TemplateApplied && Visibility == Visibility.Visible;
		}

		/// <summary>
		/// Skips IDs already shown, so repeated calls for the same ID leave one preview. New
		/// previews go in at index 0, at the top. Nothing happens when the template is missing, the
		/// map is empty, no workspace is found, or CreateBlock returns null.
		/// </summary>
		public void AddBlock(BlockXmlMapCollection removedBlockXmlMap, string id)
		{
			EnsureTemplate();

			if (TemplateApplied && removedBlockXmlMap != null && removedBlockXmlMap.Count > 0)
			{
				Workspace workspace = this.GetParentOfTypeOrBaseType<WorkspaceSurface>()?.Workspace;
				if (workspace != null)
				{
					string[] ids;

					if (BlockPanel.Children.Count > 0 )
					{
						List<string> visualBlockIDs = new List<string>();
						foreach (object o in BlockPanel.Children)
						{
							if (o is TrashcanBlockContainer container && !visualBlockIDs.Contains(container.ID))
							{
								visualBlockIDs.Add(container.ID);
							}
						}

						ids = visualBlockIDs.ToArray();
					}
					else
					{
						ids = Array.Empty<string>();
					}

					if (!ids.Contains(id))
					{
						Block block = removedBlockXmlMap.CreateBlock(workspace, id);
						
						if (block != null)
						{
							BlockPanel.Children.Insert(0, new TrashcanBlockContainer(id, block));
						}
					}
				}
			}
		}

		/// <summary>
		/// Each descendant of every preview block is handed the variable, so names shown inside
		/// nested blocks are updated too.
		/// </summary>
		public void UpdateVariableName(Variable variable)
        {
			EnsureTemplate();

			if (TemplateApplied)
			{
				foreach (object o in BlockPanel.Children)
				{
					if (o is TrashcanBlockContainer container)
					{
						Block block = container.GetBlock();
						if (block != null)
						{
							Block[] blocks = block.GetDescendantBlocks(false);
							foreach (Block b in blocks)
							{
                                b.UpdateVariableName(variable);
                            }
						}
					}
				}
			}
		}

		/// <summary>
		/// Detaching first stops a second subscription when Show runs while already shown; without
		/// an ancestor window nothing changes.
		/// </summary>
		public void Show(double width, double height)
		{
			EnsureTemplate();

			if (TemplateApplied)
			{
				Window window = this.GetParentOfTypeOrBaseType<Window>();
				if (window != null)
				{
					DetachGlobalEvent(window);
					AttachGlobalEvent(window);

					Width = width;
					Height = height;

					Opacity = 1.0;

					Visibility = Visibility.Visible;
				}
			}
		}
        
		/// <summary>
		/// Only the opacity changes; size, visibility and the window hook stay as they are, and
		/// Show or Hide later set opacity back to 1.
		/// </summary>
		public void DuckAway()
		{
			EnsureTemplate();

			if (TemplateApplied)
			{
				Opacity = 1e-12;
			}
		}
        
		public void Hide()
		{
			EnsureTemplate();

			if (TemplateApplied)
			{
				DetachGlobalEvent();

				Width = 0.0;
				Height = 0.0;
				
				// Opacity is reset so that a view hidden after DuckAway is not nearly invisible on
				// its next Show.
				Opacity = 1.0;
				
				Visibility = Visibility.Collapsed;
			}
		}

        public void Clear()
		{
			EnsureTemplate();

			if (TemplateApplied)
			{
				BlockPanel.Children.Clear();
			}
		}

		/// <summary>
		/// Removes each preview whose block or any of its descendants references the variable ID.
		/// It returns those containers' IDs and the variables of all blocks in them, matching the
		/// parameters of Trashcan.RemoveBlocks. It does not call EnsureTemplate, so BlockPanel must
		/// already be set.
		/// </summary>
		public (IList<string> BlockIDs, BlockVariableReferenceMapCollection VariableReferences) RemoveBlocksThatUsesVariable(string id)
		{
			List<string> blockIDs = new List<string>();
			BlockVariableReferenceMapCollection variableReferences = new BlockVariableReferenceMapCollection();

			if (BlockPanel.Children.Count > 0)
			{
				var containersToBeDeleted = new List<TrashcanBlockContainer>();

				foreach (object o in BlockPanel.Children)
				{
					if (o is TrashcanBlockContainer container)
					{
						Block block = container.GetBlock();
						if (block != null)
						{
							bool blockVariableFound = false;

							Block[] blocks = block.GetDescendantBlocks(false);
							foreach (Block b in blocks)
							{
								string[] ids = b.GetVariableIDs().ToArray();
								foreach (string variableID in ids)
								{
									// The inner break stops at the first match and the outer check
									// stops scanning further descendants, so each container is
									// listed once.
									if (variableID == id)
									{
										containersToBeDeleted.Add(container);
										blockIDs.Add(container.ID);
										blockVariableFound = true;
										break;
									}
								}

								if (blockVariableFound)
								{
									break;
								}
							}

							if (blockVariableFound)
							{
								foreach (Block b in blocks)
								{
									VariableCollection variables = b.GetVariables();
									if (variables != null)
									{
										foreach (Variable variable in variables)
										{
											variableReferences.Add(variable);
										}
									}
								}
							}
						}
					}
				}

				// Removal waits until after the loop because the children collection was being
				// enumerated.
				foreach (TrashcanBlockContainer container in containersToBeDeleted)
				{
					BlockPanel.Children.Remove(container);
				}
			} 

			return (blockIDs, variableReferences);
		}

		private void EnsureTemplate()
		{
			if (!TemplateApplied)
			{
				ApplyTemplate();
			}
		}

		private void AttachGlobalEvent(Window window = null)
		{
			window ??= this.GetParentOfTypeOrBaseType<Window>();
			if (window != null)
			{
				window.PreviewMouseLeftButtonDown += OnWindowPreviewMouseLeftButtonDown;
			}
		}

		private void DetachGlobalEvent(Window window = null)
		{
			window ??= this.GetParentOfTypeOrBaseType<Window>();
			if (window != null)
			{
				window.PreviewMouseLeftButtonDown -= OnWindowPreviewMouseLeftButtonDown;
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			DetachGlobalEvent();
		}

		/// <summary>
		/// The handler hangs on the window's preview event, so it sees every left press in the
		/// window; presses inside this panel's own bounds leave it open.
		/// </summary>
		private void OnWindowPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (TemplateApplied)
			{
				Window window = this.GetParentOfTypeOrBaseType<Window>();
				if (window != null)
				{
					Point position = e.GetPosition(window);
					Rect clickRect = this.GetBoundsRelativeTo(window);
					if (!clickRect.Contains(position))
					{
						if (IsActive())
						{
							Hide();
						}
					}
				}
			}
		}
	}
}
