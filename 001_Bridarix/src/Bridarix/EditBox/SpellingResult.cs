/*
 * Pairs an item ID with a flag telling whether it has a spelling error.
 */
namespace Bridarix.EditBox {
  public class SpellingResult {
    public int ItemID;
    public bool SpellingError;
    public SpellingResult( int itemID, bool spellingError ) {
      this.ItemID = itemID;
      this.SpellingError = spellingError;
    }
  }
}
