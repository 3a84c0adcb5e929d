/*
 * The errors found, of which the collection itself holds those shown: the ones whose source is
 * at or above ErrorShowLevel. Adding, removing and clearing act on both.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Mirarex.Pdox.IO;

namespace Mirarex.Validator
{
	public sealed class DynamicErrors : ObservableCollection<ValidationError>
	{
		private readonly List<ValidationError> all = new List<ValidationError>();
		private SourceType errorShowLevel;

		/// <summary>
		/// The editor that Correct opens files in, handed over by the ValidationManager.
		/// </summary>
		public TextEditor TextEditor { get; set; }

		public SourceType ErrorShowLevel
		{
			get { return errorShowLevel; }
			set
			{
				errorShowLevel = value;
				Items.Clear();
				foreach (var error in all.Where(IsShown))
					Items.Add(error);
				OnPropertyChanged(new PropertyChangedEventArgs("Count"));
				OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		private bool IsShown(ValidationError error)
		{
			return error.SourceType >= errorShowLevel;
		}

		protected override void InsertItem(int index, ValidationError item)
		{
			all.Add(item);
			if (IsShown(item)) base.InsertItem(Count, item);
		}

		protected override void RemoveItem(int index)
		{
			all.Remove(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			all.Clear();
			base.ClearItems();
		}

		public void MassRemoveErrors(IEnumerable<ValidationError> errors)
		{
			foreach (var error in errors.ToList())
				Remove(error);
		}

		public string CopyErrors()
		{
			var builder = new StringBuilder();
			var count = 1;
			foreach (var error in this)
			{
				builder.AppendLine("--- Error " + count++ + " of " + Count + " ---");
				if (!string.IsNullOrEmpty(error.Title)) builder.AppendLine(error.Title);
				builder.AppendLine(error.Message);
			}
			return builder.ToString();
		}
	}
}
