using System;
using System.Transactions;

namespace Dalvatro.SYSADEX.Data
{
	/// <summary>
	/// Represents a generic resource manager from an external technology to participate in a transaction.
	/// </summary>
	/// <typeparam name="T">Type of the concrete object</typeparam>
	public class DurableResourceManager<T> : AbstractResourceManager<T>
	{
        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        public DurableResourceManager(T aoResource)
			: base(aoResource)
		{ }

        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        /// <param name="abAutoEnlist">Indicates if the instance must try to participate with current transaction</param>
        public DurableResourceManager(T aoResource, bool abAutoEnlist)
			: base(aoResource, abAutoEnlist)
		{ }

        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        /// <param name="asResourceDescription">Custom description</param>
        public DurableResourceManager(T aoResource, string asResourceDescription)
			: base(aoResource, asResourceDescription)
		{ }

        /// <summary>
        /// Creates a new instance to participate in a System.Transactions.Transaction.
        /// </summary>
        /// <param name="aoResource">Concrete object</param>
        /// <param name="abAutoEnlist">Indicates if the instance must try to participate with current transaction</param>
        /// <param name="asResourceDescription">Custom description</param>
        /// <param name="aoGuid">Unique identifier of this instance</param>
        public DurableResourceManager(T aoResource, bool abAutoEnlist, string asResourceDescription, Guid aoGuid)
			: base(aoResource, abAutoEnlist, asResourceDescription, aoGuid)
		{ }

		/// <summary>
		/// Participate in a System.Transactions.Transaction.
		/// </summary>
		/// <param name="aoTransaction">Transaction to participate</param>
		public override void Enlist(Transaction aoTransaction)
		{
			// Guid is the resource manager identifier given to System.Transactions. Pass a fixed
			// Guid through the four-argument constructor to keep the same identifier across
			// instances. The class implements ISinglePhaseNotification, so overload resolution
			// picks the EnlistDurable overload that allows single-phase commit.
			aoTransaction.EnlistDurable(Guid, this, EnlistmentOptions.None);
            Log.InfoFormat("{0} se inscreveu na transação {1} como durável", ResourceDescription, aoTransaction.TransactionInformation.LocalIdentifier);
		}
	}
}
