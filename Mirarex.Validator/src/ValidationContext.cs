namespace Mirarex.Validator
{
	/// <summary>
	/// The services that a validation and the windows share, made once by the ValidationManager.
	/// </summary>
	public sealed class ValidationContext
	{
		public ValidationContext()
		{
			Registry = new Registry();
			Notifier = new Notifier();
			Saver = new Saver();
			TextEditor = new TextEditor(Registry);
		}

		public Registry Registry { get; private set; }

		public Notifier Notifier { get; private set; }

		public Saver Saver { get; private set; }

		public TextEditor TextEditor { get; private set; }
	}
}
