namespace PelreNor.DataPortability;

/// <summary>
/// Whether turning a document into a local .pdf file worked.
/// </summary>
public sealed record SheetFetch(string Path, string Error)
{
	/// <summary>
	/// Success depends only on Error being empty. Path is never checked, and a null Error throws.
	/// </summary>
	public bool Ok => Error.Length == 0;

	/// <param name="path">The .pdf the conversion produced.</param>
	public static SheetFetch Landed(string path) => new(path, string.Empty);

	/// <param name="error">What stopped it.</param>
	public static SheetFetch Failed(string error) => new(string.Empty, error);
}
