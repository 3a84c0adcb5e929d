/*
 * One error in the list. An error from a file that could not be read can show its details and
 * open the file at its line; an error with no file (a mod that can't be loaded or found, a
 * warning of the file system) has neither action and shows whatever the filter level.
 */
using System.Windows;
using Mirarex.Pdox.IO;
using Mirarex.Pdox.Scripting;

namespace Mirarex.Validator
{
	public sealed class ValidationError
	{
		private readonly CFilePath file;
		private readonly ParseException exception;

		public ValidationError(CFilePath file, ParseException exception)
		{
			this.file = file;
			this.exception = exception;
			Title = file.DisplayString;
			Message = Properties.Resources.GameValidator_ErrorMessageFormat.FormatCurrentCulture(exception.Message, exception.Range.StartLine, exception.Range.StartColumn);
			SourceType = file.SourceType;
		}

		public ValidationError(string title, string message)
		{
			Title = title;
			Message = message;
			SourceType = SourceType.Highest;
		}

		public string Title { get; private set; }

		public string Message { get; private set; }

		public SourceType SourceType { get; private set; }

		public bool CanShowDetails
		{
			get { return exception != null; }
		}

		public bool CanCorrectProblem
		{
			get { return file != null; }
		}

		public void ShowDetails(DynamicErrors errors)
		{
			MessageBox.Show(
				"File: {0}\r\nLine: {1}\r\nColumn: {2}\r\nError code: {3}\r\nFormat: {4}".FormatCurrentCulture(
					file.Resolve(), exception.Range.StartLine, exception.Range.StartColumn, exception.ErrorCode, exception.Format),
				Title);
		}

		public void CorrectProblem(DynamicErrors errors)
		{
			errors.TextEditor.Open(file.Resolve(), exception.Range.StartLine);
		}
	}
}
