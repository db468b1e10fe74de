/*
 * Connects a FlatCommentBox to its source block's comment text. The control reads the text through
 * a callback and reports edits, which are written back to the block together with a comment event.
 * The field's own value is not touched by these edits.
 */
using System.Windows;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_comment_box")]
    public class FieldCommentBox : Field<FlatCommentBox>
    {
        public FieldCommentBox()
        {
            FlatCommentBox fieldControl = new FlatCommentBox();
            fieldControl.CommentTextChanged += OnControlCommentTextChanged;

            Initialize(fieldControl, null, null);
        }

        #region Public Methods

        public override void UpdateBeforeRender()
        {
            var fill = new SolidColorBrush(SourceBlock.GetSecondaryColour());
            // A frozen brush can no longer be modified, so one instance serves as both fill and
            // stroke.
            if (fill.CanFreeze)
                fill.Freeze();

            Control.FillBrush = fill;
            Control.StrokeBrush = fill;
            Control.GetCommentTextCallback = () => SourceBlock.GetCommentText();
        }

        #endregion

        #region Protected Methods

        protected override object ValidateType(object newValue)
        {
            return (newValue as string) ?? newValue?.ToString() ?? string.Empty;
        }

        #endregion

        #region Event Handler

        private void OnControlCommentTextChanged(object sender, CommentTextChangedRoutedEventArgs e)
        {
            // Writing and raising the event only on a real difference avoids a change notification
            // when the control reports the text the block already holds.
            if (SourceBlock.GetCommentText() != e.CommentText)
            {
                SourceBlock.SetCommentText(e.CommentText);
                Blockx.Events.RaiseBlockChangedEvent(SourceBlock, EventIDs.Comment);
            }
        }

        #endregion
    }
}
