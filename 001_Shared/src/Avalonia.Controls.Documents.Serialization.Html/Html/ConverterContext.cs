using System;
using Avalonia.Controls.Documents.Serialization.Authoring;
using Avalonia.Controls.Documents.Serialization.Snapshot;

/// <summary>
/// What a tag handler adds content through while HTML is converted.
/// </summary>
/// <param name="converter">The converter being run.</param>
internal sealed class ConverterContext(HtmlDocumentConverter converter)
{
    /// <summary>
    /// Gets the builder of the document.
    /// </summary>
    public DocumentSnapshotBuilder Builder => converter.Builder;

    /// <summary>
    /// Gets whether a paragraph is open for content.
    /// </summary>
    public bool HasOpenBlock => converter.HasOpenBlock;

    /// <summary>
    /// Gets the content of the tag being handled; attribute ranges are relative to it.
    /// </summary>
    public ReadOnlyMemory<char> CurrentToken => converter.CurrentToken;

    /// <summary>
    /// Adds a run of text, opening a paragraph if needed.
    /// </summary>
    public void AddRun(string text) => converter.AddRun(text);

    /// <summary>
    /// Adds a line break, opening a paragraph if needed.
    /// </summary>
    public void AddLineBreak() => converter.AddLineBreak();

    /// <summary>
    /// Opens an inline; the content that follows goes into it until <see cref="PopInline"/>.
    /// </summary>
    public void PushInline(InlineDraft inline) => converter.PushInline(inline);

    /// <summary>
    /// Closes the innermost open inline.
    /// </summary>
    public void PopInline() => converter.PopInline();

    /// <summary>
    /// Opens a paragraph unless one is open.
    /// </summary>
    public void EnsureParagraph() => converter.EnsureParagraph();

    /// <summary>
    /// Closes the open paragraph and its open inlines.
    /// </summary>
    public void EndParagraph() => converter.EndParagraph();
}
