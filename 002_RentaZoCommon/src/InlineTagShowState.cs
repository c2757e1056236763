namespace RentaZo.Common
{
	/// <summary>
	/// How inline tags are shown in an edited segment: with their names, or short, with their
	/// numbers only.
	/// </summary>
	public enum InlineTagShowState
	{
		ShowInNormalMode,
		ShowInShortMode,
	}
}
