/*
 * Holds one character's free-text descriptive details, linked to the character by CharacterId,
 * along with the write time and origin node that sync merging compares and an optional deletion
 * time.
 */
namespace PelreNor.Entities;

/// <summary>
/// The descriptive half of a character sheet: who the character is rather than what it rolls.
/// </summary>
public class CharacterProfile : ISyncable
{
    public Guid Id { get; set; }
    public Guid CharacterId { get; set; }
    /// <summary>
    /// Each text field defaults to an empty string rather than null.
    /// </summary>
    public string Race { get; set; } = string.Empty;
    public string Background { get; set; } = string.Empty;
    public string Alignment { get; set; } = string.Empty;
    public string Faith { get; set; } = string.Empty;
    public string PlayerName { get; set; } = string.Empty;
    public string Gender { get; set; } = string.Empty;
    public string Age { get; set; } = string.Empty;
    public string Size { get; set; } = string.Empty;
    public string Height { get; set; } = string.Empty;
    public string Weight { get; set; } = string.Empty;
    public string Eyes { get; set; } = string.Empty;
    public string Hair { get; set; } = string.Empty;
    public string Skin { get; set; } = string.Empty;
    public string PersonalityTraits { get; set; } = string.Empty;
    public string Ideals { get; set; } = string.Empty;
    public string Bonds { get; set; } = string.Empty;
    public string Flaws { get; set; } = string.Empty;
    public string Backstory { get; set; } = string.Empty;
    public string Allies { get; set; } = string.Empty;
    public string Proficiencies { get; set; } = string.Empty;
    /// <summary>
    /// When two copies of this row meet in a sync merge, the copy with the later stamp replaces the
    /// other.
    /// </summary>
    public DateTime UpdatedUtc { get; set; }
    /// <summary>
    /// When both stamps are equal, the copy whose node id compares larger, ignoring case, wins on
    /// both sides.
    /// </summary>
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
