namespace PelreNor.DataPortability;

/// <summary>The character an import produced, whether it was new, and what could not be carried over</summary>
public readonly record struct ImportResult(Guid CharacterId, bool Created, IReadOnlyList<string> Notes);
