/*
 * Runs a service operation on a live panel through the /serviceOperations hub, and checks that
 * stored operations this run cannot read survive a settings store. The first test starts the
 * emulator and default profile through the shared server helper, builds an operation with two
 * parameter steps and fills in only the first. It then starts the operation, polls until the
 * second step has a status, and checks the emulator's journal and the parameter's assigned value.
 * The second test works only on the process-wide ProfileStorage and a locally built manager.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.SvcOps.Model;
using Xunit;

namespace Rennodex.Tests.Panel3;

/// <summary>
/// A service operation made and run on the /serviceOperations hub of the default GC profile's Slave at the emulator.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public sealed class ServiceOperationsTests : IDisposable
{
    /// <summary>
    /// Owns the emulator and panel processes that the first test starts; Dispose shuts them down.
    /// </summary>
    private readonly Panel3ServerTests _server = new();

    [Fact]
    public async Task Operation_SetsAParamOfTheProfilesInstrument_AndAStepWithoutParamReportsItsError()
    {
        var (main, slave, hub, emulator, param) = await _server.StartEmulatorAndProfile(1, "/Main");
        using var operations = await Panel3ServerTests.HubClient.Connect(slave.Url + "/serviceOperations");
        // A failing hub call fails the test with the target, the hub's error and Main's output, so
        // the server log is at hand.
        async Task<JsonElement> Call(string target, params object[] arguments)
        {
            var (result, error) = await operations.Invoke(target, arguments);
            Assert.True(error == null, $"{target}: {error}\n{main.Output}");
            return result;
        }
        // Re-reads the current operation each time, because step statuses change on the server
        // while the operation runs.
        async Task<JsonElement> Items() => (await Call("GetCurrentServiceOperation")).GetProperty("Sections")[0].GetProperty("Items");

        // The new operation is made current, so GetCurrentServiceOperation and Items read this
        // operation.
        await Call("SetCurrentSmartOperation", (await Call("AddNewOperation", "Проба", "Probe", "探测")).GetProperty("Id").GetString());
        // AddItem returns the index of the new step: 0 for the first, 1 for the second.
        Assert.Equal(0, (await Call("AddItem", "SetParamSmartOperationItem")).GetInt32());
        Assert.Equal(1, (await Call("AddItem", "SetParamSmartOperationItem")).GetInt32());

        // The first step sets the analysis time of the profile's instrument; the second is left without a parameter.
        var instrumentId = (await Call("GetInstruments"))[0].GetProperty("Id").GetString();
        // The step is taken from the server's own JSON, so fields the test does not set keep the
        // server's values.
        var step = JsonNode.Parse((await Items())[0].GetRawText());
        step["ParamId"] = new JsonObject { ["InstrumentId"] = instrumentId, ["DeviceId"] = "H", ["DeviceNumber"] = 1, ["ParameterId"] = "AnalysisTime" };
        step["ParamType"] = "Assigned";
        // The value is sent as text with a dot separator.
        step["Value"] = "0.35";
        Assert.Equal(instrumentId, (await Call("UpdateItem", 0, step)).GetProperty("ParamId").GetProperty("InstrumentId").GetString());

        Assert.True((await Call("Start")).GetBoolean());
        JsonElement items;
        var deadline = DateTime.UtcNow.AddSeconds(15);
        // Step 1 is the last step, so a status on it means the run has reached it; after 15 s the
        // loop gives up and the assertions below fail.
        while (!(items = await Items())[1].TryGetProperty("Status", out _) && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        Assert.Equal("Succided", items[0].GetProperty("Status").ToString());
        // A step with no parameter gets an Error status and the server's message for a missing
        // parameter.
        Assert.Equal(("Error", "Не задан параметр"), (items[1].GetProperty("Status").ToString(), items[1].GetProperty("Message").GetString()));

        var journal = await emulator.GetJson("/EmulatorApi/Journal");
        // A journal entry for H1.AnalysisTime shows the write reached the emulator.
        Assert.Contains(journal.EnumerateArray(), e => e.GetProperty("text").GetString().StartsWith("H1.AnalysisTime"));
        var analysisTime = (await hub.Invoke("GetParameter", param("H", "AnalysisTime"))).Result.GetProperty("Assigned").ToString();
        // Assigned comes back as text, so it is parsed with the invariant culture.
        Assert.Equal(0.35, double.Parse(analysisTime, System.Globalization.CultureInfo.InvariantCulture));
    }

    [Fact]
    public void StoredOperationsThatCannotBeReadInThisRun_AreKeptWhenTheSettingsAreStored()
    {
        // The stored operation has a step of a module that this run does not load.
        const string stored = "<SmartOperations xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Items><SmartOperation><Sections><SmartOperationProcessingSection><Items>"
            + "<SmartOperationItem xsi:type=\"ColumnConditioningSmartOperationItem\" /></Items></SmartOperationProcessingSection></Sections></SmartOperation></Items></SmartOperations>";
        // The stored operation holds one ColumnConditioningSmartOperationItem step.
        ProfileStorage.Instance["ServiceOperations"] = stored;

        // The manager is built only for its effect of reading the stored operations; the instance
        // itself is not used.
        _ = new ServiceOperationsManager(null);
        StoreManager.StoreSettings(this, true);

        // The string must come back unchanged, so operations that could not be read have to be
        // written back as stored rather than dropped or rewritten.
        Assert.Equal(stored, ProfileStorage.Instance["ServiceOperations"]);
    }

    public void Dispose() => _server.Dispose();
}
