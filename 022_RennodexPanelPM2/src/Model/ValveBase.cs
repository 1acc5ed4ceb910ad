/*
 * Base for valve devices that holds a bindable valve program plus prelaunch, start-position and
 * position-switch settings, leaving packets, FlatParams and Dispose to derived classes.
 * GetProgramForPacket and SetProgram convert between the Program list and a packet array for
 * derived classes to use in their mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
    internal abstract class ValveBase : NotifyPropertyChanged, IDevice<byte>
    {
        public abstract void Dispose();

        public abstract IEnumerable<IPacket<byte>> Packets { get; }

        public abstract FlatParams<byte> FlatParams { get; protected set; }

        public int Number { get; protected set; }

        /// <summary>
        /// Starts as four zeros, the length GetProgramForPacket pads to.
        /// </summary>
        private List<double> _program = new List<double>(new double[4]);

        [AssignedParameter]
        public List<double> Program
        {
            get => _program;
            set => SetProperty(ref _program, value);
        }

        private List<double> CorrectProgram(List<double> source, int min, int max)
        {
            while (source.Count < min)
            {
                source.Add(0);
            }

            while (source.Count > max)
            {
                source.RemoveAt(source.Count-1);
            }

            return source;
        }

        /// <summary>
        /// Works on a copy so Program itself is never padded; shorter programs are filled with
        /// zeros up to four entries and longer ones are sent whole, e.g. {5, 3} becomes {5, 3, 0,
        /// 0}.
        /// </summary>
        protected double[] GetProgramForPacket()
        {
            var source = Program.ToList();
            while (source.Count < 4)
            {
                source.Add(0);
            }

            return source.ToArray();
        }

        /// <summary>
        /// Drops trailing zeros but keeps at least one entry: {5, 0, 3, 0} gives {5, 0, 3}, an
        /// all-zero array gives {0}, and an empty array gives an empty list.
        /// </summary>
        protected void SetProgram(double[] program)
        {
            var len = 0;
            for (var i = 0; i < program.Length; i++)
            {
                if (Math.Abs(program[i]) > double.Epsilon)
                {
                    len = i;
                }
            }

            Program = program.Take(Math.Max(len + 1, 1)).ToList();
        }

        private bool _isPrelaunch;

        [AssignedParameter]
        public bool IsPrelaunch
        {
            get => _isPrelaunch;
            set => SetProperty(ref _isPrelaunch, value);
        }

        private int _startPosition;

        [AssignedParameter]
        public int StartPosition
        {
            get => _startPosition;
            set => SetProperty(ref _startPosition, value);
        }

        private int _valvePositionSwitch;

        /// <summary>
        /// Unlike the other settings here, this property carries no AssignedParameter attribute.
        /// </summary>
        public int ValvePositionSwitch
        {
            get => _valvePositionSwitch;
            set => SetProperty(ref _valvePositionSwitch, value);
        }
    }
}
