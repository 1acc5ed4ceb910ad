using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Finds the description of an instrument's parameters and loads descriptions from their XML
    /// files.
    /// </summary>
    public class ParamInfoEngine
    {
        private static readonly XmlSerializer InfosSerializer = new XmlSerializer(typeof(List<ParamInfo>), new XmlRootAttribute("ParamInfos"));

        public ParamInfoEngine(IInstrument owner)
        {
        }

        /// <summary>
        /// The description of the param's device and id; else the description of the same id of
        /// any device; else the description the param already has.
        /// </summary>
        public ParamInfo GetInfo(Param param, Params @params, ParamInfos infos, RefParamInfos refInfos,
            Func<string, int, string, ParamInfo, Param> factory)
        {
            return infos?[param.Id.DeviceId, param.Id.ParamId]
                   ?? refInfos?[param.Id.ParamId]
                   ?? param.Info;
        }

        /// <summary>
        /// Replaces the descriptions with those of the file. The file is taken from the resources
        /// of the calling assembly, else from beside that assembly, else from the program folder;
        /// when none holds it the descriptions stay as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadParamInfos(ParamInfos infos, string fileName)
        {
            var caller = Assembly.GetCallingAssembly();
            try
            {
                using var stream = OpenInfos(caller, fileName);
                if (stream == null)
                {
                    EventsLogger.Debug(nameof(ParamInfoEngine), $"{fileName} not found");
                    return;
                }
                var loaded = (List<ParamInfo>)InfosSerializer.Deserialize(stream);
                infos.Clear();
                foreach (var info in loaded)
                {
                    infos.Add(info);
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(ParamInfoEngine), e, fileName);
            }
        }

        private static Stream OpenInfos(Assembly assembly, string fileName)
        {
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            if (resource != null)
            {
                return assembly.GetManifestResourceStream(resource);
            }
            var folders = new[] { Path.GetDirectoryName(assembly.Location), AppContext.BaseDirectory };
            var path = folders.Where(f => !string.IsNullOrEmpty(f)).Select(f => Path.Combine(f, fileName)).FirstOrDefault(File.Exists);
            return path == null ? null : File.OpenRead(path);
        }
    }
}
