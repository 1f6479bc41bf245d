/*
 * Checks the ServiceSettings defaults and three ways of loading settings: from a file saved by
 * another settings object, from an embedded resource, and from a named section of the application
 * configuration, with values read through the dotted keys of nested groups.
 */
using System;
using System.IO;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Services;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsHaveDefaultsAndLoadFromFileResourceAndConfigSection()
        {
            var service = new ServiceSettings();
            Assert.False(service.UseTimer);
            Assert.Equal(1000, service.TimerInterval);

            service.TimerInterval = 250;
            service.Connection.DBMSName = "ODBC";
            service.AssemblyPath = "/opt/app";
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // GenericSettings reads the saved file back: the nested connection setting is found
            // under "Connection.DBMSName", and AssemblyPath is not written at all.
            service.SavePropertiesToFile(file);
            var fromFile = new GenericSettings(new FileInfo(file));
            Assert.Equal(250, fromFile.Items.AsInt["TimerInterval"]);
            Assert.Equal("ODBC", fromFile.Items["Connection.DBMSName"]);
            Assert.False(fromFile.Items.Contains("AssemblyPath"));
            // Expand replaces each {key} with its value and leaves an unknown placeholder as it
            // was, so the test removes it before comparing.
            Assert.Equal("ODBC at 250", fromFile.Expand("{Connection.DBMSName} at {TimerInterval}{Missing}").Replace("{Missing}", ""));

            var app = new AppSettings();
            // The resource is found by its manifest name; a name with no resource makes the call
            // return false instead of throwing.
            Assert.True(app.LoadPropertiesFromResource("Tests.Defaults.xml", typeof(SettingsTests).Assembly));
            Assert.Equal("Certificado", app.Application.DisplayName);
            Assert.False(app.LoadPropertiesFromResource("Tests.Missing.xml", typeof(SettingsTests).Assembly));

            // Passing a section name loads ServiceSettings from that configuration section, so
            // UseTimer and DBMSName come from the test's config and not from the defaults.
            var section = new ServiceSettings("CertificadoService");
            Assert.True(section.UseTimer);
            Assert.Equal("ODBC", section.Connection.DBMSName);
            Assert.Null(PropertyList.GetSection("NoSuchSection"));
        }
    }
}
