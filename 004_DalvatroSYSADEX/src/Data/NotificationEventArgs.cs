using System;

namespace Dalvatro.SYSADEX.Data
{
	/// <summary>
	/// Provides data for notification events between <see cref="AbstractResourceManager{T}"/> instances and transaction.
	/// </summary>
	public class NotificationEventArgs : EventArgs
	{
		private bool ibMustSendDone;
		private Exception ioReason;

		/// <summary>
		/// Gets whether must send done to the transaction.
		/// </summary>
		public bool MustSendDone
		{
			get { return ibMustSendDone; }
		}

		/// <summary>
		/// Gets the reason for not send done.
		/// </summary>
		public Exception Reason
		{
			get { return ioReason; }
		}

        /// <summary>
        /// Initializes a new instance of NotificationEventArgs class.
        /// </summary>
		public NotificationEventArgs()
		{
			// Starts as "send done". Handlers can only clear this, never set it back.
			ibMustSendDone = true;
		}

		/// <summary>
		/// Raise the reason for not send done.
		/// </summary>
		/// <param name="asReason">Message of the exception raised</param>
		public void DoNotSendDone(string asReason)
		{
			DoNotSendDone(new Exception(asReason));
		}

		/// <summary>
		/// Raise the reason for not send done.
		/// </summary>
		/// <param name="aoReason">Exception raised</param>
		public void DoNotSendDone(Exception aoReason)
		{
			// Only the first reason is kept. Later calls still veto, but their exception is
			// dropped.
			if (ioReason == null)
				ioReason = aoReason;
			DoNotSendDone();
		}

		/// <summary>
		/// Prevent the <see cref="AbstractResourceManager{T}"/> to send done to the transaction.
		/// </summary>
		public void DoNotSendDone()
		{
			ibMustSendDone = false;
		}

	}
}
