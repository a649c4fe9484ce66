/*
 * Converts a stream of HTML tokens into a document snapshot by driving a DocumentSnapshotBuilder.
 * Each token goes through ProcessToken, which drops it while inside script or style content and
 * otherwise sends tags through the built-in block mappings, then the built-in inline mappings,
 * then user-registered tag handlers. Two stacks hold the shared state. Open block scopes are
 * matched by lowercase tag name, so a close tag can unwind every scope opened after it. Open
 * inline drafts collect nested inlines and are attached to their parent or the builder only when
 * popped. A flag records whether a paragraph is open, so text can open one on demand and block
 * tags can close it first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Avalonia;
using Avalonia.Controls.Documents.Primitives.DocumentNodes;
using Avalonia.Controls.Documents.Serialization.Authoring;
using Avalonia.Controls.Documents.Serialization.Html;
using Avalonia.Controls.Documents.Serialization.Snapshot;
using Avalonia.Controls.Documents.TextModel.Formatting;
using Avalonia.Media;

internal sealed class HtmlDocumentConverter
{
    /// <summary>
    /// Source of tokens; ProcessTokens reads it until TryRead reports no more.
    /// </summary>
    private readonly HtmlTokenizer _reader;
    private readonly ConverterOptions _options;
    /// <summary>
    /// Context object built around this converter and passed to every user tag handler call.
    /// </summary>
    private readonly ConverterContext _emitter;
    /// <summary>
    /// Receives all document structure; owned here with the first constructor, supplied by the
    /// caller with the second.
    /// </summary>
    private DocumentSnapshotBuilder _builder;

    /// <summary>
    /// Inline drafts still open; the top entry receives every emitted inline until it is popped.
    /// </summary>
    private readonly Stack<InlineEntry> _inlineStack = new();
    /// <summary>
    /// Block structures still open, innermost on top, each tagged with the lowercase name used to
    /// match its close tag.
    /// </summary>
    private readonly Stack<BlockScope> _blockStack = new();
    /// <summary>
    /// True while a paragraph is open in the builder and can receive inlines; EnsureParagraph and
    /// EndParagraph toggle it.
    /// </summary>
    private bool _hasPendingContent;
    /// <summary>
    /// Set between pre open and close; text is then emitted verbatim, without whitespace
    /// collapsing.
    /// </summary>
    private bool _inPreformatted;
    private bool _skipping;
    /// <summary>
    /// Nesting count of script and style tags while skipping, so skipping ends at the matching
    /// outer close tag.
    /// </summary>
    private int _skipDepth;
    /// <summary>
    /// Raw content of the most recent tag token, set before the tag is handled so handlers can read
    /// it through CurrentToken; text tokens leave it unchanged.
    /// </summary>
    private ReadOnlyMemory<char> _currentTagMemory;

    public HtmlDocumentConverter(HtmlTokenizer reader, ConverterOptions options = null)
    {
        _reader = reader;
        _options = options ?? ConverterOptions.Default;
        _builder = DocumentSnapshotBuilder.Create();
        _emitter = new ConverterContext(this);
    }

    /// <summary>
    /// Writes into a caller-supplied builder, which allows ProcessTokens to be run without Build so
    /// the caller can add more content or build later.
    /// </summary>
    public HtmlDocumentConverter(HtmlTokenizer reader, DocumentSnapshotBuilder builder, ConverterOptions options = null)
    {
        _reader = reader;
        _options = options ?? ConverterOptions.Default;
        _builder = builder;
        _emitter = new ConverterContext(this);
    }

    internal DocumentSnapshotBuilder Builder => _builder;

    /// <summary>
    /// Exposes the open-paragraph flag rather than any block scope, so a pre or list item with its
    /// paragraph still open reads as true.
    /// </summary>
    internal bool HasOpenBlock => _hasPendingContent;

    internal ReadOnlyMemory<char> CurrentToken => _currentTagMemory;

    public DocumentSnapshot Convert(CancellationToken cancellationToken = default)
    {
        // Build runs only after ProcessTokens has flushed inlines and closed every scope, so no
        // open structure reaches the snapshot.
        ProcessTokens(cancellationToken);
        return _builder.Build();
    }

    public void ProcessTokens(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once per token after it is read; a cancelled run leaves the
        // builder partly filled and unclosed.
        while (_reader.TryRead(out var token))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ProcessToken(token);
        }

        // The order matters: open inlines must be attached before the paragraph is marked ended,
        // and the paragraph must end before its enclosing sections, lists and tables close.
        FlushInlineStack();
        EndParagraph();
        CloseAllOpenScopes();
    }

    private void ProcessToken(HtmlToken token)
    {
        // While skipping, only script and style open and close tags change the depth; all other
        // tokens, including text, are dropped. Example: script, style, close style, close script
        // gives depth 1, 2, 1, 0, and skipping stops at 0.
        if (_skipping)
        {
            if (token.Kind == HtmlTokenKind.CloseTag)
            {
                ExtractTagName(token.Content.Span, out var name);
                if (IsSkippedTag(name))
                {
                    _skipDepth--;
                    // Clamping at zero keeps a stray extra close tag from leaving a negative depth
                    // for the next skipped block.
                    if (_skipDepth <= 0)
                    {
                        _skipping = false;
                        _skipDepth = 0;
                    }
                }
            }
            else if (token.Kind == HtmlTokenKind.OpenTag)
            {
                ExtractTagName(token.Content.Span, out var name);
                if (IsSkippedTag(name))
                    _skipDepth++;
            }
            return;
        }

        switch (token.Kind)
        {
            case HtmlTokenKind.Text:
                HandleText(token.Content);
                break;
            case HtmlTokenKind.OpenTag:
                _currentTagMemory = token.Content;
                HandleOpenTag(token.Content.Span);
                break;
            case HtmlTokenKind.CloseTag:
                _currentTagMemory = token.Content;
                HandleCloseTag(token.Content.Span);
                break;
            case HtmlTokenKind.SelfClosingTag:
            {
                _currentTagMemory = token.Content;
                HandleSelfClosingTag(token.Content.Span);
                break;
            }
            // Comments, doctypes and any other token kinds produce no output.
            case HtmlTokenKind.Comment:
            case HtmlTokenKind.Doctype:
            default:
                break;
        }
    }

    private void HandleText(ReadOnlyMemory<char> content)
    {
        if (content.IsEmpty) return;

        // Inside pre the text is copied as is, so newlines and runs of spaces survive.
        if (_inPreformatted)
        {
            EnsureParagraph();
            EmitRaw(new RunInlineDraft(content.ToString()));
            return;
        }

        // Collapses every run of space, tab, CR, LF and form feed into one space. Example: two
        // spaces, "a", newline, tab, "b", space becomes " a b ".
        var text = content.Span;
        var sb = new System.Text.StringBuilder(text.Length);
        var lastWasSpace = false;
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n' || ch == '\f')
            {
                if (!lastWasSpace)
                {
                    sb.Append(' ');
                    lastWasSpace = true;
                }
            }
            else
            {
                sb.Append(ch);
                lastWasSpace = false;
            }
        }

        var normalized = sb.ToString();
        // A text token that collapses to a single space is whitespace between tags. It is kept as
        // a space only when a paragraph is already open, so it never opens a paragraph by itself.
        if (normalized.Length == 0 || (normalized.Length == 1 && normalized[0] == ' '))
        {
            if (_hasPendingContent && normalized.Length == 1)
                EmitRaw(new RunInlineDraft(" "));
            return;
        }

        EnsureParagraph();
        EmitRaw(new RunInlineDraft(normalized));
    }

    private void HandleOpenTag(ReadOnlySpan<char> content)
    {
        ExtractTagName(content, out var tagName);
        if (tagName.IsEmpty) return;

        // A script or style open tag starts skip mode at depth 1; ProcessToken then drops
        // everything up to its matching close tag.
        if (IsSkippedTag(tagName))
        {
            _skipping = true;
            _skipDepth = 1;
            return;
        }

        if (IsIgnoredTag(tagName)) return;
        // Built-in mappings run before user handlers, so a handler registered for a tag such as p
        // or b is never reached for open tags.
        if (TryMapBlockOpenTag(tagName, content)) return;
        if (TryMapInlineOpenTag(tagName, content)) return;

        TryDispatchUserTag(tagName, content, isOpen: true, isSelfClosing: false);
    }

    private void HandleCloseTag(ReadOnlySpan<char> content)
    {
        ExtractTagName(content, out var tagName);
        if (tagName.IsEmpty) return;

        if (IsIgnoredTag(tagName)) return;
        // A block close tag is taken here only when a matching scope is open; otherwise the name
        // falls through to the inline mapping and then to user handlers.
        if (TryMapBlockCloseTag(tagName)) return;
        if (TryMapInlineCloseTag(tagName)) return;

        TryDispatchUserTag(tagName, content, isOpen: false, isSelfClosing: false);
    }

    private void HandleSelfClosingTag(ReadOnlySpan<char> content)
    {
        ExtractTagName(content, out var tagName);
        if (tagName.IsEmpty) return;

        // A self-closing script or style tag has no content to skip and does not enter skip mode.
        if (IsSkippedTag(tagName)) return;

        // Only br and hr have built-in self-closing handling; any other self-closing tag,
        // including p or div, goes only to user handlers.
        if (tagName.Equals("br".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EnsureParagraph();
            EmitRaw(new LineBreakInlineDraft(isMaterialized: true));
            return;
        }

        if (tagName.Equals("hr".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            // A rule is a paragraph of its own with a bottom border and a single space as content.
            // The flag is set so that EndParagraph closes it like any other paragraph.
            EndParagraph();
            _builder.AddParagraph();
            _builder.SetParagraphFormatting(new BlockFormatting
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrushArgb = 0xFF999999,
            });
            _builder.AddText(" ");
            _hasPendingContent = true;
            EndParagraph();
            return;
        }

        TryDispatchUserTag(tagName, content, isOpen: false, isSelfClosing: true);
    }

    /// <summary>
    /// Opens the builder structure for a known block tag and pushes a scope so the close tag can
    /// find it. Returns false for tags it does not know. Nearly every branch ends the current
    /// paragraph first, so inline content never spans a block boundary.
    /// </summary>
    private bool TryMapBlockOpenTag(ReadOnlySpan<char> tagName, ReadOnlySpan<char> content)
    {
        // p and div push a scope under their own lowercase name, so closing one closes only that
        // element and anything opened inside it.
        if (tagName.Equals("p".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("div".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.AddParagraph();
            _hasPendingContent = true;
            _blockStack.Push(new BlockScope(BlockScopeKind.Paragraph, tagName.ToString().ToLowerInvariant()));
            // Called after AddParagraph, so any text-align from the style attribute is set while
            // the new paragraph is the current one.
            ApplyStyleAttributes(content);
            return true;
        }

        // Matches h1 to h6 in either case. The level is the digit minus one and indexes
        // HeadingScales. Example: h3 gives index 2, so a BaseHeadingSize of 16 yields 16 × 1.17 =
        // 18.72.
        if (tagName.Length == 2 && (tagName[0] == 'h' || tagName[0] == 'H') && tagName[1] >= '1' && tagName[1] <= '6')
        {
            var level = tagName[1] - '1';
            EndParagraph();
            _builder.AddParagraph();
            var headingScale = _options.BaseHeadingSize * HeadingScales[level];
            _builder.SetParagraphTextElementFormatting(new TextElementFormatting
            {
                FontWeight = FontWeight.Bold,
                FontSize = headingScale,
            });
            _hasPendingContent = true;
            _blockStack.Push(new BlockScope(BlockScopeKind.Paragraph, tagName.ToString().ToLowerInvariant()));
            return true;
        }

        // A blockquote opens only a section with a left margin and no paragraph, so its text opens
        // one on demand through EnsureParagraph.
        if (tagName.Equals("blockquote".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.StartSection(new BlockFormatting { Margin = new Thickness(20, 0, 0, 0) });
            _blockStack.Push(new BlockScope(BlockScopeKind.Section, "blockquote"));
            return true;
        }

        // Pre sets a monospace family on its paragraph and turns on verbatim text until its scope
        // is popped.
        if (tagName.Equals("pre".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.AddParagraph();
            _builder.SetParagraphTextElementFormatting(new TextElementFormatting
            {
                FontFamily = "Cascadia Code,Consolas,Menlo,monospace",
            });
            _hasPendingContent = true;
            _inPreformatted = true;
            _blockStack.Push(new BlockScope(BlockScopeKind.Pre, "pre"));
            return true;
        }

        if (tagName.Equals("ul".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.StartList(TextMarkerStyle.Disc);
            ApplyListStyleAttributes(content);
            _blockStack.Push(new BlockScope(BlockScopeKind.List, "ul"));
            return true;
        }

        if (tagName.Equals("ol".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.StartList(TextMarkerStyle.Decimal);
            ApplyListStyleAttributes(content);
            _blockStack.Push(new BlockScope(BlockScopeKind.List, "ol"));
            return true;
        }

        // A list item has no builder end call. Its scope exists so closing li, or the enclosing
        // list, ends the item's paragraph. The flag is set so text goes straight into the item
        // instead of adding another paragraph.
        if (tagName.Equals("li".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.AddListItem();
            _hasPendingContent = true;
            _blockStack.Push(new BlockScope(BlockScopeKind.ListItem, "li"));
            return true;
        }

        if (tagName.Equals("table".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.StartTable();
            _blockStack.Push(new BlockScope(BlockScopeKind.Table, "table"));
            return true;
        }

        // Table sections add no builder structure. The scope lets their close tag unwind rows and
        // cells opened inside them.
        if (tagName.Equals("thead".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("tbody".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("tfoot".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            _blockStack.Push(new BlockScope(BlockScopeKind.TableSection, tagName.ToString().ToLowerInvariant()));
            return true;
        }

        if (tagName.Equals("tr".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.StartTableRow();
            _blockStack.Push(new BlockScope(BlockScopeKind.TableRow, "tr"));
            return true;
        }

        // A cell starts with no open paragraph, so its first content adds one inside the cell.
        if (tagName.Equals("td".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.StartTableCell();
            _hasPendingContent = false;
            _blockStack.Push(new BlockScope(BlockScopeKind.TableCell, "td"));
            return true;
        }

        if (tagName.Equals("th".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            EndParagraph();
            _builder.StartTableCell();
            _hasPendingContent = false;
            _blockStack.Push(new BlockScope(BlockScopeKind.TableCell, "th"));
            // A header cell wraps all its content in a bold draft. The bold draft stays on the
            // inline stack until the cell closes and FlushInlineStack emits it.
            PushInline(new BoldInlineDraft());
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pops scopes from the top, closing each one's builder structure, until it pops the one whose
    /// name matches. Example: for ul, li, "x" and then the ul close tag, the li scope ends its
    /// paragraph and the ul scope then calls EndList.
    /// </summary>
    private bool TryMapBlockCloseTag(ReadOnlySpan<char> tagName)
    {
        var name = tagName.ToString().ToLowerInvariant();
        // Returns false without touching the stack when no scope has this name, so a stray close
        // tag cannot unwind unrelated blocks.
        if (!ScopeContains(name)) return false;

        while (_blockStack.Count > 0)
        {
            var scope = _blockStack.Peek();
            switch (scope.Kind)
            {
                case BlockScopeKind.Paragraph:
                case BlockScopeKind.Pre:
                {
                    EndParagraph();
                    if (scope.Kind == BlockScopeKind.Pre)
                        _inPreformatted = false;
                    break;
                }
                case BlockScopeKind.Section:
                {
                    EndParagraph();
                    _builder.EndSection();
                    break;
                }
                case BlockScopeKind.List:
                {
                    EndParagraph();
                    _builder.EndList();
                    break;
                }
                case BlockScopeKind.ListItem:
                {
                    EndParagraph();
                    break;
                }
                case BlockScopeKind.Table:
                {
                    EndParagraph();
                    _builder.EndTable();
                    break;
                }
                case BlockScopeKind.TableRow:
                {
                    EndParagraph();
                    _builder.EndTableRow();
                    break;
                }
                case BlockScopeKind.TableCell:
                {
                    // Cells flush inlines explicitly, since a header cell's bold draft can be open
                    // while no paragraph is, and EndParagraph would then leave it on the stack.
                    FlushInlineStack();
                    EndParagraph();
                    _builder.EndTableCell();
                    break;
                }
            }

            _blockStack.Pop();
            // Stops at the first scope, from the top, whose name matches; any outer scope with the
            // same name stays open.
            if (scope.TagName == name)
                break;
        }

        return true;
    }

    /// <summary>
    /// Inline open tags make sure a paragraph exists before pushing, so the draft is emitted into a
    /// paragraph when it is popped.
    /// </summary>
    private bool TryMapInlineOpenTag(ReadOnlySpan<char> tagName, ReadOnlySpan<char> content)
    {
        var authoringInline = CreateInlineDraft(tagName);
        if (authoringInline is not null)
        {
            EnsureParagraph();
            PushInline(authoringInline);
            return true;
        }

        if (tagName.Equals("a".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            // href is null when the attribute is absent; the hyperlink draft is created either
            // way.
            var href = ExtractAttributeValue(content, "href");
            EnsureParagraph();
            PushInline(new HyperlinkInlineDraft(href));
            return true;
        }

        if (tagName.Equals("span".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            // A span with a style attribute carries the parsed inline and text formatting; without
            // one it is a plain grouping span.
            var style = ExtractAttributeValue(content, "style");
            if (style is not null)
            {
                var formatting = ParseStyleFormatting(style);
                EnsureParagraph();
                PushInline(new SpanInlineDraft(formatting.InlineFormatting, formatting.TextElementFormatting));
            }
            else
            {
                EnsureParagraph();
                PushInline(new SpanInlineDraft());
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pops the innermost open inline, whatever tag opened it. Example: b, i, "x" and then the b
    /// close tag pops the italic draft, and the bold draft stays open until the next inline close
    /// tag or paragraph end.
    /// </summary>
    private bool TryMapInlineCloseTag(ReadOnlySpan<char> tagName)
    {
        if (CreateInlineDraft(tagName) is not null ||
            tagName.Equals("a".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("span".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            PopInline();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps simple formatting tags to fresh drafts, or null for any other tag. The open and close
    /// paths both call it, so a tag is treated as inline on close exactly when it would be on open.
    /// </summary>
    internal static InlineDraft CreateInlineDraft(ReadOnlySpan<char> tagName)
    {
        if (tagName.Equals("b".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("strong".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new BoldInlineDraft();
        if (tagName.Equals("i".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("em".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new ItalicInlineDraft();
        if (tagName.Equals("u".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("ins".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new UnderlineInlineDraft();
        if (tagName.Equals("s".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("del".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            tagName.Equals("strike".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new SpanInlineDraft(new InlineFormatting { TextDecorations = TextDecorationFlags.Strikethrough });
        if (tagName.Equals("sub".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new SubscriptInlineDraft();
        if (tagName.Equals("sup".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new SuperscriptInlineDraft();
        if (tagName.Equals("code".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new SpanInlineDraft(default, new TextElementFormatting { FontFamily = "Cascadia Code,Consolas,Menlo,monospace" });
        return null;
    }

    /// <summary>
    /// Looks up a handler by lowercase tag name and calls one of three methods. Self-closing tags
    /// get HandleTagWithAttributes, open tags get OnOpen, and close tags get HandleTag without
    /// attributes. Returns false when no handler matches, in which case the tag is silently
    /// dropped.
    /// </summary>
    private bool TryDispatchUserTag(ReadOnlySpan<char> tagName, ReadOnlySpan<char> content, bool isOpen, bool isSelfClosing)
    {
        if (_options.TagHandlers.Count == 0) return false;

        var name = tagName.ToString().ToLowerInvariant();
        if (!_options.TagHandlers.TryGetValue(name, out var handler)) return false;

        // Attribute positions go into a 16-entry stack buffer and are sliced to the count Parse
        // returns. The ranges index into the tag content span passed to the handler.
        Span<AttributeRange> attrBuf = stackalloc AttributeRange[16];
        var attrCount = TagAttributeParser.Parse(content, out var _, attrBuf);
        var attributes = attrBuf.Slice(0, attrCount);

        if (isSelfClosing)
            handler.HandleTagWithAttributes(_emitter, tagName, attributes);
        else if (isOpen)
            handler.OnOpen(_emitter, tagName, attributes);
        else
            handler.HandleTag(_emitter, tagName);

        return true;
    }

    /// <summary>
    /// A pushed draft is not attached to anything yet; it receives nested content through EmitRaw
    /// and is placed only by PopInline.
    /// </summary>
    internal void PushInline(InlineDraft inline)
    {
        _inlineStack.Push(new InlineEntry(inline));
    }

    /// <summary>
    /// Popping with an empty stack is a no-op, so an unmatched inline close tag does nothing.
    /// </summary>
    internal void PopInline()
    {
        if (_inlineStack.Count == 0) return;
        var entry = _inlineStack.Pop();
        // The popped draft goes into the draft below it, or to the builder when it was the
        // outermost, which is how nesting is built bottom-up.
        EmitRaw(entry.Inline);
    }

    /// <summary>
    /// Sends an inline to the innermost open draft, or straight to the builder's current paragraph
    /// when no draft is open.
    /// </summary>
    private void EmitRaw(InlineDraft inline)
    {
        if (_inlineStack.Count > 0)
        {
            _inlineStack.Peek().Inline.Inlines.Add(inline);
            return;
        }
        _builder.AddInline(inline);
    }

    private void FlushInlineStack()
    {
        while (_inlineStack.Count > 0)
            PopInline();
    }

    /// <summary>
    /// Adds a paragraph only when none is open; callers use it before emitting any inline.
    /// </summary>
    internal void EnsureParagraph()
    {
        if (!_hasPendingContent)
        {
            _builder.AddParagraph();
            _hasPendingContent = true;
        }
    }

    /// <summary>
    /// Open inline drafts are closed and emitted here, so inline tags left open across a block
    /// boundary end at that boundary. Example: b, "one", then a p tag attaches the bold draft
    /// holding "one" before the new paragraph starts.
    /// </summary>
    internal void EndParagraph()
    {
        if (!_hasPendingContent) return;
        FlushInlineStack();
        _hasPendingContent = false;
    }

    /// <summary>
    /// AddRun and AddLineBreak let code outside the class add content with the same open-paragraph
    /// and inline nesting rules as parsed text.
    /// </summary>
    internal void AddRun(string text)
    {
        EnsureParagraph();
        EmitRaw(new RunInlineDraft(text));
    }

    internal void AddLineBreak()
    {
        EnsureParagraph();
        EmitRaw(new LineBreakInlineDraft(isMaterialized: true));
    }

    /// <summary>
    /// Runs after EndParagraph has already closed the paragraph, so only scopes with a builder end
    /// call need action here. Paragraph, pre, list item and table section scopes are just popped.
    /// </summary>
    private void CloseAllOpenScopes()
    {
        while (_blockStack.Count > 0)
        {
            var scope = _blockStack.Pop();
            switch (scope.Kind)
            {
                case BlockScopeKind.Section: _builder.EndSection(); break;
                case BlockScopeKind.List: _builder.EndList(); break;
                case BlockScopeKind.Table: _builder.EndTable(); break;
                case BlockScopeKind.TableRow: _builder.EndTableRow(); break;
                case BlockScopeKind.TableCell: _builder.EndTableCell(); break;
            }
        }
    }

    /// <summary>
    /// Matching uses the lowercase name stored in each scope, so close tags are compared after
    /// lowercasing as well.
    /// </summary>
    private bool ScopeContains(string tagName)
    {
        foreach (var s in _blockStack)
            if (s.TagName == tagName) return true;
        return false;
    }

    // ── Token reading helpers ────────────────────────────────

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ExtractTagName(ReadOnlySpan<char> span, out ReadOnlySpan<char> tagName)
    {
        // Leading whitespace is skipped; the name ends at the first whitespace, '>' or '/'.
        // Example: " img src=x" gives "img" and "br/" gives "br".
        int start = 0;
        while (start < span.Length && char.IsWhiteSpace(span[start])) start++;
        int end = start;
        while (end < span.Length && span[end] is not (' ' or '\t' or '\r' or '\n' or '\f' or '>' or '/')) end++;
        tagName = span.Slice(start, end - start);
    }

    /// <summary>
    /// Document-level and head tags are dropped without effect; their content still goes through
    /// the normal text and tag handling.
    /// </summary>
    private static bool IsIgnoredTag(ReadOnlySpan<char> tagName)
    {
        return tagName.Equals("html".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
               tagName.Equals("head".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
               tagName.Equals("body".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
               tagName.Equals("title".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
               tagName.Equals("meta".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
               tagName.Equals("link".AsSpan(), StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsSkippedTag(ReadOnlySpan<char> tagName)
    {
        return tagName.Equals("script".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
               tagName.Equals("style".AsSpan(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the first attribute whose name matches without regard to case, or null when none
    /// does. Only the attributes that fit the 16-entry buffer are searched.
    /// </summary>
    private static string ExtractAttributeValue(ReadOnlySpan<char> openTagContent, string attributeName)
    {
        Span<AttributeRange> buffer = stackalloc AttributeRange[16];
        var count = TagAttributeParser.Parse(openTagContent, out _, buffer);
        for (var i = 0; i < count; i++)
        {
            var attr = buffer[i];
            if (openTagContent.Slice(attr.NameStart, attr.NameLength)
                    .Equals(attributeName.AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                return openTagContent.Slice(attr.ValueStart, attr.ValueLength).ToString();
            }
        }
        return null;
    }

    /// <summary>
    /// Parses a CSS declaration list into inline and text formatting. Each declaration is split at
    /// its first colon, unknown properties and unparsed values are ignored, and a later declaration
    /// overrides an earlier one for the same field. Example: "color:#f00; font-weight:700" gives
    /// foreground 0xFFFF0000 and bold.
    /// </summary>
    private static (InlineFormatting InlineFormatting, TextElementFormatting TextElementFormatting) ParseStyleFormatting(string style)
    {
        var inlineFmt = default(InlineFormatting);
        var textFmt = default(TextElementFormatting);

        foreach (var decl in style.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var colonIdx = decl.IndexOf(':');
            if (colonIdx < 0) continue;

            var key = decl.AsSpan(0, colonIdx).Trim();
            var value = decl.AsSpan(colonIdx + 1).Trim();

            if (key.Equals("font-weight".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                // Only the listed keywords and numbers change the weight; other values such as 600
                // or bolder leave it unset.
                if (value.Equals("bold".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                    value.Equals("700".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                    value.Equals("800".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                    value.Equals("900".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    textFmt = textFmt with { FontWeight = FontWeight.Bold };
                else if (value.Equals("normal".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                         value.Equals("400".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    textFmt = textFmt with { FontWeight = FontWeight.Normal };
            }
            else if (key.Equals("font-style".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                if (value.Equals("italic".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                    value.Equals("oblique".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    textFmt = textFmt with { FontStyle = FontStyle.Italic };
                else if (value.Equals("normal".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    textFmt = textFmt with { FontStyle = FontStyle.Normal };
            }
            else if (key.Equals("font-size".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                if (TryParseHtmlSize(value, out var size))
                    textFmt = textFmt with { FontSize = size };
            }
            else if (key.Equals("font-family".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                // Surrounding single or double quotes are stripped, but a list of families is kept
                // as one string.
                textFmt = textFmt with { FontFamily = value.ToString().Trim('"', '\'') };
            }
            else if (key.Equals("color".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                if (TryParseCssColor(value, out var argb))
                    textFmt = textFmt with { ForegroundArgb = argb };
            }
            else if (key.Equals("background-color".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                     key.Equals("background".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                // The background shorthand is accepted only when its whole value parses as a
                // color.
                if (TryParseCssColor(value, out var argb))
                    textFmt = textFmt with { BackgroundArgb = argb };
            }
            else if (key.Equals("text-decoration".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                // Decorations combine, so "underline line-through" sets both flags, and
                // text-decoration in a later declaration adds to flags set earlier.
                if (value.Contains("underline".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    inlineFmt = inlineFmt with { TextDecorations = inlineFmt.TextDecorations.GetValueOrDefault() | TextDecorationFlags.Underline };
                if (value.Contains("line-through".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    inlineFmt = inlineFmt with { TextDecorations = inlineFmt.TextDecorations.GetValueOrDefault() | TextDecorationFlags.Strikethrough };
            }
        }

        return (inlineFmt, textFmt);
    }

    /// <summary>
    /// Block tags read only text-align from their style. Formatting is applied only when a
    /// recognized alignment was found, so an unknown value leaves the paragraph untouched.
    /// </summary>
    private void ApplyStyleAttributes(ReadOnlySpan<char> openTagContent)
    {
        var style = ExtractAttributeValue(openTagContent, "style");
        if (style is null) return;

        var blockFmt = default(BlockFormatting);
        var hasBlockFmt = false;
        foreach (var decl in style.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var colonIdx = decl.IndexOf(':');
            if (colonIdx < 0) continue;
            var key = decl.AsSpan(0, colonIdx).Trim();
            var value = decl.AsSpan(colonIdx + 1).Trim();

            if (key.Equals("text-align".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                if (value.Equals("center".AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    blockFmt = blockFmt with { TextAlignment = TextAlignment.Center };
                    hasBlockFmt = true;
                }
                else if (value.Equals("right".AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    blockFmt = blockFmt with { TextAlignment = TextAlignment.Right };
                    hasBlockFmt = true;
                }
                else if (value.Equals("justify".AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    blockFmt = blockFmt with { TextAlignment = TextAlignment.Justify };
                    hasBlockFmt = true;
                }
                else if (value.Equals("left".AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    blockFmt = blockFmt with { TextAlignment = TextAlignment.Left };
                    hasBlockFmt = true;
                }
            }
        }
        if (hasBlockFmt)
            _builder.SetParagraphFormatting(blockFmt);
    }

    /// <summary>
    /// Reads left padding and left margin for a list. One BlockFormatting carrying whichever of the
    /// two parsed is applied to the list just started; when neither parses, nothing is set.
    /// </summary>
    private void ApplyListStyleAttributes(ReadOnlySpan<char> openTagContent)
    {
        var style = ExtractAttributeValue(openTagContent, "style");
        if (style is null) return;

        double? paddingLeft = null;
        double? marginLeft = null;
        foreach (var decl in style.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var colonIdx = decl.IndexOf(':');
            if (colonIdx < 0) continue;
            var key = decl.AsSpan(0, colonIdx).Trim();
            var value = decl.AsSpan(colonIdx + 1).Trim();

            if (key.Equals("padding-left".AsSpan(), StringComparison.OrdinalIgnoreCase) &&
                TryParseHtmlSize(value, out var padVal))
                paddingLeft = padVal;
            else if (key.Equals("margin-left".AsSpan(), StringComparison.OrdinalIgnoreCase) &&
                     TryParseHtmlSize(value, out var marVal))
                marginLeft = marVal;
        }

        if (paddingLeft is null && marginLeft is null) return;

        var blockFmt = default(BlockFormatting);
        if (paddingLeft is { } p)
            blockFmt = blockFmt with { Padding = new Thickness(p, 0, 0, 0) };
        if (marginLeft is { } m)
            blockFmt = blockFmt with { Margin = new Thickness(m, 0, 0, 0) };
        _builder.SetListBlockFormatting(blockFmt);
    }

    private static bool TryParseHtmlSize(ReadOnlySpan<char> text, out double result)
    {
        return TryParseLength(text, out result);
    }

    /// <summary>
    /// Accepts px, pt and em suffixes or a bare number, parsed with invariant culture. Examples:
    /// "12px" is 12, "12pt" is 12 × 96 / 72 = 16, "2em" is 2 × 14 = 28. Any other unit fails, and a
    /// bad pt or em number falls through to the bare parse, which also fails.
    /// </summary>
    private static bool TryParseLength(ReadOnlySpan<char> text, out double result)
    {
        result = 0;
        if (text.EndsWith("px".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            return double.TryParse(text.Slice(0, text.Length - 2).Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out result);
        }
        if (text.EndsWith("pt".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            if (double.TryParse(text.Slice(0, text.Length - 2).Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var pt))
            {
                result = pt * 96.0 / 72.0;
                return true;
            }
        }
        if (text.EndsWith("em".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            if (double.TryParse(text.Slice(0, text.Length - 2).Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var em))
            {
                result = em * 14.0;
                return true;
            }
        }
        return double.TryParse(text.Trim(), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// Returns an opaque ARGB value for #rgb, #rrggbb or rgb(r, g, b) with each channel in 0–255.
    /// Any other form returns false and leaves the property unset.
    /// </summary>
    private static bool TryParseCssColor(ReadOnlySpan<char> text, out uint result)
    {
        result = 0;
        if (text.Length > 0 && text[0] == '#')
        {
            var hex = text.Slice(1);
            if (hex.Length == 3)
            {
                var h0 = HexDigit(hex[0]);
                var h1 = HexDigit(hex[1]);
                var h2 = HexDigit(hex[2]);
                if (h0 > 15 || h1 > 15 || h2 > 15) return false;
                // Each short-form digit is duplicated into a full byte. Example: #1a3 gives 0x11,
                // 0xAA and 0x33, so the result is 0xFF11AA33.
                result = 0xFF000000u | (uint)(((h0 << 4 | h0) << 16) | ((h1 << 4 | h1) << 8) | ((h2 << 4 | h2)));
                return true;
            }
            if (hex.Length == 6)
            {
                uint val = 0;
                for (var i = 0; i < 6; i++)
                {
                    var d = HexDigit(hex[i]);
                    if (d > 15) return false;
                    val = val << 4 | d;
                }
                result = 0xFF000000u | val;
                return true;
            }
            return false;
        }
        if (text.StartsWith("rgb(".AsSpan(), StringComparison.OrdinalIgnoreCase) &&
            text.EndsWith(")".AsSpan()))
        {
            var inner = text.Slice(4, text.Length - 5);
            Span<Range> parts = stackalloc Range[4];
            // The range buffer holds four parts, so a fourth component makes the count 4 and the
            // color is rejected, like a count under 3.
            var count = inner.Split(parts, ',');
            if (count == 3)
            {
                byte r, g, b;
                if (byte.TryParse(inner[parts[0]].Trim(), out r) &&
                    byte.TryParse(inner[parts[1]].Trim(), out g) &&
                    byte.TryParse(inner[parts[2]].Trim(), out b))
                {
                    result = 0xFF000000u | ((uint)r << 16) | ((uint)g << 8) | b;
                    return true;
                }
            }
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint HexDigit(char c)
    {
        if (c >= '0' && c <= '9') return (uint)(c - '0');
        if (c >= 'a' && c <= 'f') return (uint)(c - 'a' + 10);
        if (c >= 'A' && c <= 'F') return (uint)(c - 'A' + 10);
        // Out-of-range sentinel: any non-hex character returns a value above 15, which callers
        // reject.
        return uint.MaxValue;
    }

    /// <summary>
    /// Multipliers of BaseHeadingSize for h1 through h6, indexed by heading digit minus one.
    /// </summary>
    private static readonly double[] HeadingScales = [2.0, 1.5, 1.17, 1.0, 0.83, 0.67];

    private readonly record struct InlineEntry(InlineDraft Inline);

    private enum BlockScopeKind : byte
    {
        Paragraph, Section, Pre, List, ListItem,
        Table, TableSection, TableRow, TableCell,
    }

    /// <summary>
    /// TagName is stored in lowercase so close tags, also lowercased, can be compared to it with
    /// plain string equality.
    /// </summary>
    private readonly record struct BlockScope(BlockScopeKind Kind, string TagName);
}
