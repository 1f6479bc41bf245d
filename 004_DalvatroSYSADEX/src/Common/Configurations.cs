/*
 * Holds static, writable transaction defaults shared by the whole process: a two-minute timeout
 * and read-committed isolation from System.Transactions.
 */
using System;

namespace Dalvatro.SYSADEX.Common
{
    public class Configurations
    {
        public class Transactions
        {
            public static TimeSpan DefaultTransactionTimeout = TimeSpan.FromMinutes(2);

            public static System.Transactions.IsolationLevel DefaultIsolationLevel =
                System.Transactions.IsolationLevel.ReadCommitted;
        }
    }
}
