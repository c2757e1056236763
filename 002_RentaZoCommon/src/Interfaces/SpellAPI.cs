/*
 * Declares a spell checker that is set up for a language by Initialize, which reports an
 * InitResult, then checks words one by one until UnInitialize.
 */
using System.Collections.Generic;


namespace RentaZo.Common.Interfaces
{
	public enum InitResult
	{
		Success,
		WordApiError,
		WordNoDictionary,
		HunspellNoDictionary,
		HunspellSomeDictionariesFailed,
		HunspellAllDictionariesFailed,
		HunSpellNoLibrary,
	};

	public interface ISpeller
	{
		InitResult Initialize(string lang);
		bool CheckNextWord(string word);
		List<string> GetSuggestions();
		void UnInitialize(bool disposing);
	}
}
