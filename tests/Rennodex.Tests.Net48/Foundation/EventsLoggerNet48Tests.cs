/*
 * Logs an error through EventsLogger, tagged with a fresh upper-case GUID, then reads recent
 * entries back through LogManager. The GUID picks out this one entry among older ones, so Single
 * fails on none or duplicates.
 */
using System;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Logger;
using Xunit;

namespace Rennodex.Tests.Net48.Foundation
{
    public class EventsLoggerNet48Tests
    {
        [Fact]
        public void ErrorEndsUpInLogFileReadBackByLogManager()
        {
            var id = "{" + Guid.NewGuid().ToString().ToUpper() + "}";

            EventsLogger.Error(this, new InvalidOperationException("boom"), id);

            var entry = LogManager.GetLastLogEntries(LogManager.Sources).Single(e => e.Text != null && e.Text.Contains(id));
            Assert.Equal(LogLevel.Error, entry.Level);
            Assert.Contains("boom", entry.Text);
        }
    }
}
