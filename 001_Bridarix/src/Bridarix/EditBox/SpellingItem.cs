namespace Bridarix.EditBox {
  /// <summary>
  /// One word sent to the spelling provider: the ID of its item and its text. The provider answers
  /// with a SpellingResult of the same ID.
  /// </summary>
  public class SpellingItem {
    public int ItemID;
    public string Text;
    public SpellingItem( int itemID, string text ) {
      this.ItemID = itemID;
      this.Text = text;
    }
  }
}
