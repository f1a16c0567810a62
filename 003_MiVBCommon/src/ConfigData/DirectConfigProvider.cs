/*
 * Answers configuration queries for users, agents, groups, paths, directory entries and
 * participants by asking each configured IConfigData source through
 * ConfigHelper.ForEachConfigSource and combining the answers. List queries go through
 * GetConfigResults, which reads each source's full list through a cache kept per element type and
 * source, and merges the lists so each UniqueId appears once; any exception is traced and the
 * whole result becomes null. Single lookups go through GetConfigResult, which filters each
 * source's uncached Get output and returns the first element of the first non-empty answer. Member
 * lookups take a group id and merge per-source member lists in the same way. GetParticipant tries
 * one object type after another until one of them has the id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;

namespace MiVBCommon.ConfigData
{
    public class DirectConfigProvider : IConfigProvider
    {
        /// <summary>
        /// Sources handed to ConfigHelper.ForEachConfigSource on every query; each one is also part
        /// of the cache key.
        /// </summary>
        private readonly IConfigData[] configData;
        /// <summary>
        /// Receives the full exception text, at Error level, when a list or member query fails.
        /// </summary>
        private readonly System.Diagnostics.TraceSource traceSource;
        /// <summary>
        /// Keyed by element type and source, and concurrent since the sources are read in parallel.
        /// Each value holds the time it was stored (UTC, from DateTimeProvider) and the list, which
        /// is boxed as object because the type varies per key.
        /// </summary>
        private ConcurrentDictionary<Tuple<Type, object>, Tuple<DateTime, object>> cache = new ConcurrentDictionary<Tuple<Type, object>, Tuple<DateTime, object>>();

        /// <summary>
        /// Lifetime of a cache entry, in seconds, compared against TotalSeconds in GetCachedList.
        /// </summary>
        private const int cacheTimeout = 300;

        /// <summary>
        /// The array and trace source are stored as given, with no null checks.
        /// </summary>
        public DirectConfigProvider(IConfigData[] configs, System.Diagnostics.TraceSource traceSource)
        {
            this.configData = configs;
            this.traceSource = traceSource;
        }

        #region USER

        public List<UserConfig> GetUsers()
        {
            return GetConfigResults<UserConfig>();
        }

        public UserConfig GetUser(string name)
        {
            // Reads each source's Get directly rather than through the cache, so a name lookup
            // always sees the source's current data; if names repeat, the first match in the first
            // answering source wins.
            return GetConfigResult<UserConfig>(source => source.Get().Where(u => u.Name == name));
        }

        public UserConfig GetUserByServiceId(string serviceId)
        {
            return GetConfigResult<UserConfig>(source => source.Get().Where(u => u.ServiceId == serviceId));
        }
        #endregion

        #region Agent

        /// <summary>Returns a list of all configured agents.
        /// </summary>
        /// <returns>A list of all configured agents, or null if the configuration could not be read.</returns>
        public List<AgentConfig> GetAgentList()
        {
            return GetConfigResults<AgentConfig>();
        }

        public List<AgentConfig> GetACDAgentList()
        {
            // Both lists come from the cache-backed merge, so a user and an agent can come from
            // different sources.
            List<UserConfig> users = GetUsers();
            List<AgentConfig> agents = GetConfigResults<AgentConfig>();
            List<AgentConfig> matches = new List<AgentConfig>();
            // Either list unread gives null, as GetAgentList does.
            if (users == null || agents == null)
                return null;

            foreach (AgentConfig agent in agents)
            {
                // An agent is linked to a user when its UserRefId equals the user's ServiceId. For
                // example, an agent with UserRefId "7" is kept only if a user with ServiceId "7"
                // exists and has AcdEnabled set; an agent with no matching user is dropped.
                UserConfig userconfig = users.Find(u => { return u.ServiceId == agent.UserRefId; });
                if (userconfig != null && userconfig.AcdEnabled)
                    matches.Add(agent);
            }

            return matches;
        }

        /// <summary>
        /// Finds an agent by the specified name.
        /// </summary>
        /// <param name="name">The name of the agent to search for.</param>
        /// <returns>The agent with the specified name, or null if the agent is not found.</returns>
        public AgentConfig GetAgent(string name)
        {
            return GetConfigResult<AgentConfig>(source => source.Get().Where(a => a.Name == name));
        }

        public AgentConfig GetACDAgent(string name)
        {
            // Returning null from the lambda makes GetConfigResult skip this source and try the
            // next, so a non-ACD match in one source does not hide an ACD match with the same name
            // in another.
            return GetConfigResult<AgentConfig>(source =>
            {
                var match = source.Get().Find((a) => { return a.Name == name; });
                if (match != null && match.UserRefId != null)
                {
                    // The user is looked up across every source, not only the one the agent came
                    // from.
                    var uConfig = GetUserByServiceId(match.UserRefId);
                    if (uConfig != null && uConfig.AcdEnabled)
                        return new List<AgentConfig>() { match };
                }
                return null;
            });
        }
        #endregion

        #region Directory

        public List<DirectoryConfig> GetDirectory()
        {
            return GetConfigResults<DirectoryConfig>();
        }
        #endregion

        #region ExpressGroup
        public List<ExpressGroupConfig> GetExpressGroupList()
        {
            return GetConfigResults<ExpressGroupConfig>();
        }
        #endregion

        #region Paths

        public List<PathConfig> GetPathList()
        {
            return GetConfigResults<PathConfig>();
        }

        public PathConfig GetPath(string pathName)
        {
            return GetConfigResult<PathConfig>(source => source.Get().Where<PathConfig>(s => s.Name == pathName));
        }

        public List<PathMemberConfig> GetPathMembers(string pathId)
        {
            // Member lists are not cached; each call asks every source for the members of pathId
            // and merges them by UniqueId.
            return GetConfigMembersResult<PathMemberConfig>(source => source.Get(pathId));
        }
        #endregion

        #region SkillGroup

        /// <summary>
        /// Gets the list of configured SkillGroups.
        /// <returns> A list of SkillGroups.</returns>
        /// </summary>
        public List<SkillGroupConfig> GetSkillGroupList()
        {
            return GetConfigResults<SkillGroupConfig>();
        }

        /// <summary>
        /// Finds a skillgroup with the specified name.
        /// </summary>
        /// <param name="groupName">The name of the skillgroup to find.</param>
        /// <returns>The skillgroup with the specified name, or null if the skillgroup is not found.</returns>
        public SkillGroupConfig GetSkillGroup(string groupName)
        {
            return GetConfigResult<SkillGroupConfig>(source => source.Get().Where<SkillGroupConfig>(s => s.Name == groupName));
        }

        public List<SkillGroupMemberConfig> GetSkillGroupMembers(string skillGroupId)
        {
            return GetConfigMembersResult<SkillGroupMemberConfig>(source => source.Get(skillGroupId));
        }

        #endregion

        #region Participant

        public IConfigParticipant GetParticipant(string participantId, params ParticipantType[] exclusions)
        {
            return GetParticipant(participantId, null, exclusions);
        }
        public IConfigParticipant GetParticipantAtTime(string participantId, DateTime time, params ParticipantType[] exclusions)
        {
            // Values of Local or Unspecified kind are converted with ToUniversalTime, so
            // Unspecified is treated as local time.
            if (time.Kind != DateTimeKind.Utc)
                time = time.ToUniversalTime();

            return GetParticipant(participantId, time, exclusions);
        }
        public IConfigParticipant GetParticipant(string participantId, DateTime? time, params ParticipantType[] exclusions)
        {
            // The order of this chain decides which type wins when the same id exists as several
            // types: an agent hides a user with that id, a user hides an IP console, and so on
            // down to Directory. Each step returns null when its participant type is excluded.
            return GetParticipant<AgentConfig>(participantId, time, exclusions, ParticipantType.Agent) ??
                GetParticipant<UserConfig>(participantId, time, exclusions, ParticipantType.User) ??
                GetParticipant<IPConsoleConfig>(participantId, time, exclusions, ParticipantType.IPConsole) ??
                GetParticipant<SkillGroupConfig>(participantId, time, exclusions, ParticipantType.SkillGroup) ??
                GetParticipant<HuntGroupConfig>(participantId, time, exclusions, ParticipantType.HuntGroup) ??
                GetParticipant<RingGroupConfig>(participantId, time, exclusions, ParticipantType.RingGroup) ??
                GetParticipant<PickupGroupConfig>(participantId, time, exclusions, ParticipantType.PickupGroup) ??
                GetParticipant<ExpressGroupConfig>(participantId, time, exclusions, ParticipantType.ExpressGroup) ??
                GetParticipant<PathConfig>(participantId, time, exclusions, ParticipantType.Path) ??
                GetParticipant<TrunkConfig>(participantId, time, exclusions, ParticipantType.TrunkCO,
                    ParticipantType.TrunkNonCO, ParticipantType.PrivateTrunk, ParticipantType.PublicTrunk) ??
                GetParticipant<DirectoryConfig>(participantId, time, exclusions, ParticipantType.Directory);
        }

        public IConfigParticipant GetParticipant<T>(string participantId, DateTime? time, ParticipantType[] exclusions,
            params ParticipantType[] participantTypes)
            where T : IConfigDataObject<T>, IConfigParticipant, new()
        {
            IConfigParticipant item = null;

            // A null or empty id yields null without touching any source.
            if (!String.IsNullOrEmpty(participantId))
            {
                foreach (ParticipantType type in participantTypes)
                {
                    // Each type that is not excluded repeats the same lookup by id, so the first
                    // of them decides the outcome; if every type is excluded, item stays null.
                    if (exclusions == null || !exclusions.Contains(type))
                    {
                        item = time.HasValue ? GetConfigObjectAtTime<T>(participantId, time.Value) : GetConfigObject<T>(participantId);
                        if (item != null)
                            return item;
                    }
                }
            }

            return item;
        }

        #endregion

        #region helpers

        public T GetConfigObject<T>(string id) where T : IConfigDataObject<T>, new()
        {
            // A null id gives default(T) without asking the sources; otherwise the match is on Id
            // through GetConfigResult.
            if (id != null)
                return GetConfigResult<T>(id);

            return default(T);
        }

        public T GetConfigObjectAtTime<T>(string id, DateTime time) where T : IConfigDataObject<T>, new()
        {
            if (id != null)
                return GetConfigResult<T>(id);

            return default(T);
        }

        public List<T> GetConfigObjects<T>() where T : IConfigDataObject<T>, new()
        {
            return GetConfigResults<T>();
        }

        public List<T> GetConfigObjectsAtTime<T>(DateTime time) where T : IConfigDataObject<T>, new()
        {
            return GetConfigResults<T>();
        }

        public ICollection<T> GetConfigMemberList<T>(string id) where T : IConfigDataObject<T>, new()
        {
            // A null id gives an empty list, while a failure while reading the sources gives null,
            // so callers see different results for the two cases.
            if (id != null)
                return GetConfigMembersResult<T>(source => source.Get(id));

            return new List<T>();
        }

        public ICollection<T> GetConfigMemberListAtTime<T>(string id, DateTime time) where T : IConfigDataObject<T>, new()
        {
            if (id != null)
                return GetConfigMembersResult<T>(source => source.Get(id));

            return new List<T>();
        }

        public List<ICollection<TParent>> GetConfigMembers<TMember, TParent>()
            where TMember : IConfigDataObject<TMember>, new()
            where TParent : IConfigDataObject<TParent>, new()
        {
            return GetConfigMembersResults<TMember, TParent>();
        }

        public List<ICollection<TParent>> GetConfigMembersAtTime<TMember, TParent>(DateTime time)
            where TMember : IConfigDataObject<TMember>, new()
            where TParent : IConfigDataObject<TParent>, new()
        {
            return GetConfigMembersResults<TMember, TParent>();
        }

        private List<T> GetConfigResults<T>() where T : IConfigDataObject
        {
            List<T> entries = new List<T>();
            try
            {
                // Each source's full list comes through GetCachedList, so repeated list queries
                // within cacheTimeout seconds reuse the lists already loaded.
                foreach (IEnumerable<T> items in ConfigHelper.ForEachConfigSource<IConfigData<T>, T>(configData, cfg => GetCachedList(cfg, () => cfg.Get())))
                {
                    if (items != null && items.Any())
                    {
                        // Entries whose UniqueId is already in the result are skipped, so for a
                        // duplicate the entry from the earlier yielded source is kept. Sources
                        // yielding A,B and B,C give A,B,C.
                        IEnumerable<T> newentries = items.Where(f => !entries.Exists((u => { return u.UniqueId == f.UniqueId; })));
                        if (newentries.Any())
                            entries.AddRange(newentries);
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
                // Null, not a partial list, signals failure, so callers must tell it apart from an
                // empty list, which means that no source returned anything.
                return null;
            }

            return entries;
        }

        private T GetConfigResult<T>(string id) where T : IConfigDataObject
        {
            return GetConfigResult<T>(source => source.Get().Where(c => c.Id == id));
        }

        private T GetConfigResult<T>(Func<IConfigData<T>, IEnumerable<T>> func) where T : IConfigDataObject
        {
            // FirstOrDefault stops at the first sequence that is non-null and non-empty; null and
            // empty answers both count as no match. This path has no try/catch, so exceptions from
            // a source reach the caller.
            IEnumerable<T> result = ConfigHelper.ForEachConfigSource<IConfigData<T>, T>(configData, cfg => func(cfg))
                .FirstOrDefault(t => t != null && t.Any());
            return result == null ? default(T) : result.First();
        }


        private List<T> GetConfigMembersResult<T>(Func<IConfigMemberData<T>, List<T>> func) where T : IConfigDataObject<T>, new()
        {
            List<T> entries = new List<T>();
            try
            {
                // Same merge as GetConfigResults, but the member sources are read directly through
                // func, with no cache.
                foreach (IEnumerable<T> items in ConfigHelper.ForEachConfigSource<IConfigMemberData<T>, T>(configData,
                    cfg => func(cfg)))
                {
                    if (items != null && items.Any())
                    {
                        IEnumerable<T> newentries = items.Where(f => !entries.Exists((u => { return u.UniqueId == f.UniqueId; })));
                        if (newentries.Any())
                            entries.AddRange(newentries);
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
                return null;
            }

            return entries;
        }

        private List<ICollection<TParent>> GetConfigMembersResults<TMember, TParent>()
            where TMember : IConfigDataObject<TMember>, new() where TParent : IConfigDataObject<TParent>, new()
        {
            // This is null if reading the member list failed, and then no members are read.
            // The sources match members on the group's own id, not its "node:id" unique id.
            List<string> ids = this.GetConfigResults<TMember>()?.Select(a => a.Id).ToList();
            if (ids == null)
                return null;
            var results = new List<ICollection<TParent>>();
            foreach (string id in ids)
            {
                // One collection is added per id for each sequence the sources yield, and they are
                // not merged or deduplicated. With two ids and three answering sources the result
                // holds six collections, in id order. Exceptions here are not caught.
                foreach (IEnumerable<TParent> item in ConfigHelper.ForEachConfigSource<IConfigMemberData<TParent>, TParent>(configData,
                     (cfg => cfg.Get(id))))
                    results.Add(item.ToList());
            }

            return results;
        }

        private List<T> GetCachedList<T>(object source, Func<List<T>> getMethod)
        {
            DateTime now = AgentPluginCommon.DateTimeProvider.UtcNow;
            // The key holds the source object itself, so two different sources of the same type
            // get separate entries.
            var key = Tuple.Create(typeof(T), source);

            // Cached lists are keyed by element type and source, and the same list instance is
            // handed back to every caller while the entry is at most cacheTimeout seconds old. An
            // entry stored at 12:00:00 is served until 12:05:00 and reloaded after that.
            if (cache.TryGetValue(key, out Tuple<DateTime, object> item))
                if (now.Subtract(item.Item1).TotalSeconds <= cacheTimeout)
                    return (List<T>)item.Item2;

            // Two callers that miss at the same moment may both load; the later store replaces the
            // earlier one.
            var result = getMethod.Invoke();
            // A null result is not stored, so the next call reloads instead of serving null for
            // the whole timeout.
            if (result != null)
                cache[key] = new Tuple<DateTime, object>(now, result);

            return result;
        }
        #endregion
    }
}
