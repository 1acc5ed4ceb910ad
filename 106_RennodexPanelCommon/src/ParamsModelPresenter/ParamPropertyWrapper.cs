namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Parameter of a device model: its values are read and written through the model's properties
    /// (FlatParams binds them). Device is the model object the parameter belongs to.
    /// </summary>
    public class ParamPropertyWrapper<T> : AdjustableParam
    {
        public ParamPropertyWrapper(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner, object device)
            : base(deviceId, deviceNumber, paramId, info, owner)
        {
            Device = device;
        }

        public object Device { get; }
    }
}
