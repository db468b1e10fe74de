/*
 * Keeps the XML of blocks deleted from a workspace, keyed by block ID, along with the variables
 * those blocks and their descendants use. It shows its state by playing storyboards taken from its
 * template path: open while highlighted, and closed either filled or empty depending on whether
 * any removed block is held. Adding, removing or clearing blocks replays the matching closed
 * storyboard, but only when the trashcan is not highlighted and the template is applied.
 * AddBlockToWorkspace rebuilds a stored block from its XML, places it on the workspace of the
 * enclosing WorkspaceSurface, and then ducks away or hides the trashcan view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
	public class Trashcan : TemplatedControl
	{
        /// <summary>
        /// Any change runs OnIsHighlightedPropertyChanged, which passes the old and new values on
        /// to the overridable OnIsHighlightedChanged.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(
            nameof(IsHighlighted),
            typeof(bool),
            typeof(Trashcan),
            new FrameworkPropertyMetadata(false, OnIsHighlightedPropertyChanged));

        public bool IsHighlighted
        {
            get => (bool)GetValue(IsHighlightedProperty);
            set => SetValue(IsHighlightedProperty, value);
        }

        private static void OnIsHighlightedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (Trashcan)d;
            target.OnIsHighlightedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied the storyboards are not loaded, so changes are ignored.
        /// Highlighting stops both close animations before opening so that they do not run
        /// together. Unhighlighting picks the filled or empty closed look from the removed-block
        /// count.
        /// </summary>
        protected virtual void OnIsHighlightedChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                if (newValue)
                {
					CloseStoryboard.Stop();
					CloseFilledStoryboard.Stop();
					OpenStoryboard.Begin();
				}
				else
                {
					OpenStoryboard.Stop();

					if (_removedBlockXmlMap.Count > 0)
                    {
						CloseFilledStoryboard.Begin();
					}
					else
                    {
						CloseStoryboard.Begin();
					}
				}
            }
        }

        protected Path TrashcanPath { get; set; }
        protected Storyboard OpenStoryboard { get; set; }
        protected Storyboard CloseStoryboard { get; set; }
        protected Storyboard CloseFilledStoryboard { get; set; }

        /// <summary>
        /// Removed blocks' XML keyed by block ID; its count chooses between the filled and the
        /// empty closed animation.
        /// </summary>
        readonly BlockXmlMapCollection _removedBlockXmlMap = new BlockXmlMapCollection();
		
		/// <summary>
		/// Variables used by each descendant of every accepted removed block, filled by
		/// AddRemovedBlock and read through GetUsedBlockVariables.
		/// </summary>
		readonly BlockVariableReferenceMapCollection _usedBlockVariableReferenceMap = new BlockVariableReferenceMapCollection();

		public Trashcan()
        {
	        DefaultStyleKey = typeof(Trashcan);

	        Cursor = Constants.CursorHandOpen;
        }

        /// <summary>
        /// The TrashcanPath part must exist, because its Resources are read right away to fetch the
        /// three storyboards by key.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            TrashcanPath = GetTemplateChild(nameof(TrashcanPath)) as Path;
            OpenStoryboard = (Storyboard)TrashcanPath.Resources["OpenStoryboard"];
            CloseStoryboard = (Storyboard)TrashcanPath.Resources["CloseStoryboard"];
            CloseFilledStoryboard = (Storyboard)TrashcanPath.Resources["CloseFilledStoryboard"];
        }

        /// <summary>
        /// After both maps are emptied, an unhighlighted trashcan shows the empty closed state.
        /// </summary>
        public virtual void Clear()
        {
            _removedBlockXmlMap?.Clear();
			_usedBlockVariableReferenceMap?.Clear();

			if (!IsHighlighted && TemplateApplied)
			{
				CloseStoryboard.Begin();
			}
		}

		public virtual bool ContainsRemovedBlocks()
        {
			return _removedBlockXmlMap.Count > 0;
		}

        /// <summary>
        /// Returns true only when the XML map accepted the block, and only then are the variables
        /// of the block and its descendants recorded. The filled animation plays for any non-null
        /// block.
        /// </summary>
        public virtual bool AddRemovedBlock(Block block)
        {
			bool result = false;

			if (block != null)
			{
				if (_removedBlockXmlMap.AddBlock(block))
				{
					result = true;

					Block[] blocks = block.GetDescendantBlocks(false);
					foreach (Block b in blocks)
					{
						VariableCollection variables = b.GetVariables();
						if (variables != null)
						{
							foreach (Variable variable in variables)
							{
								_usedBlockVariableReferenceMap.Add(variable);
							}
						}
					}
				}

				if (!IsHighlighted && TemplateApplied)
				{
					CloseFilledStoryboard.Begin();
				}
			}

			return result;
		}

		/// <summary>
		/// Drops each listed ID from the XML map. The empty closed animation plays only once
		/// nothing is left, and a null or empty list changes nothing.
		/// </summary>
		public virtual void RemoveBlocks(IList<string> blockIDs, BlockVariableReferenceMapCollection variableReferences)
        {
			if (blockIDs != null && blockIDs.Count > 0)
			{
				foreach (string id in blockIDs)
				{
					_removedBlockXmlMap.Remove(id);
				}

				if (!IsHighlighted && TemplateApplied && !ContainsRemovedBlocks())
				{
					CloseStoryboard.Begin();
				}
			}
		}

		public virtual BlockXmlMapCollection GetDeletedBlockXmlMap()
        {
            return _removedBlockXmlMap ?? new BlockXmlMapCollection();
		}
		
		public virtual VariableCollection GetUsedBlockVariables()
        {
            return _usedBlockVariableReferenceMap?.GetVariables() ?? new VariableCollection();
		}
		
		/// <summary>
		/// Returns null when the ID is unknown, when no workspace surface or workspace is found, or
		/// when parsing or adding throws, which is logged. Passing onlyDuckAway as true only ducks
		/// the view away, as the drag restore in TrashcanBlockContainer does; false hides it.
		/// </summary>
		public virtual Block AddBlockToWorkspace(string id, Point position, bool onlyDuckAway = false)
		{
			// The entry is not removed from the map here, so the same ID can be restored again.
			if (_removedBlockXmlMap.TryGetValue(id, out string xml))
			{
				WorkspaceSurface workspaceSurface = this.GetParentOfTypeOrBaseType<WorkspaceSurface>();
				if (workspaceSurface != null && workspaceSurface.Workspace != null)
				{
					try
					{												
						Workspace workspace = workspaceSurface.Workspace;

						Block block = Block.FromXml(xml, workspace, true);
						workspace.AddBlock(block, position.X, position.Y, true, true);
							
						if (onlyDuckAway)
						{
							workspaceSurface.DuckAwayTrashcanView();
						}
						else
						{
							workspaceSurface.HideTrashcanView();
						}

						return block;
					}
					catch (Exception e)
					{
						LogHelper.Error(e);
					}
				}
			}

			return null;
		}
	}
}
