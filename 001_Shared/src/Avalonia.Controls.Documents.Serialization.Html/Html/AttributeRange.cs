/// <summary>
/// Locates one attribute inside a tag's content.
/// </summary>
/// <param name="NameStart">The index of the attribute name.</param>
/// <param name="NameLength">The length of the attribute name.</param>
/// <param name="ValueStart">The index of the value, without its quotes.</param>
/// <param name="ValueLength">The length of the value; 0 for an attribute without a value.</param>
internal readonly record struct AttributeRange(int NameStart, int NameLength, int ValueStart, int ValueLength);
