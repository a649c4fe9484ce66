/*
 * Keeps a SQLite save-game for an Entity Framework Core model. It settles which file to open,
 * upgrades older saves, stamps sync metadata on write and scopes reads to a campaign.
 * CreateDefault picks the path and then does one of three things: keeps the current save, upgrades
 * the newest older save by copying its shared columns into a freshly created schema, or copies an
 * embedded starter database. It then opens a pooled context, uppercases stored keys, resolves the
 * starting campaign and runs a fixed sequence of fill-in steps. The SaveChanges overrides stamp
 * new and edited rows unless a remote apply is running, and OnModelCreating declares keys,
 * indexes, seed rows and query filters.
 */
using PelreNor.Entities;
using PelreNor.Rolling;
using PelreNor.SeedData;
using PelreNor.Sync;
using Dice;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace PelreNor;

/// <summary>
/// Each instance carries its own NodeId, Clock, CurrentCampaignId and IsApplyingRemoteChanges. The
/// save overrides and the query filters read these at call time, so two contexts over the same file
/// can write with different campaigns and node ids. The static members hold no mutable state and
/// work only through the paths and connections they are given.
/// </summary>
public class GameAccountantDbContext : DbContext
{
    /// <summary>
    /// The save-game's file name. Version the name to version the SAVE SCHEMA - when
    /// the schema changes incompatibly, bump it and let the old file stay behind until
    /// someone decides to migrate. Never EnsureDeleted to upgrade; that destroys a save.
    /// </summary>
    public const string SaveFileName = "gameaccountant_v14.db";

    /// <summary>
    /// Older save files, newest first, that are upgraded into the current one when it does
    /// not exist yet.
    /// </summary>
    private static readonly string[] UpgradableSaveFileNames =
    {
        "gameaccountant_v13.db", "gameaccountant_v12.db", "gameaccountant_v11.db",
        "gameaccountant_v10.db", "gameaccountant_v9.db", "gameaccountant_v8.db",
        "gameaccountant_v7.db", "gameaccountant_v6.db", "gameaccountant_v5.db",
        "gameaccountant_v4.db", "gameaccountant_v3.db", "gameaccountant_v2.db",
        "gameaccountant_v1.db", "gameaccountant_v0.db"
    };

    /// <summary>
    /// SQLite's built-in NOCASE collation, applied to identifier columns below. It compares ASCII
    /// letters without regard to case, so a key stored in lowercase by an older build equals the
    /// same key in uppercase in lookups, joins and unique checks on those columns.
    /// </summary>
    private const string CaseInsensitiveKey = "NOCASE";
    /// <summary>
    /// SQL expression, evaluated per row inside INSERT ... SELECT, that builds a random key in the
    /// 8-4-4-4-12 hex layout. It cuts hex of randomblob bytes to length, puts a literal 4 at the
    /// start of the third group and one of 8, 9, A or B at the start of the fourth, and uppercases
    /// the result so new keys already match the canonical uppercase form. randomblob and random are
    /// re-evaluated for each row, so every inserted row gets its own value.
    /// </summary>
    private const string NewGuidSql =
        "upper(substr(hex(randomblob(4)), 1, 8) || '-' || "
        + "substr(hex(randomblob(2)), 1, 4) || '-4' || "
        + "substr(hex(randomblob(2)), 1, 3) || '-' || "
        + "substr('89AB', abs(random()) % 4 + 1, 1) || "
        + "substr(hex(randomblob(2)), 1, 3) || '-' || "
        + "substr(hex(randomblob(6)), 1, 12))";

    /// <summary>
    /// Sync stamping: the desktop app swaps in a real clock; everything else keeps the safe
    /// default. <see cref="NodeId"/> is set when the context is opened.
    /// </summary>
    public SyncClock Clock { get; set; } = new();

    /// <summary>The campaign currently being played. Set per-client in CreateDefault from the
    /// remembered choice; it drives the stamp-on-save and every campaign-scoped query filter.</summary>
    public Guid CurrentCampaignId { get; set; } = Campaign.SundayId;

