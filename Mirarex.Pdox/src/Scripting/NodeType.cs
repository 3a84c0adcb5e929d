/*
 * Kinds of script tree node: text, comment, element, document, other.
 */
namespace Mirarex.Pdox.Scripting {
	public enum NodeType {
		Text,
		Comment,
		Element,
		Document,
		Other,
	}
}
