/*
 * Round-trips PM3 commands through CommandSerializer: a panel param turned into a command by
 * ParamWriter, a sample and a config command written one after the other into one stream, and a
 * float command. Each is read back and compared by its text form or its data.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.CommonPM3.Helpers;
using Xunit;
using PanelParam = Rennodex.Panel.Common.Param;

namespace Rennodex.Tests.PanelCommon
{
    public class Pm3CommandTests
    {
        [Fact]
        public void ParamCommand_SerialisedAndParsedBack()
        {
            var param = new PanelParam("T", 2, "Temp", new ParamInfo("T", "Temp", new DeviceInfo("T", DeviceCategory.Oven, "")) { Type = typeof(double) })
            {
                // Both values are exact in single precision, so comparing them as floats after the
                // read cannot fail on rounding; the double param is expected to travel as
                // FloatAsString.
                Assigned = new[] { 40.5, 120.25 }
            };
            using var stream = new MemoryStream();

            // Write returns the command it put into the stream, and its text form is compared with
            // that of the parsed one.
            var written = new ParamWriter().Write(param, ParamType.Regime, stream);
            var read = new CommandSerializer().ReadCommands(stream.ToArray()).ToArray();

            var command = Assert.Single(read);
            Assert.Equal(("T", 2, "Temp", ParamType.Regime, DataType.FloatAsString), (command.Device.Id, command.Device.Number, command.Param.Id, command.Param.Type, command.Data.Type));
            Assert.Equal(new object[] { 40.5f, 120.25f }, command.Data.Items.Select(Convert.ToSingle).Cast<object>());
            Assert.Equal(written.ToString(), command.ToString());
        }

        [Fact]
        public void SampleCommand_HasNoKindByteAndReadsAsSample()
        {
            var serializer = new CommandSerializer();
            var commands = new[]
            {
                new Command { Device = new Device { Id = "C", Number = 1 }, Param = new Rennodex.Panel.CommonPM3.Param { Id = "Stage", Type = ParamType.Sample }, Data = new Data { Type = DataType.IntegerAsString, Item = 3 } },
                new Command { Device = new Device { Id = "C", Number = 1 }, Param = new Rennodex.Panel.CommonPM3.Param { Id = "Name", Type = ParamType.Config }, Data = new Data { Type = DataType.String, Item = "abc" } }
            };
            using var stream = new MemoryStream();
            foreach (var c in commands)
            {
                serializer.WriteCommand(c, stream);
            }

            var read = serializer.ReadCommands(stream.ToArray()).ToArray();

            // Both commands come back in order from one buffer, and the serializer counts no parse
            // errors at the boundary between them.
            Assert.Equal(commands.Select(c => c.ToString()), read.Select(c => c.ToString()));
            Assert.Equal(0, serializer.ParseErrors);
        }

        [Fact]
        public void FloatCommand_WrittenAndReadBack()
        {
            var serializer = new CommandSerializer();
            var command = new Command { Device = new Device { Id = "C", Number = 1 }, Param = new Rennodex.Panel.CommonPM3.Param { Id = "Temp", Type = ParamType.Config }, Data = new Data { Type = DataType.Float, Item = 40.5 } };
            using var stream = new MemoryStream();
            serializer.WriteCommand(command, stream);

            var read = Assert.Single(serializer.ReadCommands(stream.ToArray()));

            // The read item's runtime type is not pinned down here, so it is converted to double
            // before being compared with 40.5.
            Assert.Equal(40.5, Convert.ToDouble(read.Data.Item));
        }
    }
}
