/*
 * Base type of every undo entry. Subclasses override Undo, Redo and GetTitle, and the defaults do
 * nothing or return "Action". Icon and Title are built on first read and cached in the private
 * fields.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media;

namespace Obdenix.Designer
{
	[DebuggerDisplay("{Title}")]
	internal abstract class UndoAction
	{
		#region Private Fields

		private ImageSource _icon;
		private string _title;

		#endregion

		#region Public

		public ImageSource Icon
		{
			get
			{
				if (_icon == null)
				{
					string iconPath = GetIconPath();
					if (!iconPath.IsNullOrEmpty())
					{
						_icon = (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,," + iconPath);
					}
				}

				return _icon;
			}
		}

		public string Title
		{
			get
			{
				if (_title == null)
				{
					// A null from GetTitle leaves the cache empty, so it is retried on the next
					// read while callers receive an empty string.
					_title = GetTitle();
				}

				return _title ?? string.Empty;
			}
		}
		
		#endregion

		#region Methods

		protected string GetIconPath()
		{
			return null;
		}

		protected virtual string GetTitle()
		{
			return "Action";
		}

		public virtual void Undo()
		{
		}

		public virtual void Redo()
		{
		}

		public override string ToString()
		{
			// Falls back to the type name when the title is empty.
			if (!Title.IsNullOrEmpty())
			{
				return Title;
			}
			else
			{
				return base.ToString();
			}
		}
		#endregion
	}
}
