using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Descriptions by parameter id alone, for parameters of a device the descriptions do not
    /// name: the first description of that parameter id serves them.
    /// </summary>
    public class RefParamInfos
    {
        private readonly ParamInfos _infos;

        public RefParamInfos(ParamInfos infos)
        {
            _infos = infos;
        }

        public ParamInfo this[string paramId] => _infos.FirstOrDefault(i => i.Id.ParamId == paramId);
    }
}
