/*
 * Tests for `HtmlDocumentConverter`, which reads tokens from an `HtmlTokenizer` and builds a tree
 * of block nodes holding inline drafts. Each test passes one HTML string through `Convert` and
 * checks node types, formatting values and the text that `Text` flattens out of the inlines.
 * Between them they cover headings, entities, inline tags, CSS styles, lists, tables, preformatted
 * text, and skipped script and style content. The last test registers an `ITagHandler` for a
 * custom tag and records the calls it gets, in order.
 */
using Avalonia;
using Avalonia.Controls.Documents.Primitives.DocumentNodes;
using Avalonia.Controls.Documents.Serialization.Authoring;
using Avalonia.Controls.Documents.Serialization.Html;
using Avalonia.Controls.Documents.Serialization.Snapshot;
using Avalonia.Controls.Documents.TextModel.Formatting;
using Avalonia.Media;

public class HtmlDocumentConverterTests
{
    /// <summary>
    /// Builds a new tokenizer and converter on every call, so tests share no parse state; when
    /// options are null, `ConverterOptions.Default` is used.
    /// </summary>
    private static IReadOnlyList<BlockNode> Convert(string html, ConverterOptions? options = null)
        => new HtmlDocumentConverter(new HtmlTokenizer(html), options ?? ConverterOptions.Default).Convert().Blocks;

    /// <summary>
    /// Any inline that is neither a run nor a line break is treated as a container and searched
    /// recursively. For example, a bold holding run "b" and an italic with "bi" gives "bbi".
    /// </summary>
    private static string Text(IEnumerable<InlineDraft> inlines) => string.Concat(inlines.Select(inline => inline switch
    {
        RunInlineDraft run => run.Text,
        LineBreakInlineDraft => "\n",
        _ => Text(inline.Inlines),
    }));

    /// <summary>
    /// Asserts that the block is a paragraph, so using it on a list, section or table fails the
    /// test.
    /// </summary>
    private static string Text(BlockNode block) => Text(Assert.IsType<ParagraphNode>(block).Inlines);

    [Fact]
    public void Headings_aligned_paragraph_entities_breaks_rule_and_blockquote_become_blocks()
    {
        // The doctype, html and body wrappers and the comment give no blocks. The six blocks are
        // h1, h3, the styled p, hr, blockquote and the last p.
        var blocks = Convert("<!DOCTYPE html><html><body><!-- note --><h1>Title</h1><h3>Sub</h3>" +
            "<p style=\"color: red; text-align: center\">A &amp; B &lt;c&gt; &quot;d&quot;&nbsp;&#233;<br>next</p>" +
            "<hr/><blockquote><p>quoted</p></blockquote><p>end</p></body></html>");

        Assert.Equal(6, blocks.Count);
        var h1 = Assert.IsType<ParagraphNode>(blocks[0]);
        Assert.Equal("Title", Text(h1));
        Assert.Equal(FontWeight.Bold, h1.TextElementFormatting.FontWeight);
        Assert.Equal(28, h1.TextElementFormatting.FontSize);
        var h3 = Assert.IsType<ParagraphNode>(blocks[1]);
        // Compared to three decimal places because the heading size is fractional.
        Assert.Equal(16.38, h3.TextElementFormatting.FontSize!.Value, 3);

        var centered = Assert.IsType<ParagraphNode>(blocks[2]);
        Assert.Equal(TextAlignment.Center, centered.BlockFormatting.TextAlignment);
        // `&amp;`, `&lt;`, `&gt;` and `&quot;` decode to their characters, `&nbsp;` to U+00A0 and
        // `&#233;` to U+00E9; `<br>` flattens to "\n".
        Assert.Equal("A & B <c> \"d\"\u00A0\u00E9\nnext", Text(centered));
        // The break being inline 1 shows that the text before it, entities included, stays one
        // run.
        Assert.IsType<LineBreakInlineDraft>(centered.Inlines[1]);

        var rule = Assert.IsType<ParagraphNode>(blocks[3]);
        // A rule becomes an empty paragraph whose only border is a bottom edge of 1.
        Assert.Equal(new Thickness(0, 0, 0, 1), rule.BlockFormatting.BorderThickness);

        var quote = Assert.IsType<SectionNode>(blocks[4]);
        // A blockquote becomes a section indented 20 on the left that holds its child paragraph.
        Assert.Equal(new Thickness(20, 0, 0, 0), quote.BlockFormatting.Margin);
        Assert.Equal("quoted", Text(Assert.Single(quote.Blocks)));
        Assert.Equal("end", Text(blocks[5]));
    }

