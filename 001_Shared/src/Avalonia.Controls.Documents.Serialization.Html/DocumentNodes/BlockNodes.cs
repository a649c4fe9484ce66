using System.Collections.Generic;
using Avalonia.Controls.Documents.Serialization.Authoring;
using Avalonia.Controls.Documents.TextModel.Formatting;

namespace Avalonia.Controls.Documents.Primitives.DocumentNodes;

/// <summary>
/// Specifies the marker drawn before each list item.
/// </summary>
internal enum TextMarkerStyle
{
    Disc,
    Decimal
}

/// <summary>
/// A block of a document: a paragraph, a section, a list or a table.
/// </summary>
internal abstract class BlockNode;

/// <summary>
/// A paragraph and its inlines.
/// </summary>
internal sealed class ParagraphNode : BlockNode
{
    /// <summary>
    /// Gets the block formatting, such as alignment and borders.
    /// </summary>
    public BlockFormatting BlockFormatting { get; internal set; }

    /// <summary>
    /// Gets the font and colour formatting of the paragraph's text.
    /// </summary>
    public TextElementFormatting TextElementFormatting { get; internal set; }

    /// <summary>
    /// Gets the inlines.
    /// </summary>
    public List<InlineDraft> Inlines { get; } = [];
}

/// <summary>
/// A group of blocks with common formatting.
/// </summary>
internal sealed class SectionNode(BlockFormatting blockFormatting) : BlockNode
{
    /// <summary>
    /// Gets the block formatting.
    /// </summary>
    public BlockFormatting BlockFormatting { get; } = blockFormatting;

    /// <summary>
    /// Gets the blocks.
    /// </summary>
    public List<BlockNode> Blocks { get; } = [];
}

/// <summary>
/// A list and its items.
/// </summary>
internal sealed class ListNode(TextMarkerStyle markerStyle) : BlockNode
{
    /// <summary>
    /// Gets the marker drawn before each item.
    /// </summary>
    public TextMarkerStyle MarkerStyle { get; } = markerStyle;

    /// <summary>
    /// Gets the block formatting, such as the indent.
    /// </summary>
    public BlockFormatting BlockFormatting { get; internal set; }

    /// <summary>
    /// Gets the items.
    /// </summary>
    public List<ListItemNode> Items { get; } = [];
}

/// <summary>
/// An item of a list.
/// </summary>
internal sealed class ListItemNode
{
    /// <summary>
    /// Gets the blocks.
    /// </summary>
    public List<BlockNode> Blocks { get; } = [];
}

/// <summary>
/// A table and its rows.
/// </summary>
internal sealed class TableNode : BlockNode
{
    /// <summary>
    /// Gets the rows.
    /// </summary>
    public List<TableRowNode> Rows { get; } = [];
}

/// <summary>
/// A row of a table.
/// </summary>
internal sealed class TableRowNode
{
    /// <summary>
    /// Gets the cells.
    /// </summary>
    public List<TableCellNode> Cells { get; } = [];
}

/// <summary>
/// A cell of a table row.
/// </summary>
internal sealed class TableCellNode
{
    /// <summary>
    /// Gets the blocks.
    /// </summary>
    public List<BlockNode> Blocks { get; } = [];
}
