using System.Transactions;

namespace Dalvatro.SYSADEX.Data
{
	/// <summary>
	/// Represents a generic resource manager from an external technology to participate in a transaction.
	/// </summary>
	/// <typeparam name="T">Type of the concrete object</typeparam>
	public class VolatileResourceManager<T> : AbstractResourceManager<T>
	{
        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        public VolatileResourceManager(T aoResource)
			: base(aoResource)
		{ }

        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        /// <param name="abAutoEnlist">Indicates if the instance must try to participate with current transaction</param>
        public VolatileResourceManager(T aoResource, bool abAutoEnlist)
			: base(aoResource, abAutoEnlist)
		{ }

        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        /// <param name="asResourceDescription">Custom description</param>
        public VolatileResourceManager(T aoResource, string asResourceDescription)
			: base(aoResource, asResourceDescription)
		{ }

		/// <summary>
		/// Participate in a System.Transactions.Transaction.
		/// </summary>
		/// <param name="aoTransaction">Transaction to participate</param>
		public override void Enlist(Transaction aoTransaction)
		{
			// No Guid is passed, because volatile enlistments carry no resource manager identity.
			// Implementing ISinglePhaseNotification selects the overload that allows single-phase
			// commit.
			aoTransaction.EnlistVolatile(this, EnlistmentOptions.None);
			Log.InfoFormat("{0} se inscreveu na transação {1} como volátil", ResourceDescription, aoTransaction.TransactionInformation.LocalIdentifier);
		}
	}
}
