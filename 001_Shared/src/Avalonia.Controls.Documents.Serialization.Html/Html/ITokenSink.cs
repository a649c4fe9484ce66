/*
 * Receives tag names, with or without attribute ranges, plus converter context.
 */
using System;

internal interface ITokenSink
{
    void HandleTag(ConverterContext context, ReadOnlySpan<char> name);

    void HandleTagWithAttributes(ConverterContext context, ReadOnlySpan<char> name, ReadOnlySpan<AttributeRange> attributes);
}
