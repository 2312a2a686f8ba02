// Stand-in for the Unity engine: TextEditor, a text field's editing state; copying puts the selected text in the copy buffer kept here.
namespace UnityEngine
{
	public class TextEditor
	{
		private static string copyBuffer;

		private int selectionStart;
		private int selectionEnd;

		public string text
		{
			get;
			set;
		}

		public void SelectAll()
		{
			this.selectionStart = 0;
			this.selectionEnd = (this.text != null) ? this.text.Length : 0;
		}

		public void Copy()
		{
			if (this.text == null || this.selectionEnd <= this.selectionStart)
			{
				return;
			}
			int end = System.Math.Min(this.selectionEnd, this.text.Length);
			TextEditor.copyBuffer = this.text.Substring(this.selectionStart, end - this.selectionStart);
		}
	}
}
