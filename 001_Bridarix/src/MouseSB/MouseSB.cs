/*
 * Message kinds and delegate shapes that let a host take an edit box's mouse and drag events
 * before the box acts on them.
 */
using System.Windows.Forms;

namespace MouseSB
{
	public enum Msg
	{
		Down,
		Up,
		Move
	}

	/// <summary>
	/// Returning true takes the message.
	/// </summary>
	public delegate bool Handler(object sender, ref MouseEventArgs e, Msg m, bool sink);
	public delegate void DragDropHandler(object sender, DragEventArgs drgevent, bool sink);
	public delegate void DragOverHandler(object sender, DragEventArgs drgevent, bool sink);
}
