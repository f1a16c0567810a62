/*
 * Merges configuration objects from several typed sources into one dictionary keyed by UniqueId,
 * and parses loose text flags and counts. ForEachConfigSource picks the sources that implement the
 * requested interface. It starts every source after the first on a long-running background task,
 * runs the first on the calling thread, and yields the results in source order. GetData and
 * GetDataIndex consume those results in that order, so for a duplicate UniqueId the later source
 * wins.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace MiVBCommon.ConfigData
{
    public static class ConfigHelper
    {
        public static Dictionary<string, T> GetData<T>(IConfigData[] configData)
            where T : IConfigDataObject<T>, new()
        {
            var dict = new Dictionary<string, T>();
            foreach (var data in ForEachConfigSource(configData, (IConfigData<T> cfg) => cfg.Get()))
            {
                foreach (var d in data)
                {
                    // Assignment rather than Add, so a repeated UniqueId replaces the earlier
                    // entry instead of throwing.
                    dict[d.UniqueId] = d;
                }
            }
            return dict;
        }

        public static Dictionary<string, T> GetDataIndex<T>(IConfigData[] configData, string id)
            where T : IConfigDataObject<T>, new()
        {
            var dict = new Dictionary<string, T>();
            // Same merge as GetData, but each source is asked only for the members of the given
            // id.
            foreach (var datum in ForEachConfigSource(configData, (IConfigMemberData<T> cfg) => cfg.Get(id)))
            {
                foreach (var d in datum)
                {
                    dict[d.UniqueId] = d;
                }
            }
            return dict;
        }

        /// <summary>
        /// This is an iterator, so no task is started until the caller begins enumerating the
        /// result.
        /// </summary>
        public static IEnumerable<IEnumerable<TDataType>> ForEachConfigSource<TConfigType, TDataType>(
            IConfigData[] configData, Func<TConfigType, IEnumerable<TDataType>> fn)
        {
            var configConnectors = configData.OfType<TConfigType>();
            if (configConnectors.Count() > 0)
            {
                // Background tasks are created eagerly with ToList so that they run while the
                // first source is being processed inline.
                var tasks = configConnectors.Skip(1).Select(
                    configSource =>
                        Task.Factory.StartNew(() => fn(configSource), CancellationToken.None,
                            TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default)).ToList();

                yield return fn(configConnectors.First());
                foreach (var t in tasks)
                {
                    // Result blocks until that source finishes, and any exception it threw
                    // surfaces here wrapped in an AggregateException.
                    yield return t.Result;
                }
            }
        }

        public static bool StringToBool(string value)
        {
            if(string.IsNullOrEmpty(value))
            {
                return false;
            }
            var upper = value.ToUpper();
            // Comparison is case-insensitive through ToUpper, so "on", "Yes" and "1" give true,
            // while "2" or "enabled" give false.
            if(upper == "TRUE" || upper == "ON" || upper == "1" || upper == "YES")
            {
                return true;
            }
            return false;
        }

        public static int ParseLicenseCount(string count)
        {
            if(string.IsNullOrEmpty(count))
            {
                return 0;
            }
            // Plain integers pass through unchanged, e.g. "5" gives 5 and "-3" gives -3;
            // non-numeric text falls back to the flag rules, so "yes" counts as 1.
            if(int.TryParse(count, out var num))
            {
                return num;
            }
            if(StringToBool(count))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Splits at the first colon: "a:b:c" gives group 1 "a" and group 2 "b:c". A value starting
        /// with a colon or containing none does not match.
        /// </summary>
        public static Regex IsUniqueIdRegex = new Regex(@"^([^:]+):(.*)$");
    }
}
