/*
 * Identifies the turbomolecular pump by trying, in order, two query protocols over the caller's
 * send-and-receive delegate. If neither answers, it falls back to a fixed identity when the vacuum
 * diagnostics report soft start. Name, Version, MaxRpm and RotationPercent raise change
 * notifications through SetProperty.
 */
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using System;
using System.Text;

namespace Rennodex.Msd.Communication
{
    public class TurboMolecularPump : NotifyPropertyChanged
    {
        private readonly Func<byte[], byte[]> _query;
        private string _name;
        private string _version;
        private int _maxRpm;
        /// <summary>
        /// NaN means no rotation reading yet.
        /// </summary>
        private double _rotationPercent = double.NaN;

        public string Name
        {
            get { return _name; }
            private set { SetProperty(ref _name, value); }
        }

        public string Version
        {
            get { return _version; }
            private set { SetProperty(ref _version, value); }
        }

        public int MaxRpm
        {
            get { return _maxRpm; }
            private set { SetProperty(ref _maxRpm, value); }
        }

        public double RotationPercent
        {
            get { return _rotationPercent; }
            internal set { SetProperty(ref _rotationPercent, value); }
        }

        internal bool IsQueried
        {
            // Query sets Name to an empty string first, so this is true after any Query, even when
            // no pump answered.
            get { return Name != null; }
        }

        internal void Query(DiagnosticReadable diagnostic)
        {
            Name = string.Empty;
            Version = string.Empty;
            MaxRpm = 0;
            RotationPercent = double.NaN;

            Encoding encoding = Globals.Encoding;

            // First protocol: the reply "=S851 name;version;maxrpm" ends with CR. Example: "=S851
            // A;B;1500" gives Name A, Version B and MaxRpm 1500.
            byte[] bytes = _query(encoding.GetBytes("?S851\r"));
            string text;
            if (bytes != null)
            {
                text = encoding.GetString(bytes);
                if (text.StartsWith("=S851 "))
                {
                    string[] arr = text.Remove(0, 6).TrimEnd('\r').Split(';');
                    if (arr.Length == 3)
                    {
                        Name = arr[0];
                        Version = arr[1];
                        MaxRpm = int.Parse(arr[2]);
                        return;
                    }
                }
            }

            // The reply must start with the given prefix, then a two-digit length, then that many
            // characters. Example: prefix "00110349" and reply "0011034906ABCDEF" give "ABCDEF".
            // No reply, a short reply or a wrong prefix gives an empty string.
            Func<string, string, string> querying = (command, start) =>
            {
                byte[] data = _query(encoding.GetBytes(command + "\r"));
                if (data == null)
                {
                    return string.Empty;
                }

                string reply = encoding.GetString(data).TrimEnd('\r');
                if (reply.Length < start.Length + 2 || !reply.StartsWith(start))
                {
                    return string.Empty;
                }

                int count = int.Parse(reply.Substring(start.Length, 2));
                return reply.Substring(start.Length + 2, count);
            };

            text = querying("0010034902=?111", "00110349");
            // A non-empty name means this protocol answered, so version and speed are queried the
            // same way.
            if (!string.IsNullOrEmpty(text))
            {
                Name = text;
                Version = querying("0010031202=?101", "00110312");
                // An empty or non-numeric reply leaves MaxRpm at 0.
                int maxRpm;
                MaxRpm = int.TryParse(querying("0010030802=?106", "00110308"), out maxRpm) ? maxRpm : 0;
                return;
            }
            // Without this flag, Name and Version stay empty and MaxRpm stays 0.
            if (diagnostic.Vacuum.Config.HasFlag(DiagnosticReadableVacuumConfig.SoftStart))
            {
                Name = "KYKY";
                MaxRpm = 850;
                return;
            }
        }

        internal TurboMolecularPump(Func<byte[], byte[]> query)
        {
            // Every query in Query goes through this delegate; a null reply counts as no answer.
            _query = query;
        }
    }
}
