/*
 * One check of a game: every file of a folder that matches a pattern, read with one interpreter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mirarex.Pdox.IO;
using Mirarex.Pdox.Scripting;

namespace Mirarex.Validator
{
	public sealed class ValidatorJob : INotifyPropertyChanged
	{
		private readonly string path;
		private readonly string pattern;
		private readonly DocumentInterpreter interpreter;
		private bool isSelected = true;

		public ValidatorJob(string name, string path, string pattern, DocumentInterpreter interpreter, bool isHidden)
		{
			Name = name;
			this.path = path;
			this.pattern = pattern;
			this.interpreter = interpreter;
			IsHidden = isHidden;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name { get; private set; }

		public bool IsHidden { get; private set; }

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				var handler = PropertyChanged;
				if (handler != null) handler(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}

		public IList<CFilePath> GetFiles(PathResolver resolver)
		{
			return CDirectory.GetFiles(resolver, path, pattern, SearchOption.AllDirectories);
		}

		/// <summary>
		/// Reads the file; the error that it holds, or null.
		/// </summary>
		public ValidationError Check(CFilePath file)
		{
			try
			{
				interpreter.FromFile(file.Resolve());
				return null;
			}
			catch (ParseException ex)
			{
				return new ValidationError(file, ex);
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
