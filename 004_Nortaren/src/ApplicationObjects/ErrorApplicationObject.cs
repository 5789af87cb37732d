/*
 * Turns error, plain-message and prompt requests into events raised on the main thread, each with
 * a MessageEventArgs. Each method returns at once when its event has no handler.
 */
using System;
using Cirrious.MvvmCross.Interfaces.ViewModels;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ApplicationObjects
{
	public class ErrorApplicationObject : MvxApplicationObject, IMessageReporter, IMessageSource
	{
		public event EventHandler<MessageEventArgs> ErrorReported;
		public event EventHandler<MessageEventArgs> MessageShown;
		public event EventHandler<MessageEventArgs> PromptShown;

		public void ReportError(String error)
		{
			if (ErrorReported == null)
				return;

			// The handler is read again inside the marshalled lambda, so one that was removed
			// before the main thread runs it is skipped.
			InvokeOnMainThread(() => { var handler = ErrorReported; if (handler != null) handler(this, new MessageEventArgs(error)); });
		}

		public void ShowMessage(String message)
		{
			if (MessageShown == null)
				return;

			InvokeOnMainThread(() => { var handler = MessageShown; if (handler != null) handler(this, new MessageEventArgs(message)); });
		}

		/// <summary>
		/// The prompt overload passes the callback through, so a subscriber can hand a Boolean
		/// result back.
		/// </summary>
		public void ShowMessage(String message, Action<Boolean> callback)
		{
			if (PromptShown == null)
				return;

			InvokeOnMainThread(() => { var handler = PromptShown; if (handler != null) handler(this, new MessageEventArgs(message, callback)); });
		}
	}
}
