/*
 * Hands out log4net loggers by forwarding to LogManager.GetLogger, named by a type, an object's
 * runtime type or a plain string, with optional repository-name overloads.
 */
using System;

using log4net;

namespace Dalvatro.SYSADEX.Common {
    public static class Logger {
        public static ILog Log(Type atOwner) {
            return LogManager.GetLogger(atOwner);
        }

        public static ILog Log(String asRepository, Type atOwner) {
            return LogManager.GetLogger(asRepository, atOwner);
        }

        /// <summary>
        /// Uses the runtime type, so a subclass instance gets the subclass's logger; a null owner
        /// throws NullReferenceException.
        /// </summary>
        public static ILog Log(Object aoOwner) {
            return LogManager.GetLogger(aoOwner.GetType());
        }

        public static ILog Log(String asRepository, Object aoOwner) {
            return LogManager.GetLogger(asRepository, aoOwner.GetType());
        }

        public static ILog Log(String asOwner) {
            return LogManager.GetLogger(asOwner);
        }

        public static ILog Log(String asRepository, String asOwner) {
            return LogManager.GetLogger(asRepository, asOwner);
        }
    }
}
