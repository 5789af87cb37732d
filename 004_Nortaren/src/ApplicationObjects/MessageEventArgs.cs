/*
 * Payload for ErrorApplicationObject's events: a message with either an optional title or a
 * Boolean callback for prompts. Each constructor leaves the other properties null.
 */
using System;

namespace Nortaren.ApplicationObjects
{
	public class MessageEventArgs : EventArgs
	{
		public MessageEventArgs(String message)
		{
			Message = message;
		}

		public MessageEventArgs(String title, String message)
		{
			Title = title;
			Message = message;
		}

		public MessageEventArgs(String message, Action<Boolean> callback)
		{
			Message = message;
			Callback = callback;
		}

		public String Title { get; private set; }
		public String Message { get; private set; }
		public Action<Boolean> Callback { get; private set; }
	}
}
