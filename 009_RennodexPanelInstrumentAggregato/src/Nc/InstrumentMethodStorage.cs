/*
 * Keeps named instrument methods in an aggregator's profile, where the profile's
 * `InstrumentMethods` indexer looks them up by name. Saving has two sources: the aggregator's
 * current mode, captured through `ModeHelper`, or a serialized method passed in as text. Either
 * way the method is stored under the given name, the profile is saved through
 * `AggregatorProfileManager`, and `MethodChanged` is raised. Loading turns the stored method back
 * into text with `GetMethodXml` and hands it to `ModeHelper.SetModeXml`. A null lookup result is
 * treated as "no such method" everywhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Model.Mode;
using Rennodex.Panel.MSD.Model.MRM;
using ModeType = Rennodex.Panel.Common.ModeType;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
    public static class InstrumentMethodStorage
    {
        public const string MethodExtension = ".imthx";

        /// <summary>
        /// Returns the profile's method names sorted by the default string comparer; a null
        /// aggregator yields an empty array rather than an exception.
        /// </summary>
        public static string[] GetStoredMethods(Aggregator aggregator)
        {
            if (aggregator == null)
            {
                return Array.Empty<string>();
            }

            return
                aggregator.Profile.InstrumentMethods.Select(m => m.Name).OrderBy(m => m)
                    .ToArray();
        }

        /// <summary>
        /// Unlike the aggregator overload, this returns null when the profile lookup gives null,
        /// and the names come back in stored order, not sorted.
        /// </summary>
        public static string[] GetStoredMethods(string profileId)
        {
            var profile = AggregatorProfileManager.Profiles[profileId];
            if (profile == null)
            {
                return null;
            }

            return profile.InstrumentMethods.Select(m => m.Name).ToArray();
        }

        /// <summary>
        /// Captures the aggregator's current mode as a method and stores it under `name`, replacing
        /// any entry with that name. Any exception is logged and reported as false.
        /// </summary>
        public static bool SaveMethod(Aggregator aggregator, string name)
        {
            try
            {
                var method = ModeHelper.GetInstrumentMethod(aggregator);
                aggregator.Profile.InstrumentMethods[name] = method;

                method.Name = name;
                // The channel list is rebuilt with one entry per profile session, in session
                // order, so it reflects only the current sessions.
                method.Channels.Clear();
                foreach (var i in aggregator.Profile.Sessions)
                {
                    method.Channels.Add(i.ChannelsSettings);
                }

                AggregatorProfileManager.Profiles.Save(aggregator.Profile);

                // Raised only after the save succeeds; if saving throws, the catch runs and
                // listeners are not notified.
                MethodChanged?.Invoke(name);

                return true;
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(InstrumentMethodStorage), e, "{2fbc14ce-9ab3-4a38-99fa-0515f06dd0cb}");
            }

            return false;
        }

        /// <summary>
        /// The `name` argument overrides any name carried in the serialized text. Deserialization
        /// or save failures are logged and give false.
        /// </summary>
        public static bool SaveMethod(Aggregator aggregator, string name, string method)
        {
            try
            {
                var m = Serializer.DeserializeFromString<InstrumentMethod>(method);

                m.Name = name;
                aggregator.Profile.InstrumentMethods[name] = m;

                AggregatorProfileManager.Profiles.Save(aggregator.Profile);

                MethodChanged?.Invoke(name);

                return true;
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(InstrumentMethodStorage), e, "{17D3E6BA-76EC-4AFF-9A5C-D23EE2F60F7F}");
            }

            return false;
        }

        /// <summary>
        /// Raised with the method name after either `SaveMethod` overload has saved the profile.
        /// </summary>
        public static event Action<string> MethodChanged;

        /// <summary>
        /// Records the name as the last method and logs it before applying. Returns true in every
        /// case; if the name is unknown, `GetMethodXml` yields null and that null is what
        /// `SetModeXml` receives.
        /// </summary>
        public static bool LoadMethod(Aggregator aggregator, string name, Common.ModeType modeType)
        {
            LastMethodHelper.Instance.LastMethod = name;
            EventsLogger.Info(nameof(InstrumentMethodStorage), "Загружен метод " + name);
            
            ModeHelper.SetModeXml(aggregator, GetMethodXml(aggregator,name), modeType);

            return true;
        }

        /// <summary>
        /// Returns the mode text of one instrument inside the method. The first item with a
        /// matching `InstrumentId` wins, and the result is null when the method or the item is
        /// missing.
        /// </summary>
        public static string GetInstrumentMethodXml(Aggregator aggregator, string methodName, string instrumentId)
        {
            var m = GetInstrumentMethod(aggregator, methodName);
            if (m == null)
            {
                return null;
            }

            var mi = m.Items.FirstOrDefault(i => i.InstrumentId == instrumentId);
            if (mi == null)
            {
                return null;
            }

            return mi.ModeXml;
        }

        /// <summary>
        /// Returns false when the name is unknown or when any step throws. Otherwise the method is
        /// removed from the profile and the scheduler is told to drop it.
        /// </summary>
        public static bool DeleteMethod(Aggregator aggregator, string name)
        {
            try
            {
                var method = aggregator.Profile.InstrumentMethods[name];
                if (method == null)
                {
                    return false;
                }

                aggregator.Profile.InstrumentMethods.Remove(method);

                aggregator.Scheduler.DeleteInstrumentMethod(method);

                return true;
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(InstrumentMethodStorage), e, "{569bd23b-7b05-4ef3-a360-1e04fdbe757c}");
                return false;
            }
        }

        private static InstrumentMethod GetInstrumentMethod(Aggregator aggregator, string methodName)
        {
            // A null or empty name returns null without touching the aggregator.
            if (string.IsNullOrEmpty(methodName))
            {
                return null;
            }

			return aggregator.Profile.InstrumentMethods[methodName];
        }

        /// <summary>
        /// The serialized form of the whole method is the text that `LoadMethod` applies.
        /// </summary>
        public static string GetMethodXml(Aggregator aggregator, string methodName)
        {
            var method = GetInstrumentMethod(aggregator, methodName);
            if (method == null)
            {
                return null;
            }

            return Serializer.SerializeToStrig(method);
        }
    }
}
