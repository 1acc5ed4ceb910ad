/*
 * Lists valves by name and as Params, and rotates one by index or by Param.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.Common
{
    public interface IValveRotateSupport
    {
        IEnumerable<string> Valves { get; }
        void Rotate(int index);
        IEnumerable<Param> GetValves();
        void Rotate(Param param);
    }
}
