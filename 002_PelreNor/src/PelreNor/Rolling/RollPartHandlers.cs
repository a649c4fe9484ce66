namespace PelreNor.Rolling;

/// <summary>Maps a part kind to the handler that executes it. Unrecognised kinds fall through to the plain effect
/// roller.</summary>
public static class RollPartHandlers
{
    /// <summary>
    /// Handler instances are shared by every press, so per-press state lives in the context. This
    /// one instance serves both "Effect" and the fallback.
    /// </summary>
    private static readonly EffectHandler Effect = new();

    /// <summary>
    /// The default comparer is case-sensitive, so "attack" falls through to the effect roller.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlyDictionary<string, IRollPartHandler> ByKind =
        new System.Collections.Generic.Dictionary<string, IRollPartHandler>
        {
            ["Attack"] = new AttackHandler(),
            ["Damage"] = new DamageHandler(),
            ["Wrap"] = new WrapHandler(),
            ["Save"] = new SaveHandler(),
            ["Effect"] = Effect,
        };

    /// <summary>The handler for a kind, or the effect roller when the kind is unrecognised.</summary>
    public static IRollPartHandler For(string kind)
        => ByKind.TryGetValue(kind, out var handler) ? handler : Effect;
}
