using System.Collections.Generic;
using Avalonia.Controls.Documents.TextModel.Formatting;

namespace Avalonia.Controls.Documents.Serialization.Authoring;

/// <summary>
/// An inline of a document being written, holding its child inlines.
/// </summary>
internal abstract class InlineDraft
{
    /// <summary>
    /// Gets the child inlines.
    /// </summary>
    public List<InlineDraft> Inlines { get; } = [];
}

/// <summary>
/// A run of text.
/// </summary>
internal sealed class RunInlineDraft(string text) : InlineDraft
{
    /// <summary>
    /// Gets the text.
    /// </summary>
    public string Text { get; } = text;
}

/// <summary>
/// A line break.
/// </summary>
internal sealed class LineBreakInlineDraft(bool isMaterialized) : InlineDraft
{
    /// <summary>
    /// Gets whether the break stands for an explicit break in the source, such as &lt;br&gt;.
    /// </summary>
    public bool IsMaterialized { get; } = isMaterialized;
}

/// <summary>
/// Bold content.
/// </summary>
internal sealed class BoldInlineDraft : InlineDraft;

/// <summary>
/// Italic content.
/// </summary>
internal sealed class ItalicInlineDraft : InlineDraft;

/// <summary>
/// Underlined content.
/// </summary>
internal sealed class UnderlineInlineDraft : InlineDraft;

/// <summary>
/// Subscript content.
/// </summary>
internal sealed class SubscriptInlineDraft : InlineDraft;

/// <summary>
/// Superscript content.
/// </summary>
internal sealed class SuperscriptInlineDraft : InlineDraft;

/// <summary>
/// Content with its own formatting.
/// </summary>
internal sealed class SpanInlineDraft(InlineFormatting inlineFormatting = default, TextElementFormatting textElementFormatting = default) : InlineDraft
{
    /// <summary>
    /// Gets the inline formatting, such as text decorations.
    /// </summary>
    public InlineFormatting InlineFormatting { get; } = inlineFormatting;

    /// <summary>
    /// Gets the font and colour formatting.
    /// </summary>
    public TextElementFormatting TextElementFormatting { get; } = textElementFormatting;
}

/// <summary>
/// Content that links to an address.
/// </summary>
internal sealed class HyperlinkInlineDraft(string? navigateUri) : InlineDraft
{
    /// <summary>
    /// Gets the linked address, or <see langword="null"/> when the link has none.
    /// </summary>
    public string? NavigateUri { get; } = navigateUri;
}
