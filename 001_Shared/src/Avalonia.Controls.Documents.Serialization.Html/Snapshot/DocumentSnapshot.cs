using System.Collections.Generic;
using Avalonia.Controls.Documents.Primitives.DocumentNodes;

namespace Avalonia.Controls.Documents.Serialization.Snapshot;

/// <summary>
/// A built document: its top-level blocks in order.
/// </summary>
internal sealed class DocumentSnapshot(IReadOnlyList<BlockNode> blocks)
{
    /// <summary>
    /// Gets the top-level blocks.
    /// </summary>
    public IReadOnlyList<BlockNode> Blocks { get; } = blocks;
}
