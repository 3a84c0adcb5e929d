using System;
using System.Diagnostics.Contracts;

namespace Mirarex.Pdox.Scripting
{
	/// <summary>
	/// Encapsulates a raw text node.
	/// </summary>
	public sealed class TextNode : Node
	{

		private bool? isMultiline;

		/// <summary>
		/// Gets the decoded text of this node.
		/// </summary>
		public string Text { get; private set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TextNode"/> class.
		/// </summary>
		/// <param name="decodedText">The decoded text.</param>
		public TextNode(string decodedText)
		{
			Text = decodedText;
		}

		/// <summary>
		/// Gets the type of the node.
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.Text; }
		}

		public override string ToString()
		{
			return "Text: " + Text;
		}

		protected internal override bool IsMultiline
		{
			get { return isMultiline ?? (isMultiline = Text.Contains("\r\n")).Value; }
		}

		public override bool DeepEquals(Node other)
		{
			var otherText = other as TextNode;
			if (otherText == null)
				return false;

			return string.Equals(Text, otherText.Text, StringComparison.Ordinal);
		}

		[ContractInvariantMethod]
		void ObjectInvariant()
		{
			Contract.Invariant(Text != null);
		}
	}
}
