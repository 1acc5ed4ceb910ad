/*
 * Tests the process-wide EventsLogger. An error must reach the log files that LogManager reads
 * back, and errors must raise OnError in a fixed line format unless notification is off. An added
 * aux logger must write under its own suffix. A unique GUID tags each message so entries from
 * other tests can be told apart.
 */
using Rennodex.Converter.Logger;
using Rennodex.Logger;
using Rennodex.Panel.Common.Helpers;
using Xunit;

namespace Rennodex.Tests.Foundation;

public class EventsLoggerTests
{
    [Fact]
    public void ErrorEndsUpInLogFileReadBackByLogManager()
    {
        // A braced, uppercase GUID gives a unique tag and also checks that braces survive.
        var id = "{" + Guid.NewGuid().ToString().ToUpper() + "}";

        EventsLogger.Error(this, new InvalidOperationException("boom"), id);

        var entry = LogManager.GetLastLogEntries(LogManager.Sources).Single(e => e.Text != null && e.Text.Contains(id));
        Assert.Equal(LogLevel.Error, entry.Level);
        Assert.Contains(nameof(EventsLoggerTests), entry.Text);
        Assert.Contains("boom", entry.Text);
    }

    [Fact]
    public void ErrorMessageRaisesOnErrorInWatcherFormatUnlessNotifyIsOff()
    {
        var id = Guid.NewGuid().ToString();
        var lines = new List<string>();
        Action<object, string> handler = (sender, line) => { if (line.Contains(id)) lock (lines) lines.Add(line); };
        EventsLogger.OnError += handler;
        try
        {
            // The last argument set to false suppresses OnError, so only the second message
            // reaches the handler.
            EventsLogger.Current.ErrorMessage("Owner", null, "quiet " + id, false);
            EventsLogger.Error("Owner", null, "loud {0}", id);
        }
        finally
        {
            EventsLogger.OnError -= handler;
        }

        var line = Assert.Single(lines);
        // Line shape: a bracketed time field, then level and sender in brackets, then the
        // formatted text.
        Assert.Matches(@"^\[ [^\]]* \] - \[ ERROR Owner \] : loud " + id + "$", line);
    }

    [Fact]
    public void AuxLoggerGetsMessagesWithBracesKeptAsIs()
    {
        var suffix = Guid.NewGuid().ToString("N");
        // The aux logger writes log entries under its own suffix, which are read back below.
        EventsLogger.AddAuxLogger(new GlobalLogWrapper(10, suffix));
        var id = "{" + Guid.NewGuid() + "}";

        EventsLogger.Warning(nameof(AuxLoggerGetsMessagesWithBracesKeptAsIs), id);

        var entry = LogManager.GetLogEntries(LogManager.Sources, suffix).Single(e => e.Level == LogLevel.Warn);
        // The entry text is the sender, " : ", then the message with its braces untouched.
        Assert.Equal(nameof(AuxLoggerGetsMessagesWithBracesKeptAsIs) + " : " + id, entry.Text);
    }
}
