namespace Avalonia.Controls.Documents.Serialization.Html;

/// <summary>
/// Specifies the kind of an HTML token.
/// </summary>
internal enum HtmlTokenKind : byte
{
    /// <summary>
    /// The enum is backed by a byte, so reordering these members changes the stored value of each
    /// kind.
    /// </summary>
    Text,
    OpenTag,
    CloseTag,
    SelfClosingTag,
    Comment,
    Doctype
}
