/*
 * Carries one status message from the Notifier to its listeners.
 */
using System;

namespace Mirarex.Validator
{
	public sealed class NotificationEventArgs : EventArgs
	{
		public NotificationEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}
}
