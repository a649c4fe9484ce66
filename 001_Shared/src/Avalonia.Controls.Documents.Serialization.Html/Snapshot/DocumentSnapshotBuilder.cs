using System;
using System.Collections.Generic;
using Avalonia.Controls.Documents.Primitives.DocumentNodes;
using Avalonia.Controls.Documents.Serialization.Authoring;
using Avalonia.Controls.Documents.TextModel.Formatting;

namespace Avalonia.Controls.Documents.Serialization.Snapshot;

/// <summary>
/// Builds a <see cref="DocumentSnapshot"/> block by block.
/// Blocks go into the innermost open section, list item or table cell, or else into the document.
/// </summary>
internal sealed class DocumentSnapshotBuilder
{
    private readonly List<BlockNode> _blocks = [];
    private readonly Stack<object> _open = new();
    private ParagraphNode? _paragraph;

    private DocumentSnapshotBuilder()
    {
    }

    /// <summary>
    /// Creates an empty builder.
    /// </summary>
    public static DocumentSnapshotBuilder Create() => new();

    /// <summary>
    /// Returns the document built so far.
    /// </summary>
    public DocumentSnapshot Build() => new([.. _blocks]);

    /// <summary>
    /// Starts a paragraph; it takes the inlines and formatting that follow.
    /// </summary>
    public void AddParagraph()
    {
        _paragraph = new ParagraphNode();
        Blocks.Add(_paragraph);
    }

    /// <summary>
    /// Sets the block formatting of the current paragraph.
    /// </summary>
    public void SetParagraphFormatting(BlockFormatting formatting) => Paragraph.BlockFormatting = formatting;

    /// <summary>
    /// Sets the text formatting of the current paragraph.
    /// </summary>
    public void SetParagraphTextElementFormatting(TextElementFormatting formatting) => Paragraph.TextElementFormatting = formatting;

    /// <summary>
    /// Adds a run of text to the current paragraph.
    /// </summary>
    public void AddText(string text) => Paragraph.Inlines.Add(new RunInlineDraft(text));

    /// <summary>
    /// Adds an inline to the current paragraph.
    /// </summary>
    public void AddInline(InlineDraft inline) => Paragraph.Inlines.Add(inline);

    /// <summary>
    /// Starts a section; the blocks that follow go into it until <see cref="EndSection"/>.
    /// </summary>
    public void StartSection(BlockFormatting formatting) => OpenBlock(new SectionNode(formatting));

    /// <summary>
    /// Ends the current section.
    /// </summary>
    public void EndSection() => Close<SectionNode>();

    /// <summary>
    /// Starts a list; items are added with <see cref="AddListItem"/> until <see cref="EndList"/>.
    /// </summary>
    public void StartList(TextMarkerStyle markerStyle) => OpenBlock(new ListNode(markerStyle));

    /// <summary>
    /// Sets the block formatting of the innermost open list.
    /// </summary>
    public void SetListBlockFormatting(BlockFormatting formatting)
    {
        foreach (var node in _open)
        {
            if (node is ListNode list)
            {
                list.BlockFormatting = formatting;
                return;
            }
        }

        throw new InvalidOperationException("No list is open.");
    }

    /// <summary>
    /// Ends the open item of the current list, if any, and starts the next one.
    /// </summary>
    public void AddListItem()
    {
        Close<ListItemNode>();
        var item = new ListItemNode();
        Top<ListNode>().Items.Add(item);
        _open.Push(item);
    }

    /// <summary>
    /// Ends the current list and its open item.
    /// </summary>
    public void EndList()
    {
        Close<ListItemNode>();
        Close<ListNode>();
    }

    /// <summary>
    /// Starts a table; rows are added with <see cref="StartTableRow"/> until <see cref="EndTable"/>.
    /// </summary>
    public void StartTable() => OpenBlock(new TableNode());

    /// <summary>
    /// Ends the open cell and row, if any, and starts a row of the current table.
    /// </summary>
    public void StartTableRow()
    {
        Close<TableCellNode>();
        Close<TableRowNode>();
        var row = new TableRowNode();
        Top<TableNode>().Rows.Add(row);
        _open.Push(row);
    }

    /// <summary>
    /// Ends the open cell, if any, and starts a cell of the current row.
    /// </summary>
    public void StartTableCell()
    {
        Close<TableCellNode>();
        var cell = new TableCellNode();
        Top<TableRowNode>().Cells.Add(cell);
        _open.Push(cell);
    }

    /// <summary>
    /// Ends the current table cell.
    /// </summary>
    public void EndTableCell() => Close<TableCellNode>();

    /// <summary>
    /// Ends the current table row.
    /// </summary>
    public void EndTableRow() => Close<TableRowNode>();

    /// <summary>
    /// Ends the current table.
    /// </summary>
    public void EndTable() => Close<TableNode>();

    /// <summary>
    /// Gets the current paragraph, starting one if none is open.
    /// </summary>
    private ParagraphNode Paragraph
    {
        get
        {
            if (_paragraph is null)
            {
                AddParagraph();
            }

            return _paragraph!;
        }
    }

    /// <summary>
    /// Gets the list that blocks go into.
    /// </summary>
    private List<BlockNode> Blocks
    {
        get
        {
            foreach (var node in _open)
            {
                switch (node)
                {
                    case SectionNode section: return section.Blocks;
                    case ListItemNode item: return item.Blocks;
                    case TableCellNode cell: return cell.Blocks;
                }
            }

            return _blocks;
        }
    }

    private void OpenBlock(BlockNode node)
    {
        Blocks.Add(node);
        _open.Push(node);
        _paragraph = null;
    }

    private T Top<T>()
    {
        _paragraph = null;
        return _open.TryPeek(out var node) && node is T top
            ? top
            : throw new InvalidOperationException($"A {typeof(T).Name} must be open.");
    }

    /// <summary>
    /// Ends the innermost open element when it is a <typeparamref name="T"/>; otherwise does nothing.
    /// </summary>
    private void Close<T>()
    {
        _paragraph = null;
        if (_open.TryPeek(out var node) && node is T)
        {
            _open.Pop();
        }
    }
}
