using System;
using Avalonia.Media;

namespace Avalonia.Controls.Documents.TextModel.Formatting;

/// <summary>
/// Specifies the lines drawn through or under text.
/// </summary>
[Flags]
internal enum TextDecorationFlags
{
    None = 0,
    Underline = 1,
    Strikethrough = 2
}

/// <summary>
/// Formatting that applies to an inline only. A <see langword="null"/> value is not set.
/// </summary>
internal readonly record struct InlineFormatting
{
    /// <summary>
    /// Gets the text decorations.
    /// </summary>
    public TextDecorationFlags? TextDecorations { get; init; }
}

/// <summary>
/// Font and colour formatting of text. A <see langword="null"/> value is not set.
/// </summary>
internal readonly record struct TextElementFormatting
{
    /// <summary>
    /// Gets the font family, a comma-separated list of names.
    /// </summary>
    public string? FontFamily { get; init; }

    /// <summary>
    /// Gets the font size in device-independent pixels.
    /// </summary>
    public double? FontSize { get; init; }

    /// <summary>
    /// Gets the font weight.
    /// </summary>
    public FontWeight? FontWeight { get; init; }

    /// <summary>
    /// Gets the font style.
    /// </summary>
    public FontStyle? FontStyle { get; init; }

    /// <summary>
    /// Gets the text colour as 0xAARRGGBB.
    /// </summary>
    public uint? ForegroundArgb { get; init; }

    /// <summary>
    /// Gets the background colour as 0xAARRGGBB.
    /// </summary>
    public uint? BackgroundArgb { get; init; }
}

/// <summary>
/// Layout formatting of a block. A <see langword="null"/> value is not set.
/// </summary>
internal readonly record struct BlockFormatting
{
    /// <summary>
    /// Gets the space around the block.
    /// </summary>
    public Thickness? Margin { get; init; }

    /// <summary>
    /// Gets the space between the block's border and its content.
    /// </summary>
    public Thickness? Padding { get; init; }

    /// <summary>
    /// Gets the width of each side of the border.
    /// </summary>
    public Thickness? BorderThickness { get; init; }

    /// <summary>
    /// Gets the border colour as 0xAARRGGBB.
    /// </summary>
    public uint? BorderBrushArgb { get; init; }

    /// <summary>
    /// Gets the alignment of the block's text.
    /// </summary>
    public TextAlignment? TextAlignment { get; init; }
}
