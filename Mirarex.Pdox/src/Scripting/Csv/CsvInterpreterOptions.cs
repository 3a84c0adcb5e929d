/*
 * Holds the settings that steer CSV parsing and converts them to and from an element-node form.
 * Every setter and SetIgnoredColumns check the Frozen flag first and throw
 * InvalidOperationException once Freeze has run. CsvDocument freezes the instance it receives, so
 * the options must be fully set up before an interpreter is built. ToElementNode writes each
 * setting as a child element, with the ignored columns as a list element. FromElementNode reads
 * the same names back into a fresh, unfrozen instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting.Pdo;

namespace Mirarex.Pdox.Scripting.Csv
{
	/// <summary>
	/// An object representing the options for reading in a .csv file.
	/// </summary>
	public sealed class CsvInterpreterOptions
	{
		/// <summary>
		/// CsvDocument checks this with IsNullOrEmpty before renaming lines to Comment, so the
		/// empty default turns that renaming off.
		/// </summary>
		private string commentSymbol = string.Empty;
		private string columnSeperator = ",";
		/// <summary>
		/// Zero by default; CsvDocument rejects lines with fewer cells than this and, unless extra
		/// columns are allowed, lines with more.
		/// </summary>
		private int columnCount;
		private bool emptyLinesAllowed = true;
		/// <summary>
		/// Defaults to true, so the first line is read as a header unless this is turned off.
		/// </summary>
		private bool hasHeader = true;
		private bool allowExtraColumns;
		private bool includeExtraColumns;
		private bool allowCommentLine;
		/// <summary>
		/// Starts as an empty read-only list so lookups never meet null; SetIgnoredColumns replaces
		/// the list rather than changing it.
		/// </summary>
		private ReadOnlyCollection<int> ignoredColumns = new ReadOnlyCollection<int>(new List<int>());

		#region Constructors
		public CsvInterpreterOptions()
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether this <see cref="CsvInterpreterOptions"/> is frozen.
		/// </summary>
		/// <value><c>true</c> if frozen; otherwise, <c>false</c>.</value>
		public bool Frozen { get; private set; }

		/// <summary>
		/// Checks to see if this <see cref="CsvInterpreterOptions"/> is frozen, and throws a <see cref="InvalidOperationException"/> if it is.
		/// </summary>
		/// <exception cref="InvalidOperationException"/>
		private void CheckFrozen()
		{
			// Nothing clears the flag, so freezing is one-way and a frozen instance stays
			// read-only for good.
			if (Frozen) throw new InvalidOperationException("The object has been frozen and no changes can be made.");
		}

		public string CommentSymbol
		{
			get { return commentSymbol; }
			set
			{
				CheckFrozen();
				commentSymbol = value;
			}
		}

		public string ColumnSeperator
		{
			get { return columnSeperator; }
			set
			{
				CheckFrozen();
				columnSeperator = value;
			}
		}

		public int ColumnCount
		{
			get { return columnCount; }
			set
			{
				CheckFrozen();
				columnCount = value;
			}
		}

		public bool EmptyLinesAllowed
		{
			get { return emptyLinesAllowed; }
			set
			{
				CheckFrozen();
				emptyLinesAllowed = value;
			}
		}

		public bool HasHeader
		{
			get { return hasHeader; }
			set
			{
				CheckFrozen();
				hasHeader = value;
			}
		}

		public bool AllowExtraColumns
		{
			get { return allowExtraColumns; }
			set
			{
				CheckFrozen();
				allowExtraColumns = value;
			}
		}

		public bool IncludeExtraColumns
		{
			get { return includeExtraColumns; }
			set
			{
				CheckFrozen();
				includeExtraColumns = value;
			}
		}

		public bool AllowCommentLine
		{
			get { return allowCommentLine; }
			set
			{
				CheckFrozen();
				allowCommentLine = value;
			}
		}

		public ReadOnlyCollection<int> IgnoredColumns
		{
			get { return ignoredColumns; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Sets the ignored columns.
		/// </summary>
		/// <param name="columns">The columns to ignore.</param>
		public void SetIgnoredColumns(IEnumerable<int> columns)
		{
			CheckFrozen();
			// The sequence is copied with ToList, so later changes to the caller's collection do
			// not reach the options; duplicates are kept as given.
			ignoredColumns = new ReadOnlyCollection<int>(columns.ToList());
		}

		/// <summary>
		/// Freezes this <see cref="CsvInterpreterOptions"/> and makes all of the properties readonly.
		/// </summary>
		public void Freeze()
		{
			Frozen = true;
		}

		/// <summary>
		/// Makes a <see cref="CsvInterpreterOptions"/> from a <see cref="ElementNode"/>.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The options.</returns>
		public static CsvInterpreterOptions FromElementNode(ElementNode node)
		{
			var options = new CsvInterpreterOptions();
			// Only AllowCommentLine is checked for absence and treated as false when missing; the
			// other settings are read without such a check, and bool.Parse or int.Parse throw on
			// malformed text.
			options.HasHeader = bool.Parse(node.Element("HasHeader").CoerceString());
			options.ColumnCount = int.Parse(node.Element("ColumnCount").CoerceString());
			options.ColumnSeperator = node.Element("ColumnSeperator").CoerceString();
			// The element names must match the ones ToElementNode writes, including
			// AllowEmptyLines for EmptyLinesAllowed and ColumnsToDiscard for IgnoredColumns.
			options.CommentSymbol = node.Element("CommentSymbol").CoerceString();
			options.AllowExtraColumns = bool.Parse(node.Element("AllowExtraColumns").CoerceString());
			options.IncludeExtraColumns = bool.Parse(node.Element("IncludeExtraColumns").CoerceString());
			options.EmptyLinesAllowed = bool.Parse(node.Element("AllowEmptyLines").CoerceString());
			options.AllowCommentLine = node.Element("AllowCommentLine") != null && bool.Parse(node.Element("AllowCommentLine").CoerceString());
			// Each list value is parsed with int.Parse into a column index.
			options.SetIgnoredColumns(node.Element("ColumnsToDiscard").GetListValuesOrEmpty().Select(int.Parse));
			return options;
		}

		/// <summary>
		/// Saves the options to an <see cref="ElementNode"/>.
		/// </summary>
		/// <returns>An <see cref="ElementNode"/> representing the options.</returns>
		public ElementNode ToElementNode()
		{
			// Indices are formatted with the invariant culture so that int.Parse reads them back
			// the same way on any locale.
			var cols = new ElementNode("ColumnsToDiscard",
			                           IgnoredColumns.Select(
			                           	col =>
			                           	new ElementNode(PdoDocument.PdoListItemName, col.ToString(CultureInfo.InvariantCulture))));
			// The list metadata key makes the Pdo writer emit the items as one braced value list.
			cols.Metadata.Add(PdoDocument.PdoListMetadataKey);
			var node =
				new ElementNode("Options", new Node[]
				                	{
				                		new ElementNode("HasHeader", HasHeader.ToString()),
				                		new ElementNode("ColumnCount", ColumnCount.ToString()),
				                		new ElementNode("ColumnSeperator", ColumnSeperator),
				                		new ElementNode("CommentSymbol", CommentSymbol ?? string.Empty),
				                		new ElementNode("AllowEmptyLines", EmptyLinesAllowed.ToString()),
				                		new ElementNode("AllowExtraColumns", AllowExtraColumns.ToString()),
				                		new ElementNode("IncludeExtraColumns", IncludeExtraColumns.ToString()),
				                		new ElementNode("AllowCommentLine", AllowCommentLine.ToString()),
				                		cols
				                	});
			// The node is built from settings rather than parsed from text, so its start and end
			// are set to -1 instead of a text position.
			node.SetStartingPosition(-1, -1, -1);
			node.SetEndingPosition(-1, -1, -1);
			return node;
		}
		#endregion

		[ContractInvariantMethod]
		private void ObjectInvariant()
		{
			Contract.Invariant(commentSymbol != null);
			Contract.Invariant(columnSeperator != null);
			Contract.Invariant(ignoredColumns != null);
		}
	}
}
