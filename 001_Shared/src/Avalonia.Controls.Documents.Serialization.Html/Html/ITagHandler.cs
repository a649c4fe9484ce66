using System;

/// <summary>
/// Handles a tag that the converter does not map itself.
/// Handlers are registered in <see cref="Avalonia.Controls.Documents.Serialization.Html.ConverterOptions.TagHandlers"/>.
/// </summary>
internal interface ITagHandler : ITokenSink
{
    /// <summary>
    /// Handles an opening tag. By default it is handled as a tag with attributes.
    /// </summary>
    void OnOpen(ConverterContext context, ReadOnlySpan<char> name, ReadOnlySpan<AttributeRange> attributes)
        => HandleTagWithAttributes(context, name, attributes);
}
