using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor;

/// <summary>The rows that exist once per campaign beside its characters: the Party and the Game
/// Master. Neither plays, so each is inactive.</summary>
public static class StockActors
{
    public const string PartyName = "Party";

    public const string GameMasterName = "Game Master";

    /// <summary>Every stock row's id, by campaign. Fixed, so no caller guesses one.</summary>
    private static readonly (Guid CampaignId, Guid PartyId, Guid GameMasterId)[] Seeded =
    [
        (Campaign.SundayId, Guid.Parse("b2000000-0000-0000-0000-000000000001"), Guid.Parse("b3000000-0000-0000-0000-000000000001")),
        (Campaign.WednesdayId, Guid.Parse("b2000000-0000-0000-0000-000000000002"), Guid.Parse("b3000000-0000-0000-0000-000000000002")),
        (Campaign.BowlWarsId, Guid.Parse("b2000000-0000-0000-0000-000000000003"), Guid.Parse("b3000000-0000-0000-0000-000000000003")),
    ];

    /// <summary>Ensures each campaign's Party and Game Master rows exist, creating whichever is
    /// absent under the fixed ids above. Existence is by id rather than name so a stock row a
    /// player renamed is found, not duplicated, and a deleted one stays deleted.</summary>
    public static void EnsureAll(GameAccountantDbContext db)
    {
        // IgnoreQueryFilters: a deleted stock row must still be found by id, or each start would
        // duplicate it.
        var changed = false;
        // |= rather than || so both EnsureOne calls always run; short-circuiting would skip the
        // Game Master row.
        foreach (var (campaignId, partyId, gameMasterId) in Seeded)
        {
            changed |= EnsureOne(db, campaignId, partyId, PartyName);
            changed |= EnsureOne(db, campaignId, gameMasterId, GameMasterName);
        }

        if (changed)
        {
            // Saved once, and only when a row was added, so a start with everything present writes
            // nothing.
            db.SaveChanges();
        }
    }

    private static bool EnsureOne(GameAccountantDbContext db, Guid campaignId, Guid actorId, string name)
    {
        var exists = db.Actors.IgnoreQueryFilters().Any(a => a.Id == actorId);

        if (exists)
        {
            return false;
        }

        db.Actors.Add(new Actor
        {
            Id = actorId,
            CampaignId = campaignId,
            Name = name,
            IsActive = false,
            MaxHitPoints = 1,
        });
        return true;
    }

    /// <summary>The campaign's Party row, or null when the campaign has none.</summary>
    public static Actor? PartyFor(GameAccountantDbContext db, Guid campaignId) => Find(db, campaignId, s => s.PartyId);

    public static Actor? GameMasterFor(GameAccountantDbContext db, Guid campaignId) => Find(db, campaignId, s => s.GameMasterId);

    private static Actor? Find(GameAccountantDbContext db, Guid campaignId, Func<(Guid CampaignId, Guid PartyId, Guid GameMasterId), Guid> pick)
    {
        // The cast to Guid? makes an unseeded campaign yield null instead of Guid.Empty.
        var actorId = Seeded.Where(s => s.CampaignId == campaignId).Select(s => (Guid?)pick(s)).FirstOrDefault();
        // Unlike EnsureOne, this query keeps the query filters, so a stock row they exclude is
        // reported as absent.
        return actorId is null ? null : db.Actors.FirstOrDefault(a => a.Id == actorId);
    }
}
