using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.Scripting.Pdo
{
	internal sealed class PdoReader
	{
		#region Fields

		private readonly ElementNode temp;
		private readonly PdoLexer lexer;
		private readonly bool eu4AreasHack;

		#endregion

		#region Public Methods
		
		public static Document Read(TextReader reader, bool eu4AreasHack)
		{
			var lineReader = new LineInfoTextReader(reader);
			return new PdoReader(lineReader, eu4AreasHack).ReadToEnd();
		}

		#endregion

		#region Private Methods
		
		private PdoReader(LineInfoTextReader reader, bool eu4AreasHack)
		{
			temp = new ElementNode();			
			lexer = new PdoLexer(reader);
			this.eu4AreasHack = eu4AreasHack;
		}

		private Document ReadToEnd()
		{
			try
			{
				RecursiveRead(temp, false);
			}
			catch (ParseException ex)
			{
				ex.AttachParserInfo(DocTypes.Pdo, temp);
				throw;
			}

			var doc = new Document();

			foreach (var node in temp.Children())
				doc.Add(node);
			return doc;
		}

		/// <summary>
		/// Creates an "Item" element and adds the given token as a text element.
		/// </summary>
		/// <param name="token">Token to place in the "Item".</param>
		/// <returns>A "Item" ElementNode.</returns>
		private static ElementNode NewListItem(Token token)
		{
			var item = new ElementNode("Item");
			var textNode = new TextNode(token.Value);
			item.Add(textNode);
			token.ApplyLocationToNode(item);
			token.ApplyLocationToNode(textNode);
			return item;
		}

		private bool Eu4AreasHackApplies(ElementNode parent)
		{
			if (!eu4AreasHack)
			{
				return false;
			}
			
			var colorNodes = (from e in parent.Elements() where e.Name.ToLowerInvariant() == "color" select e).ToList();
			if (colorNodes.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Recursively reads an element.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="mustCloseBracket">if set to <c>true</c> [must close bracket].</param>
		private void RecursiveRead(ElementNode parent, bool mustCloseBracket)
		{
			// This flag basically determines whether or not we have written a "Equal Sign" 
			// This is used to figure out whether stuff is correct.		
			bool haveCrossedEqualsSign = false;
			// if this is bracket is a closing bracket, then end this element
			while (lexer.EnsureQueueCount(parent))
			{
				var token = lexer.PopToken(parent);
				if (token.TokenType == TokenType.ClosingBracket)
				{
					if (mustCloseBracket)
					{
						parent.SetEndingPosition(token.EndIndex, token.EndLine, token.EndColumn);
						return;
					}
					throw new ParseException("Illegal closing bracket.", "UNEXPECTED-CLOSING_BRACKET", token.GetRange());
				}

				if (token.TokenType == TokenType.OpeningBracket)
				{
					if (token.Value == "[")
					{
						// This is an S&R syntax hack
						// First we grab the next token (it should be another opening bracket)
						var secondOpeningBracketToken = lexer.PopToken(parent);
						if (secondOpeningBracketToken.Value != "[")
						{
							throw new ParseException("Expected open square bracket.", "DUNNO", secondOpeningBracketToken.GetRange());
						}

						var conditionToken = lexer.PopToken(parent);
						if (conditionToken.TokenType != TokenType.Literal)
						{
							throw new ParseException("Expected variable.", "DUNNO", conditionToken.GetRange());
						}

						var conditionString = conditionToken.Value;
						// Now this one is unpleasant. The lexer will weirdly interpret "[[devastation]" as a literal, when it should be a "]" token.
						// This block of if / else accounts for that.
						if (conditionToken.Value.EndsWith("]"))
						{
							conditionString = conditionToken.Value.Substring(0, conditionToken.Value.Length - 1);
						}
						else
						{
							var nextClosingBracket = lexer.PopToken(parent);
							if (nextClosingBracket.Value != "]")
							{
								throw new ParseException("Expected ]", "DUNNO", nextClosingBracket.GetRange());
							}
						}

						// Create our weird conditional element.
						var highLevelConditional = new ElementNode("special-conditional");
						highLevelConditional.Metadata.Add("pdo:square-bracket-hack");
						token.ApplyLocationToNode(highLevelConditional);
						parent.Add(highLevelConditional);

						var conditionNode = new ElementNode("conditional-name");
						conditionToken.ApplyLocationToNode(conditionNode);
						highLevelConditional.Add(conditionNode);

						var conditionNameNode = new TextNode(conditionString);
						conditionNode.Add(conditionNameNode);
						conditionToken.ApplyLocationToNode(conditionNameNode);

						var bodyNode = new ElementNode("conditional-body");
						secondOpeningBracketToken.ApplyLocationToNode(bodyNode);
						highLevelConditional.Add(bodyNode);
						
						RecursiveRead(bodyNode, true);
					}
					else
					{
						var node = new ElementNode("Nameless");
						node.Metadata.Add("pdo:nameless-node");
						token.ApplyLocationToNode(node);
						parent.Add(node);
						RecursiveRead(node, true);
					}
				}
				else if (token.TokenType == TokenType.Literal)
				{
					if (token.Value.StartsWith("$") && token.Value.EndsWith("$") && (!lexer.EnsureQueueCount(parent) || lexer.PeekToken(parent).TokenType != TokenType.EqualsSign))
					{
						// We need a work around for EU4's scripted effects.
						// These are really a holdover from Lua, where you can kind of inject code without necessarily running the code.
						// This of course presents a problem for us - what do we think when we see something like:
						/*
							$MODIFY_BASE_TAX_BY$ = {
							  VALUE = tax_incM
							}
						*/
	
						// Well, this is how we'll think of it
						var node = new ElementNode(token.Value);
						node.Metadata.Add("pdo:eu4-scripted-effect-block");
						token.ApplyLocationToNode(node);
						parent.Add(node);
					}
					else
					{
						// If more comes after it...
						if (!lexer.EnsureQueueCount(parent))
						{
							// ... but nothing comes after it...
							throw new ParseException("Unexpected end of file following literal.", "UNEXPECTED-EOF",
													 token.GetRange());
						}
						var eolToken = lexer.PopToken(parent);
						if (eolToken.TokenType == TokenType.ClosingBracket)
						{
							// Then they definitely weren't trying to assign something...
							// ... so this is a mal-formed list (the "list" only has one value, the value we are currently on!)
							if (haveCrossedEqualsSign)
							{
								if (Eu4AreasHackApplies(parent))
								{
									if (!parent.Metadata.Contains("pdo:eu4-areas-hack"))
									{
										parent.Metadata.Add("pdo:eu4-areas-hack");
									}
								}
								else
								{
									throw new ParseException(
									string.Format("Token \"{0}\" at line {1}, column {2} must be an equals sign.",
												   eolToken.Value, eolToken.StartLine, eolToken.StartColumn),
									"EXPECTED-EQUALS_SIGN", eolToken.GetRange());
								}
							}
							
							parent.Metadata.Add("pdo:list");

							parent.Add(NewListItem(token));
							return;
						}
							// This is the syntax error we are trying to fix
						else if (eolToken.TokenType == TokenType.Literal)
						{
							if (haveCrossedEqualsSign)
							{
								if (Eu4AreasHackApplies(parent))
								{
									if (!parent.Metadata.Contains("pdo:eu4-areas-hack"))
									{
										parent.Metadata.Add("pdo:eu4-areas-hack");
									}
								}
								else
								{
									throw new ParseException(
									string.Format("Token \"{0}\" at line {1}, column {2} must be an equals sign.",
												   eolToken.Value, eolToken.StartLine, eolToken.StartColumn),
									"EXPECTED-EQUALS_SIGN", eolToken.GetRange());
								}
							}

							parent.Metadata.Add("pdo:list");
							
							// ie. color = { red blue yellow } where token=red and eolToken=blue
							parent.Add(NewListItem(token));
							parent.Add(NewListItem(eolToken));
							while (lexer.EnsureQueueCount(parent) &&
								   lexer.PeekToken(parent).TokenType != TokenType.ClosingBracket)
							{
								var listToken = lexer.PopToken(parent);
								if (listToken.TokenType != TokenType.Literal)
									throw new ParseException(
										string.Format(
											"Token \"{0}\" at line {1}, column {2} is part of a list and thus must be a literal.",
											listToken.Value, listToken.StartLine, listToken.StartColumn),
										"EXPECTED-LITERAL", listToken.GetRange());

								parent.Add(NewListItem(listToken));
							}
							if (!lexer.EnsureQueueCount(parent))
							{
								throw new ParseException("The file was not properly closed by a closing bracket.",
														 "EXPECTED-CLOSING_BRACKET", Range.Null);
							}
							var closingBracketToken = lexer.PopToken(parent);
							parent.SetEndingPosition(closingBracketToken.EndIndex, closingBracketToken.EndLine,
													 closingBracketToken.EndColumn);
							return;
						}
						else
						{
							haveCrossedEqualsSign = true;
							// Anything else has to be an equals sign
							if (eolToken.TokenType != TokenType.EqualsSign)
								throw new ParseException(
									string.Format("Token \"{0}\" at line {1}, column {2} must be an equals sign.",
												   eolToken.Value, eolToken.StartLine, eolToken.StartColumn),
									"EXPECTED-EQUALS_SIGN", eolToken.GetRange());
							if (!lexer.EnsureQueueCount(parent))
								throw new ParseException("Unexpected end of file.", "UNEXPECTED-EOF", Range.Null);
							var valueToken = lexer.PopToken(parent);

							// {stuff:{etc}}
							if (valueToken.TokenType == TokenType.OpeningBracket)
							{
								var childElement = new ElementNode(token.Value);
								token.ApplyLocationToNode(childElement);
								parent.Add(childElement);
								RecursiveRead(childElement, true);
							}
							else if (valueToken.TokenType == TokenType.Literal)
							{
								var element = new ElementNode(token.Value);
								var textElement = new TextNode(valueToken.Value);
								element.Add(textElement);
								valueToken.ApplyLocationToNode(textElement);
								valueToken.ApplyLocationToNode(element);
								element.SetStartingPosition(token.StartIndex, token.StartLine, token.StartColumn);
								if (valueToken.Flag) element.Metadata.Add("pdo:need-quotes");
								parent.Add(element);
							}
							else
							{
								throw new ParseException(
									string.Format("Token \"{0}\" at line {1}, column {2} must be a literal or opening bracket.",
												   valueToken.Value, valueToken.StartLine, valueToken.StartColumn),
									"EXPECTED-LITERAL_OR_OPENING_BRACKET", valueToken.GetRange());
							}
						}
					}
				}
				else
				{
					throw new ParseException(
						string.Format("Token \"{0}\" at line {1}, column {2} must be a literal.",
									   token.Value, token.StartLine, token.StartColumn),
						"EXPECTED-LITERAL", token.GetRange());
				}
			}
			if (mustCloseBracket) throw new ParseException("The file was not properly closed by a closing bracket.", "EXPECTED-CLOSING_BRACKET", Range.Null);
		}
		#endregion

		[ContractInvariantMethod]
		private void ObjectInvariant()
		{
			Contract.Invariant(temp != null);
			Contract.Invariant(lexer != null);
		}
	}
}
