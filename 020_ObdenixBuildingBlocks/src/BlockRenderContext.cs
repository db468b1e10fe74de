/*
 * Builds and lays out the visual rows of one block in three calls, made in order. Create turns the
 * block's inputs and fields into a top row, one or more input rows of elements and a bottom row.
 * Measure sizes every row and computes the padding, the block's width and height. It then places
 * each row and element and refreshes the connection offsets. Arrange gives each row its final
 * rectangle from the positions Measure stored. Create also keeps the comment and warning boxes on
 * the first input, and on the collapsed input, in step with the block's texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class BlockRenderContext
    {
        /// <summary>
        /// Created lazily by Rows. InputRows reads the field directly, so before Create runs it
        /// yields nothing instead of allocating.
        /// </summary>
        private RowCollection _rows;

        public Block Block { get; }
        public RowCollection Rows => _rows ?? (_rows = new RowCollection());
        public IEnumerable<InputRow> InputRows => _rows?.OfType<InputRow>() ?? Enumerable.Empty<InputRow>();
        /// <summary>
        /// Left shift applied to all rows. Measure sets it to Constants.TabWidth when the block has
        /// an output and to 0 otherwise.
        /// </summary>
        public double OffsetX { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        /// <summary>
        /// Widest row including the blocks attached to it, kept no smaller than Width. Arrange uses
        /// each row's own value of this width for that row's rectangle.
        /// </summary>
        public double WidthWithConnectedBlocks { get; private set; }

        public BlockRenderContext(Block block)
        {
            Block = block.GetOrThrowIfNull(nameof(block));
        }

        /// <summary>
        /// Rebuilds Rows from scratch on each call, so elements from an earlier Create are dropped.
        /// A top row, one input row and a bottom row are always created, even for a block with no
        /// inputs.
        /// </summary>
        public void Create()
        {
            Rows.Clear();

            Rows.Add(new TopRow(Block));

            // This row takes the first visible input's elements. ShouldCreateNewInputRow returns
            // false for the first input, so no empty row is left in front of it.
            var activeRow = new InputRow(Block);

            Rows.Add(activeRow);

            // Holds only the previous visible input, so hidden inputs never cause a row split.
            Input lastInput = null;

            if (Block.Inputs.Count > 0)
            {
                // The comment and warning boxes are fields on the first input. They are added or
                // removed to match the block's texts, and a box is inserted only when none of that
                // type is found.
                Input first = Block.Inputs[index: 0];

                FieldCommentBox commentBox = first.Fields.GetFirstFieldOfType<FieldCommentBox>();
                FieldWarningBox warningBox = first.Fields.GetFirstFieldOfType<FieldWarningBox>();

                if (Block.HasCommentText())
                {
                    if (commentBox == null)
                    {
                        // The comment box goes right after an existing warning box. If both are
                        // missing, the comment is inserted at 0 here and the warning inserted at 0
                        // below pushes it to index 1, so a newly added pair ends up warning first,
                        // comment second.
                        first.InsertFieldAt(warningBox != null ? 1 : 0, new FieldCommentBox(), null);
                    }
                }
                else
                {
                    if (commentBox != null)
                    {
                        first.Fields.Remove(commentBox);
                    }
                }

                if (Block.HasWarningText())
                {
                    if (warningBox == null)
                    {
                        first.InsertFieldAt(0, new FieldWarningBox(), null);
                    }
                }
                else
                {
                    if (warningBox != null)
                    {
                        first.Fields.Remove(warningBox);
                    }
                }

                // A collapsed block gets the same comment and warning sync on the input named
                // Constants.CollapsedInputName.
                if (Block.Collapsed)
                {
                    Input collapsedInput = Block.GetInput(Constants.CollapsedInputName);

                    commentBox = collapsedInput.Fields.GetFirstFieldOfType<FieldCommentBox>();
                    warningBox = collapsedInput.Fields.GetFirstFieldOfType<FieldWarningBox>();

                    if (Block.HasCommentText())
                    {
                        if (commentBox == null)
                        {
                            collapsedInput.InsertFieldAt(warningBox != null ? 1 : 0, new FieldCommentBox(), null);
                        }
                    }
                    else
                    {
                        if (commentBox != null)
                        {
                            collapsedInput.Fields.Remove(commentBox);
                        }
                    }

                    if (Block.HasWarningText())
                    {
                        if (warningBox == null)
                        {
                            collapsedInput.InsertFieldAt(0, new FieldWarningBox(), null);
                        }
                    }
                    else
                    {
                        if (warningBox != null)
                        {
                            collapsedInput.Fields.Remove(warningBox);
                        }
                    }
                }
            }

            // Each visible input adds its fields in order and then its own input element to the
            // current row. ShouldCreateNewInputRow decides beforehand whether a fresh row starts.
            foreach (Input input in Block.Inputs)
            {
                if (input.IsVisible)
                {
                    if (ShouldCreateNewInputRow(input, lastInput))
                    {
                        activeRow = new InputRow(Block);
                        Rows.Add(activeRow);
                    }

                    foreach (Field field in input.Fields)
                    {
                        // Runs before the field is wrapped, so the new FieldElement works from the
                        // field's refreshed state.
                        field.UpdateBeforeRender();

                        var fieldElement = new FieldElement(activeRow, field);
                        activeRow.Elements.Add(fieldElement);
                    }

                    CreateInputElement(input, activeRow);

                    lastInput = input;
                }
            }

            // Only the last input row created gets the jagged edge flag and element.
            if (Block.Collapsed)
            {
                activeRow.HasJaggedEdge = true;
                activeRow.Elements.Add(new JaggedEdgeElement(activeRow));
            }

            Rows.Add(new BottomRow(Block));
        }

        /// <summary>
        /// Must run after Create. It works in passes, and each pass uses values written by the one
        /// before: measure rows and count external and statement rows; compute horizontal padding
        /// and the common width; stack rows vertically while aligning and placing elements; then
        /// line up statement inputs and update connection points.
        /// </summary>
        public void Measure(Size availableSize)
        {
            int externalInputRows = 0;
            int statementInputRows = 0;

            foreach (Row row in Rows)
            {
                row.Measure(availableSize);

                // A row holding both an external and a statement input is counted only as
                // external, because of the else-if.
                if (row.IsInputRow(out InputRow inputRow))
                {
                    if (inputRow.HasExternalInput)
                    {
                        externalInputRows++;
                    }
                    else if (inputRow.HasStatementInput)
                    {
                        statementInputRows++;
                    }
                }
            }

            // Second pass: each input row's width plus all the padding UpdateElementSpacing
            // assigns, including the leading and trailing gaps. Non-input rows add no spacing. The
            // widest result sets the block width.
            double maxWidth = 0;

            foreach (Row row in Rows)
            {
                double totalElementSpacing = 0;

                if (row.IsInputRow())
                {
                    ElementCollection elements = row.Elements;

                    if (elements.Count > 0)
                    {
                        // The spacing calls cover every gap: before the first element (previous
                        // null), between each pair of neighbours, and after the last element (next
                        // null). Example: a label of width 40 followed by an inline input of width
                        // 60 gets LargePadding three times, so the row counts as 100 plus three
                        // LargePadding.
                        UpdateElementSpacing(null, elements[0], ref totalElementSpacing);

                        for (int index = 0; index < elements.Count - 1; index++)
                        {
                            UpdateElementSpacing(elements[index], elements[index + 1], ref totalElementSpacing);
                        }

                        UpdateElementSpacing(elements.Last(), null, ref totalElementSpacing);
                    }
                }

                maxWidth = Math.Max(maxWidth, row.Width + totalElementSpacing);
            }

            // The block is never narrower than Constants.MinBlockWidth, even with no content.
            Width = Math.Max(maxWidth, Constants.MinBlockWidth);

            double maxWidthWithConnectedBlocks = 0;

            foreach (Row row in Rows)
            {
                // Every row is stretched to the common width so the edges line up. The widths
                // measured earlier are overwritten here.
                row.Width = Width;

                maxWidthWithConnectedBlocks = Math.Max(maxWidthWithConnectedBlocks, row.WidthWithConnectedBlocks);
            }

            // Math.Max keeps this value no smaller than Width.
            WidthWithConnectedBlocks = Math.Max(Width, maxWidthWithConnectedBlocks);

            // The output tab sits left of the body. Its width is added once and stored in OffsetX.
            // Width and WidthWithConnectedBlocks are set fresh on each call without the tab, so a
            // later Measure without an output only clears OffsetX.
            if (Block.HasOutput)
            {
                OffsetX = Constants.TabWidth;
                Width += OffsetX;
                WidthWithConnectedBlocks += OffsetX;
            }
            else
            {
                OffsetX = 0;
            }

            // statementInputMaxX collects the largest left edge of any statement input, which the
            // final pass uses. currentOffsetY is the running top of the next row.
            double statementInputMaxX = 0;
            double currentOffsetY = 0;

            for (int index = 0; index < Rows.Count; index++)
            {
                Row currentRow = Rows[index];

                // The row's Y is read before its height and any gap are added, so each gap lands
                // above the following row.
                currentRow.X = OffsetX;
                currentRow.Y = currentOffsetY;
                currentOffsetY += currentRow.Height;

                // Gaps are added only after middle rows and only when the next row is an input
                // row. No gap is added after the top row or before the bottom row.
                if (index > 0 && index < Rows.Count - 1)
                {
                    if (Rows[index + 1].IsInputRow())
                    {
                        bool isValidInput = true;

                        if (Rows[index].IsInputRow(out InputRow currentRowDisplayed) &&
                            Rows[index + 1].IsInputRow(out InputRow nextRow))
                        {
                            // The gap between two input rows depends on their kinds. A value or
                            // dummy row followed by a statement row, or two statement rows in a
                            // row, get MediumPadding. A statement row followed by a value or dummy
                            // row gets SmallPadding - 0.5. Any other pairing falls through to the
                            // default gap of MediumPadding * 2 + 0.5.
                            isValidInput = false;

                            if ((currentRowDisplayed.HasExternalInput || currentRowDisplayed.HasInlineInput || currentRowDisplayed.HasDummyInput) && nextRow.HasStatementInput)
                            {
                                currentOffsetY += Constants.MediumPadding;
                            }
                            else if (currentRowDisplayed.HasStatementInput && (nextRow.HasExternalInput || nextRow.HasInlineInput || nextRow.HasDummyInput))
                            {
                                currentOffsetY += Constants.SmallPadding - 0.5;
                            }
                            else if (currentRowDisplayed.HasStatementInput && nextRow.HasStatementInput)
                            {
                                currentOffsetY += Constants.MediumPadding;
                            }
                            else
                            {
                                isValidInput = true;
                            }
                        }

                        if (isValidInput)
                        {
                            currentOffsetY += Constants.MediumPadding * 2 + 0.5;
                        }
                    }
                }

                if (currentRow.IsInputRow(out InputRow inputRow))
                {
                    // Rows with a statement input are not aligned here. Only the final pass
                    // realigns them, and only when the block has more than one statement row.
                    if (!inputRow.HasStatementInput)
                    {
                        // A row without an alignment is treated as default(FieldAlignment).
                        FieldAlignment align = currentRow.Align.GetValueOrDefault();

                        if (align != FieldAlignment.Left)
                        {
                            double rowWidth = 0;
                            double extraWidth = 0;

                            // Sums the widths of the non-input elements, counting the first
                            // without its padding because that padding is what gets replaced
                            // below. extraWidth takes the external or statement input's width,
                            // plus its padding unless the row is centred.
                            for (int elementIndex = 0; elementIndex < currentRow.Elements.Count; elementIndex++)
                            {
                                Element currentElement = currentRow.Elements[elementIndex];

                                if (currentElement.IsExternalInput() || currentElement.IsStatementInput())
                                {
                                    extraWidth = currentElement.Width + (align == FieldAlignment.Centre ? 0 : currentElement.PaddingLeft);
                                }
                                else
                                {
                                    if (elementIndex == 0)
                                    {
                                        rowWidth += currentElement.Width;
                                    }
                                    else
                                    {
                                        rowWidth += currentElement.Width + currentElement.PaddingLeft;
                                    }
                                }
                            }

                            // A right-aligned dummy row keeps LargePadding clear. It also reserves
                            // the width of an empty external input whenever the block has any
                            // external-input row.
                            if (inputRow.HasDummyInput && align == FieldAlignment.Right)
                            {
                                extraWidth += Constants.LargePadding;

                                if (externalInputRows > 0)
                                {
                                    extraWidth += Constants.ExternalInputEmptyWidth;
                                }
                            }

                            // Example: a centred row of width 200 whose fields total 120, with no
                            // input, leaves 80, so the first field gets PaddingLeft 40. Right
                            // alignment would give it all 80. When the content already fills the
                            // row, nothing moves.
                            double availableWidth = currentRow.Width - rowWidth - extraWidth;

                            if (availableWidth > 0)
                            {
                                Element firstElement = currentRow.Elements.First;

                                if (!firstElement.IsExternalInput() && !firstElement.IsStatementInput())
                                {
                                    firstElement.PaddingLeft = align == FieldAlignment.Right ? availableWidth : availableWidth / 2;
                                }
                            }
                        }
                    }

                    // The height used for CentreOfInput is the tallest non-external element.
                    // Inline and statement inputs count at their EmptyHeight, not their Height. If
                    // the result is 0, the row height is used instead.
                    double maxInputHeight = 0;

                    foreach (Element element in currentRow.Elements)
                    {
                        if (!element.IsExternalInput())
                        {
                            if (element.IsInlineInput(out InlineInputElement inlineInputElement))
                            {
                                maxInputHeight = Math.Max(maxInputHeight, inlineInputElement.EmptyHeight);
                            }
                            else if (element.IsStatementInput(out StatementInputElement statementInputElement))
                            {
                                maxInputHeight = Math.Max(maxInputHeight, statementInputElement.EmptyHeight);
                            }
                            else
                            {
                                maxInputHeight = Math.Max(maxInputHeight, element.Height);
                            }
                        }
                    }

                    double elementCalcHeight = maxInputHeight > 0 ? maxInputHeight : currentRow.Height;
                    double currentOffsetX = currentRow.X;

                    // External inputs are pinned to the row's right edge. Other elements flow left
                    // to right, each after its PaddingLeft. A statement input is widened to reach
                    // the right edge: in a row at X 0 with width 200, one placed at X 30 becomes
                    // 170 wide.
                    foreach (Element element in currentRow.Elements)
                    {
                        if (element.VAlignment == FieldVAlignment.CentreOfInput)
                        {
                            element.Y = currentRow.Y + (elementCalcHeight > element.Height ? (elementCalcHeight - element.Height) / 2 : 0);
                        }
                        else if (element.VAlignment == FieldVAlignment.CentreOfRow)
                        {
                            element.Y = currentRow.Y + (currentRow.Height > element.Height ? (currentRow.Height - element.Height) / 2 : 0);
                        }
                        else
                        {
                            element.Y = currentRow.Y;
                        }

                        if (element.IsExternalInput())
                        {
                            element.X = currentRow.Width - element.Width + currentRow.X;
                        }
                        else
                        {
                            element.X = currentOffsetX + element.PaddingLeft;

                            if (element.IsStatementInput())
                            {
                                element.Width = currentRow.Width - element.X + currentRow.X;
                                statementInputMaxX = Math.Max(statementInputMaxX, element.X);
                            }
                        }

                        // The advance uses the width just set, so a statement input takes up the
                        // rest of the row.
                        currentOffsetX += element.Width + element.PaddingLeft;
                    }
                }
            }

            // The running offset, all rows plus gaps, becomes the block's total height.
            Height = currentOffsetY;

            // Final pass. When the block has more than one statement row, each statement input is
            // moved to the largest left edge found above, so they share one left edge, and the
            // elements before it are realigned. Every input element then refreshes its connection
            // point from its final position.
            foreach (InputRow inputRow in InputRows)
            {
                foreach (Element element in inputRow.Elements)
                {
                    if (element.IsInput(out InputElement inputElement))
                    {
                        if (inputElement.IsStatementInput() && statementInputRows > 1)
                        {
                            inputElement.X = statementInputMaxX;
                            inputElement.Width = inputRow.Width - statementInputMaxX + inputRow.X;

                            FieldAlignment align = inputRow.Align.GetValueOrDefault();

                            if (align != FieldAlignment.Left)
                            {
                                double otherElementsWidth = 0;

                                // These loops cover every element except the row's last. Create
                                // appends a statement input after its row's fields.
                                for (int elementIndex = 0; elementIndex < inputRow.Elements.Count - 1; elementIndex++)
                                {
                                    Element currentElement = inputRow.Elements[elementIndex];
                                    otherElementsWidth += currentElement.Width + (elementIndex == 0 ? 0 : currentElement.PaddingLeft);
                                }

                                double availableWidth = inputRow.Width - otherElementsWidth - (inputElement.Width + (align == FieldAlignment.Centre ? 0 : inputElement.PaddingLeft));

                                if (availableWidth > 0)
                                {
                                    double paddingLeft = align == FieldAlignment.Right ? availableWidth : availableWidth / 2;
                                    double currentOffsetX = inputRow.X;

                                    for (int elementIndex = 0; elementIndex < inputRow.Elements.Count - 1; elementIndex++)
                                    {
                                        Element currentElement = inputRow.Elements[elementIndex];

                                        if (elementIndex == 0)
                                        {
                                            currentElement.PaddingLeft = paddingLeft;
                                        }

                                        currentOffsetX += currentElement.PaddingLeft;
                                        currentElement.X = currentOffsetX;
                                        currentOffsetX += currentElement.Width;
                                    }
                                }
                            }
                        }

                        inputElement.UpdateConnectionPoint();
                    }
                }
            }

            // Output and previous-statement points are alternatives here: with an output, the
            // previous point is not refreshed. The output point sits on the tab, just below the
            // top row's height. The next-statement point sits at the bottom row and is shifted
            // right by the tab when there is an output.
            if (Block.HasOutput)
            {
                Block.OutputValueConnection.UpdateConnectionPoint(Constants.TabWidth - Constants.ConnectionSpacing, Constants.TabOffsetFromTop + Rows.TopRow.Height - Constants.ConnectionSpacing);
            }
            else if (Block.HasPreviousStatement)
            {
                Block.PreviousStatementConnection.UpdateConnectionPoint(Constants.NotchOffsetLeft, 0);
            }

            if (Block.HasNextStatement)
            {
                Block.NextStatementConnection.UpdateConnectionPoint((Block.HasOutput ? Constants.TabWidth : 0) + Constants.NotchOffsetLeft, Rows.BottomRow.Y + Rows.BottomRow.OffsetY);
            }
        }

        /// <summary>
        /// Places each row at the X and Y that Measure stored, with WidthWithConnectedBlocks as its
        /// width.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            foreach (Row row in Rows)
            {
                row.Arrange(new Rect(row.X, row.Y, row.WidthWithConnectedBlocks, row.Height));
            }
        }

        /// <summary>
        /// Never starts a new row for the first visible input. It always starts one before and
        /// after a statement input. Value or dummy inputs start one only when the block is not
        /// inline. Example: in an inline block, value, dummy and value share one row, while a
        /// statement input between them gets a row of its own.
        /// </summary>
        private bool ShouldCreateNewInputRow(Input input, Input lastInput)
        {
            if (lastInput == null)
            {
                // If this is the first element, it can always be added to the current row.
                return false;
            }
            if (input.IsStatementInput() || lastInput.IsStatementInput())
            {
                // Statement inputs need dedicated rows.
                return true;
            }
            if ((input.IsValueInput() || input.IsDummyInput()) && !Block.GetInputsInline())
            {
                // External inputs are rendered as independent rows.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the element that matches the input's kind: inline or external for a value input,
        /// depending on the block's inline setting, and a statement element for a statement input.
        /// A dummy input adds no element, only the row flag and a minimum height, so its fields
        /// alone fill the row.
        /// </summary>
        private void CreateInputElement(Input input, InputRow activeRow)
        {
            if (Block.GetInputsInline() && input.IsValueInput())
            {
                activeRow.HasInlineInput = true;
                activeRow.Elements.Add(new InlineInputElement(activeRow, input));
            }
            else if (input.IsValueInput())
            {
                activeRow.HasExternalInput = true;
                activeRow.Elements.Add(new ExternalInputElement(activeRow, input));
            }
            else if (input.IsStatementInput())
            {
                activeRow.HasStatementInput = true;
                activeRow.Elements.Add(new StatementInputElement(activeRow, input));
            }
            else if (input.IsDummyInput())
            {
                activeRow.HasDummyInput = true;
                activeRow.MinHeight = Constants.DummyInputMinHeight;
            }

            // The first alignment assigned to a row is kept, and later inputs sharing the row
            // cannot change it.
            if (!activeRow.Align.HasValue)
            {
                activeRow.Align = input.Align;
            }
        }

        /// <summary>
        /// Assigns PaddingLeft to elements and adds each gap to totalElementSpacing; the chained
        /// assignment stores the padding and adds the same value. Elements of zero width get no
        /// padding in front of them. The trailing gap after the last element only goes into the
        /// total and is stored on no element. An input that is neither external, inline nor
        /// statement adds MediumPadding as a leading gap without storing it.
        /// </summary>
        private void UpdateElementSpacing(Element previous, Element next, ref double totalElementSpacing)
        {
            // Add padding between items.
            if (previous == null && next != null)
            {
                if (next.Width > 0)
                {
                    if (next.IsInput())
                    {
                        if (next.IsExternalInput())
                        {
                            totalElementSpacing += next.PaddingLeft = Constants.LargePadding;
                        }
                        else if (next.IsInlineInput())
                        {
                            totalElementSpacing += next.PaddingLeft = Constants.MediumLargePadding;
                        }
                        else if (next.IsStatementInput())
                        {
                            totalElementSpacing += next.PaddingLeft = Constants.StatementInputPaddingLeft;
                        }
                        else
                        {
                            totalElementSpacing += Constants.MediumPadding;
                        }
                    }
                    else
                    {
                        totalElementSpacing += next.PaddingLeft = Constants.LargePadding;
                    }
                }
            }
            else if (previous != null && next != null)
            {
                // Between neighbours, an input gets LargePadding. A non-input gets LargePadding
                // after an inline input and MediumPadding otherwise.
                if (next.Width > 0)
                {
                    if (next.IsInput())
                    {
                        totalElementSpacing += next.PaddingLeft = Constants.LargePadding;
                    }
                    else
                    {
                        if (previous.IsInlineInput())
                        {
                            totalElementSpacing += next.PaddingLeft = Constants.LargePadding;
                        }
                        else
                        {
                            totalElementSpacing += next.PaddingLeft = Constants.MediumPadding;
                        }
                    }
                }
            }
            else if (previous != null && next == null)
            {
                // The trailing gap is LargePadding after an inline input or any non-input element,
                // and Constants.NoPadding after other inputs.
                Element element = previous;

                if (element.IsInput())
                {
                    if (element.IsInlineInput())
                    {
                        totalElementSpacing += Constants.LargePadding;
                    }
                    else
                    {
                        totalElementSpacing += Constants.NoPadding;
                    }
                }
                else
                {
                    totalElementSpacing += Constants.LargePadding;
                }
            }
        }
    }
}
