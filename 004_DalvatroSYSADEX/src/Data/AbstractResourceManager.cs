using System;
using System.Transactions;
using Dalvatro.SYSADEX.Common;
using log4net;

namespace Dalvatro.SYSADEX.Data
{
	/// <summary>
	/// Represents a generic resource manager from an external technology to participate in a transaction.
	/// The <see cref="ISinglePhaseNotification"/> and <see cref="IEnlistmentNotification"/> are the interfaces used 
	/// to communicate with System.Transactions. 
	/// </summary>
	/// <typeparam name="T">Type of the concrete object</typeparam>
	public abstract class AbstractResourceManager<T> : ISinglePhaseNotification, IEnlistmentNotification
	{
	    #region Log messages
		private const string MSG_PREPARED = "{0} está preparado para confirmar sua parte na transação";
		private const string MSG_FORCE_ROLLBACK = "{0} abortou a transação";
		private const string MSG_COMMIT = "{0} está confirmando sua parte na transação";
		private const string MSG_ROLLBACK = "{0} está desfazendo sua parte na transação";
		private const string MSG_END = "{0} finalizou sua participação na transação";
		#endregion

		private const string DEFAULT_DESCRIPTION = "RM(<guid>)";
		protected const string GUID_PLACEHOLDER = "<guid>";
		protected readonly ILog Log;

		/// <summary>
		/// Participate in a System.Transactions.Transaction.
		/// </summary>
		/// <param name="aoTransaction">Transaction to participate</param>
		public abstract void Enlist(Transaction aoTransaction);

        #region EnlistmentNotifications.

        /// <summary>
        /// Delegate to the notification events.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        /// <param name="aoArgs">Notification event args</param>
        public delegate void EnlistmentNotificationHandler(T aoResource, NotificationEventArgs aoArgs);

		/// <summary>
		/// Notification from System.Transactions when the transaction is commited.
		/// </summary>
		public event EnlistmentNotificationHandler AtCommit;

		/// <summary>
		/// Notification from System.Transactions when the out come of the transaction is unknown.
		/// </summary>
		public event EnlistmentNotificationHandler WhenInDoubt;

		/// <summary>
		/// Notification from System.Transactions when the transaction is preparing.
		/// </summary>
		public event EnlistmentNotificationHandler AtPrepare;

		/// <summary>
		/// Notification from System.Transactions when the transaction is rolling back.
		/// </summary>
		public event EnlistmentNotificationHandler AtRollback;
        #endregion

        /// <summary>
        /// Concrete object, where custom methods are accesible.
        /// </summary>
        public T Resource { get; set; }

		/// <summary>
		/// Unique identifier of this instance to use with a DurableResourceManager.
		/// </summary>
		public virtual Guid Guid { get; private set; }

		/// <summary>
		/// Description of resource
		/// </summary>
		protected string ResourceDescription { get; set; }

		protected AbstractResourceManager(T aoResource)
			: this(aoResource, true, null)
		{
		}

		protected AbstractResourceManager(T aoResource, bool abAutoEnlist)
			: this(aoResource, abAutoEnlist, null)
		{
		}

		protected AbstractResourceManager(T aoResource, string asResourceDescription)
			: this(aoResource, true, asResourceDescription)
		{
		}

		protected AbstractResourceManager(T aoResource, bool abAutoEnlist, string asResourceDescription)
			: this(aoResource, abAutoEnlist, asResourceDescription, Guid.NewGuid())
		{
		}

        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        /// <param name="abAutoEnlist">Indicates if the instance must try to participate with current transaction</param>
        /// <param name="asResourceDescription">Custom description</param>
        /// <param name="aoGuid">Unique identifier of this instance</param>
        protected AbstractResourceManager(T aoResource, bool abAutoEnlist, string asResourceDescription, Guid aoGuid)
		{
			// Guid is assigned first because the description on the next line embeds it.
			Guid = aoGuid;
			Resource = aoResource;
			// Any "<guid>" in the description, custom or default, becomes this instance's Guid, so
			// the default reads "RM(" + Guid + ")". A custom description without the placeholder
			// is kept as is.
			ResourceDescription = (asResourceDescription ?? DEFAULT_DESCRIPTION).Replace(GUID_PLACEHOLDER, Guid.ToString());
			// Log is set before Enlist because the Enlist overrides write to it. Enlist is virtual
			// and runs here, before the body of any derived constructor.
			Log = Logger.Log(this);
			if (abAutoEnlist && Transaction.Current != null)
				Enlist(Transaction.Current);
		}

        #region Notification handlers
        /// <summary>
        /// Runs the handler and turns any exception into a veto carrying that exception as the
        /// reason. With no subscribers the args keep MustSendDone true.
        /// </summary>
        private NotificationEventArgs Notify(EnlistmentNotificationHandler aoHandler)
		{
			var loArgs = new NotificationEventArgs();
			try
			{
				if (aoHandler != null)
					aoHandler(Resource, loArgs);
			}
			catch (Exception loEx)
			{
				loArgs.DoNotSendDone(loEx);
				Log.Error(string.Format("{0} lançou uma exceção ao finalizar sua parte na transação", ResourceDescription), loEx);
			}
			return loArgs;
		}