    [Fact]
    public void Span_style_sets_colours_weight_size_and_decorations()
    {
        var blocks = Convert("<p>a <span style=\"color: #f00; background-color: rgb(0, 128, 255); font-weight: bold; " +
            "font-size: 12pt; text-decoration: underline line-through\">styled</span></p>");

        var paragraph = Assert.IsType<ParagraphNode>(Assert.Single(blocks));
        var span = Assert.IsType<SpanInlineDraft>(paragraph.Inlines[1]);
        Assert.Equal("styled", Text(span.Inlines));
        // Short hex #f00 expands to ff0000 and gets full alpha, giving 0xFFFF0000. rgb(0, 128,
        // 255) packs as FF, 00, 80, FF.
        Assert.Equal(0xFFFF0000u, span.TextElementFormatting.ForegroundArgb);
        Assert.Equal(0xFF0080FFu, span.TextElementFormatting.BackgroundArgb);
        Assert.Equal(FontWeight.Bold, span.TextElementFormatting.FontWeight);
        // 12pt becomes 16 because 12 × 96 / 72 = 16 px.
        Assert.Equal(16, span.TextElementFormatting.FontSize);
        // Two keywords in one text-decoration value combine as flags.
        Assert.Equal(TextDecorationFlags.Underline | TextDecorationFlags.Strikethrough, span.InlineFormatting.TextDecorations);
    }

    [Fact]
    public void Inline_tags_become_nested_inlines()
    {
        var blocks = Convert("<p><b>b<i>bi</i></b><i>i</i><u>u</u><s>s</s>H<sub>2</sub>O x<sup>3</sup> " +
            "<code>c</code> <a href=\"https://example.test/?a=1\">link</a></p>");

        var inlines = Assert.IsType<ParagraphNode>(Assert.Single(blocks)).Inlines;
        // Inline order: 0 bold, 1 italic, 2 underline, 3 s span, 4 "H", 5 sub, 6 "O x", 7 sup, 8 "
        // ", 9 code span, 10 " ", 11 link.
        Assert.Equal("bbiiusH2O x3 c link", Text(inlines));
        var bold = Assert.IsType<BoldInlineDraft>(inlines[0]);
        Assert.Equal("bi", Text(Assert.IsType<ItalicInlineDraft>(bold.Inlines[1]).Inlines));
        Assert.IsType<ItalicInlineDraft>(inlines[1]);
        Assert.IsType<UnderlineInlineDraft>(inlines[2]);
        // `<s>` has no inline type of its own; it is a span carrying the strikethrough flag.
        Assert.Equal(TextDecorationFlags.Strikethrough, Assert.IsType<SpanInlineDraft>(inlines[3]).InlineFormatting.TextDecorations);
        Assert.Equal("2", Text(Assert.IsType<SubscriptInlineDraft>(inlines[5]).Inlines));
        Assert.Equal("3", Text(Assert.IsType<SuperscriptInlineDraft>(inlines[7]).Inlines));
        // `code` is a span whose font family names monospace among possibly other families.
        Assert.Contains("monospace", Assert.IsType<SpanInlineDraft>(inlines[9]).TextElementFormatting.FontFamily);
        var link = Assert.IsType<HyperlinkInlineDraft>(inlines[11]);
        // The href is kept exactly as written, query included.
        Assert.Equal("https://example.test/?a=1", link.NavigateUri);
        Assert.Equal("link", Text(link.Inlines));
    }

    [Fact]
    public void Ordered_unordered_and_nested_lists_keep_markers_indent_and_items()
    {
        // Formatted HTML may break the line between a tag's name and its attributes.
        var blocks = Convert("<ul\n    style=\"padding-left: 30px\"><li>one</li><li>two<ol><li>inner</li></ol></li></ul>" +
            "<ol><li>first</li></ol>");

        Assert.Equal(2, blocks.Count);
        var bullets = Assert.IsType<ListNode>(blocks[0]);
        Assert.Equal(TextMarkerStyle.Disc, bullets.MarkerStyle);
        // padding-left in px maps to the left edge of `Padding`; the newline between tag name and
        // attribute does not stop the style from being read.
        Assert.Equal(new Thickness(30, 0, 0, 0), bullets.BlockFormatting.Padding);
        Assert.Equal(2, bullets.Items.Count);
        Assert.Equal("one", Text(Assert.Single(bullets.Items[0].Blocks)));
        // An item with text followed by a nested list holds two blocks: a paragraph, then the
        // inner list.
        Assert.Equal("two", Text(bullets.Items[1].Blocks[0]));
        var inner = Assert.IsType<ListNode>(bullets.Items[1].Blocks[1]);
        Assert.Equal(TextMarkerStyle.Decimal, inner.MarkerStyle);
        Assert.Equal("inner", Text(Assert.Single(Assert.Single(inner.Items).Blocks)));

        var numbers = Assert.IsType<ListNode>(blocks[1]);
        Assert.Equal(TextMarkerStyle.Decimal, numbers.MarkerStyle);
        Assert.Equal("first", Text(Assert.Single(Assert.Single(numbers.Items).Blocks)));
    }

