using System.Collections.Generic;

namespace Mirarex.Pdox.Scripting
{
	/// <summary>
	/// Base class representing any generic node type.
	/// </summary>
	public abstract class Node
	{

		private List<string> metadata;

		/// <summary>
		/// Gets the type of the node.
		/// </summary>
		public abstract NodeType NodeType { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is multiline.
		/// </summary>
		protected internal abstract bool IsMultiline { get; }

		public abstract bool DeepEquals(Node other);

		public ParentNode Parent { get; protected internal set; }

		/// <summary>
		/// Do not call this unless you know what you're doing.
		/// </summary>
		/// <param name="parent"></param>
		public void DangerousSetParent(ParentNode parent)
		{
			Parent = parent;
		}

		public IList<string> Metadata
		{
			get
			{
				return metadata ?? (metadata = new List<string>());
			}
		}

		public bool HasMetadata
		{
			get { return metadata != null && metadata.Count != 0; }
		}

		public int StartLine { get; private set; }
		public int StartColumn { get; private set; }
		public int StartIndex { get; private set; }

		public int EndLine { get; private set; }
		public int EndColumn { get; private set; }
		public int EndIndex { get; private set; }
    
		public void SetStartingPosition(int index, int line, int column)
		{
			StartIndex = index;
			StartLine = line;
			StartColumn = column;
		}

		public void SetEndingPosition(int index, int line, int column)
		{
			EndIndex = index;
			EndLine = line;
			EndColumn = column;
		}
	}
}