		/// <summary>
		/// Done is called only while no handler vetoed or threw. Otherwise only the handler's
		/// outcome is logged and Done is not called.
		/// </summary>
		private void Notify(EnlistmentNotificationHandler aoHandler, Enlistment enlistment)
		{
			NotificationEventArgs loArgs = Notify(aoHandler);
			if (loArgs.MustSendDone)
			{
				enlistment.Done();
				Log.InfoFormat(MSG_END, ResourceDescription);
			}
		}
        #endregion

        #region Implementation in System.Transactions.Transaction.
        public virtual void Commit(Enlistment enlistment)
		{
			Log.InfoFormat(MSG_COMMIT, ResourceDescription);
			Notify(AtCommit, enlistment);
		}

		public virtual void InDoubt(Enlistment enlistment)
		{
			Log.ErrorFormat("{0} não sabe o resultado da transação", ResourceDescription);
			Notify(WhenInDoubt, enlistment);
		}

		public virtual void Rollback(Enlistment enlistment)
		{
			Log.InfoFormat(MSG_ROLLBACK, ResourceDescription);
			Notify(AtRollback, enlistment);
		}

		/// <summary>
		/// The finally block hands the args to the callback even when the AtPrepare handler threw,
		/// so the caller always gets a vote to report.
		/// </summary>
		private void Prepare(Action<NotificationEventArgs> aoFinallyAction)
		{
			var loArgs = new NotificationEventArgs();
			try
			{
				if (AtPrepare != null)
					AtPrepare(Resource, loArgs);
			}
			catch (Exception loEx)
			{
				loArgs.DoNotSendDone(loEx);
				Log.Error(string.Format("{0} lançou uma exceção ao se preparar para confirmar a transação", ResourceDescription), loEx);
			}
			finally
			{
				aoFinallyAction(loArgs);
			}
		}

		/// <summary>
		/// Votes Prepared unless a handler vetoed. A veto without a reason still forces rollback,
		/// using UnknownReasonException.
		/// </summary>
		public virtual void Prepare(PreparingEnlistment preparingEnlistment)
		{
			Log.InfoFormat("{0} está se preparando para confirmar a transação em duas fases", ResourceDescription);
			Prepare(loArgs =>
			{
				if (loArgs.MustSendDone)
				{
					preparingEnlistment.Prepared();
					Log.InfoFormat(MSG_PREPARED, ResourceDescription);
				}
				else
				{
					if (loArgs.Reason != null)
						preparingEnlistment.ForceRollback(loArgs.Reason);
					else
						preparingEnlistment.ForceRollback(UnknownReasonException);
					Log.InfoFormat(MSG_FORCE_ROLLBACK, ResourceDescription);
				}
			});
		}

		/// <summary>
		/// Single phase: AtPrepare runs first. If it passes, AtCommit decides Committed or Aborted.
		/// If it vetoes, AtRollback runs and the transaction is always aborted.
		/// </summary>
		public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment)
		{
			Log.InfoFormat("{0} está se preparando para confirmar a transação em uma fase", ResourceDescription);
			Prepare(loArgs =>
			{
				if (loArgs.MustSendDone)
				{
					loArgs = Notify(AtCommit);
					if (loArgs.MustSendDone)
					{
						Log.InfoFormat(MSG_COMMIT, ResourceDescription);
						singlePhaseEnlistment.Committed();
					}
					else
						singlePhaseEnlistment.Aborted(loArgs.Reason);
				}
				else
				{
					// The prepare reason is saved here because loArgs is replaced by the rollback
					// result on the next line.
					Exception loException = loArgs.Reason;
					loArgs = Notify(AtRollback);
					if (loArgs.MustSendDone)
					{
						Log.InfoFormat(MSG_ROLLBACK, ResourceDescription);
						// Falls back to UnknownReasonException when the prepare veto gave no
						// reason.
						if (loException != null)
							singlePhaseEnlistment.Aborted(loException);
						else
							singlePhaseEnlistment.Aborted(UnknownReasonException);
					}
					else
						singlePhaseEnlistment.Aborted(loException ?? loArgs.Reason);
				}
				Log.InfoFormat(MSG_END, ResourceDescription);
			});
		}
        #endregion

        /// <summary>
        /// A new exception is built on every read, and its message includes the current
        /// ResourceDescription.
        /// </summary>
        private Exception UnknownReasonException
		{
			get
			{
				return new Exception(string.Format("{0} falhou de forma inesperada. Entre em contato com o administrador do sistema.",ResourceDescription));
			}
		}
	}
}
