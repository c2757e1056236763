namespace Bridarix.EditBox {

	/// <summary>
	/// Gives a program its edit box: the IEditBox returned is the Control that the program adds
	/// to its form (it is an IEditBoxTest as well).
	/// </summary>
	public static class EditBoxFactory {
		public static IEditBox Create() {
			return new EditBoxR();
		}
	}

}
