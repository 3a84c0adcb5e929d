/*
 * Root node of a parsed tree that always reports itself as multiline; Main returns the first
 * element or text child and skips comments, and DeepEquals compares the children pairwise by
 * position.
 */
using System.Linq;

namespace Mirarex.Pdox.Scripting
{
	public sealed class Document : ParentNode
	{
		public override NodeType NodeType
		{
			get { return NodeType.Document; }
		}

		protected internal override bool IsMultiline
		{
			get { return true; }
		}

		public Node Main
		{
			get
			{
				return (from c in Children()
						where c.NodeType == NodeType.Element || c.NodeType == NodeType.Text
						select c).FirstOrDefault();
			}
		}

		public override bool DeepEquals(Node other)
		{
			var otherDoc = other as Document;
			if (otherDoc == null)
				return false;

			if (otherDoc.ChildCount != ChildCount)
				return false;

			for (var i = 0; i < otherDoc.ChildCount; i++)
			{
				if (!this[i].DeepEquals(otherDoc[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// FromFile sets this to the path it read; it stays null for documents built from text,
		/// readers or streams.
		/// </summary>
		public object Source { get; set; }
	}
}
