using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Mirarex.Pdox.Scripting
{
	public abstract class ParentNode : Node
	{
		[CLSCompliant(false)]
		protected List<Node> _children;

		[CLSCompliant(false)]
		protected IList<Node> children
		{
			get { return _children ?? (_children = new List<Node>()); }
		}

		/// <summary>
		/// Whether or not this node has child nodes. (this returns false when there are no child nodes)
		/// </summary>
		public bool HasChildren
		{
			get { return _children != null && _children.Count != 0; }
		}

		/// <summary>
		/// Adds a node to the end of the list of child nodes.
		/// </summary>
		public void Add(Node node)
		{
			children.Add(node);
			node.Parent = this;
		}

		public bool Remove(Node node)
		{
			if (_children == null)
				return false;

			if (!children.Remove(node))
				return false;
			node.Parent = null;
			return true;
		}

		public int IndexOf(Node node)
		{
			if (!HasChildren) return -1;
			return children.IndexOf(node);
		}

		public void InsertAt(int index, Node node)
		{
			children.Insert(index, node);
			node.Parent = this;
		}

		public IEnumerable<ElementNode> Elements()
		{
			return Children().OfType<ElementNode>();
		}

		public IEnumerable<ElementNode> Elements(string name)
		{
			return Elements().Where(e => e.Name == name);
		}

		public IEnumerable<ElementNode> Elements(System.Func<ElementNode, bool> condition)
		{
			return Elements().Where(condition);
		}

		public ElementNode CoerceElement(string name)
		{
			var element = Element(name);
			if (element == null)
				throw new KeyNotFoundException("The element with name " + name + " was not found.");

			return element;
		}

		public ElementNode Element(string name)
		{
			return Elements().FirstOrDefault(e => e.Name == name);
		}

		public ElementNode Element(System.Predicate<ElementNode> condition)
		{
			return Elements().FirstOrDefault(e => condition(e));
		}

		/// <summary>
		/// Gets the node at the given index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public Node this[int index]
		{
			get
			{
				if (_children == null || index >= _children.Count)
					throw new System.IndexOutOfRangeException();

				return _children[index];
			}
		}

		public IEnumerable<Node> Children()
		{
			return _children ?? Enumerable.Empty<Node>();
		}

		/// <summary>
		/// Gets the number of child nodes of this node.
		/// </summary>
		public int ChildCount
		{
			get { return _children == null ? 0 : _children.Count; }
		}

		[ContractInvariantMethod]
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Workaround for issue in code contracts")]
		private void ObjectInvariant()
		{
			Contract.Invariant(children != null);
		}
	}
}
