/*
 * Builds a minimal one-page PDF with an AcroForm whose text widgets hold the given name/value
 * pairs, so tests can produce sheets without a PDF library. Objects are numbered in list order:
 * the catalog is 1, the page tree 2, the page 3, and each field widget from 4 upward, which is why
 * Refs starts at 4.
 */
using System.Text;

namespace Tests;

/// <summary>A one-page AcroForm PDF whose widgets carry the given text fields, written byte by byte.</summary>
internal static class SheetPdf
{
    public static string Write(string path, params (string Name, string Value)[] fields)
    {
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [" + Refs(fields.Length) + "] >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [" + Refs(fields.Length) + "] >>",
        };
        objects.AddRange(fields.Select(f =>
            $"<< /Type /Annot /Subtype /Widget /FT /Tx /T ({Escape(f.Name)}) /V ({Escape(f.Value)}) /Rect [0 0 10 10] /P 3 0 R >>"));

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            // Cross-reference offsets are byte positions. StringBuilder lengths serve as those
            // positions because the text is written as ASCII, one byte per char.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }

        var xref = pdf.Length;
        // Entry 0 is the required free-list head, which is why the size is the object count plus
        // one.
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");

        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(pdf.ToString()));
        return path;
    }

    private static string Refs(int count) => string.Join(' ', Enumerable.Range(4, count).Select(n => $"{n} 0 R"));

    /// <summary>
    /// Backslashes are escaped first so the ones added before parentheses are not doubled.
    /// </summary>
    private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
}
