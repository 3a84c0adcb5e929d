using System;
using System.Diagnostics.Contracts;

namespace Mirarex.Pdox.Scripting
{
	/// <summary>
	/// Encapsulates a comment node in a document.
	/// </summary>
	public sealed class CommentNode : Node
	{

		private bool? isMultiline;

		/// <summary>
		/// Gets the text of the comment.
		/// </summary>
		public string Comment { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CommentNode"/> class.
		/// </summary>
		/// <param name="comment">The comment.</param>
		public CommentNode(string comment)
		{
			Comment = comment;
		}

		/// <summary>
		/// Gets the type of the node.
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.Comment; }
		}

		public override string ToString()
		{
			return "Comment: " + Comment;
		}

		protected internal override bool IsMultiline
		{
			get { return isMultiline ?? (isMultiline = Comment.Contains("\r\n")).Value; }
		}

		public override bool DeepEquals(Node other)
		{
			var otherComment = other as CommentNode;
			if (otherComment == null)
				return false;

			return string.Equals(Comment, otherComment.Comment, StringComparison.Ordinal);
		}

		[ContractInvariantMethod]
		void ObjectInvariant()
		{
			Contract.Invariant(Comment != null);
		}
	}
}
