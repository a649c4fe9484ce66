using System;

namespace Avalonia.Controls.Documents.Serialization.Html;

/// <summary>
/// Finds the name and the attributes in a tag's content.
/// </summary>
internal static class TagAttributeParser
{
    /// <summary>
    /// Parses the content of a tag, such as <c>a href="x" hidden</c>.
    /// Quoted, unquoted and bare attributes are recognised.
    /// </summary>
    /// <param name="content">The text inside the tag's angle brackets.</param>
    /// <param name="tagName">The tag name.</param>
    /// <param name="attributes">Receives the attributes; those that do not fit are left out.</param>
    /// <returns>The number of attributes written to <paramref name="attributes"/>.</returns>
    public static int Parse(ReadOnlySpan<char> content, out ReadOnlySpan<char> tagName, Span<AttributeRange> attributes)
    {
        var i = SkipSpace(content, 0);
        var start = i;
        while (i < content.Length && !char.IsWhiteSpace(content[i]) && content[i] != '/')
        {
            i++;
        }

        tagName = content[start..i];

        var count = 0;
        while (count < attributes.Length)
        {
            while (i < content.Length && (char.IsWhiteSpace(content[i]) || content[i] == '/'))
            {
                i++;
            }

            if (i >= content.Length)
            {
                break;
            }

            var nameStart = i;
            while (i < content.Length && !char.IsWhiteSpace(content[i]) && content[i] is not ('=' or '/'))
            {
                i++;
            }

            var nameEnd = i;
            var valueStart = nameEnd;
            var valueLength = 0;
            i = SkipSpace(content, i);
            if (i < content.Length && content[i] == '=')
            {
                i = SkipSpace(content, i + 1);
                if (i < content.Length && content[i] is '"' or '\'')
                {
                    valueStart = i + 1;
                    var close = content[valueStart..].IndexOf(content[i]);
                    valueLength = close < 0 ? content.Length - valueStart : close;
                    i = valueStart + valueLength + 1;
                }
                else
                {
                    valueStart = i;
                    while (i < content.Length && !char.IsWhiteSpace(content[i]))
                    {
                        i++;
                    }

                    valueLength = i - valueStart;
                }
            }

            attributes[count++] = new AttributeRange(nameStart, nameEnd - nameStart, valueStart, valueLength);
        }

        return count;
    }

    private static int SkipSpace(ReadOnlySpan<char> content, int i)
    {
        while (i < content.Length && char.IsWhiteSpace(content[i]))
        {
            i++;
        }

        return i;
    }
}
