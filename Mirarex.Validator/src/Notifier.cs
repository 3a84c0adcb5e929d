using System;

namespace Mirarex.Validator
{
	/// <summary>
	/// Passes status messages to the status log; Notify may be called from any thread.
	/// </summary>
	public sealed class Notifier
	{
		public event EventHandler<NotificationEventArgs> Notification;

		public void Notify(string message)
		{
			var handler = Notification;
			if (handler != null) handler(this, new NotificationEventArgs(message));
		}
	}
}
