using Rennodex.AnalogTransmitter.DigitalInputPlugins;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.AnalogTransmitter.Helpers;
