using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Mirarex.Pdox.Scripting
{
	/// <summary>
	/// Encapsulates a named element node in a document.
	/// </summary>
	public sealed class ElementNode : ParentNode
	{
		private string _name;

		/// <summary>
		/// The name of the element. This property may not be null.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
			}
		}

		public override string ToString()
		{
			return "Element: " + Name;
		}

		/// <summary>
		/// Initializes a new default instance of the <see cref="ElementNode"/> class.
		/// </summary>
		public ElementNode()
		{
			_name = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ElementNode"/> class.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		/// <param name="nodes">A collection of value nodes</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We don't care about this message")]
		public ElementNode(string name, params Node[] nodes)
			: this(name, (IEnumerable<Node>)nodes)
		{
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We don't care about this message")]
		public ElementNode(string name, IEnumerable<Node> nodes)
		{
			Name = name;
			foreach (var node in nodes)
			{
				Contract.Assume(node != null);

				switch (node.NodeType)
				{
					case NodeType.Element:
					case NodeType.Other:
					case NodeType.Text:
						this.Add(node);
						break;

					case NodeType.Document:
						throw new InvalidOperationException("Cannot add document to an element node.");

					default:
						throw new Exception();
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ElementNode"/> class.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		/// <param name="value">A value string</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We don't care about this message")]
		public ElementNode(string name, string value)
		{
			Name = name;
			this.Add(new TextNode(value));
		}

		/// <summary>
		/// Gets the type of the node.
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.Element; }
		}

		public bool IsValueElement
		{
			get
			{
				if (ChildCount != 1)
					return false;

				return this[0] is TextNode;
			}
		}

		private string GetInnerTextValue()
		{
			if (ChildCount != 1)
				throw new InvalidOperationException();

			return ((TextNode)Children().First()).Text.Trim();
		}

		public string CoerceString()
		{
			if (!IsValueElement)
				throw new InvalidOperationException("Node \"" + Name + "\" is not a value element.");

			return GetInnerTextValue();
		}

		/// <summary>
		/// Gets a value indicating whether this instance is multiline.
		/// </summary>
		protected internal override bool IsMultiline
		{
			get { return HasChildren && (ChildCount != 1 || this[0].IsMultiline); }
		}

		/// <summary>
		/// Sets the text of the node to this value and clears any other child nodes.
		/// </summary>
		/// <param name="value">Value to set</param>
		public void SetText(string value)
		{
			if (_children != null)
			{
				_children.Clear();
			}
			this.Add(new TextNode(value));
		}

		public override bool DeepEquals(Node other)
		{
			var otherElement = other as ElementNode;
			if (otherElement == null)
				return false;

			if (!string.Equals(Name, otherElement.Name, StringComparison.Ordinal))
				return false;

			if (otherElement.ChildCount != ChildCount)
				return false;

			for (var i = 0; i < otherElement.ChildCount; i++)
			{
				if (!this[i].DeepEquals(otherElement[i]))
					return false;
			}
			return true;
		}

		[ContractInvariantMethod]
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Workaround for issue in code contracts")]
		private void ObjectInvariant()
		{
			Contract.Invariant(Name != null);
		}

		[Obsolete("Don't use this if at all possible")]
		public Dictionary<string, object> Tags { get; set; }
	}
}
