/*
 * Hosts one trashcan preview block, its first child, under a trashcan ID, and lets the user
 * restore that block to the workspace by clicking or dragging it. A press on the block's outline
 * records a start position in workspace coordinates. Releasing without a drag restores the block
 * at the preview's location. Moving past the system drag distances captures the mouse, restores
 * the block with the trashcan view ducked away, and then forwards drag started, delta and
 * completed events to the restored block. Drag state lives in fields that ResetDragData and
 * CancelDrag clear, and a class-wide lost-capture handler cancels drags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
	public class TrashcanBlockContainer : Grid
	{
		/// <summary>
		/// Only the container can set this, through the key; outside code can only read it.
		/// </summary>
		public static readonly DependencyPropertyKey IsDraggingPropertyKey = DependencyProperty.RegisterReadOnly(
			nameof(IsDragging), 
			typeof(bool), 
			typeof(TrashcanBlockContainer),
			new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty IsDraggingProperty = IsDraggingPropertyKey.DependencyProperty;

		public string ID { get; }

		public bool IsDragging
		{
			get => (bool)GetValue(IsDraggingProperty);
			protected set => SetValue(IsDraggingPropertyKey, value);
		}

		/// <summary>
		/// Set when the drag threshold is crossed and cleared by ResetDragData; delta forwarding in
		/// OnMouseMove runs only while it is true.
		/// </summary>
		private bool _dragStarted;

		/// <summary>
		/// Stays false until RaiseDragStarted has been sent to the restored block. CancelDrag
		/// raises a completed event only when this is true, so started and completed events come in
		/// pairs.
		/// </summary>
		private bool _restoredBlockInitialized;

		private Block _restoredBlock;

		/// <summary>
		/// Screen coordinates: the start position gives the total change on completion, and the
		/// previous position gives the per-move deltas.
		/// </summary>
		private Point _startScreenPosition;
		private Point _previousScreenPosition;

		private BlockCollection _blockHitTestList;

		/// <summary>
		/// NaN means no armed press on the block; OnMouseMove ignores movement while X is NaN.
		/// </summary>
		private Point _startPosition = new Point(double.NaN, double.NaN);

		private WorkspaceSurface _workspaceSurface;
		private Workspace _workspace;

		/// <summary>
		/// The class handler runs for every instance whenever mouse capture is lost, whatever the
		/// cause.
		/// </summary>
		static TrashcanBlockContainer()
		{
			EventManager.RegisterClassHandler(
				typeof(TrashcanBlockContainer),
				Mouse.LostMouseCaptureEvent,
				new MouseEventHandler(OnLostMouseCapture));
		}

		/// <summary>
		/// A transparent background, unlike a null one, makes the whole grid hit-testable, so it
		/// receives mouse events outside the block as well.
		/// </summary>
		public TrashcanBlockContainer(string id, Block block)
		{
			Margin = new Thickness(20, 20, 20, 0);

			ID = id;
			Children.Add(block.GetOrThrowIfNull(nameof(block)));

			Background = Brushes.Transparent;
		}

		public Block GetBlock()
		{
			if (Children.Count > 0 && Children[0] is Block result)
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Cancels only when the capture has moved elsewhere; a container that still holds the
		/// capture is left alone.
		/// </summary>
		private static void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if (sender is TrashcanBlockContainer target && target != Mouse.Captured)
			{
				target.CancelDrag(e);
			}
		}

		/// <summary>
		/// The flag is set on enter and cleared on leave, and SetDirty is called after each change
		/// to the block.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			
			if (Children.Count > 0 && Children[0] is Block block)
			{
				block.IsOutsideDraggingActive = true;
				block.SetDirty();
			}
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			if (Children.Count > 0 && Children[0] is Block block)
			{
				block.IsOutsideDraggingActive = false;
				block.SetDirty();
			}
		}

		/// <summary>
		/// Marking the preview event handled keeps the matching MouseDown from handlers that skip
		/// handled events. Only a press on a block outline arms a drag.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			e.Handled = true;

			if (IsBlockClicked(e))
			{
				_startPosition = e.GetPosition(GetWorkspace());
			}
			
			base.OnPreviewMouseDown(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			e.Handled = true;

			if (IsDragging)
			{
				// Clearing _dragStarted before the capture is released matters. The release
				// triggers OnLostMouseCapture and then CancelDrag, which sees IsDragging still
				// true and resets it and the opacity. It raises no canceled completion, because
				// _dragStarted is already false.
				ResetDragData();
				
				if (IsMouseCaptured)
				{
					ReleaseMouseCapture();

					Point screenPosition = PointToScreen(e.GetPosition(GetWorkspace()));
					// The total change comes from the drag start; for example, a start of
					// (100,200) and a current position of (160,180) give (60,-20). It is passed
					// with false, where CancelDrag passes true.
					double horizontalChange = screenPosition.X - _startScreenPosition.X;
					double verticalChange = screenPosition.Y - _startScreenPosition.Y;
					_restoredBlock.RaiseDragCompleted(horizontalChange, verticalChange, false, e);

					_restoredBlock = null;
					_restoredBlockInitialized = false;

					GetWorkspaceSurface()?.HideTrashcanView();
				}
			}
			else
			{
				ResetDragData();

				// A click without a drag restores the block at the preview's top-left relative to
				// its workspace; AddBlockToWorkspace then hides the trashcan view.
				if (IsBlockClicked(e, out Block block))
				{
					Trashcan trashcan = GetWorkspaceSurface()?.Trashcan;
					if (trashcan != null)
					{
						// Add block but keep container ...

						Rect blockBounds = block.GetBoundsRelativeTo(block.Workspace);

						trashcan.AddBlockToWorkspace(ID, blockBounds.TopLeft);
					}
				}
			}

			base.OnMouseLeftButtonUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (e.Handled)
			{
				return;
			}

			// NaN never compares equal with ==, but double.Equals treats NaN as equal to NaN, so
			// this detects the reset state.
			if (_startPosition.X.Equals(double.NaN))
			{
				return;
			}

			Point position = e.GetPosition(GetWorkspace());

			if (!IsDragging)
			{
				// Both axes are checked against strictly greater thresholds; for example, with a
				// minimum of 4, a move from (50,50) to (54,50) does not start a drag, but one to
				// (55,50) does.
				Vector diff = _startPosition - position;
				if (e.LeftButton == MouseButtonState.Pressed && 
				    (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
				     Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
				{
					e.Handled = true;

					IsDragging = true;

					CaptureMouse();

					_dragStarted = true;

					Point screenPosition = PointToScreen(_startPosition);
					_startScreenPosition = screenPosition;
					_previousScreenPosition = screenPosition;
					

					// cancelDrag stays true when there is no child block or trashcan, or when
					// anything throws, including a null restored block at the opacity line. The
					// finally block then releases capture and clears IsDragging, while the
					// exception still propagates.
					bool cancelDrag = true;
					try
					{
						if (Children.Count > 0 && Children[0] is Block block)
						{
							Trashcan trashcan = GetWorkspaceSurface()?.Trashcan;
							if (trashcan != null)
							{									
								// Restore block to workspace ...
										
								Rect blockBounds = block.GetBoundsRelativeTo(block.Workspace);
                                
								_restoredBlock = trashcan.AddBlockToWorkspace(ID, blockBounds.TopLeft, true);

								// The block stays translucent while it is dragged; CancelDrag
								// restores full opacity, and it also runs on a normal drop through
								// the capture loss.
								_restoredBlock.Opacity = 0.7;
								_restoredBlock.Focus();

								// DragStarted is deferred to the first move made with the button
								// still down.
								_restoredBlockInitialized = false;
								
								cancelDrag = false;
                            }
                            else
							{
								throw new Exception();
							}
						}
                        else
						{
							throw new Exception();
						}
                    }
					finally
					{
						if (cancelDrag)
						{
							CancelDrag(e);
						}
					}
				}
			}
			else
			{
				if (_dragStarted)
				{
					if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
					{
						if (!_restoredBlockInitialized)
						{
							// The start position is in workspace coordinates, because it was taken
							// relative to GetWorkspace.
							_restoredBlock.RaiseDragStarted(_startPosition.X, _startPosition.Y, e);
							_restoredBlockInitialized = true;
						}

						Point screenPosition = PointToScreen(position);
						// Per-move delta in screen coordinates; for example, moving from (300,120)
						// to (305,118) sends (5,-2), and an unchanged position sends nothing.
						if (screenPosition != _previousScreenPosition)
						{
							double horizontalChange = screenPosition.X - _previousScreenPosition.X;
							double verticalChange = screenPosition.Y - _previousScreenPosition.Y;
							_previousScreenPosition = screenPosition;

							e.Handled = true;

							// If the restored block's delta handling throws, the drag is canceled
							// before the exception continues.
							bool cancelDrag = true;
							try
							{
								_restoredBlock.RaiseDragDelta(horizontalChange, verticalChange, e);

								cancelDrag = false;
							}
							finally
							{
								if (cancelDrag)
								{
									CancelDrag(e);
								}
							}
						}
					}
					else
					{
						// The button was released without an up event reaching here; releasing
						// the capture ends the drag through OnLostMouseCapture, as canceled.
						if (e.MouseDevice.Captured == this)
						{
							ReleaseMouseCapture();
						}

						IsDragging = false;
						ResetDragData();
					}
				}
			}
		}

		private WorkspaceSurface GetWorkspaceSurface()
		{
			// The lookup result is cached once found; a null result is looked up again on the next
			// call.
			return _workspaceSurface ?? (_workspaceSurface = this.GetParentOfTypeOrBaseType<WorkspaceSurface>());
		}

		private Workspace GetWorkspace()
		{
			return _workspace ?? (_workspace = GetWorkspaceSurface()?.Workspace);
		}

		/// <summary>
		/// IsDragging is not touched here; callers set it themselves.
		/// </summary>
		private void ResetDragData()
		{
			_dragStarted = false;
			_startPosition.X = double.NaN;
			_startPosition.Y = double.NaN;
		}
        
		/// <summary>
		/// Does nothing unless a drag is active. raiseCompleted is read before ResetDragData clears
		/// _dragStarted, and the reported change runs up to the last forwarded position.
		/// </summary>
		private void CancelDrag(MouseEventArgs e)
		{
			if (IsDragging)
			{
				if (IsMouseCaptured)
				{
					ReleaseMouseCapture();
				}

				IsDragging = false;

				if (_restoredBlock != null)
				{
					_restoredBlock.Opacity = 1.0;
				}
				
				bool raiseCompleted = _dragStarted && _restoredBlockInitialized;
				ResetDragData();
				if (raiseCompleted)
				{
					_restoredBlock.RaiseDragCompleted(
						_previousScreenPosition.X - _startScreenPosition.X,
						_previousScreenPosition.Y - _startScreenPosition.Y,
						true,
						e);
				}
			}
		}

		private bool IsBlockClicked(MouseEventArgs mouseEvent)
		{
			return IsBlockClicked(mouseEvent, out _);
		}
		
		/// <summary>
		/// Hit-tests only BlockOutlineRenderer visuals under the pointer. Any outline hit returns
		/// the container's first child block, not the block that was hit, and the result list is
		/// rebuilt on each call.
		/// </summary>
		private bool IsBlockClicked(MouseEventArgs mouseEvent, out Block block)
		{
			_blockHitTestList = new BlockCollection();

			VisualTreeHelper.HitTest(
				this,
				OnBlockHitTestFilter,
				OnBlockHitTestResultCallback,
				new PointHitTestParameters(mouseEvent.GetPosition(this)));

			if (_blockHitTestList.Count > 0)
			{
				_blockHitTestList = null;

				if (Children.Count > 0 && Children[0] is Block b)
				{
					block = b;

					return true;
				}
			}

			block = null;

			return false;
		}

		private HitTestFilterBehavior OnBlockHitTestFilter(DependencyObject o)
		{
			// ContinueSkipSelf leaves out non-outline visuals but still walks their children, so
			// nested outline renderers are reached.
			if (!(o is BlockOutlineRenderer))
			{
				return HitTestFilterBehavior.ContinueSkipSelf;
			}

			return HitTestFilterBehavior.Continue;
		}

		private HitTestResultBehavior OnBlockHitTestResultCallback(HitTestResult result)
		{
			if (result.VisualHit is BlockOutlineRenderer renderer)
			{
				Block block = renderer.RenderInfo.Block;
				_blockHitTestList.Add(block);
			}

			return HitTestResultBehavior.Continue;
		}
	}
}
