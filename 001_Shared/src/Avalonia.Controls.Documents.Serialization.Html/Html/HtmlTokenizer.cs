using System;
using System.Net;

namespace Avalonia.Controls.Documents.Serialization.Html;

/// <summary>
/// Represents one token read from an HTML string.
/// </summary>
/// <param name="Kind">The kind of the token.</param>
/// <param name="Content">
/// The decoded text of a text token, the text inside a tag's angle brackets without its slashes,
/// or the text of a comment or doctype.
/// </param>
internal readonly record struct HtmlToken(HtmlTokenKind Kind, ReadOnlyMemory<char> Content);

/// <summary>
/// Reads an HTML string token by token.
/// </summary>
/// <param name="html">The HTML to read.</param>
internal sealed class HtmlTokenizer(string html)
{
    private int _position;
    private string? _rawTextEnd;

    /// <summary>
    /// Reads the next token.
    /// </summary>
    /// <param name="token">The token read.</param>
    /// <returns><see langword="false"/> when the end of the HTML is reached.</returns>
    public bool TryRead(out HtmlToken token)
    {
        token = default;
        if (_position >= html.Length)
        {
            return false;
        }

        // The content of script and style is raw text up to its end tag.
        if (_rawTextEnd is not null)
        {
            var end = html.IndexOf(_rawTextEnd, _position, StringComparison.OrdinalIgnoreCase);
            _rawTextEnd = null;
            end = end < 0 ? html.Length : end;
            if (end > _position)
            {
                token = new HtmlToken(HtmlTokenKind.Text, html.AsMemory(_position, end - _position));
                _position = end;
                return true;
            }
        }

        if (html[_position] == '<' && TryReadMarkup(out token))
        {
            return true;
        }

        var next = html.IndexOf('<', _position + 1);
        next = next < 0 ? html.Length : next;
        var text = html.Substring(_position, next - _position);
        _position = next;
        token = new HtmlToken(HtmlTokenKind.Text, (text.Contains('&') ? WebUtility.HtmlDecode(text) : text).AsMemory());
        return true;
    }

    private bool TryReadMarkup(out HtmlToken token)
    {
        token = default;
        var start = _position + 1;
        if (html.AsSpan(start).StartsWith("!--"))
        {
            var end = html.IndexOf("-->", start + 3, StringComparison.Ordinal);
            end = end < 0 ? html.Length : end;
            token = new HtmlToken(HtmlTokenKind.Comment, html.AsMemory(start + 3, end - start - 3));
            _position = Math.Min(end + 3, html.Length);
            return true;
        }

        if (start >= html.Length || !(html[start] is '!' or '/' || char.IsAsciiLetter(html[start])))
        {
            return false;
        }

        var close = FindTagEnd(start);
        if (close < 0)
        {
            return false;
        }

        _position = close + 1;
        var content = html.AsMemory(start, close - start);
        if (html[start] == '!')
        {
            token = new HtmlToken(HtmlTokenKind.Doctype, content[1..]);
            return true;
        }

        if (html[start] == '/')
        {
            token = new HtmlToken(HtmlTokenKind.CloseTag, content[1..].Trim());
            return true;
        }

        var name = content.Span;
        var nameLength = name.IndexOfAny(" \t\r\n\f/");
        name = nameLength < 0 ? name : name[..nameLength];

        content = content.TrimEnd();
        if (content.Span.EndsWith('/'))
        {
            token = new HtmlToken(HtmlTokenKind.SelfClosingTag, content[..^1].TrimEnd());
        }
        else if (name.Equals("br", StringComparison.OrdinalIgnoreCase) ||
                 name.Equals("hr", StringComparison.OrdinalIgnoreCase) ||
                 name.Equals("img", StringComparison.OrdinalIgnoreCase))
        {
            token = new HtmlToken(HtmlTokenKind.SelfClosingTag, content);
        }
        else
        {
            token = new HtmlToken(HtmlTokenKind.OpenTag, content);
            if (name.Equals("script", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("style", StringComparison.OrdinalIgnoreCase))
            {
                _rawTextEnd = "</" + name.ToString();
            }
        }

        return true;
    }

    /// <summary>
    /// Finds the <c>&gt;</c> that ends the tag starting at <paramref name="start"/>,
    /// skipping quoted attribute values.
    /// </summary>
    private int FindTagEnd(int start)
    {
        var quote = '\0';
        var afterEquals = false;
        for (var i = start; i < html.Length; i++)
        {
            var c = html[i];
            if (quote != '\0')
            {
                if (c == quote)
                {
                    quote = '\0';
                }
            }
            else if (afterEquals && c is '"' or '\'')
            {
                quote = c;
            }
            else if (c == '>')
            {
                return i;
            }

            if (!char.IsWhiteSpace(c))
            {
                afterEquals = c == '=';
            }
        }

        return -1;
    }
}
