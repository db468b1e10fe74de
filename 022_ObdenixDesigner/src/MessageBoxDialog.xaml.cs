/*
 * Shows a message window built either from an exception or from plain text with a MessageBoxType.
 * The exception form can show the raw exception message and a collapsible full detail text. The
 * text form picks icon and title by type. Both constructors catch and log setup failures, so a
 * partly set up window is returned instead of an exception. After construction the handlers take
 * over: copy sends detail or general text to the clipboard, show-all swaps short and full detail,
 * resizing decides whether copy stays visible, and the comment button toggles a feedback box that
 * shows a placeholder while empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;

namespace Obdenix.Designer
{
	public partial class MessageBoxDialog : ObdenixWindow
	{
		/// <summary>
		/// Remembers whether the raw exception message line should come back when the full detail
		/// is collapsed again.
		/// </summary>
		private bool _addExceptionMessage;

		/// <summary>
		/// Localized hint shown in the comment box while it is empty; the focus handler compares
		/// against it by exact text to decide whether to clear the box.
		/// </summary>
		private string _commentPlaceholder;

		/// <summary>
		/// Uses the exception's message as the headline and keeps the defaults, so the separate
		/// exception message line stays hidden.
		/// </summary>
		public MessageBoxDialog(Exception exception) : this(exception.Message, exception)
		{
		}

		public MessageBoxDialog(string text, Exception exception, bool addExceptionMessage = false, bool showHorizontalScrollBar = false)
		{
			try
			{
				InitializeComponent();

				var isMessageException = exception is MessageException;

				GeneralText.Text = text;
				ExceptionMessageText.Text = exception.Message;
				// A MessageException's detail is just its message; any other exception shows
				// ToString, which adds the type name and stack trace.
				ExtendedText.Text = isMessageException ? exception.Message : exception.ToString();

				ExceptionMessageText.Visibility = addExceptionMessage ? Visibility.Visible : Visibility.Collapsed;
				// Shown at first; Window_SizeChanged may collapse it once layout shows the content
				// fits.
				CopyButton.Visibility = Visibility.Visible;
				// No show-all toggle for a MessageException, since its detail is the same message.
				ShowAllButton.Visibility = isMessageException ? Visibility.Collapsed : Visibility.Visible;

				IconImage.Source = new BitmapImage(new Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_ErrorDialog.png", UriKind.Relative));
				LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_Error");
				_addExceptionMessage = addExceptionMessage;

				_commentPlaceholder = ResourcesHelper.GetValue("_General_TellUsWhatYouHate_WhatYouLove_WhatYouFear_WhatYouWantedToDo_");
				Width = 800;

				if (showHorizontalScrollBar)
				{
					ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		/// <summary>
		/// Picks icon and title from type; a value outside the three members leaves both untouched.
		/// No detail text is set here, so copying falls back to the general text while the detail
		/// box is empty.
		/// </summary>
		public MessageBoxDialog(string text, MessageBoxType type, UserFeedbackData feedback = null, bool showHorizontalScrollBar = false)
		{
			try
			{
				InitializeComponent();

				if (type == MessageBoxType.Error)
				{
					IconImage.Source = new BitmapImage(new Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_ErrorDialog.png", UriKind.Relative));
					LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_Error");
				}
				else if (type == MessageBoxType.Info)
				{
					IconImage.Source = new BitmapImage(new Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_InfoDialog.png", UriKind.Relative));
					LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "MessageBoxDialog_Info");
				}
				else if (type == MessageBoxType.Warning)
				{
					IconImage.Source = new BitmapImage(new Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_WarningDialog.png", UriKind.Relative));
					LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "MessageBoxDialog_Warning");
				}

				GeneralText.Text = text;
				_commentPlaceholder = ResourcesHelper.GetValue("_General_TellUsWhatYouHate_WhatYouLove_WhatYouFear_WhatYouWantedToDo_");

				if (showHorizontalScrollBar)
				{
					// Auto rather than the Visible used by the exception constructor, so
					// Window_SizeChanged still manages the copy button.
					ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			try
			{
				OkButton.Focus();
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		private void CopyButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Detail text wins because it carries the most; general text is the fallback, and
				// nothing is copied when both are empty.
				if (!string.IsNullOrEmpty(ExtendedText.Text))
				{
					Clipboard.SetText(ExtendedText.Text);
				}
				else if (!string.IsNullOrEmpty(GeneralText.Text))
				{
					Clipboard.SetText(GeneralText.Text);
				}
			}
			catch (Exception ex)
			{
				// Clipboard failures are shown to the user in another error dialog rather than
				// only logged.
				MessageBoxHelper.ShowError(this, ex);
			}
		}
		
		private void OkButton_Click(object sender, RoutedEventArgs args)
		{
			Close();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs sizeInfo)
		{
			// With a permanently visible horizontal bar the copy button is left as set; otherwise
			// it shows only when content is taller than the viewer, e.g. viewer 200 high and
			// content 350 high gives Visible.
			if(ScrollViewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Visible)
			{
				CopyButton.Visibility = ScrollViewer.ActualHeight < ScrollViewerContent.ActualHeight
					? Visibility.Visible
					: Visibility.Collapsed;
			}
		}

		private void OnCommentButtonClick(object sender, RoutedEventArgs args)
		{
			try
			{
				CommentGrid.Visibility = CommentGrid.Visibility == Visibility.Visible
					? Visibility.Collapsed
					: Visibility.Visible;

				// The caption is the toggle state: if it equals the localized feedback text it
				// becomes the close text, and any other caption resets to feedback.
				CommentButton.Content = CommentButton.Content.Equals(ResourcesHelper.GetValue("_General_Feedback"))
					? ResourcesHelper.GetValue("_General_Close")
					: ResourcesHelper.GetValue("_General_Feedback");

				if (CommentGrid.Visibility == Visibility.Visible)
				{
					// Fills an empty box with the placeholder each time the panel opens, so text
					// the user typed survives closing and reopening.
					if (string.IsNullOrEmpty(CommentTextBox?.Text))
					{
						CommentTextBox.Text = _commentPlaceholder;
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		private void OnCommentTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
		{
			try
			{
				// Clears only when the box holds exactly the placeholder, so real user text is
				// never erased on focus.
				if (!string.IsNullOrEmpty(CommentTextBox?.Text) && CommentTextBox.Text.Equals(_commentPlaceholder, StringComparison.InvariantCulture))
				{
					CommentTextBox.Text = string.Empty;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		private void OnCommentTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
		{
			try
			{
				// Puts the placeholder back when the user leaves the box empty, matching the
				// clearing done on focus.
				if (string.IsNullOrEmpty(CommentTextBox?.Text))
				{
					CommentTextBox.Text = _commentPlaceholder;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		private void OnShowAllButtonClick(object sender, RoutedEventArgs args)
		{
			try
			{
				if (ExtendedText.Visibility == Visibility.Visible)
				{
					ExtendedText.Visibility = Visibility.Collapsed;
					// Collapsing the full detail restores the raw message line only if the
					// constructor asked for it.
					ExceptionMessageText.Visibility = _addExceptionMessage ? Visibility.Visible : Visibility.Collapsed;
					ShowAllButton.Content = ResourcesHelper.GetValue("MessageBoxDialog_ShowMore");
				}
				else
				{
					ExtendedText.Visibility = Visibility.Visible;
					// The full detail already includes the message, so the separate line is hidden
					// to avoid showing it twice.
					ExceptionMessageText.Visibility = Visibility.Collapsed;
					ShowAllButton.Content = ResourcesHelper.GetValue("MessageBoxDialog_ShowLess");
                }
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}
		
		/// <summary>
		/// Chooses icon and localized title in the text constructor.
		/// </summary>
		public enum MessageBoxType
		{
			Warning = 0,
			Error = 1,
			Info = 2
		}
	}
}