    /// <summary>
    /// Options normally come from Open, which sets the SQLite connection string and the logging
    /// filter. NodeId is not an argument: Open assigns it with an object initializer right after
    /// construction, so a context created directly here has Guid.Empty as its node id until a
    /// caller sets one.
    /// </summary>
    public GameAccountantDbContext(DbContextOptions<GameAccountantDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Each set is an expression-bodied Set&lt;T&gt;() call, so these properties store nothing and
    /// every access returns the context's set for that type. Queries started from them pass through
    /// the query filters declared at the end of OnModelCreating. CampaignAttributes maps to the
    /// table Attributes and ActionLogs to AttackLogs, which matters wherever raw SQL names tables.
    /// </summary>
    public DbSet<Weapon> Weapons => Set<Weapon>();
    public DbSet<WeaponMastery> WeaponMasteries => Set<WeaponMastery>();
    public DbSet<WeaponMasteryAssignment> WeaponMasteryAssignments => Set<WeaponMasteryAssignment>();
    public DbSet<Option> Options => Set<Option>();
    public DbSet<Character> Characters => Set<Character>();
    public DbSet<CampaignAttribute> CampaignAttributes => Set<CampaignAttribute>();
    public DbSet<CharacterAttribute> CharacterAttributes => Set<CharacterAttribute>();
    public DbSet<CharacterSkill> CharacterSkills => Set<CharacterSkill>();
    public DbSet<CharacterProfile> CharacterProfiles => Set<CharacterProfile>();
    public DbSet<AppSettings> AppSettings => Set<AppSettings>();
    public DbSet<ActionLog> ActionLogs => Set<ActionLog>();
    public DbSet<Counter> Counters => Set<Counter>();
    public DbSet<CharacterAction> CharacterActions => Set<CharacterAction>();
    public DbSet<RollDefinition> RollDefinitions => Set<RollDefinition>();
    public DbSet<RollPart> RollParts => Set<RollPart>();
    public DbSet<DamageModifier> DamageModifiers => Set<DamageModifier>();
    public DbSet<Spell> Spells => Set<Spell>();
    public DbSet<KnownSpell> KnownSpells => Set<KnownSpell>();
    public DbSet<Actor> Actors => Set<Actor>();
    public DbSet<Encounter> Encounters => Set<Encounter>();
    public DbSet<EncounterCombatant> EncounterCombatants => Set<EncounterCombatant>();
    public DbSet<Condition> Conditions => Set<Condition>();
    public DbSet<ActorCondition> ActorConditions => Set<ActorCondition>();
    public DbSet<Campaign> Campaigns => Set<Campaign>();
    public DbSet<CharacterType> CharacterTypes => Set<CharacterType>();
    public DbSet<ConditionType> ConditionTypes => Set<ConditionType>();
    public DbSet<AvailableItem> AvailableItems => Set<AvailableItem>();
    public DbSet<ActorInventory> ActorInventories => Set<ActorInventory>();
    public DbSet<Coinage> Coinages => Set<Coinage>();
    public DbSet<ActorCoinage> ActorCoinages => Set<ActorCoinage>();
    public DbSet<BankAudit> BankAudits => Set<BankAudit>();
    public DbSet<MagicItem> MagicItems => Set<MagicItem>();

    /// <summary>This client's stable identity, stamped onto every row it creates and every edit
    /// it makes. Two clients must never share a value - see <see cref="NodeIdentity"/>.</summary>
    public Guid NodeId { get; set; }

    /// <summary>True while rows are being written by the sync apply path, so the edit is kept as
    /// received instead of being re-stamped as if this client had made it.</summary>
    public bool IsApplyingRemoteChanges { get; set; }

    /// <summary>Every entity included in sync, mapped back to its CLR type so the sync engine can
    /// reach the DbSet behind it.</summary>
    public IEnumerable<IEntityType> SyncedEntityTypes =>
        Model.GetEntityTypes().Where(t => typeof(ISyncable).IsAssignableFrom(t.ClrType));

    // Every edit goes through SaveChanges, so stamping here covers everything without
    // touching a single controller or test.
    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // Stamping happens before the base save so the written values belong to the same change
        // set. ChangeTracker.Entries runs change detection when automatic detection is on, so a
        // property edited on a tracked entity shows as Modified in time to be stamped. The
        // parameterless SaveChanges reaches this override through EF's base implementation.
        StampSyncMetadata();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        // Same stamping as the synchronous path. It runs synchronously before the asynchronous
        // write starts, since it only touches tracked entities in memory.
        // SaveChangesAsync(CancellationToken) reaches this overload through EF's base
        // implementation, so both async entry points are covered.
        StampSyncMetadata();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    /// <summary>
    /// Works only on tracked entities, changing them in place just before the write. The first pass
    /// gives CurrentCampaignId to added campaign-scoped rows that still hold Guid.Empty. The second
    /// pass gives every added or modified syncable row one clock value and this context's NodeId.
    /// Deleted and Unchanged entries are not touched, so loading rows does not bump their
    /// UpdatedUtc, and rows removed with Remove carry no new stamp.
    /// </summary>
    private void StampSyncMetadata()
    {
        // Rows arriving from another client carry their own campaign and their own edit
        // history, and both are preserved. Re-stamping them would relabel every imported
        // thing as this client's and make the two databases forever disagree about what
        // changed - the job this stamping exists to do.
        if (IsApplyingRemoteChanges)
        {
            // Returning here skips both passes. During an apply, even a new row whose CampaignId
            // is Guid.Empty keeps it empty and is written that way.
            return;
        }

        // New campaign-scoped things land in the current campaign.
        foreach (var entry in ChangeTracker.Entries<ICampaignScoped>())
        {
            // Only Added entries with an empty id are filled. A caller that chose a campaign
            // explicitly keeps it, and editing an existing row does not move it to the current
            // campaign.
            if (entry.State == EntityState.Added && entry.Entity.CampaignId == Guid.Empty)
            {
                entry.Entity.CampaignId = CurrentCampaignId;
            }
        }

        // One clock reading per save, taken even when no entry needs it. All rows stamped in the
        // same call share the same UpdatedUtc value.
        var now = Clock.Next();
        foreach (var entry in ChangeTracker.Entries<ISyncable>())
        {
            // Modified rows are stamped as well as Added ones, so an update that only sets
            // DeletedUtc still gets a fresh UpdatedUtc and origin.
            if (entry.State is EntityState.Added or EntityState.Modified)
            {
                entry.Entity.UpdatedUtc = now;
                // Because Modified rows are overwritten too, OriginNodeId names the last client to
                // edit the row, not the one that created it.
                entry.Entity.OriginNodeId = NodeId;
            }
        }
    }

    /// <summary>Where the save-game lives. A per-user app-data folder must be writable, can be
    /// backed up, and works for an installed build that can no longer write next to its exe.</summary>
    public static string SaveDirectory =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GameAccountant");

    /// <summary>
    /// Order matters throughout. The file is settled first (kept, upgraded, or copied from the
    /// embedded starter), because both the upgrade and the copy move a file into place without
    /// overwriting. EnsureCreated then builds a schema only where the file has none. Keys are
    /// uppercased, the clock seeded and CurrentCampaignId set before the fill-in steps. Queries
    /// those steps make through the sets pass through the campaign filters, and rows they add are
    /// stamped with that campaign.
    /// </summary>
    public static GameAccountantDbContext CreateDefault()
    {
        var dir = SaveDirectory;
        // Does nothing if the folder exists. The folder has to exist before NodeIdentity is handed
        // it and before any save file is written into it.
        Directory.CreateDirectory(dir);
        var dbPath = Path.Combine(dir, SaveFileName);
        // Obtained before any upgrade, because UpgradeSaveFile writes this id into OriginNodeId of
        // copied and pivoted rows, and Open sets it on the returned context.
        var nodeId = NodeIdentity.GetOrCreate(dir);

        // Upgrade an older save in place instead of starting fresh: new build ships a new
        // schema version -> earlier saves should come along for the ride.
        if (!File.Exists(dbPath))
        {
            // UpgradableSaveFileNames runs newest first, so FirstOrDefault picks the most recent
            // older save present. For example, with v9 and v12 both in the folder, v12 is upgraded
            // and v9 is left where it is; this step deletes no older file.
            var previous = UpgradableSaveFileNames
                .Select(name => Path.Combine(dir, name))
                .FirstOrDefault(File.Exists);

            if (previous != null)
            {
                // A caught failure inside the upgrade falls back to the embedded starter, and that
                // copy can itself find no resource, so either branch may leave dbPath absent.
                // EnsureCreated below then builds a new file from the model and its seed rows.
                UpgradeSaveFile(previous, dbPath, nodeId);
            }
            else
            {
                // With no older save in the folder, the starter database embedded in the assembly
                // becomes the save, if a resource matches SaveFileName.
                TryCopyShippedDatabase(dbPath);
            }
        }

        // Runs on every start, whichever branch ran. It only touches the Assets folder beside the
        // executable, not the save directory under local application data.
        TryRemoveStaleShippedDatabases();

        // The long-lived app context uses a pooled connection; only the upgrader opens its file
        // with pooling turned off.
        var context = Open(dbPath, nodeId);
        // EnsureCreated builds tables and HasData rows only when the database has no tables; on a
        // kept or upgraded save it does nothing. That is why model changes reach existing saves
        // through the hand-written steps below and the column mapping in CopyRowsFrom, not through
        // seed data.
        context.Database.EnsureCreated();
        // Runs after EnsureCreated, so the four tables it updates exist even in a file created a
        // moment ago. These raw updates bypass SaveChanges, so the touched rows get no new
        // UpdatedUtc or OriginNodeId.
        UpperCaseWrittenIdentifiers(context);

        // Seeded before the fill-in steps, since any save they make calls Clock.Next during
        // stamping.
        SyncSnapshot.SeedClock(context);
        // Replaces the SundayId default before the fill-in steps run. From here on, campaign query
        // filters and the stamping of new campaign-scoped rows both read this value.
        context.CurrentCampaignId = ResolveCampaign(context, dir);

        // Idempotent fill-in of any character's blank roll sheet, run once at startup.
        CharacterKit.EnsureAll(context);
        // And of any character's blank stat block.
        CharacterStatsKit.EnsureAll(context);
        // The spell-linked rolls: an existing save still has its old sheets, so seed the missing
        // spell attacks/saves in place - before the conversion links known spells to them, so a
        // fresh save's spells carry their rolls from the first start.
        SpellRollSeedData.EnsureAll(context);
        // And the one-time conversion of a character's hand-written rolls into the plan.
        RollPlanConversion.EnsureAll(context);
        // And the category column that every counter carries, existing or built-in.
        CounterCategories.EnsureAll(context);

        // Top the magic-item catalog up to the SRD set, whether it came from a fresh seed or an
        // older save rebuilt from the shipped starter database that predates it.
        MagicItemSeedData.EnsureAll(context);

        // Repair the spell rolls that already exist.
        SpellModifierRepair.EnsureAll(context);
        // And backfill the per-level scaling of spell rolls.
        SpellScalingBackfill.EnsureAll(context);

        // Seed the stock actors.
        StockActors.EnsureAll(context);

        // The caller owns the returned context and the connection behind it; nothing in this
        // method disposes it.
        return context;
    }

    /// <summary>Which campaign should this client start in? The one it was closing last time, if
    /// that still exists; otherwise Sunday, or else the first non-SRD campaign by name. It is
    /// only ever a starting point - the campaign can be switched in-app.</summary>
    private static Guid ResolveCampaign(GameAccountantDbContext context, string directory)
    {
        // A remembered id counts only if a campaign with that id is found. Campaigns are filtered
        // on DeletedUtc, so a soft-deleted remembered campaign falls through to the next rule, as
        // does a null result when nothing was remembered.
        var remembered = CampaignPreference.Read(directory);
        if (remembered is { } chosen &&
            context.Campaigns.Any(c => c.Id == chosen))
        {
            return chosen;
        }

        // The Campaign filter tests DeletedUtc only, not CurrentCampaignId, so these lookups see
        // every live campaign even though the context still holds its default campaign.
        if (context.Campaigns.Any(c => c.Id == Campaign.SundayId))
        {
            return Campaign.SundayId;
        }

        // Last resort: the live campaign other than SRD whose name sorts first. When SRD is the
        // only live campaign, or there is none, FirstOrDefault gives null and ?? returns SundayId
        // regardless.
        return context.Campaigns
            .Where(c => c.Id != Campaign.SrdId)
            .OrderBy(c => c.Name)
            .FirstOrDefault()?.Id
            ?? Campaign.SundayId;
    }

    /// <summary>
    /// Builds a context over a file path. Pooling=False is appended only on request, so disposing
    /// that context closes the file instead of returning the connection to the pool.
    /// </summary>
    private static GameAccountantDbContext Open(string dbPath, Guid nodeId, bool pooling = true)
    {
        // LogTo passes only database command messages at Information level, and the delegate
        // discards each one.
        var options = new DbContextOptionsBuilder<GameAccountantDbContext>()
            .UseSqlite(pooling ? $"Data Source={dbPath}" : $"Data Source={dbPath};Pooling=False")
            .LogTo(message => { }, new[] { DbLoggerCategory.Database.Command.Name }, LogLevel.Information)
            .Options;
        // NodeId is set through an object initializer, so it is in place before the caller can
        // save anything.
        return new GameAccountantDbContext(options) { NodeId = nodeId };
    }

    /// <summary>A guid as an uppercase SQL string literal.</summary>
    private static string GuidLiteral(Guid value) => $"'{value.ToString().ToUpperInvariant()}'";

    /// <summary>
    /// Put every identifier key already in this save into canonical uppercase form, so a
    /// save written with lowercase keys carries the same bytes a fresh file does.
    /// Idempotent: once a key is uppercase the pattern stops matching it.
    /// </summary>
    private static void UpperCaseWrittenIdentifiers(GameAccountantDbContext context)
    {
        // GLOB is case-sensitive in SQLite, so '*[a-z]*' matches only values holding at least one
        // lowercase ASCII letter. A key ending in lowercase hex such as ...00a is rewritten as
        // ...00A. Values already uppercase or made only of digits and dashes are skipped, so later
        // starts change nothing. Other identifier columns in these tables are left as they are.
        foreach (var sql in new[]
        {
            "UPDATE \"CharacterSkills\" SET \"Id\" = upper(\"Id\") WHERE \"Id\" GLOB '*[a-z]*'",
            "UPDATE \"CharacterAttributes\" SET \"Id\" = upper(\"Id\") WHERE \"Id\" GLOB '*[a-z]*'",
            "UPDATE \"CharacterAttributes\" SET \"AttributeId\" = upper(\"AttributeId\") WHERE \"AttributeId\" GLOB '*[a-z]*'",
            "UPDATE \"Attributes\" SET \"Id\" = upper(\"Id\") WHERE \"Id\" GLOB '*[a-z]*'",
        })
        {
            // Each statement runs on the context's connection, outside change tracking. The
            // context tracks nothing yet at this point, so no tracked entity is left holding an
            // old key.
            context.Database.ExecuteSqlRaw(sql);
        }
    }

    /// <summary>
    /// Builds a fresh save beside the target, copies every row of the older save into it,
    /// and only then moves it into place. A failed upgrade leaves no half-built file behind
    /// and falls back to the shipped starter database.
    /// </summary>
    private static void UpgradeSaveFile(string previousPath, string dbPath, Guid nodeId)
    {
        // Built from the target, e.g. gameaccountant_v14.db.upgrading in the same folder, so the
        // final File.Move stays within one directory.
        var newPath = dbPath + ".upgrading";
        try
        {
            // Clears a leftover from an earlier interrupted upgrade; File.Delete does nothing when
            // the file is absent.
            File.Delete(newPath);

            // Pooling only matters for the long-lived app connection. A one-shot upgrader
            // needs the file closed again the instant the last row is moved, so the rename
            // below can never find a stale pooled handle holding it open and fail with "file
            // is locked".
            using (var fresh = Open(newPath, nodeId, pooling: false))
            {
                // The new file first gets the current schema and all HasData seed rows.
                // CopyRowsFrom then replaces or removes those seeds table by table.
                fresh.Database.EnsureCreated();
                CopyRowsFrom(fresh.Database.GetDbConnection(), previousPath, nodeId);
            }

            // File.Move without overwrite throws if dbPath exists; CreateDefault calls this only
            // after finding it absent. The older save is only read through ATTACH and stays in
            // place.
            File.Move(newPath, dbPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Data.Common.DbException)
        {
            // A broken merge must never leave a half-built file standing in as the save.
            try { File.Delete(newPath); }
            catch (Exception cleanupError)
                when (cleanupError is IOException or UnauthorizedAccessException) { }

            // After a failed upgrade the older save is untouched. If the starter copy succeeds,
            // later starts find dbPath and do not retry the upgrade. If it fails, dbPath stays
            // absent and the next start tries the same older save again.
            TryCopyShippedDatabase(dbPath);
        }
    }

    /// <summary>
    /// Copies every column an old table and the new one have in COMMON, per table.
    /// INSERT OR REPLACE, so new-version defaults hold anywhere the old data says nothing.
    /// </summary>
    private static void CopyRowsFrom(
        System.Data.Common.DbConnection connection, string previousPath, Guid nodeId)
    {
        if (connection.State != System.Data.ConnectionState.Open)
        {
            connection.Open();
        }

        // Single quotes in the path are doubled to keep the SQL string literal whole, e.g.
        // C:\it's\old.db becomes 'C:\it''s\old.db'. From here on, previous."T" names the old
        // save's tables and main."T" the fresh ones.
        Execute(connection, $"ATTACH DATABASE '{previousPath.Replace("'", "''")}' AS previous");
        // With foreign keys off, tables can be filled in name order whatever they reference, and
        // old rows whose parent is missing are carried rather than rejected. The finally block
        // turns them back on.
        Execute(connection, "PRAGMA foreign_keys = OFF");

        try
        {
            // Walks the new file's tables, so a table that exists only in the old save is not
            // copied; SQLite's own sqlite_ tables are skipped.
            foreach (var table in ReadStrings(connection,
                "SELECT name FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'"))
            {
                // Empty when the old save has no such table. The table then keeps only its seed
                // rows, since the trailing delete is skipped as well.
                var oldColumns = ReadColumns(connection, "previous", table);
                if (oldColumns.Count == 0) continue;

                var newColumns = ReadColumns(connection, "main", table);
                // Intersect keeps the order of the new table's columns and compares names exactly.
                // A renamed column therefore drops out here and arrives only through the special
                // cases below.
                var carried = newColumns.Intersect(oldColumns).ToList();
                // With no shared column, nothing is inserted for this table, not even the defaults
                // added below, and its seed rows stay.
                if (carried.Count == 0) continue;

                // Two parallel lists: newList names target columns and oldList holds the SELECT
                // expression for the same position. Each addition below appends to both, in the
                // same order.
                var newList = carried.ToList();
                // Fully qualified previous."table"."column" references, read from the attached
                // file by the INSERT ... SELECT.
                var oldList = carried.Select(c => $"previous.\"{table}\".\"{c}\"").ToList();

                // A save from before campaigns existed: its rows belong to Sunday.
                if (newColumns.Contains("CampaignId") && !oldColumns.Contains("CampaignId"))
                {
                    // Applies to any table whose new version has CampaignId and whose old version
                    // lacks it.
                    newList.Add("CampaignId");
                    // Spells get the SRD campaign and every other table gets Sunday, e.g. old
                    // Counters rows become Sunday rows. GuidLiteral uppercases the id to match the
                    // canonical key form.
                    oldList.Add(GuidLiteral(table == "Spells" ? Campaign.SrdId : Campaign.SundayId));
                }

                if (newColumns.Contains("IsOnSheet") && !oldColumns.Contains("IsOnSheet"))
                {
                    // A character's saved page was the whole list before the roll board had
                    // a page of its own, so an old save has to keep showing all of it.
                    newList.Add("IsOnSheet");
                    // A literal 1 for every carried row, so each one shows on the sheet.
                    oldList.Add("1");
                }

                // Ability score columns an older save lacks start at 10.
                foreach (var ability in new[] { "Strength", "Dexterity", "Constitution",
                                   "Intelligence", "Wisdom", "Charisma" })
                {
                    // Only where the new table has the column and the old one lacks it; an old
                    // column with values is already carried by the intersection. For example, an
                    // old Characters table without Wisdom gets 10 in that column for each row.
                    if (newColumns.Contains(ability) && !oldColumns.Contains(ability))
                    {
                        newList.Add(ability);
                        oldList.Add("10");
                    }
                }

                // Two renames in Counters: DisplayTab takes the old Category value, and ShortLabel
                // starts as a copy of Label. An old counter labelled Rages Available gets that
                // same text as its ShortLabel.
                if (table == "Counters")
                {
                    if (newColumns.Contains("DisplayTab") && oldColumns.Contains("Category") && !oldColumns.Contains("DisplayTab"))
                    {
                        newList.Add("DisplayTab");
                        // Only when the old table has Category and no DisplayTab; a save that
                        // already has DisplayTab carries it through the intersection instead.
                        oldList.Add("previous.\"Counters\".\"Category\"");
                    }

                    if (newColumns.Contains("ShortLabel") && !oldColumns.Contains("ShortLabel"))
                    {
                        newList.Add("ShortLabel");
                        oldList.Add("previous.\"Counters\".\"Label\"");
                    }
                }

                // Sync metadata an older save predates: the rows count as changed now, by this
                // client, and not deleted.
                foreach (var column in new[] { "UpdatedUtc", "OriginNodeId", "DeletedUtc" })
                {
                    // Only columns the new table has and the old one lacks. A save that already
                    // carries sync columns keeps its own values through the intersection.
                    if (newColumns.Contains(column) && !oldColumns.Contains(column))
                    {
                        newList.Add(column);
                        // UpdatedUtc gets the upgrade moment as round-trip ISO 8601 text,
                        // OriginNodeId gets this client's id in Guid's default lowercase text, and
                        // DeletedUtc gets NULL so every carried row is live. All rows of one table
                        // share the UpdatedUtc computed here; each table computes its own.
                        oldList.Add(column switch
                        {
                            "UpdatedUtc" => $"'{DateTime.UtcNow:O}'",
                            "OriginNodeId" => $"'{nodeId}'",
                            _ => "NULL",
                        });
                    }
                }

                // Required columns without a default that the old rows never had get a neutral
                // value of their declared type, so the insert is not rejected.
                foreach (var (column, declaredType) in ReadRequiredColumnsWithoutDefault(connection, "main", table))
                {
                    // Skips columns already in newList, so a column filled by a case above is not
                    // added twice. It also skips columns the old table has, which the intersection
                    // carries anyway.
                    if (!newList.Contains(column) && !oldColumns.Contains(column))
                    {
                        newList.Add(column);
                        // Chooses by SQLite's declared type text, uppercased. A NOT NULL INTEGER,
                        // REAL or NUMERIC column without a default gets 0, a BLOB gets the empty
                        // blob x'', and anything else, such as TEXT or an empty type, gets ''.
                        oldList.Add(declaredType.ToUpperInvariant() switch
                        {
                            "INTEGER" or "REAL" or "NUMERIC" => "0",
                            "BLOB" => "x''",
                            _ => "''",
                        });
                    }
                }

                // Identifiers are double-quoted so names that clash with SQL keywords still work.
                var columnList = string.Join(", ", newList.Select(c => $"\"{c}\""));
                // INSERT OR REPLACE settles a clash on the key or on any unique index by deleting
                // the conflicting row already in main and keeping the old save's version. For
                // example, a seed row with the same Id ends up with the old values. Columns absent
                // from the list take the new schema's column defaults.
                Execute(connection,
                    $"INSERT OR REPLACE INTO main.\"{table}\" ({columnList}) " +
                    $"SELECT {string.Join(", ", oldList)} FROM previous.\"{table}\"");

                // Rows the fresh schema seeded that the old save no longer holds were deleted
                // there; drop them again so the upgrade does not bring them back.
                if (newColumns.Contains("Id") && oldColumns.Contains("Id"))
                {
                    // Removes seeded rows whose Id the old save does not hold, so content deleted
                    // in the old save stays deleted. Runs only when both versions have an Id
                    // column; other tables keep every seed row.
                    Execute(connection,
                        $"DELETE FROM main.\"{table}\" WHERE \"Id\" NOT IN " +
                        $"(SELECT \"Id\" FROM previous.\"{table}\")");
                }
            }

            // Old saves seeded every known spell at ActionSlot 0, which collides wherever a
            // character has more than one. Number them per character instead.
            Execute(connection,
                "UPDATE main.\"KnownSpells\" SET \"ActionSlot\" = (" +
                "  SELECT COUNT(*) FROM main.\"KnownSpells\" AS earlier" +
                "  WHERE earlier.\"CharacterId\" = main.\"KnownSpells\".\"CharacterId\"" +
                "    AND earlier.\"SpellId\" < main.\"KnownSpells\".\"SpellId\") " +
                "WHERE \"ActionSlot\" = 0");

            // Keep the settings' campaign name in step with the campaign they point at.
            Execute(connection,
                "UPDATE main.\"AppSettings\" SET \"CampaignName\" = COALESCE(" +
                "(SELECT \"Name\" FROM main.\"Campaigns\" WHERE \"Id\" = main.\"AppSettings\".\"CampaignId\"), " +
                "\"CampaignName\")");

            // An older save keeps its ability scores and skill flags inside the character row;
            // spread them out into the per-ability and per-skill tables.
            PivotStatBlock(connection, nodeId);
        }
        finally
        {
            // In finally so the old file is detached and foreign keys re-enabled even when a
            // statement throws, before UpgradeSaveFile's using block disposes the connection.
            Execute(connection, "DETACH DATABASE previous");
            Execute(connection, "PRAGMA foreign_keys = ON");
        }
    }

    /// <summary>
    /// Fans an older character row's six scores and skill flags out into the current
    /// attribute and skill tables. Read from <c>previous</c> and matched by character id,
    /// never by name.
    /// </summary>
    private static void PivotStatBlock(System.Data.Common.DbConnection connection, Guid nodeId)
    {
        // The old Characters columns decide which values can be read. An empty list means the old
        // save has no Characters table and there is nothing to pivot.
        var oldColumns = ReadColumns(connection, "previous", "Characters");
        if (oldColumns.Count == 0)
        {
            return;
        }

        // A save that already has any of the new tables is already in the new shape.
        if (ReadColumns(connection, "previous", "CharacterSkills").Count > 0 ||
            ReadColumns(connection, "previous", "CharacterAttributes").Count > 0)
        {
            // If the old save has either table, the table loop has already carried its rows, so
            // they are left as they are rather than cleared and rebuilt below.
            return;
        }

        // Removes what the table loop left behind. For a pre-split save that is only the fresh
        // schema's seeds, such as the twelve seeded score rows. Each character's scores and skills
        // are rebuilt from the old columns below.
        Execute(connection, "DELETE FROM main.\"CharacterAttributes\"");
        Execute(connection, "DELETE FROM main.\"CharacterSkills\"");

        // One timestamp and one origin for every pivoted row, already quoted as SQL string
        // literals.
        var stamp = $"'{DateTime.UtcNow:O}'";
        var origin = $"'{nodeId}'";

        // Actors without a campaign go to Sunday, so their scores have attributes to hang off.
        Execute(connection,
            "UPDATE main.\"Actors\" SET \"CampaignId\" = " + GuidLiteral(Campaign.SundayId) +
            " WHERE \"CampaignId\" IS NULL OR \"CampaignId\" = " +
            "'00000000-0000-0000-0000-000000000000'");

        // Makes each campaign that has actors own a row for every ability in Ability.All before
        // scores link to them. NOT EXISTS keeps existing rows such as Sunday's seeded copy, and
        // adds a row with a random key only where a campaign lacks that name. DisplayOrder is the
        // ability's index in Ability.All. A campaign with no actors gets no new rows.
        for (var i = 0; i < Ability.All.Length; i++)
        {
            var ability = Ability.All[i];
            Execute(connection,
                $"INSERT INTO main.\"Attributes\" (\"Id\", \"CampaignId\", \"Name\", \"LongName\", \"DisplayOrder\", " +
                $"\"UpdatedUtc\", \"OriginNodeId\", \"DeletedUtc\") " +
                $"SELECT {NewGuidSql}, a.\"CampaignId\", '{ability}', '{Ability.Name(ability)}', {i}, " +
                $"{stamp}, {origin}, NULL FROM (SELECT DISTINCT \"CampaignId\" FROM main.\"Actors\") AS a " +
                $"WHERE NOT EXISTS (SELECT 1 FROM main.\"Attributes\" x " +
                $"  WHERE x.\"CampaignId\" = a.\"CampaignId\" AND x.\"Name\" = '{ability}')");
        }

        // Each pass adds one score row per old character whose id has a row in main.Actors, in a
        // campaign that holds this ability. A character without that Actors row gets no score
        // rows.
        foreach (var ability in Ability.All)
        {
            // The old column is looked up by the name Ability.Name returns, the same text written
            // into LongName. The attribute row is matched by the short ability name stored in
            // Name.
            var longName = Ability.Name(ability);

            // A character whose score was never entered stays 10. 0 is not a score.
            var value = oldColumns.Contains(longName)
                ? $"CASE WHEN c.\"{longName}\" > 0 THEN c.\"{longName}\" ELSE 10 END"
                : "10";

            // A stored score above 0 is kept; 0, a negative or NULL becomes 10. For example, 15
            // stays 15, and NULL > 0 is not true, so the ELSE branch applies. When the old table
            // has no such column, every character gets 10. Save proficiency comes from the old
            // comma-joined SaveProficiencies list.
            Execute(connection,
                $"INSERT INTO main.\"CharacterAttributes\" (\"Id\", \"CharacterId\", \"AttributeId\", \"Value\", " +
                $"\"IsSaveProficient\", \"UpdatedUtc\", \"OriginNodeId\", \"DeletedUtc\") " +
                $"SELECT {NewGuidSql}, c.\"Id\", t.\"Id\", {value}, " +
                $"{Holds(oldColumns, "SaveProficiencies", ability)}, " +
                $"{stamp}, {origin}, NULL FROM previous.\"Characters\" AS c " +
                $"JOIN main.\"Actors\" AS a ON a.\"Id\" = c.\"Id\" " +
                $"JOIN main.\"Attributes\" AS t ON t.\"CampaignId\" = a.\"CampaignId\" AND t.\"Name\" = '{ability}'");
        }

        // Unlike scores, skills go in for every old character without the Actors join, one row per
        // name in Skill.All, keyed by the skill's name rather than by an attribute row.
        // Proficiency and expertise come from the old comma-joined lists, or 0 where those columns
        // are missing.
        foreach (var skill in Skill.All)
        {
            Execute(connection,
                $"INSERT INTO main.\"CharacterSkills\" (\"Id\", \"CharacterId\", \"Name\", \"IsProficient\", " +
                $"\"HasExpertise\", \"UpdatedUtc\", \"OriginNodeId\", \"DeletedUtc\") " +
                $"SELECT {NewGuidSql}, c.\"Id\", '{skill}', {Holds(oldColumns, "SkillProficiencies", skill)}, " +
                $"{Holds(oldColumns, "SkillExpertise", skill)}, {stamp}, {origin}, NULL " +
                $"FROM previous.\"Characters\" AS c");
        }
    }

    /// <summary>
    /// SQL that is 1 when a comma-joined column holds a name. Both ', ' and ',' separators
    /// are accepted.
    /// </summary>
    private static string Holds(List<string> oldColumns, string column, string value)
    {
        // When the old table lacks the column, the flag is the constant 0 for every row.
        if (!oldColumns.Contains(column))
        {
            return "0";
        }

        // Turns ', ' into ',', wraps the list in commas and looks for ',name,', so a name matches
        // only a whole item. 'Athletics, Stealth' becomes ',Athletics,Stealth,' and matches
        // Stealth, while 'Sleight of Hand' does not match a search for Sleight. NULL becomes ',,'
        // and matches nothing. SQLite's LIKE ignores ASCII case. The SQL refers to alias c, so the
        // calling query must name the old Characters table c.
        return
            $"(CASE WHEN (',' || replace(COALESCE(c.\"{column}\", ''), ', ', ',') || ',') " +
            $"LIKE '%,{value},%' THEN 1 ELSE 0 END)";
    }

    /// <summary>
    /// Runs one statement on the caller's open connection, without parameters or a transaction of
    /// its own. A failing statement throws a DbException up to UpgradeSaveFile's catch.
    /// </summary>
    private static void Execute(System.Data.Common.DbConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    private static List<string> ReadColumns(
        System.Data.Common.DbConnection connection, string schema, string table) =>
        ReadStrings(connection, $"SELECT name FROM pragma_table_info('{table}', '{schema}')");

    /// <summary>Reads the required-column list (name, declared SQL type) as parsed by the engine.</summary>
    private static List<(string Name, string Type)> ReadRequiredColumnsWithoutDefault(
        System.Data.Common.DbConnection connection, string schema, string table)
    {
        // Keeps NOT NULL columns with no declared default that are outside the primary key. These
        // are the columns an INSERT that leaves them out would fail on.
        using var command = connection.CreateCommand();
        command.CommandText =
            $"SELECT name, type FROM pragma_table_info('{table}', '{schema}') " +
            "WHERE \"notnull\" = 1 AND dflt_value IS NULL AND pk = 0";
        var results = new List<(string, string)>();
        try
        {
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // A NULL declared type is read as '', which later selects the '' filler.
                results.Add((reader.GetString(0), reader.IsDBNull(1) ? "" : reader.GetString(1)));
            }
        }
        catch (System.Data.Common.DbException)
        {
            // Table missing from this version's schema - nothing to carry.
            return new List<(string, string)>();
        }
        return results;
    }

    /// <summary>Empty rather than a throw: a table a given build does not have simply has no
    /// columns to carry.</summary>
    private static List<string> ReadStrings(System.Data.Common.DbConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        var results = new List<string>();
        try
        {
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                results.Add(reader.GetString(0));
            }
        }
        catch (System.Data.Common.DbException)
        {
            // Any database error, not only a missing table, becomes an empty list, which callers
            // treat as nothing to carry. For example, a failing table list makes CopyRowsFrom copy
            // no table at all.
            return new List<string>();
        }
        return results;
    }

    /// <summary>
    /// Uses the first embedded resource whose name ends with the current SaveFileName, compared
    /// ordinally. Manifest names carry a namespace prefix, which is why EndsWith is used rather
    /// than equality.
    /// </summary>
    private static void TryCopyShippedDatabase(string dbPath)
    {
        var assembly = typeof(GameAccountantDbContext).Assembly;
        var resource = assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith(SaveFileName, StringComparison.Ordinal));
        if (resource is null)
        {
            // With no matching resource, nothing is written, and CreateDefault's EnsureCreated
            // later builds a new file from the model.
            return;
        }

        // Write to a temp file first, then rename.
        // Avoids corruption if the process dies mid-copy.
        var tmpPath = dbPath + ".tmp";
        try
        {
            // The ! relies on the name having just come from GetManifestResourceNames. The inner
            // using blocks close both streams before the move, so the rename does not meet an open
            // handle.
            using (var stream = assembly.GetManifestResourceStream(resource)!)
            using (var file = File.Create(tmpPath))
            {
                stream.CopyTo(file);
            }

            // Rename without overwrite; both callers reach this only after finding dbPath absent.
            // Until the rename succeeds dbPath does not exist, so a partly written copy is not
            // taken for the save.
            File.Move(tmpPath, dbPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The original I/O error is swallowed, so the caller goes on without a file. Deleting
            // the .tmp is tried once, and its own failure is ignored.
            try { File.Delete(tmpPath); } catch (Exception cleanupError) when (cleanupError is IOException or UnauthorizedAccessException) { /* best-effort cleanup */ }
        }
    }

    /// <summary>
    /// Deletes stale shipped save copies from the Assets folder beside the executable; the
    /// starter save ships as an embedded resource instead.
    /// </summary>
    private static void TryRemoveStaleShippedDatabases()
    {
        // Deletes every file in Assets matching gameaccountant_v*.db, including the current
        // version's name. The save directory lies under local application data, a different
        // folder. If Assets is missing there is nothing to do.
        try
        {
            var assets = Path.Combine(AppContext.BaseDirectory, "Assets");
            if (!Directory.Exists(assets))
            {
                return;
            }

            foreach (var path in Directory.EnumerateFiles(assets, "gameaccountant_v*.db"))
            {
                // An error stops the loop at that file; files not yet reached stay until a later
                // start.
                File.Delete(path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Cosmetic cleanup. The copy above is the part that must not fail.
        }
    }

    /// <summary>
    /// EF Core builds this model once per context type and caches it, so this runs once per process
    /// rather than per context. Instance values such as CurrentCampaignId therefore matter only
    /// inside query filter lambdas, where EF reads them from the context running each query. Seed
    /// rows declared here reach a file only when EnsureCreated creates it.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // ActionLog rows live in the AttackLogs table, and raw SQL must use that name.
        modelBuilder.Entity<ActionLog>().ToTable("AttackLogs");

        // Fixed ids make every newly created save identical. Name is unique across the table, so
        // two weapons cannot share a name.
        modelBuilder.Entity<Weapon>(e =>
        {
            e.HasKey(w => w.Id);
            e.HasIndex(w => w.Name).IsUnique();
            e.HasData(
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000001"), Name = "Crossbow", StatBlockText = "Crossbow: **+3** to hit, **1d8 + 1** damage, Two-Handed, No Mastery", DamageDice = "1d8" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000002"), Name = "Dagger", StatBlockText = "Dagger: **+3** to hit, **1d4 + 1** damage, Light, Thrown (20/60), No Mastery", DamageDice = "1d4" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000003"), Name = "Greataxe +1", StatBlockText = "Greataxe +1: **+6** to hit, **1d12 + 4** damage, Heavy, Two-Handed, Mastery (Cleave)", DamageDice = "1d12" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000004"), Name = "Greataxe", StatBlockText = "Greataxe: **+5** to hit, **1d12 + 3** damage, Heavy, Two-Handed, Mastery (Cleave)", DamageDice = "1d12" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000005"), Name = "Greatsword", StatBlockText = "Greatsword: **+5** to hit, **2d6 + 3** damage, Heavy, Two-Handed, Mastery (Graze)", DamageDice = "2d6" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000006"), Name = "Hand Axe", StatBlockText = "Hand Axe: **+3** to hit, **1d6 + 1** damage, Light, Thrown (20/60), No Mastery", DamageDice = "1d6" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000007"), Name = "Heavy Crossbow", StatBlockText = "Heavy Crossbow: **+3** to hit, **1d10 + 1** damage, Two-Handed, No Mastery", DamageDice = "1d10" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000008"), Name = "Javelin", StatBlockText = "Javelin: **+3** to hit, **1d6 + 1** damage, Thrown (30/120), No Mastery", DamageDice = "1d6" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000009"), Name = "Longbow", StatBlockText = "Longbow: **+3** to hit, **1d8 + 1** damage, Two-Handed, No Mastery", DamageDice = "1d8" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000010"), Name = "Longsword", StatBlockText = "Longsword: **+5** to hit, **1d8 + 3** damage, Versatile (1d10), No Mastery", DamageDice = "1d8" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000011"), Name = "Shortbow", StatBlockText = "Shortbow: **+3** to hit, **1d6 + 1** damage, Two-Handed, No Mastery", DamageDice = "1d6" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000012"), Name = "Shortsword", StatBlockText = "Shortsword: **+3** to hit, **1d6 + 1** damage, Light, No Mastery", DamageDice = "1d6" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000013"), Name = "Spear", StatBlockText = "Spear: **+3** to hit, **1d6 + 1** damage, Thrown (20/60), No Mastery", DamageDice = "1d6" },
                new Weapon { Id = Guid.Parse("10000000-0000-0000-0000-000000000014"), Name = "Unarmed Combat", StatBlockText = "Unarmed Combat: **+3** to hit, **1d4 + 1** damage, No Mastery", DamageDice = "1d4" });
        });

        // Assignments refer to masteries by Name, not by Id; see the principal key below.
        modelBuilder.Entity<WeaponMastery>(e =>
        {
            e.HasKey(m => m.Id);
            e.HasData(
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000001"), Name = "Cleave", Description = "You might be able to cleave, if you hit and another target is within 5 feet of the original target." },
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000002"), Name = "Graze", Description = "Target takes 3 HP damage on a miss" },
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000003"), Name = "Nick", Description = "Make the Light weapon extra attack during your Attack action instead of as a bonus action" },
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000004"), Name = "Push", Description = "Push a Large or smaller creature up to 10 feet away." },
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000005"), Name = "Sap", Description = "Target has disadvantage on its next attack roll." },
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000006"), Name = "Slow", Description = "Reduce target's speed by 10 feet." },
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000007"), Name = "Topple", Description = "Target must make a Constitution saving throw or fall Prone." },
                new WeaponMastery { Id = Guid.Parse("20000000-0000-0000-0000-000000000008"), Name = "Vex", Description = "Gain Advantage on your next attack roll against this target." });
        });

        modelBuilder.Entity<WeaponMasteryAssignment>(e =>
        {
            e.HasKey(a => a.Id);
            // WeaponName is plain text with no foreign key, so assignments can name weapons the
            // Weapon table lacks, as Battleaxe and Glaive do here.
            e.HasIndex(a => a.WeaponName).IsUnique();
            // HasPrincipalKey makes Name an alternate key of WeaponMastery, so it becomes required
            // and unique. Each MasteryName has to equal a mastery's Name exactly, e.g. Cleave.
            e.HasOne(a => a.Mastery).WithMany().HasForeignKey(a => a.MasteryName).HasPrincipalKey(m => m.Name);
            e.HasData(
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000001"), WeaponName = "Battleaxe", MasteryName = "Topple" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000002"), WeaponName = "Blowgun", MasteryName = "Vex" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000003"), WeaponName = "Club", MasteryName = "Slow" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000004"), WeaponName = "Dagger", MasteryName = "Nick" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000005"), WeaponName = "Dart", MasteryName = "Vex" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000006"), WeaponName = "Flail", MasteryName = "Sap" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000007"), WeaponName = "Glaive", MasteryName = "Graze" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000008"), WeaponName = "Greataxe", MasteryName = "Cleave" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000009"), WeaponName = "Greatclub", MasteryName = "Push" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000010"), WeaponName = "Greatsword", MasteryName = "Graze" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000011"), WeaponName = "Halberd", MasteryName = "Cleave" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000012"), WeaponName = "Hand Crossbow", MasteryName = "Vex" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000013"), WeaponName = "Javelin", MasteryName = "Slow" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000014"), WeaponName = "Lance", MasteryName = "Topple" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000015"), WeaponName = "Light Crossbow", MasteryName = "Nick" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000016"), WeaponName = "Light Hammer", MasteryName = "Slow" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000017"), WeaponName = "Longsword", MasteryName = "Sap" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000018"), WeaponName = "Mace", MasteryName = "Sap" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000019"), WeaponName = "Maul", MasteryName = "Push" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000020"), WeaponName = "Morningstar", MasteryName = "Sap" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000021"), WeaponName = "Pike", MasteryName = "Graze" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000022"), WeaponName = "Quarterstaff", MasteryName = "Topple" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000023"), WeaponName = "Rapier", MasteryName = "Vex" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000024"), WeaponName = "Scimitar", MasteryName = "Nick" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000025"), WeaponName = "Shortsword", MasteryName = "Nick" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000026"), WeaponName = "Sling", MasteryName = "Slow" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000027"), WeaponName = "Spear", MasteryName = "Sap" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000028"), WeaponName = "Trident", MasteryName = "Topple" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000029"), WeaponName = "War Pick", MasteryName = "Sap" },
                new WeaponMasteryAssignment { Id = Guid.Parse("30000000-0000-0000-0000-000000000030"), WeaponName = "Warhammer", MasteryName = "Push" });
        });

        modelBuilder.Entity<Option>(e =>
        {
            e.HasKey(o => o.Id);
            e.HasIndex(o => o.Name).IsUnique();
            e.HasData(
                new Option { Id = Guid.Parse("60000000-0000-0000-0000-000000000001"), Name = "Frenzied", Description = "Raging and Reckless Attack combined.  \nAdd +2 (rage) to damage and also +2d6 (frenzy) on the first target hit per turn  \n" });
        });

        modelBuilder.Entity<Actor>(e =>
        {
            // Raw SQL in this class names main."Actors" and previous."Characters" and joins them
            // on Id, so renaming either table means changing those strings too.
            e.ToTable("Actors");
            // Live rows are unique per (campaign, name); deleted rows keep their name.
            e.HasIndex(a => new { a.CampaignId, a.Name })
                .IsUnique()
                .HasFilter("\"DeletedUtc\" IS NULL");
        });

        // Fixed ids shared by every seed set that belongs to the two starter characters: scores,
        // counters, actions and damage modifiers.
        var boudicca = Guid.Parse("40000000-0000-0000-0000-000000000001");
        var jebb = Guid.Parse("40000000-0000-0000-0000-000000000002");

        modelBuilder.Entity<Character>(e =>
        {
            e.ToTable("Characters");
            // Points at the int-keyed CharacterType; both seeded characters use 1, which the
            // CharacterType seed names PC.
            e.HasOne<CharacterType>().WithMany().HasForeignKey(c => c.CharacterTypeId);

            e.HasData(
                new Character
                {
                    Id = boudicca,
                    CampaignId = Campaign.SundayId,
                    Name = "Boudicca",
                    Class = "Barbarian",
                    Level = 3,
                    HitDieSides = 12,
                    PrimaryAbilityBonus = 3,
                    InitiativeBonus = 1,
                    CurrentWeapon = "Greataxe +1",
                    CharacterTypeId = 1,
                },
                new Character
                {
                    Id = jebb,
                    CampaignId = Campaign.SundayId,
                    Name = "Jebb",
                    Class = "Druid",
                    Level = 3,
                    HitDieSides = 12,
                    PrimaryAbilityBonus = 3,
                    InitiativeBonus = 1,
                    CurrentWeapon = "Greataxe +1",
                    CharacterTypeId = 1,
                    SpellcastingAbility = "Wis",
                });
        });

        // The six abilities, seeded into every campaign so each campaign owns its own rows.
        var abilities = new[]
        {
            ("Str", "Strength"), ("Dex", "Dexterity"), ("Con", "Constitution"),
            ("Int", "Intelligence"), ("Wis", "Wisdom"), ("Cha", "Charisma"),
        };
        // One row per campaign and ability, 4 × 6 = 24 in all, with keys from AttributeId so each
        // new save gets the same ids. For example, campaign index 1 and ability index 0 give
        // 85000000-0000-0000-0002-000000000001, Sunday's Str row.
        var seededAttributes = new List<CampaignAttribute>();
        // The position in this array is the campaign number AttributeId receives: 0 SRD, 1 Sunday,
        // 2 Wednesday, 3 BowlWars. SeedAttribute relies on index 1 being Sunday.
        var allCampaignIds = new[]
        {
            Campaign.SrdId,
            Campaign.SundayId,
            Campaign.WednesdayId,
            Campaign.BowlWarsId,
        };

        for (var campaign = 0; campaign < allCampaignIds.Length; campaign++)
        {
            for (var i = 0; i < abilities.Length; i++)
            {
                // DisplayOrder is the index in the abilities array, so Str is 0 and Cha is 5 in
                // every campaign.
                seededAttributes.Add(new CampaignAttribute
                {
                    Id = AttributeId(campaign, i),
                    CampaignId = allCampaignIds[campaign],
                    Name = abilities[i].Item1,
                    LongName = abilities[i].Item2,
                    DisplayOrder = i,
                });
            }
        }

        modelBuilder.Entity<CampaignAttribute>(e =>
        {
            // Stored in the table Attributes, the name used by the uppercase pass and the pivot
            // SQL.
            e.ToTable("Attributes");
            // Each attribute row belongs to one campaign, so the same ability exists once per
            // campaign, each copy with its own key.
            e.HasOne<Campaign>().WithMany().HasForeignKey(a => a.CampaignId);

            // Deleted rows keep their name, so uniqueness only holds across live rows.
            e.HasIndex(a => new { a.CampaignId, a.Name })
                .IsUnique()
                .HasFilter("\"DeletedUtc\" IS NULL");

            // NOCASE makes key comparisons on Id ignore case, so an old lowercase key still
            // matches its uppercase form.
            e.Property(a => a.Id).UseCollation(CaseInsensitiveKey);
            e.HasData(seededAttributes);
        });

        modelBuilder.Entity<CharacterAttribute>(e =>
        {
            // A score row belongs to a character and to one campaign's copy of an attribute.
            e.HasOne<Character>().WithMany().HasForeignKey(a => a.CharacterId);

            // One row is exactly one character/attribute pair; the database says so rather than
            // leaving two rows to disagree about a score.
            e.HasOne<CampaignAttribute>().WithMany().HasForeignKey(a => a.AttributeId)
                .OnDelete(DeleteBehavior.Restrict);
            // Together with Restrict above, this means an attribute that still has score rows
            // cannot be deleted outright.
            e.HasIndex(a => new { a.CharacterId, a.AttributeId }).IsUnique();

            e.Property(a => a.Id).UseCollation(CaseInsensitiveKey);
            // Uses the same NOCASE collation as the Attributes Id it refers to, so mixed-case keys
            // still join and still collide in the unique pair.
            e.Property(a => a.AttributeId).UseCollation(CaseInsensitiveKey);

            // Twelve score rows, six per starter character, each pointing at Sunday's attribute
            // copy through SeedAttribute. The third argument is the ability index in the abilities
            // array (0 is Str, 4 is Wis), and the last says whether the character has save
            // proficiency in it.
            e.HasData(
                SeedAttribute("84000000-0000-0000-0000-000000000001", boudicca, 0, 16, true),
                SeedAttribute("84000000-0000-0000-0000-000000000002", boudicca, 1, 12, false),
                SeedAttribute("84000000-0000-0000-0000-000000000003", boudicca, 2, 14, true),
                SeedAttribute("84000000-0000-0000-0000-000000000004", boudicca, 3, 8, false),
                SeedAttribute("84000000-0000-0000-0000-000000000005", boudicca, 4, 12, false),
                SeedAttribute("84000000-0000-0000-0000-000000000006", boudicca, 5, 10, false),
                SeedAttribute("84000000-0000-0000-0000-000000000007", jebb, 0, 10, false),
                SeedAttribute("84000000-0000-0000-0000-000000000008", jebb, 1, 12, false),
                SeedAttribute("84000000-0000-0000-0000-000000000009", jebb, 2, 14, false),
                SeedAttribute("84000000-0000-0000-0000-00000000000a", jebb, 3, 12, true),
                SeedAttribute("84000000-0000-0000-0000-00000000000b", jebb, 4, 16, true),
                SeedAttribute("84000000-0000-0000-0000-00000000000c", jebb, 5, 10, false));
        });

        modelBuilder.Entity<CharacterSkill>(e =>
        {
            e.HasOne<Character>().WithMany().HasForeignKey(s => s.CharacterId);
            // One row per skill per character.
            e.HasIndex(s => new { s.CharacterId, s.Name }).IsUnique();
            // NOCASE on Id, matching the other identifier columns that the uppercase pass
            // rewrites.
            e.Property(s => s.Id).UseCollation(CaseInsensitiveKey);
        });

        // Integer ids 1 to 4 are fixed; characters store the number, e.g. 1 for PC.
        modelBuilder.Entity<CharacterType>(e =>
        {
            e.HasIndex(t => t.Name).IsUnique();
            e.HasData(
                new CharacterType { Id = 1, Name = "PC" },
                new CharacterType { Id = 2, Name = "NPC" },
                new CharacterType { Id = 3, Name = "Monster" },
                new CharacterType { Id = 4, Name = "Beast" }
            );
        });

        // Currency: baked SRD coinage. Actor purses reference these ids.
        modelBuilder.Entity<Coinage>(e =>
        {
            // Label is unique among live rows only, so a soft-deleted coin keeps its label while a
            // new row reuses it. Purses reference these fixed ids.
            e.HasIndex(c => c.Label).IsUnique()
             .HasFilter("\"DeletedUtc\" IS NULL");
            e.HasData(
                new Coinage { Id = Guid.Parse("b1000000-0000-0000-0000-000000000001"), Label = "Copper", Abbreviation = "cp", CopperValue = 1 },
                new Coinage { Id = Guid.Parse("b1000000-0000-0000-0000-000000000002"), Label = "Silver", Abbreviation = "sp", CopperValue = 10 },
                new Coinage { Id = Guid.Parse("b1000000-0000-0000-0000-000000000003"), Label = "Electrum", Abbreviation = "ep", CopperValue = 50 },
                new Coinage { Id = Guid.Parse("b1000000-0000-0000-0000-000000000004"), Label = "Gold", Abbreviation = "gp", CopperValue = 100 },
                new Coinage { Id = Guid.Parse("b1000000-0000-0000-0000-000000000005"), Label = "Platinum", Abbreviation = "pp", CopperValue = 1000 }
            );
        });

        // The unique pair is not filtered by DeletedUtc, so a soft-deleted purse entry still
        // blocks a new row for the same actor and coin.
        modelBuilder.Entity<ActorCoinage>(e =>
        {
            e.HasOne<Actor>().WithMany().HasForeignKey(ac => ac.ActorId);
            e.HasOne<Coinage>().WithMany().HasForeignKey(ac => ac.CoinageId);
            e.HasIndex(ac => new { ac.ActorId, ac.CoinageId }).IsUnique();
        });

        // An actor can have many audit rows, so ActorId gets a plain index for lookups by actor.
        modelBuilder.Entity<BankAudit>(e =>
        {
            e.HasOne<Actor>().WithMany().HasForeignKey(a => a.ActorId);
            e.HasOne<Coinage>().WithMany().HasForeignKey(a => a.CoinageId);
            e.HasIndex(a => a.ActorId);
        });

        // One seeded settings row pointing at Sunday. The upgrade path re-syncs CampaignName from
        // the campaign row that CampaignId points at.
        modelBuilder.Entity<AppSettings>()
            .HasData(
                new AppSettings
                {
                    Id = Guid.Parse("50000000-0000-0000-0000-000000000001"),
                    CampaignName = "Sunday",
                    CampaignId = Campaign.SundayId
                }
            );

        // Counters hang off characters by CharacterId. Several seeded actions name them by Label
        // text rather than by id, e.g. CounterLabel Potions.
        modelBuilder.Entity<Counter>()
            .HasData(
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000001"), CharacterId = boudicca, Label = "Rages Available", ShortLabel = "Rages", Count = 2 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000002"), CharacterId = boudicca, Label = "Potions", ShortLabel = "Potions", Count = 2 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000003"), CharacterId = jebb, Label = "Rages Available", ShortLabel = "Rages", Count = 2 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000004"), CharacterId = jebb, Label = "Potions", ShortLabel = "Potions", Count = 2 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000005"), CharacterId = boudicca, Label = "Heroic Inspiration", ShortLabel = "Inspiration", Count = 0 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000006"), CharacterId = jebb, Label = "Heroic Inspiration", ShortLabel = "Inspiration", Count = 1 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000007"), CharacterId = boudicca, Label = "Hit Dice Available", ShortLabel = "Hit Dice", Count = 3 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000008"), CharacterId = jebb, Label = "Hit Dice Available", ShortLabel = "Hit Dice", Count = 3 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000009"), CharacterId = boudicca, Label = "Death Saves", ShortLabel = "Death Saves", Count = 3 },
                new Counter { Id = Guid.Parse("70000000-0000-0000-0000-000000000010"), CharacterId = jebb, Label = "Death Saves", ShortLabel = "Death Saves", Count = 3 }
            );

        // These repeat ids from the Weapon seed so actions can point at them. The Greataxe +1
        // action uses the plain Greataxe row and adds MagicBonus 1.
        var greataxeId = Guid.Parse("10000000-0000-0000-0000-000000000004");
        var greatswordId = Guid.Parse("10000000-0000-0000-0000-000000000005");
        var handAxeId = Guid.Parse("10000000-0000-0000-0000-000000000006");
        var shortbowId = Guid.Parse("10000000-0000-0000-0000-000000000011");
        var spearId = Guid.Parse("10000000-0000-0000-0000-000000000013");

        // ActionSlot restarts at 1 in each Group for each character, e.g. MainWeapon 1 to 5 and
        // MainOther 1 to 5. Labels are distinct per character, as the filtered unique index on
        // (CharacterId, Label) declared further down requires of live rows.
        modelBuilder.Entity<CharacterAction>()
            .HasData(
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000001"), CharacterId = boudicca, Group = "MainWeapon", Kind = "Attack", Label = "Greataxe +1", ActionSlot = 1, WeaponId = greataxeId, ToHitBonus = 5, AbilityBonus = 3, MagicBonus = 1 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000002"), CharacterId = boudicca, Group = "MainWeapon", Kind = "Attack", Label = "Greatsword", ActionSlot = 2, WeaponId = greatswordId, ToHitBonus = 5, AbilityBonus = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000003"), CharacterId = boudicca, Group = "MainWeapon", Kind = "Attack", Label = "Shortbow", ActionSlot = 3, WeaponId = shortbowId, ToHitBonus = 3, AbilityBonus = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000004"), CharacterId = boudicca, Group = "MainWeapon", Kind = "Attack", Label = "Hand Axe", ActionSlot = 4, WeaponId = handAxeId, ToHitBonus = 3, AbilityBonus = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000005"), CharacterId = boudicca, Group = "MainWeapon", Kind = "Attack", Label = "Spear", ActionSlot = 5, WeaponId = spearId, ToHitBonus = 3, AbilityBonus = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000006"), CharacterId = boudicca, Group = "MainOther", Kind = "Utility", Label = "Grapple", ActionSlot = 1, ToHitBonus = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000007"), CharacterId = boudicca, Group = "MainOther", Kind = "Utility", Label = "Shove", ActionSlot = 2, ToHitBonus = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000008"), CharacterId = boudicca, Group = "MainOther", Kind = "Utility", Label = "Disengage", ActionSlot = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000009"), CharacterId = boudicca, Group = "MainOther", Kind = "Utility", Label = "Dodge", ActionSlot = 4 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000010"), CharacterId = boudicca, Group = "MainOther", Kind = "Roll", Label = "Potion (12 HP)", ActionSlot = 5, RollExpression = "2d4+2", CounterLabel = "Potions" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000011"), CharacterId = boudicca, Group = "Option", Kind = "Toggle", Label = "Raging", ActionSlot = 1, ConditionName = "Raging" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000012"), CharacterId = boudicca, Group = "Option", Kind = "Toggle", Label = "Reckless", ActionSlot = 2, ConditionName = "Reckless" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000013"), CharacterId = boudicca, Group = "Option", Kind = "Toggle", Label = "Frenzied", ActionSlot = 3, ConditionName = "Frenzied" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000014"), CharacterId = boudicca, Group = "Option", Kind = "Toggle", Label = "Advantage", ActionSlot = 4, ConditionName = "Advantage" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000015"), CharacterId = boudicca, Group = "Option", Kind = "Toggle", Label = "Disadvantage", ActionSlot = 5, ConditionName = "Disadvantage" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000016"), CharacterId = boudicca, Group = "Option", Kind = "Toggle", Label = "Savage Attack", ActionSlot = 6, ConditionName = "Savage Attack" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000017"), CharacterId = boudicca, Group = "Bonus", Kind = "Utility", Label = "Start Rage", ActionSlot = 1, ConditionName = "Raging", CounterLabel = "Rages Available" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000018"), CharacterId = boudicca, Group = "Bonus", Kind = "Utility", Label = "Continue Rage", ActionSlot = 2, ConditionName = "Raging" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000019"), CharacterId = boudicca, Group = "Bonus", Kind = "Roll", Label = "Use Potion", ActionSlot = 3, RollExpression = "2d4+2", CounterLabel = "Potions" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000020"), CharacterId = boudicca, Group = "Bonus", Kind = "Utility", Label = "Two-Weapon", ActionSlot = 4 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000021"), CharacterId = boudicca, Group = "Free", Kind = "Utility", Label = "Use HP Die", ActionSlot = 1, CounterLabel = "Hit Dice Available" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000022"), CharacterId = boudicca, Group = "Free", Kind = "Utility", Label = "Initiative", ActionSlot = 2 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000031"), CharacterId = jebb, Group = "MainOther", Kind = "Utility", Label = "Shove", ActionSlot = 1, ToHitBonus = 1 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000032"), CharacterId = jebb, Group = "MainOther", Kind = "Utility", Label = "Disengage", ActionSlot = 2 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000033"), CharacterId = jebb, Group = "MainOther", Kind = "Utility", Label = "Dodge", ActionSlot = 3 },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000034"), CharacterId = jebb, Group = "MainOther", Kind = "Roll", Label = "Potion (12 HP)", ActionSlot = 4, RollExpression = "2d4+2", CounterLabel = "Potions" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000035"), CharacterId = jebb, Group = "Option", Kind = "Toggle", Label = "Concentrating", ActionSlot = 1, ConditionName = "Concentrating" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000036"), CharacterId = jebb, Group = "Option", Kind = "Toggle", Label = "Advantage", ActionSlot = 2, ConditionName = "Advantage" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000037"), CharacterId = jebb, Group = "Option", Kind = "Toggle", Label = "Disadvantage", ActionSlot = 3, ConditionName = "Disadvantage" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000038"), CharacterId = jebb, Group = "Free", Kind = "Utility", Label = "Use HP Die", ActionSlot = 1, CounterLabel = "Hit Dice Available" },
                new CharacterAction { Id = Guid.Parse("80000000-0000-0000-0000-000000000039"), CharacterId = jebb, Group = "Free", Kind = "Utility", Label = "Initiative", ActionSlot = 2 });

        // Both characters have a modifier labelled Critical; the (CharacterId, Label) index below
        // allows this because the characters differ.
        modelBuilder.Entity<DamageModifier>()
            .HasData(
                new DamageModifier { Id = Guid.Parse("81000000-0000-0000-0000-000000000001"), CharacterId = boudicca, Label = "Critical", Order = 20, Kind = "ScaleDice", Expression = "2", TriggerOnCritical = true },
                new DamageModifier { Id = Guid.Parse("81000000-0000-0000-0000-000000000002"), CharacterId = boudicca, Label = "Frenzy", Order = 30, Kind = "AppendDice", Expression = "2d6", CriticalExpression = "4d6", TriggerConditionName = "Frenzied" },
                new DamageModifier { Id = Guid.Parse("81000000-0000-0000-0000-000000000003"), CharacterId = boudicca, Label = "Savage", Order = 50, Kind = "Wrap", Expression = "2{{{0}}}kh1", TriggerConditionName = "Savage Attack" },
                new DamageModifier { Id = Guid.Parse("81000000-0000-0000-0000-000000000004"), CharacterId = boudicca, Label = "Rage", Order = 60, Kind = "AppendFlat", Expression = "2", TriggerConditionName = "Raging" },
                new DamageModifier { Id = Guid.Parse("81000000-0000-0000-0000-000000000011"), CharacterId = jebb, Label = "Critical", Order = 20, Kind = "ScaleDice", Expression = "2", TriggerOnCritical = true });

        // Seeded roll definitions keep fixed ids so every save agrees on them.
        var boudiccaFrenzy = Guid.Parse("82000000-0000-0000-0000-000000000001");
        var boudiccaMagicMissile = Guid.Parse("82000000-0000-0000-0000-000000000002");

        // Parts link to these definitions by the fixed ids above, so a changed id must also change
        // in the RollPart seeds.
        modelBuilder.Entity<RollDefinition>()
            .HasData(
                new RollDefinition { Id = boudiccaFrenzy, Label = "Frenzied Attack", Description = "A greataxe swung in a frenzied rage.", Group = "MainWeapon" },
                new RollDefinition { Id = boudiccaMagicMissile, Label = "Magic Missile", Description = "Three darts of force, each striking automatically.", Group = "Spell" });

        // The building blocks of the seeded rolls, in resolution order.
        modelBuilder.Entity<RollPart>()
            .HasData(
                new RollPart { Id = Guid.Parse("83000000-0000-0000-0000-000000000001"), RollDefinitionId = boudiccaFrenzy, Order = 10, Kind = "Attack", Label = "Greataxe", Ability = "Str", AddAbilityModifier = true, AddProficiency = true },
                new RollPart { Id = Guid.Parse("83000000-0000-0000-0000-000000000002"), RollDefinitionId = boudiccaFrenzy, Order = 20, Kind = "Damage", Label = "Base", Expression = "1d12", Ability = "Str", AddAbilityModifier = true, AppliesWhen = "OnHit", CritRule = "DoubleDice", DamageType = "slashing" },
                new RollPart { Id = Guid.Parse("83000000-0000-0000-0000-000000000003"), RollDefinitionId = boudiccaFrenzy, Order = 30, Kind = "Damage", Label = "Frenzy", Expression = "2d6", AppliesWhen = "OnHit", TriggerConditionName = "Frenzied", CritRule = "Extra", CriticalExpression = "2d6" },
                new RollPart { Id = Guid.Parse("83000000-0000-0000-0000-000000000005"), RollDefinitionId = boudiccaFrenzy, Order = 40, Kind = "Wrap", Label = "Savage", Expression = "2{{0}}kh1", AppliesWhen = "OnHit", TriggerConditionName = "Savage Attack" },
                new RollPart { Id = Guid.Parse("83000000-0000-0000-0000-000000000004"), RollDefinitionId = boudiccaFrenzy, Order = 50, Kind = "Damage", Label = "Rage", FlatBonus = 2, AppliesWhen = "OnHit", TriggerConditionName = "Raging" },

                new RollPart { Id = Guid.Parse("83000000-0000-0000-0000-000000000011"), RollDefinitionId = boudiccaMagicMissile, Order = 10, Kind = "Damage", Label = "Dart", Expression = "1d4", FlatBonus = 1, Repeat = 3, RepeatMode = "Separate", DamageType = "force", ScalesWith = "SlotLevel", ScaleRepeat = 1 },
                new RollPart { Id = Guid.Parse("83000000-0000-0000-0000-000000000012"), RollDefinitionId = boudiccaMagicMissile, Order = 20, Kind = "Effect", Label = "Each dart hits automatically, and they may be split between any targets you can see. Cast from a higher slot, raise the number of darts." });

        // These four ids must match allCampaignIds above, since the seeded Attributes rows
        // reference them through a foreign key. Name is unique among live campaigns only.
        modelBuilder.Entity<Campaign>(e =>
        {
            e.HasIndex(c => c.Name).IsUnique().HasFilter("\"DeletedUtc\" IS NULL");
            e.HasData(
                new Campaign { Id = Campaign.SrdId, Name = "SRD" },
                new Campaign { Id = Campaign.SundayId, Name = "Sunday" },
                new Campaign { Id = Campaign.WednesdayId, Name = "Wednesday" },
                new Campaign { Id = Campaign.BowlWarsId, Name = "BowlWars" });
        });

        modelBuilder.Entity<Spell>(e =>
        {
            // Name is unique across every campaign, not per campaign, and the index ignores
            // DeletedUtc.
            e.HasIndex(s => s.Name).IsUnique();
            // The seeded spells are SRD content.
            foreach (var spell in SpellSeedData.All)
            {
                // Every seeded spell is assigned to SRD before HasData registers it.
                spell.CampaignId = Campaign.SrdId;
            }

            e.HasData(SpellSeedData.All);
        });

        modelBuilder.Entity<KnownSpell>(e =>
        {
            // The pair is unique even across deleted rows, so a soft-deleted known spell blocks a
            // new row for the same character and spell.
            e.HasIndex(k => new { k.CharacterId, k.SpellId }).IsUnique();
        });

        modelBuilder.Entity<AvailableItem>(e =>
        {
            // Deleted rows keep their name, so uniqueness only holds across live rows.
            e.HasIndex(i => i.Name).IsUnique()
             .HasFilter("\"DeletedUtc\" IS NULL");
            // A magic item's catalog row can leave; the reference is cleared rather than the
            // delete being refused.
            e.HasOne<MagicItem>().WithMany().HasForeignKey(i => i.MagicItemId).OnDelete(DeleteBehavior.SetNull);
            // HasData is called twice on this entity, adding the plain item seeds and the
            // magic-item rows to one seed set. A key used in both would make model building fail.
            e.HasData(ItemSeedData.All);
            // The SRD magic-item catalog.
            e.HasData(MagicItemSeedData.Items);
        });

        modelBuilder.Entity<MagicItem>(e =>
        {
            // The catalog itself is seeded from MagicItemSeedData.All, while its Items set goes
            // into AvailableItem above. Older saves are topped up by MagicItemSeedData.EnsureAll
            // in CreateDefault.
            e.HasKey(m => m.Id);
            e.HasData(MagicItemSeedData.All);
        });

        // A character's gear belongs to one actor.
        modelBuilder.Entity<ActorInventory>(e =>
        {
            // Item names are unique per actor including deleted rows, since this index has no
            // filter.
            e.HasOne<Actor>().WithMany().HasForeignKey(i => i.ActorId);
            // A magic item or counter can be deleted; the gear row merely stops pointing at it.
            e.HasOne<MagicItem>().WithMany().HasForeignKey(i => i.MagicItemId).OnDelete(DeleteBehavior.SetNull);
            e.HasOne<Counter>().WithMany().HasForeignKey(i => i.CounterId).OnDelete(DeleteBehavior.SetNull);
            // One row per item name per actor.
            e.HasIndex(i => new { i.ActorId, i.Name }).IsUnique();
        });

        /*
         Conditions are data, not engine constants, so a campaign adds its own
         without touching code. The seeded ones are the SRD conditions plus the
         states the starter characters toggle.
         */
        modelBuilder.Entity<Condition>(e =>
        {
            // Live rows are unique per name; a deleted row keeps its name.
            e.HasIndex(c => c.Name).IsUnique().HasFilter("\"DeletedUtc\" IS NULL");
            // All seeded conditions use ConditionTypeId 1. The action and damage seeds name
            // conditions as text, e.g. Raging and Savage Attack, and each such name appears in
            // this list.
            e.HasOne<ConditionType>().WithMany().HasForeignKey(c => c.ConditionTypeId);
            e.HasData(
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000001"), Name = "Blinded", Description = "You can't see and automatically fail any ability check that requires sight. Attack rolls against you have advantage, and your attack rolls have disadvantage.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000002"), Name = "Charmed", Description = "You can't attack the charmer or target them with harmful abilities or magical effects, and the charmer has advantage on any ability check to interact with you socially.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000003"), Name = "Deafened", Description = "You can't hear and automatically fail any ability check that requires hearing.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000004"), Name = "Exhaustion", Description = "A cumulative condition gained from severe hardship. Each level imposes a -2 penalty to D20 Tests and reduces your speed by 5 feet; reaching level 6 kills you. A Long Rest with food and drink removes one level.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000005"), Name = "Frightened", Description = "You have disadvantage on ability checks and attack rolls while the source of your fear is within line of sight, and you can't willingly move closer to it.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000006"), Name = "Grappled", Description = "Your speed becomes 0 and can't benefit from any speed bonus. The condition ends if the grappler is incapacitated or you're removed from their reach.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000007"), Name = "Incapacitated", Description = "You can't take actions, bonus actions, or reactions, and any concentration you're maintaining is broken.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000008"), Name = "Invisible", Description = "You can't be seen without special sense and count as heavily obscured for hiding. Attack rolls against you have disadvantage, and your attack rolls have advantage.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000009"), Name = "Paralyzed", Description = "You're incapacitated and can't move or speak, and you automatically fail Strength and Dexterity saving throws. Attacks against you have advantage, and hits from within 5 feet are critical hits.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000010"), Name = "Petrified", Description = "You're transformed to solid stone along with any nonmagical items you carry, becoming incapacitated, unaware of your surroundings, and resistant to all damage. You automatically fail Strength and Dexterity saves, and attacks against you have advantage.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000011"), Name = "Poisoned", Description = "You have disadvantage on attack rolls and ability checks.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000012"), Name = "Prone", Description = "Your only movement option is to crawl, unless you spend movement equal to half your speed to stand. You have disadvantage on attack rolls, and melee attacks against you from within 5 feet have advantage while other attacks against you have disadvantage.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000013"), Name = "Restrained", Description = "Your speed becomes 0 and you have disadvantage on Dexterity saving throws. Attack rolls against you have advantage, and your attack rolls have disadvantage.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000014"), Name = "Stunned", Description = "You're incapacitated, can't move, and can speak only falteringly. You automatically fail Strength and Dexterity saves, and attacks against you have advantage.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000015"), Name = "Unconscious", Description = "You're incapacitated, can't move or speak, and are unaware of your surroundings. You drop what you're holding and fall prone, automatically fail Strength and Dexterity saves, and attacks against you have advantage, with hits from within 5 feet being critical hits.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000016"), Name = "Concentrating", Description = "You're maintaining concentration on a spell. Taking damage forces a Constitution save (DC 10 or half the damage taken, whichever is higher) or the spell ends, and you can't concentrate on two spells at once.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000017"), Name = "Raging", Description = "You're in a barbaric rage: melee weapon attacks using Strength deal extra damage, you have resistance to bludgeoning, piercing, and slashing damage, and you can't cast spells or concentrate on them.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000018"), Name = "Frenzied", Description = "A frenzied rage lets you make one extra melee weapon attack as a bonus action each turn, but you gain a level of Exhaustion when the rage ends.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000019"), Name = "Reckless", Description = "You're attacking recklessly: you have advantage on melee Strength-based attack rolls this turn, but attack rolls against you have advantage until your next turn.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000020"), Name = "Advantage", Description = "Your next relevant roll is made with advantage: roll twice and use the higher result.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000021"), Name = "Disadvantage", Description = "Your next relevant roll is made with disadvantage: roll twice and use the lower result.", ConditionTypeId = 1 },
                new Condition { Id = Guid.Parse("80000000-0000-0000-0000-000000000022"), Name = "Savage Attack", Description = "Once per turn, when you roll damage for a melee weapon attack, you can reroll the weapon's damage dice and use either total.", ConditionTypeId = 1 });
        });

        // Integer ids 1 to 4 are fixed, and conditions store the number.
        modelBuilder.Entity<ConditionType>(e =>
        {
            e.HasIndex(t => t.Name).IsUnique();
            e.HasData(
                new ConditionType { Id = 1, Name = "SRD52" },
                new ConditionType { Id = 2, Name = "Custom" },
                new ConditionType { Id = 3, Name = "Homebrew" },
                new ConditionType { Id = 4, Name = "Imported" });
        });

        // A second configuration block for CharacterAction; EF merges it with the HasData block
        // above into one entity configuration.
        modelBuilder.Entity<CharacterAction>(e =>
        {
            e.HasOne<Character>()
                .WithMany()
                .HasForeignKey(a => a.CharacterId);
            // A soft-deleted row keeps its name, so uniqueness only holds across live rows.
            e.HasIndex(a => new { a.CharacterId, a.Label })
             .IsUnique()
             .HasFilter("\"DeletedUtc\" IS NULL");
        });

        modelBuilder.Entity<DamageModifier>(e =>
        {
            e.HasOne<Character>()
                .WithMany()
                .HasForeignKey(m => m.CharacterId);
            // A soft-deleted row keeps its label, so uniqueness only holds across live rows.
            e.HasIndex(m => new { m.CharacterId, m.Label })
             .IsUnique()
             .HasFilter("\"DeletedUtc\" IS NULL");
        });

        modelBuilder.Entity<RollDefinition>(e =>
        {
            e.HasOne<Character>()
                .WithMany()
                .HasForeignKey(d => d.CharacterId);
            // Kept non-unique on purpose: sync upserts by key, and a unique index here would
            // reject rows that arrive from another client.
            e.HasIndex(d => new { d.CharacterId, d.Label });
        });

        // A definition's building blocks, in the engine's resolution order.
        modelBuilder.Entity<RollPart>(e =>
        {
            e.HasOne<RollDefinition>()
                .WithMany()
                .HasForeignKey(p => p.RollDefinitionId);
            // Parts are looked up per definition in Order. The index is not unique, so two parts
            // may share an Order value.
            e.HasIndex(p => new { p.RollDefinitionId, p.Order });
            // Sets a database default of None, so a row inserted without this value reads None.
            // Because the column has a default, the upgrade's filler for required columns skips
            // it.
            e.Property(p => p.ScalesWith).HasDefaultValue("None");
        });

        modelBuilder.Entity<CharacterProfile>(e =>
        {
            e.HasOne<Character>()
                .WithMany()
                .HasForeignKey(p => p.CharacterId);
            // At most one profile per character, counting deleted rows.
            e.HasIndex(p => p.CharacterId).IsUnique();
        });

        // A condition affecting one actor; no EF navigations.
        modelBuilder.Entity<ActorCondition>(e =>
        {
            e.HasOne<Actor>().WithMany().HasForeignKey(ac => ac.ActorId);
            e.HasOne<Condition>().WithMany().HasForeignKey(ac => ac.ConditionId);
            // One row per actor and condition, counting deleted rows, since the index has no
            // filter.
            e.HasIndex(ac => new { ac.ActorId, ac.ConditionId })
                .IsUnique();
        });

        // EF reads CurrentCampaignId from the context running each query, so changing the property
        // changes what later queries return without rebuilding the model. SRD rows show in every
        // campaign next to the current one's. Rows these filters hide are reachable only through
        // IgnoreQueryFilters.
        modelBuilder.Entity<Actor>().HasQueryFilter(e => e.DeletedUtc == null && (e.CampaignId == Campaign.SrdId || e.CampaignId == CurrentCampaignId));
        modelBuilder.Entity<Encounter>().HasQueryFilter(e => e.DeletedUtc == null && (e.CampaignId == Campaign.SrdId || e.CampaignId == CurrentCampaignId));
        // Combatants are filtered on DeletedUtc alone and carry no campaign condition of their
        // own.
        modelBuilder.Entity<EncounterCombatant>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<Condition>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<ActorCondition>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<Counter>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<Coinage>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<ActorCoinage>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<BankAudit>().HasQueryFilter(e => e.DeletedUtc == null);
        // A session shows its own campaign plus SRD's reference content.
        modelBuilder.Entity<Spell>().HasQueryFilter(e => e.CampaignId == Campaign.SrdId || e.CampaignId == CurrentCampaignId);
        modelBuilder.Entity<KnownSpell>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<ActionLog>().HasQueryFilter(e => e.DeletedUtc == null && (e.CampaignId == Campaign.SrdId || e.CampaignId == CurrentCampaignId));
        modelBuilder.Entity<AppSettings>().HasQueryFilter(e => e.DeletedUtc == null);
        // Unlike the other campaign filters, this one leaves out SRD's copy. Given the unique
        // (CampaignId, Name) index, each ability name therefore appears once per session.
        modelBuilder.Entity<CampaignAttribute>().HasQueryFilter(e => e.DeletedUtc == null && e.CampaignId == CurrentCampaignId);
        // Score rows carry no campaign; they reach one only through AttributeId.
        modelBuilder.Entity<CharacterAttribute>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<CharacterSkill>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<CharacterAction>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<RollDefinition>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<RollPart>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<CharacterProfile>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<DamageModifier>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<Campaign>().HasQueryFilter(e => e.DeletedUtc == null);
        modelBuilder.Entity<ActorInventory>().HasQueryFilter(e => e.DeletedUtc == null);
        // An unassigned item (CampaignId NULL) belongs to no campaign; it must not leak across sessions,
        // the same way every campaign's own rows stay out of every other campaign's sessions.
        modelBuilder.Entity<AvailableItem>().HasQueryFilter(e => e.DeletedUtc == null && (e.CampaignId == Campaign.SrdId || e.CampaignId == CurrentCampaignId));
        // SRD's magic-item catalog comes along everywhere; anyone else's items stay in their campaign.
        modelBuilder.Entity<MagicItem>().HasQueryFilter(e => e.DeletedUtc == null && (e.CampaignId == Campaign.SrdId || e.CampaignId == CurrentCampaignId));
    }

    /// <summary>
    /// Seeded attribute key for a campaign index (SRD, Sunday, Wednesday, BowlWars) and an
    /// ability index.
    /// </summary>
    internal static Guid AttributeId(int campaign, int ability) =>
        Guid.Parse($"85000000-0000-0000-000{campaign + 1}-00000000000{ability + 1}");

    // A seeded score row against Sunday's copy of an ability.
    internal static CharacterAttribute SeedAttribute(string id, Guid characterId, int ability, int value, bool saveProficient) =>
        new CharacterAttribute
        {
            Id = Guid.Parse(id),
            CharacterId = characterId,
            AttributeId = AttributeId(1, ability),
            Value = value,
            IsSaveProficient = saveProficient,
        };
}
