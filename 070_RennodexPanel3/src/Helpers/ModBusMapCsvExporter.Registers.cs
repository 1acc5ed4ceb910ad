using System.Linq;
using System.Text;
using Rennodex.ModBusServer.Model;

namespace Rennodex.Panel3.Helpers
{
    public static partial class ModBusMapCsvExporter
    {
        /// <summary>
        /// One row per register field of each parameter, parameters by address. Register is the
        /// ModBus reference number (holding 40001 + address, input 30001 + address); a reserved
        /// field gets no type, access or functions.
        /// </summary>
        private static void AppendRegisters(StringBuilder text, char separator, string title, RegistersSet registers, bool en)
        {
            bool input = title == "Input";
            foreach (ModBusParam param in registers.OrderBy(p => p.Address).ToArray())
            {
                bool writable = !input && param.AcceptsWrite();
                foreach (RegisterField field in GetFields(param))
                {
                    AppendRow(text, separator,
                        title,
                        field.Address.ToString(),
                        ((input ? 30001 : 40001) + field.Address).ToString(),
                        field.Length.ToString(),
                        field.DataType,
                        field.ByteOrder,
                        field.IsReserved ? string.Empty : writable ? "R/W" : "R",
                        field.IsReserved ? string.Empty : Functions(input, writable, field.Length),
                        en ? param.PluginId : SafeText(() => param.ToString()),
                        SafeText(() => param.Name),
                        SafeText(() => param.Description),
                        param.Comment);
                }
            }
        }
    }
}
