using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor;

/// <summary>An actor's purse: the holding of each coinage, and the audit row that every change to
/// it leaves behind.</summary>
public static class BankLedger
{
    /// <summary>The actor's holding of this coinage - tracked, stored (a deleted one included) or,
    /// when it has none, a new empty one.</summary>
    public static ActorCoinage HoldingFor(GameAccountantDbContext db, Guid actorId, Guid coinageId)
    {
        var holding = db.ActorCoinages.Local.FirstOrDefault(h => h.ActorId == actorId && h.CoinageId == coinageId)
            ?? db.ActorCoinages.IgnoreQueryFilters().FirstOrDefault(h => h.ActorId == actorId && h.CoinageId == coinageId);
        if (holding is not null)
            return holding;

        holding = new ActorCoinage { Id = Guid.CreateVersion7(), ActorId = actorId, CoinageId = coinageId };
        db.ActorCoinages.Add(holding);
        return holding;
    }

    /// <summary>Records one movement of an actor's coins and the balance it left.
    /// <paramref name="isAuto"/> marks a movement the ledger made on its own, as the other half
    /// of a transfer, rather than one a person entered.</summary>
    public static BankAudit Audit(GameAccountantDbContext db, Guid actorId, Guid coinageId, int quantityChange,
        int balance, bool isAuto, Guid initiatedByActorId)
    {
        var audit = new BankAudit
        {
            Id = Guid.CreateVersion7(),
            ActorId = actorId,
            CoinageId = coinageId,
            QuantityChange = quantityChange,
            Balance = balance,
            IsTransfer = isAuto,
            InitiatedByActorId = initiatedByActorId,
            TimestampUtc = DateTime.UtcNow,
        };
        db.BankAudits.Add(audit);
        return audit;
    }
}
