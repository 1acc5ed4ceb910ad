/*
 * Carries a byte Command and an unsigned 16-bit AnalysisTime, passed to the wrapper in that order
 * as getter and setter pairs; Id is fixed at 0x0D.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class CommandPacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Command, b => Command = b);
            wrapper.AsUInt16(() => AnalysisTime, u => AnalysisTime = u);
        }

        /// <summary>
        /// Unlike the calibration and scan packets, neither property here carries
        /// MeasuredParameter; only Id has an attribute.
        /// </summary>
        [IgnoreParameter]
        public byte Id { get { return 0x0D; } }


        /// <summary>
        /// Название свойства <see cref="Command"/>
        /// </summary>
        public const string CommandPropertyName = "Command";
        private byte _command = default(byte);
        public byte Command
        {
            get { return _command; }

            set { SetProperty(ref _command, value, CommandPropertyName); }
        }

        /// <summary>
        /// Название свойства <see cref="AnalysisTime"/>
        /// </summary>
        public const string AnalysisTimePropertyName = "AnalysisTime";
        /// <summary>
        /// The name constants are plain strings equal to the property names, so renaming a property
        /// means editing its constant too.
        /// </summary>
        private ushort _analysisTime = default(ushort);
        public ushort AnalysisTime
        {
            get { return _analysisTime; }

            set { SetProperty(ref _analysisTime, value, AnalysisTimePropertyName); }
        }
    }
}
