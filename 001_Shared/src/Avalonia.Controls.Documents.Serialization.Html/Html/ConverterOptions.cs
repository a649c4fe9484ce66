using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Avalonia.Controls.Documents.Serialization.Html;

/// <summary>
/// Options for converting HTML into a document.
/// </summary>
internal sealed class ConverterOptions
{
    /// <summary>
    /// Gets the options used when none are given.
    /// </summary>
    public static ConverterOptions Default { get; } = new();

    /// <summary>
    /// Gets the font size that heading sizes are scaled from; an h1 is twice this size.
    /// </summary>
    public double BaseHeadingSize { get; init; } = 14;

    /// <summary>
    /// Gets the handlers of tags the converter does not map itself, keyed by lower-case tag name.
    /// </summary>
    public IReadOnlyDictionary<string, ITagHandler> TagHandlers { get; init; } = ReadOnlyDictionary<string, ITagHandler>.Empty;
}
