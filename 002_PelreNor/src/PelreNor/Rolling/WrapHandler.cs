using PelreNor.Entities;

namespace PelreNor.Rolling;

/// <summary>Puts the combined expression rolled so far into the part's template at "{0}" — for example "d6 + {0}" — tagged
/// with the part's label, and makes that the new combined expression.</summary>
public sealed class WrapHandler : IRollPartHandler
{
    public const string Placeholder = "{0}";

    public PartResult Execute(RollPart part, RollContext context)
    {
        var template = part.Expression?.Trim() ?? string.Empty;
        // The placeholder is matched ordinally. Without it the part reports an error and Combined
        // is left unchanged.
        if (!template.Contains(Placeholder, System.StringComparison.Ordinal))
            return new PartResult
            {
                Part = part, Applied = true, ResolvedExpression = template,
                Error = $"\"{template}\" has no {Placeholder} to put the roll in, so nothing was wrapped.",
            };

        if (context.Combined.Count == 0)
            return new PartResult
            {
                Part = part, Applied = true, ResolvedExpression = template,
                Error = "nothing came before it to wrap.",
            };

        // Every "{0}" in the template receives the whole joined expression. For example, "d6 +
        // {0}" wraps all that came before.
        var expression = template.Replace(Placeholder, RollExpression.Join(context.Combined), System.StringComparison.Ordinal);
        // Combined collapses to one entry, so a later Wrap nests around this one.
        context.Combined.Clear();
        // A blank label is tagged "Wrap".
        context.Combined.Add(expression + " " + RollExpression.Tag(string.IsNullOrWhiteSpace(part.Label) ? "Wrap" : part.Label));

        return new PartResult { Part = part, Applied = true, ResolvedExpression = template, ContributedToCombined = true };
    }
}
