using PelreNor.Entities;

namespace PelreNor.Rolling;

/// <summary>
/// The strategy behind one roll part, resolved by PartType.
///
/// Implementations are DI-constructed singletons; everything per-run lives in the
/// RollContext, never on the handler.
/// </summary>
public interface IRollPartHandler
{
    /// <summary>
    /// Handlers are shared singletons, so keep per-run state in context, never in fields.
    /// </summary>
    PartResult Execute(RollPart part, RollContext context);
}
