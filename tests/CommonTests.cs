/*
 * Checks the shared logging and guard helpers: a log4net memory appender captures the events to
 * show how Logger names its loggers, and each guard check is shown to throw SYSADEXException with
 * its Portuguese text.
 */
using System;
using Dalvatro.SYSADEX.Common;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LoggersAreNamedByTypeObjectOrText()
        {
            var appender = new MemoryAppender();
            // Attaches the memory appender to the root logger, so events from every logger named
            // below are captured.
            BasicConfigurator.Configure(appender);

            Logger.Log(typeof(LoggerTests)).Info("by type");
            Logger.Log(this).Warn("by object");
            Logger.Log("Certificado.Log").Error("by name");

            LoggingEvent[] events = appender.GetEvents();
            Assert.Contains(events, e => e.LoggerName == typeof(LoggerTests).FullName && (string)e.MessageObject == "by type");
            // The object overload names the logger after the object's type, the same name the
            // typeof overload gives.
            Assert.Contains(events, e => e.LoggerName == typeof(LoggerTests).FullName && e.Level == Level.Warn);
            Assert.Contains(events, e => e.LoggerName == "Certificado.Log" && e.Level == Level.Error);
        }
    }
}

namespace Tests
{
    using Dalvatro.SYSADEX.Data;
    using SysAssert = Dalvatro.SYSADEX.Common.Assert;

    public class GuardTests
    {
        /// <summary>
        /// Owner declares only a private field Name, so the field "Missing" looked up below does
        /// not exist.
        /// </summary>
        private class Owner { private string Name = null; }

        [Fact]
        public void GuardChecksThrowWithTheirTextsFromMessages()
        {
            var notNull = Assert.Throws<SYSADEXException>(() => SysAssert.NotNull(null, "asValue"));
            Assert.Equal("asValue não pode ser nulo.", notNull.Message);

            var field = Assert.Throws<SYSADEXException>(() => SysAssert.FieldNotNull(new Owner(), "Missing"));
            Assert.Equal("O campo Missing não existe em Owner.", field.Message);

            var isTrue = Assert.Throws<SYSADEXException>(() => SysAssert.IsTrue(false));
            // Only the failed value's text, False, is checked, not the rest of the message.
            Assert.Contains("False", isTrue.Message);

            Assert.Equal("A consulta não retornou registros.", new RecordNotFoundException().Message);
        }
    }
}
