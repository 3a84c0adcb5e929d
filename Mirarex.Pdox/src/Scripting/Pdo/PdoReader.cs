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
			var item = new ElementNode(PdoDocument.PdoListItemName);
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
					throw new ParseException("Illegal closing bracket.", ErrorCodes.UnexpectedClosingBracket, token.GetRange());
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
							throw new ParseException("Expected open square bracket.", ErrorCodes.Misc, secondOpeningBracketToken.GetRange());
						}

						var conditionToken = lexer.PopToken(parent);
						if (conditionToken.TokenType != TokenType.Literal)
						{
							throw new ParseException("Expected variable.", ErrorCodes.Misc, conditionToken.GetRange());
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
								throw new ParseException("Expected ]", ErrorCodes.Misc, nextClosingBracket.GetRange());
							}
						}

						// Create our weird conditional element.
						var highLevelConditional = new ElementNode("special-conditional");
						highLevelConditional.Metadata.Add(PdoDocument.PdoSquareBracketHackMetadataKey);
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
						var node = new ElementNode(PdoDocument.PdoNamelessName);
						node.Metadata.Add(PdoDocument.PdoNamelessMetadataKey);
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
						node.Metadata.Add(PdoDocument.PdoEu4ScriptedEffectBlock);
						token.ApplyLocationToNode(node);
						parent.Add(node);
					}
					else
					{
						// If more comes after it...
						if (!lexer.EnsureQueueCount(parent))
						{
							// ... but nothing comes after it...
							throw new ParseException("Unexpected end of file following literal.", ErrorCodes.UnexpectedEndOfFile,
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
									if (!parent.Metadata.Contains(PdoDocument.PdoEu4AreasHackMetadataKey))
									{
										parent.Metadata.Add(PdoDocument.PdoEu4AreasHackMetadataKey);
									}
								}
								else
								{
									throw new ParseException(
									string.Format("Token \"{0}\" at line {1}, column {2} must be an equals sign.",
												   eolToken.Value, eolToken.StartLine, eolToken.StartColumn),
									ErrorCodes.ExpectedEqualsSign, eolToken.GetRange());
								}
							}
							
							parent.Metadata.Add(PdoDocument.PdoListMetadataKey);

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
									if (!parent.Metadata.Contains(PdoDocument.PdoEu4AreasHackMetadataKey))
									{
										parent.Metadata.Add(PdoDocument.PdoEu4AreasHackMetadataKey);
									}
								}
								else
								{
									throw new ParseException(
									string.Format("Token \"{0}\" at line {1}, column {2} must be an equals sign.",
												   eolToken.Value, eolToken.StartLine, eolToken.StartColumn),
									ErrorCodes.ExpectedEqualsSign, eolToken.GetRange());
								}
							}

							parent.Metadata.Add(PdoDocument.PdoListMetadataKey);
							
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
										ErrorCodes.ExpectedLiteral, listToken.GetRange());

								parent.Add(NewListItem(listToken));
							}
							if (!lexer.EnsureQueueCount(parent))
							{
								throw new ParseException("The file was not properly closed by a closing bracket.",
														 ErrorCodes.ExpectedClosingBracket, Range.Null);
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
									ErrorCodes.ExpectedEqualsSign, eolToken.GetRange());
							if (!lexer.EnsureQueueCount(parent))
								throw new ParseException("Unexpected end of file.", ErrorCodes.UnexpectedEndOfFile, Range.Null);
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
								if (valueToken.Flag) element.Metadata.Add(PdoDocument.PdoNeedsQuotesMetadataKey);
								parent.Add(element);
							}
							else
							{
								throw new ParseException(
									string.Format("Token \"{0}\" at line {1}, column {2} must be a literal or opening bracket.",
												   valueToken.Value, valueToken.StartLine, valueToken.StartColumn),
									ErrorCodes.ExpectedLiteralOrOpenBracket, valueToken.GetRange());
							}
						}
					}
				}
				else
				{
					throw new ParseException(
						string.Format("Token \"{0}\" at line {1}, column {2} must be a literal.",
									   token.Value, token.StartLine, token.StartColumn),
						ErrorCodes.ExpectedLiteral, token.GetRange());
				}
			}
			if (mustCloseBracket) throw new ParseException("The file was not properly closed by a closing bracket.", ErrorCodes.ExpectedClosingBracket, Range.Null);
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
