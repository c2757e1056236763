namespace RentaZo.Common.Doc
{
	/// <summary>
	/// The autocorrect list of a language, handed to an edit box by its host.
	/// </summary>
	public interface IAutoCorrectEnvironment
	{
		/// <summary>
		/// The text that replaces a word just typed, or null when the list holds no entry for it.
		/// </summary>
		string GetReplacement(string word);
	}
}
