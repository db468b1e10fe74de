/*
 * Moves blocks between the workspace and the system clipboard as plain text.
 * CreateTextFormatFromBlocks turns each block into a seven-line record: the prefix line, Base64 of
 * the block's UTF-8 XML, x, y, width, height and a "*" line. SetBlocks puts that text on the
 * clipboard. TryGetBlocks reads the text back, and CreateBlocksFromTextFormat rebuilds the blocks
 * in the given workspace, moved to the stored positions. The single-block methods wrap the list
 * methods and keep only the first entry, and clipboard or parsing exceptions are logged and turned
 * into false or null results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using WinFormsClipboard = System.Windows.Forms.Clipboard;
using WinFormsDataFormats = System.Windows.Forms.DataFormats;

namespace Obdenix.BuildingBlocks
{
    internal static class ClipboardHelper
    {
        #region Methods

        /// <summary>
        /// Must stand alone on its own line at the start of each record, because parsing stops at
        /// the first line that differs.
        /// </summary>
        public const string BuildingBlocksPrefixText = "#PBDBB:";

        public static bool ContainsBlocks()
        {
            try
            {
                if (WinFormsClipboard.ContainsData(WinFormsDataFormats.Text))
                {
                    var text = (WinFormsClipboard.GetData(WinFormsDataFormats.Text) as string) ?? string.Empty;
                    // Only checks the leading prefix with an ordinal compare and parses no
                    // records, so a true result does not promise that TryGetBlocks will succeed.
                    return text.StartsWith(BuildingBlocksPrefixText, StringComparison.Ordinal);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            // Also reached when the clipboard holds no text or cannot be read.
            return false;
        }

        /// <summary>
        /// Try to get the first block info from the clipboard.
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="block"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool TryGetBlock(Workspace workspace, out Block block, out Rect rect)
        {
            IList<Tuple<Block, Rect>> blocks;
            if (TryGetBlocks(workspace, out blocks))
            {
                // TryGetBlocks only returns true with at least one entry, so index 0 exists.
                var first = blocks[0];
                block = first.Item1;
                rect = first.Item2;
                return true;
            }

            block = null;
            rect = Rect.Empty;
            return false;
        }

        public static bool TryGetBlocks(Workspace workspace, out IList<Tuple<Block, Rect>> blockInfos)
        {
            // Called before the try block, so whatever it raises reaches the caller instead of
            // being logged.
            workspace.GetOrThrowIfNull("workspace");

            try
            {
                if (WinFormsClipboard.ContainsData(WinFormsDataFormats.Text))
                {
                    var textFormat = WinFormsClipboard.GetData(WinFormsDataFormats.Text) as string ?? string.Empty;
                    blockInfos = CreateBlocksFromTextFormat(workspace, textFormat);
                    // The parser returns null rather than an empty list when no record survives,
                    // and this check covers both cases.
                    if (blockInfos != null && blockInfos.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            // Reached when there is no text, no valid record or a caught exception, and the out
            // value is reset to null in each case.
            blockInfos = null;
            return false;
        }

        public static bool SetBlock(Block block, double x = Double.NaN, double y = Double.NaN, bool ignoreNextStatement = false)
        {
            return SetBlocks(new[] {block}, x, y, ignoreNextStatement);
        }

        public static bool SetBlocks(Block[] blocks, double x = Double.NaN, double y = Double.NaN, bool ignoreNextStatement = false)
        {
            // An empty array, or blocks that all have no XML, yields an empty but non-null string,
            // which is still written to the clipboard.
            var textData = CreateTextFormatFromBlocks(blocks, x, y, ignoreNextStatement);
            if (textData != null)
            {
                try
                {
                    // Passing false for copy means the text is not kept on the clipboard after the
                    // process exits. The call is retried up to 3 times, 200 ms apart, if the
                    // clipboard is busy.
                    WinFormsClipboard.SetDataObject(textData, false, 3, 200);
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }

            return false;
        }

        public static bool SetBlockTypeName(Block block)
        {
            if (block != null)
            {
                try
                {
                    // Writes the plain type name without the prefix, so ContainsBlocks reports
                    // false for this content.
                    WinFormsClipboard.SetText(block.TypeName);
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }

            return false;
        }

        #region Helper methods
        
        /// <summary>
        /// Returns the first parsed block and its rect, or null with Rect.Empty when nothing could
        /// be parsed.
        /// </summary>
        public static Block CreateBlockFromTextFormat(Workspace workspace, string textFormat, out Rect rect)
        {
            var blocks = CreateBlocksFromTextFormat(workspace, textFormat);
            if (blocks != null && blocks.Count > 0)
            {
                var first = blocks[0];
                rect = first.Item2;
                return first.Item1;
            }

            rect = Rect.Empty;
            return null;
        }

        public static IList<Tuple<Block, Rect>> CreateBlocksFromTextFormat(Workspace workspace, string textFormat)
        {
            try
            {
                var blocks = new List<Tuple<Block, Rect>>();
                using (var stringReader = new StringReader(textFormat))
                {
                    // ReadLine returns null at the end of the text, which is mapped to empty so
                    // the loop ends. Any other line that is not exactly the prefix also ends the
                    // loop and leaves the rest of the text unread.
                    while ((stringReader.ReadLine() ?? string.Empty).Equals(BuildingBlocksPrefixText))
                    {
                        // A record is read as six fixed lines after the prefix, and a truncated
                        // text leaves the missing ones null.
                        var lineB64 = stringReader.ReadLine();
                        var lineX = stringReader.ReadLine();
                        var lineY = stringReader.ReadLine();
                        var lineW = stringReader.ReadLine();
                        var lineH = stringReader.ReadLine();
                        var lineSplitter = stringReader.ReadLine();

                        double x;
                        // The invariant culture matches the writer, so "12.5" parses the same on
                        // any locale. A missing or unparseable value falls back to 10.
                        if (!Double.TryParse(lineX, NumberStyles.Any, CultureInfo.InvariantCulture, out x))
                        {
                            x = 10;
                        }
                        double y;
                        if (!Double.TryParse(lineY, NumberStyles.Any, CultureInfo.InvariantCulture, out y))
                        {
                            y = 10;
                        }

                        // A record whose last line is not "*" is skipped, and reading continues
                        // with the next line as a possible prefix.
                        if (lineSplitter == "*")
                        {
                            // Invalid Base64 or XML throws here, and the catch below then returns
                            // null for the whole text, dropping records already built.
                            var block = Block.FromXml(Encoding.UTF8.GetString(Convert.FromBase64String(lineB64)), workspace, true);
                            block.MoveTo(x, y);
                            
                            double width;
                            width = Double.TryParse(lineW, NumberStyles.Any, CultureInfo.InvariantCulture, out width) ? width : 0;
                            double height;
                            height = Double.TryParse(lineH, NumberStyles.Any, CultureInfo.InvariantCulture, out height) ? height : 0;

                            // Blocks with a missing, zero or negative width or height are still
                            // created and moved but not added to the result. Example: width 80
                            // with height 0 leaves the block out.
                            if (width > 0)
                            {
                                if (height > 0)
                                {
                                    blocks.Add(new Tuple<Block, Rect>(block, new Rect(x, y, width, height)));
                                }
                            }
                        }
                    }
                }

                if (blocks.Count > 0)
                {
                    return blocks;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return null;
        }

        public static string CreateTextFormatFromBlock(Block block, double x = Double.NaN, double y = Double.NaN, bool ignoreNextStatement = false)
        {
            return CreateTextFormatFromBlocks(new[] {block}, x, y, ignoreNextStatement);
        }

        public static string CreateTextFormatFromBlocks(Block[] blocks, double x = Double.NaN, double y = Double.NaN, bool ignoreNextStatement = false)
        {
            try
            {
                var stringWriter = new StringBuilder();
                foreach (var block in blocks)
                {
                    // NaN in x or y means the position is taken from the block itself or from the
                    // default.
                    double blockX = x;
                    double blockY = y;
                    var xmlData = block.ToXml(true, false, ignoreNextStatement);
                    
                    if (StringExtensions.IsNotNullOrEmpty(xmlData))
                    {
                        // Only blocks with a parent use their bounds relative to the workspace,
                        // and if either coordinate is NaN both are replaced.
                        if (block.Parent != null)
                        {
                            if (Double.IsNaN(blockX) || Double.IsNaN(blockY))
                            {
                                var rectSource = block.GetBoundsRelativeTo(block.Workspace);
                                blockX = rectSource.X;
                                blockY = rectSource.Y;
                            }
                        }

                        // Example: x 5, y NaN and no parent gives the position (10, 10), the same
                        // default the parser uses.
                        if (Double.IsNaN(blockX) || Double.IsNaN(blockY))
                        {
                            blockX = 10;
                            blockY = 10;
                        }

                        // Base64 keeps the multi-line XML on a single line, so the fixed line
                        // layout read by CreateBlocksFromTextFormat holds.
                        var lineBas64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlData));
                        var lineX = blockX.ToString(CultureInfo.InvariantCulture);
                        var lineY = blockY.ToString(CultureInfo.InvariantCulture);
                        // The size comes from the block outline, not from rectSource, and the
                        // parser drops the record unless both values are above zero.
                        var blockBounds = block.GetOutlineGeometryInfo().BlockOutline.Bounds;
                        
                        // The order of these seven lines must match the reads in
                        // CreateBlocksFromTextFormat.
                        stringWriter.AppendLine(BuildingBlocksPrefixText);
                        stringWriter.AppendLine(lineBas64);
                        stringWriter.AppendLine(lineX);
                        stringWriter.AppendLine(lineY);
                        stringWriter.AppendLine(blockBounds.Width.ToString(CultureInfo.InvariantCulture));
                        stringWriter.AppendLine(blockBounds.Height.ToString(CultureInfo.InvariantCulture));
                        stringWriter.AppendLine("*");
                    }
                }

                var textFormat = stringWriter.ToString();
                return textFormat;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            // Only reached after a logged exception, since an empty input gives an empty string
            // instead.
            return null;
        }

        #endregion
        #endregion
    }
}