    [Fact]
    public void Table_keeps_rows_and_cells_with_header_cells_bold()
    {
        // Whitespace-only text between table tags gives no extra cells or blocks. Rows from thead
        // and tbody end up in one flat list of two.
        var blocks = Convert("<table>\n<thead><tr><th>Name</th><th>HP</th></tr></thead>\n" +
            "<tbody><tr><td>Orc</td><td>15</td></tr></tbody>\n</table><p>after</p>");

        Assert.Equal(2, blocks.Count);
        var table = Assert.IsType<TableNode>(blocks[0]);
        Assert.Equal(2, table.Rows.Count);
        Assert.All(table.Rows, row => Assert.Equal(2, row.Cells.Count));
        var header = Assert.IsType<ParagraphNode>(Assert.Single(table.Rows[0].Cells[1].Blocks));
        // A th cell wraps its content in a single bold inline.
        Assert.Equal("HP", Text(Assert.IsType<BoldInlineDraft>(Assert.Single(header.Inlines)).Inlines));
        var cell = Assert.IsType<ParagraphNode>(Assert.Single(table.Rows[1].Cells[0].Blocks));
        // A td cell holds one plain run.
        Assert.Equal("Orc", Assert.IsType<RunInlineDraft>(Assert.Single(cell.Inlines)).Text);
        Assert.Equal("after", Text(blocks[1]));
    }

    [Fact]
    public void Pre_keeps_whitespace_other_text_collapses_and_script_and_style_are_skipped()
    {
        // The script holds `<b` and `</div>` inside a string, and the style holds `>`; neither
        // produces blocks, so only pre and p remain.
        var blocks = Convert("<script>if (a<b) { s = '</div>'; }</script><style>p > b { color: red }</style>" +
            "<pre>  a  b\n   c</pre><p>x \n\t y</p>");

        Assert.Equal(2, blocks.Count);
        var pre = Assert.IsType<ParagraphNode>(blocks[0]);
        // Pre keeps leading spaces, doubled spaces and the newline.
        Assert.Equal("  a  b\n   c", Text(pre));
        Assert.Contains("monospace", pre.TextElementFormatting.FontFamily);
        // Outside pre, the run of space, newline, tab and space collapses to one space.
        Assert.Equal("x y", Text(blocks[1]));
    }

    [Fact]
    public void Unknown_tag_reaches_its_registered_handler_with_attributes()
    {
        var handler = new BadgeHandler();
        // The key is lowercase, yet `<Badge` also reaches the handler, so the tag lookup ignores
        // case.
        var options = new ConverterOptions { TagHandlers = new Dictionary<string, ITagHandler> { ["badge"] = handler } };

        // Covers a self-closing tag with an unquoted, a double-quoted and a valueless attribute;
        // an open/close pair whose single-quoted value holds `>`; and an unknown tag with no
        // handler.
        var blocks = Convert("<p>x<Badge level=3 kind=\"big one\" hidden/>y<badge title='a > b'>z</badge><unknown>w</unknown></p>", options);

        // Order: a self-closing tag goes to `HandleTagWithAttributes`, which adds one entry per
        // attribute; a valueless attribute has an empty value; an opening tag goes to `OnOpen`; a
        // closing tag goes to `HandleTag` with its name. The `>` inside quotes does not end the
        // tag.
        Assert.Equal(["level=3", "kind=big one", "hidden=", "open title=a > b", "close badge"], handler.Calls);
        var inlines = Assert.IsType<ParagraphNode>(Assert.Single(blocks)).Inlines;
        // "[Badge]" shows the name arrives with the casing written in the source. An unknown tag's
        // text "w" is still kept.
        Assert.Equal("x[Badge]yzw", Text(inlines));
        // Inline 3 follows "x", "[Badge]" and "y". It is the italic that `OnOpen` pushed and the
        // closing tag popped.
        Assert.Equal("z", Text(Assert.IsType<ItalicInlineDraft>(inlines[3]).Inlines));
    }

    private sealed class BadgeHandler : ITagHandler
    {
        public List<string> Calls { get; } = [];

        public void HandleTag(ConverterContext context, ReadOnlySpan<char> name)
        {
            Calls.Add("close " + name.ToString());
            // Pops the italic pushed in `OnOpen`, so later text such as "w" lands outside it.
            context.PopInline();
        }

        public void HandleTagWithAttributes(ConverterContext context, ReadOnlySpan<char> name, ReadOnlySpan<AttributeRange> attributes)
        {
            foreach (var attribute in attributes)
            {
                Calls.Add(Attribute(context, attribute));
            }

            context.AddRun("[" + name.ToString() + "]");
        }

        public void OnOpen(ConverterContext context, ReadOnlySpan<char> name, ReadOnlySpan<AttributeRange> attributes)
        {
            // Asserts that the opening tag carries exactly one attribute.
            Calls.Add("open " + Attribute(context, Assert.Single(attributes.ToArray())));
            context.PushInline(new ItalicInlineDraft());
        }

        private static string Attribute(ConverterContext context, AttributeRange attribute)
        {
            // Attribute offsets index into the raw text of the current token, so this is only
            // valid while that tag is the current token.
            var tag = context.CurrentToken.Span;
            return $"{tag.Slice(attribute.NameStart, attribute.NameLength)}={tag.Slice(attribute.ValueStart, attribute.ValueLength)}";
        }
    }
}
