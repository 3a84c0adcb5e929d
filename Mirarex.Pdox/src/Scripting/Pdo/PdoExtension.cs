/*
 * Extension methods that read PDO structure from node metadata. A list root is an element tagged
 * with the list key, and its values sit in child elements named Item that hold text. Quote status
 * and nameless status are also flags in the Metadata list, and SetQuoteStatus is the one method
 * here that changes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mirarex.Pdox.Scripting.Pdo
{
	public static class PdoExtension
	{
		public static bool IsListRoot(this ElementNode node)
		{
			return node.HasMetadata && node.Metadata.Contains(PdoDocument.PdoListMetadataKey);
		}

		private static IEnumerable<string> InternalGetListValues(ElementNode node)
		{
			// Yields the text of every TextNode under each Item child, so an Item with two text
			// children gives two values and one with none gives nothing; evaluation is deferred
			// until enumeration.
			return from e in node.Elements(PdoDocument.PdoListItemName)
				   from TextNode textNode in e.Children().OfType<TextNode>()
				   select textNode.Text;
		}

		public static IEnumerable<string> GetListValues(this ElementNode node)
		{
			if (!node.IsListRoot())
				throw new InvalidOperationException();

			return InternalGetListValues(node);
		}

		public static IEnumerable<string> GetListValuesOrEmpty(this ElementNode node)
		{
			if (!node.IsListRoot())
				return Enumerable.Empty<string>();

			return InternalGetListValues(node);
		}

		public static IEnumerable<Tuple<ElementNode, string>> GetListItems(this ElementNode node)
		{
			if (!node.IsListRoot())
				throw new InvalidOperationException();

			// Single throws when an Item has zero text children or more than one, and only once
			// that item is enumerated.
			return from item in node.Elements(PdoDocument.PdoListItemName)
				   select Tuple.Create(item, item.Children().OfType<TextNode>().Single().Text);
		}

		public static bool IsListItem(this ElementNode node)
		{
			var listRoot = node.Parent as ElementNode;
			if (listRoot == null)
				return false;

			return listRoot.IsListRoot() && node.Name == PdoDocument.PdoListItemName;
		}

		public static bool HadQuotes(this ElementNode node)
		{
			return node.HasMetadata && node.Metadata.Contains(PdoDocument.PdoNeedsQuotesMetadataKey);
		}

		public static void SetQuoteStatus(this ElementNode node, bool quotesByDefault)
		{
			if (quotesByDefault)
			{
				if (!node.Metadata.Contains(PdoDocument.PdoNeedsQuotesMetadataKey))
					node.Metadata.Add(PdoDocument.PdoNeedsQuotesMetadataKey);
			}
			else
			{
				// Checking HasMetadata first avoids creating an empty Metadata list just to remove
				// from it.
				if (node.HasMetadata)
					node.Metadata.Remove(PdoDocument.PdoNeedsQuotesMetadataKey);
			}
		}

		public static bool IsNamelessNode(this ElementNode node)
		{
			return node.HasMetadata && node.Metadata.Contains(PdoDocument.PdoNamelessMetadataKey);
		}
	}
}
