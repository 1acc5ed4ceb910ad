/*
 * Lazily builds, once per process, the parameter descriptions read from an XML file beside the
 * executing assembly, and the device list built from them. Items depends on ParamInfos, so the
 * first access to either one loads the file. A read failure leaves an empty ParamInfos cached for
 * good.
 */
#region Using directives

using System.IO;
using System.Reflection;
using System.Xml;
using Rennodex.Panel.Common;

#endregion

namespace Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo
{
    public static class AvailableDevices
    {
        #region Fields
        private static DeviceInfos _items;
        private static ParamInfos _paramInfos;
        #endregion

        #region Properties
        public static DeviceInfos Items
        {
            get { return _items ?? (_items = new DeviceInfos(ParamInfos)); }
        }
        #endregion

        #region Service
        public static ParamInfos ParamInfos
        {
            get
            {
                // Не читать повторно
                if (_paramInfos != null)
                    return _paramInfos;

                // Assigned before reading so that a failed or partial deserialisation is still
                // cached, and later calls never retry the file.
                _paramInfos = new ParamInfos();
                
                try
                {
                    var fileName = GetParamInfosFileName();
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        Serializer.Deserialize(_paramInfos, XmlReader.Create(stream));
                    }
                }
                catch
                {
                }
                return _paramInfos;
            }
        }

        private static string GetParamInfosFileName()
        {
            const string fileName = "PM3_ParamInfos_Rus.xml";
            try
            {
                // If the assembly location can't be resolved, the bare file name is returned and
                // is resolved against the current directory.
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            }
            catch
            {
            }
            return fileName;
        }

        #endregion
    }

}
