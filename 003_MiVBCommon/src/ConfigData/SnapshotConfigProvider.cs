/*
 * Keeps versioned, time-stamped snapshots of telephony configuration objects and answers lookups
 * against them. LoadConfig prepares every IConfigData source and then handles each config type in
 * turn. For each type it pulls the current data and records adds or replacements, plus
 * retractions, at the given time in a per-type store cached in configStore, then saves that store.
 * CleanConfigSnapshots runs the same types through a merge and save instead. Member collections
 * are keyed by the unique ids of their parent objects at the same time, so parent types must be
 * updated first. Single-object reads try node-qualified keys of the form "node:id" before the bare
 * id, and participant lookups try config types in a fixed priority order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AgentCommon;
using AgentPluginCommon.Config;
using Jint;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using System.Text;

namespace MiVBCommon.ConfigData
{
	public class SnapshotConfigProvider : BaseConfigSnapshot, IConfigProvider
	{
		/// <summary>
		/// Data sources that are read for every snapshot type. Each is given Prepare before any
		/// reads and Cleanup in a finally block, so Cleanup runs even if an update throws.
		/// </summary>
		private readonly IConfigData[] configData;
		private readonly ILog logger;

		/// <summary>
		/// Static, so it switches timing logging on or off for every instance at once.
		/// LogTimingResults checks it only when writing, after the timings have been gathered.
		/// </summary>
		public static bool LogTimings = true;

		/// <summary>
		/// Lazily created cache of per-type stores, keyed by typeof(T).ToString(). Values are
		/// stored as object and cast back to the typed dictionary on each read.
		/// </summary>
		private Dictionary<string, object> configStore;

		/// <summary>
		/// Node ids taken from NodeConfig. The set is built on the first node-prefix fallback in
		/// GetVersionUsingNode and then reused by this instance for all later lookups, whatever
		/// time they ask for.
		/// </summary>
		private HashSet<string> cachedNodeIds;

		/// <summary>
		/// Id of the single ConfigMeta record that stores the time of the last load.
		/// </summary>
		private const string currentConfigMetaKey = "current";

		/// <summary>
		/// Each type's storage path comes from a throwaway default instance, which is why the new()
		/// constraint is needed.
		/// </summary>
		private IDictionary<string, List<VersionedData<T>>> LoadEntitySnapshot<T>() where T : IConfigDataObject<T>, new()
		{
			return configRepo.LoadEntitySnapshot<T>(new T().StoragePath);
		}

		private IDictionary<string, List<VersionedData<ICollection<T>>>> LoadEntitySnapshotCollection<T>() where T : IConfigDataObject<T>, new()
		{
			return configRepo.LoadEntitySnapshot<ICollection<T>>(new T().StoragePath);
		}

		/// <summary>
		/// Loads the snapshot for T from the repository only on first use, then serves the cached
		/// dictionary. Loads, merges and reads all share and change this same instance until it is
		/// saved.
		/// </summary>
		private IDictionary<string, List<VersionedData<T>>> GetConfigStore<T>() where T : IConfigDataObject<T>, new()
		{
			if (configStore == null)
				configStore = new Dictionary<string, object>();

			var typeName = typeof(T).ToString();
			if (configStore.ContainsKey(typeName) == false) configStore[typeName] = LoadEntitySnapshot<T>();
			return (IDictionary<string, List<VersionedData<T>>>)configStore[typeName];
		}

		/// <summary>
		/// Same caching as GetConfigStore, but the stored value is a dictionary of versioned
		/// collections of T. It uses the same type-name key space, so the cast on the way out
		/// assumes T was first loaded through this method.
		/// </summary>
		private IDictionary<string, List<VersionedData<ICollection<T>>>> GetConfigCollectionStore<T>() where T : IConfigDataObject<T>, new()
		{
			if (configStore == null)
				configStore = new Dictionary<string, object>();

			var typeName = typeof(T).ToString();
			if (configStore.ContainsKey(typeName) == false) configStore[typeName] = LoadEntitySnapshotCollection<T>();
			return (IDictionary<string, List<VersionedData<ICollection<T>>>>)configStore[typeName];
		}

		/// <summary>
		/// Trackers keyed by label. A repeated label such as "Checking Add: UserConfig", hit once
		/// per item, reuses one tracker instance. The dictionary is cleared after each load or
		/// clean run.
		/// </summary>
		private readonly Dictionary<string, TimingTracker> timingTrackers = new Dictionary<string, TimingTracker>();

		public SnapshotConfigProvider(IConfigData[] configData, IStorageRepository storageRepository, ILog logger) : base(storageRepository)
		{
			this.configData = configData;
			this.logger = logger;
		}

		/// <summary>
		/// Stamps current data into every snapshot type at the given time. Plain types come first,
		/// then the member collections, and ConfigMeta comes last.
		/// </summary>
		public override void LoadConfig(DateTime time)
		{
			try
			{
				// With no data sources the method returns at once, but the finally block below
				// still disposes the repository and logs timings.
				if (configData == null) return;
				using (GetTimingTracker("Load Config").Track())
				{
					foreach (var item in configData)
					{
						item.Prepare();
					}
					UpdateDataSnapshot<NodeConfig>(time);
					UpdateDataSnapshot<AboutConfig>(time);
					UpdateDataSnapshot<NetworkElementConfig>(time);
					UpdateDataSnapshot<SystemOptionsConfig>(time);
					UpdateDataSnapshot<SMDROptionsConfig>(time);
					UpdateDataSnapshot<LicenseConfig>(time);
					UpdateDataSnapshot<UserRoleConfig>(time);
					UpdateDataSnapshot<ZoneConfig>(time);
					UpdateDataSnapshot<DirectoryConfig>(time);
					UpdateDataSnapshot<DIDConfig>(time);
					UpdateDataSnapshot<UserConfig>(time);
					UpdateDataSnapshot<AgentConfig>(time);
					UpdateDataSnapshot<PathConfig>(time);
					UpdateDataSnapshot<TrunkConfig>(time);
					UpdateDataSnapshot<TrunkGroup>(time);
					UpdateDataSnapshot<TrunkProfile>(time);
					UpdateDataSnapshot<IPConsoleConfig>(time);
					UpdateDataSnapshot<ConsoleSoftkeyConfig>(time);
					UpdateDataSnapshot<ExpressGroupConfig>(time);
					UpdateDataSnapshot<SkillGroupConfig>(time);
					UpdateDataSnapshot<HuntGroupConfig>(time);
					UpdateDataSnapshot<RingGroupConfig>(time);
					UpdateDataSnapshot<PickupGroupConfig>(time);
					UpdateDataSnapshot<CallForwardConfig>(time);
					UpdateDataSnapshot<CallReroutingConfig>(time);
					UpdateDataSnapshot<CallReroutingAlwaysAltsConfig>(time);
					UpdateDataSnapshot<CallReroutingFirstAltsConfig>(time);
					UpdateDataSnapshot<CallReroutingSecondAltsConfig>(time);
					UpdateDataSnapshot<ClassOfServiceConfig>(time);
					UpdateDataSnapshot<MailboxConfig>(time);
					UpdateDataSnapshot<LineGroupConfig>(time);
					UpdateDataSnapshot<ICPConfig>(time);
					// Each collection pairs a member type with its parent type. The parent's ids
					// are read back at the same time, so these calls have to follow the parent
					// updates above.
					UpdateDataCollectionSnapshot<SkillGroupMemberConfig, SkillGroupConfig>(time);
					UpdateDataCollectionSnapshot<HuntGroupMemberConfig, HuntGroupConfig>(time);
					UpdateDataCollectionSnapshot<RingGroupMemberConfig, RingGroupConfig>(time);
					UpdateDataCollectionSnapshot<PickupGroupMemberConfig, PickupGroupConfig>(time);
					UpdateDataCollectionSnapshot<ExpressGroupMemberConfig, ExpressGroupConfig>(time);
					UpdateDataCollectionSnapshot<PathMemberConfig, PathConfig>(time);
					UpdateDataCollectionSnapshot<SoftkeyConfig, ConsoleSoftkeyConfig>(time);
					UpdateDataCollectionSnapshot<LineConfig, LineGroupConfig>(time);
					UpdateDataCollectionSnapshot<ICPExtensionConfig, ICPConfig>(time);

					// ConfigMeta uses replace mode with CurrentConfigMeta as its only source, so
					// its single record holds the time this load finished.
					UpdateDataSnapshot<ConfigMeta>(time, true, CurrentConfigMeta);
				}
			}
			finally
			{
				// The repository is disposed after every run, whether it succeeded or not, once
				// all stores have been saved.
				if (configRepo is IDisposable)
				{
					(configRepo as IDisposable).Dispose();
				}

				if (configData != null)
				{
					foreach (var item in configData)
					{
						item.Cleanup();
					}
				}

				// Timings are logged before the trackers are cleared, so each run reports only its
				// own timings.
				LogTimingResults();
				timingTrackers.Clear();
			}
		}

		/// <summary>
		/// Same type list as LoadConfig, but each store is merged in place and saved rather than
		/// compared against live data. No timestamp is involved and ConfigMeta is merged like any
		/// other type.
		/// </summary>
		public void CleanConfigSnapshots()
		{
			try
			{
				if (configData == null) return;
				using (GetTimingTracker("Clean Config").Track())
				{
					foreach (var item in configData)
					{
						item.Prepare();
					}
					MergeDataSnapshot<NodeConfig>();
					MergeDataSnapshot<AboutConfig>();
					MergeDataSnapshot<NetworkElementConfig>();
					MergeDataSnapshot<SystemOptionsConfig>();
					MergeDataSnapshot<SMDROptionsConfig>();
					MergeDataSnapshot<LicenseConfig>();
					MergeDataSnapshot<UserRoleConfig>();
					MergeDataSnapshot<ZoneConfig>();
					MergeDataSnapshot<DirectoryConfig>();
					MergeDataSnapshot<DIDConfig>();
					MergeDataSnapshot<UserConfig>();
					MergeDataSnapshot<AgentConfig>();
					MergeDataSnapshot<PathConfig>();
					MergeDataSnapshot<TrunkConfig>();
					MergeDataSnapshot<TrunkGroup>();
					MergeDataSnapshot<TrunkProfile>();
					MergeDataSnapshot<IPConsoleConfig>();
					MergeDataSnapshot<ConsoleSoftkeyConfig>();
					MergeDataSnapshot<ExpressGroupConfig>();
					MergeDataSnapshot<SkillGroupConfig>();
					MergeDataSnapshot<HuntGroupConfig>();
					MergeDataSnapshot<RingGroupConfig>();
					MergeDataSnapshot<PickupGroupConfig>();
					MergeDataSnapshot<CallForwardConfig>();
					MergeDataSnapshot<CallReroutingConfig>();
					MergeDataSnapshot<CallReroutingAlwaysAltsConfig>();
					MergeDataSnapshot<CallReroutingFirstAltsConfig>();
					MergeDataSnapshot<CallReroutingSecondAltsConfig>();
					MergeDataSnapshot<ClassOfServiceConfig>();
					MergeDataSnapshot<MailboxConfig>();
					MergeDataSnapshot<LineGroupConfig>();
					MergeDataSnapshot<ICPConfig>();
					MergeDataCollectionSnapshot<SkillGroupMemberConfig>();
					MergeDataCollectionSnapshot<HuntGroupMemberConfig>();
					MergeDataCollectionSnapshot<RingGroupMemberConfig>();
					MergeDataCollectionSnapshot<PickupGroupMemberConfig>();
					MergeDataCollectionSnapshot<ExpressGroupMemberConfig>();
					MergeDataCollectionSnapshot<PathMemberConfig>();
					MergeDataCollectionSnapshot<SoftkeyConfig>();
					MergeDataCollectionSnapshot<LineConfig>();
					MergeDataCollectionSnapshot<ICPExtensionConfig>();
					MergeDataSnapshot<ConfigMeta>();
				}
			}
			finally
			{
				if (configRepo is IDisposable)
				{
					(configRepo as IDisposable).Dispose();
				}

				if (configData != null)
				{
					foreach (var item in configData)
					{
						item.Cleanup();
					}
				}

				LogTimingResults();
				timingTrackers.Clear();
			}
		}

		/// <summary>
		/// Overload that uses add mode with the data pulled from configData.
		/// </summary>
		public void UpdateDataSnapshot<T>(DateTime time) where T : IConfigDataObject<T>, new()
		{
			UpdateDataSnapshot<T>(time, false);
		}

		public void UpdateDataSnapshot<T>(DateTime time, bool replace) where T : IConfigDataObject<T>, new()
		{
			UpdateDataSnapshot<T>(time, replace, () => ConfigHelper.GetData<T>(configData));
		}

		/// <summary>
		/// Pipeline for one type. It gets or loads the store, calls getData, then for each key
		/// either checks a replace or checks an add. It then retracts stored keys missing from this
		/// pass's key set and saves to the type's storage path. Retraction has to come after the
		/// add loop because it is given the full set of current keys. If getData returns nothing,
		/// every stored key falls outside that set.
		/// </summary>
		public void UpdateDataSnapshot<T>(DateTime time, bool replace, Func<Dictionary<string, T>> getData) where T : IConfigDataObject<T>, new()
		{
			using (GetTimingTracker($"Loading { typeof(T).Name }").Track())
			{
				// One tracker variable is reused for each sub-step. Every step disposes it in a
				// finally block so the timing stops even when the step throws.
				IDisposable tracker;
				IDictionary<string, List<VersionedData<T>>> items;

				tracker = GetTimingTracker($"Getting Collection Store: { typeof(T).Name }").Track();
				try
				{
					items = GetConfigStore<T>();
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				Dictionary<string, T> allData;
				tracker = GetTimingTracker($"Getting Data: { typeof(T).Name }").Track();
				try
				{
					allData = getData();
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				foreach (var kv in allData)
				{
					// The replace flag is checked per item, so a single call never mixes add and
					// replace.
					if (replace)
					{
						tracker = GetTimingTracker($"Checking Replace: { typeof(T).Name }").Track();
						try
						{
							configRepo.CheckReplaceObject(items, kv.Key.ToString(), time, kv.Value);
						}
						finally
						{
							if (tracker != null) tracker.Dispose();
						}
					}
					else
					{
						tracker = GetTimingTracker($"Checking Add: { typeof(T).Name }").Track();
						try
						{
							configRepo.CheckAddObject(items, kv.Key.ToString(), time, kv.Value);
						}
						finally
						{
							if (tracker != null) tracker.Dispose();
						}
					}
				}

				tracker = GetTimingTracker($"Checking Retract: { typeof(T).Name }").Track();
				try
				{
					configRepo.CheckRetractObjects(items, new HashSet<string>(allData.Keys.Select(x => x.ToString())), time);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				tracker = GetTimingTracker($"Saving Snapshot: { typeof(T).Name }").Track();
				try
				{
					configRepo.SaveEntitySnapshot(items, new T().StoragePath);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}
			}
		}

		/// <summary>
		/// Like UpdateDataSnapshot, but each key is a parent's UniqueId and each value is the
		/// collection of T1 members for that parent. T2 is only used to list the parents that exist
		/// at the given time.
		/// </summary>
		public void UpdateDataCollectionSnapshot<T1, T2>(DateTime time, bool replace = false)
			where T1 : IConfigDataObject<T1>, new()
			where T2 : IConfigDataObject<T2>, new()
		{
			using (GetTimingTracker($"Loading { typeof(T1).Name }").Track())
			{
				IDisposable tracker;
				IDictionary<string, List<VersionedData<ICollection<T1>>>> items;

				tracker = GetTimingTracker($"Getting Collection Store: { typeof(T1).Name }").Track();
				try
				{
					items = GetConfigCollectionStore<T1>();
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				List<string> uniqueIds;

				tracker = GetTimingTracker($"Getting Unique IDs: { typeof(T1).Name }").Track();
				try
				{
					// Parents are read from the store as of the given time, so they reflect the
					// update just made to T2 in the same run.
					uniqueIds = GetConfigObjectsAtTime<T2>(time)
						.Select(a => a.UniqueId)
						.ToList();
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				Dictionary<string, ICollection<T1>> allData;
				tracker = GetTimingTracker($"Getting Data: { typeof(T1).Name }").Track();
				try
				{
					allData = GetDataCollection<T1>(uniqueIds);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				foreach (var kvp in allData)
				{
					if (replace)
					{
						tracker = GetTimingTracker($"Checking Replace: { typeof(T1).Name }").Track();
						try
						{
							configRepo.CheckReplaceCollection(items, kvp.Key.ToString(), time, kvp.Value);
						}
						finally
						{
							if (tracker != null) tracker.Dispose();
						}
					}
					else
					{
						tracker = GetTimingTracker($"Checking Add: { typeof(T1).Name }").Track();
						try
						{
							configRepo.CheckAddCollection(items, kvp.Key.ToString(), time, kvp.Value);
						}
						finally
						{
							if (tracker != null) tracker.Dispose();
						}
					}
				}

				tracker = GetTimingTracker($"Checking Retracts: { typeof(T1).Name }").Track();
				try
				{
					// A parent that is gone at this time produces no key here, so the retract
					// check is given a key set without its member collection.
					configRepo.CheckRetractObjects(items, new HashSet<string>(allData.Keys.Select(x => x.ToString())), time);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				tracker = GetTimingTracker($"Saving Snapshot: { typeof(T1).Name }").Track();
				try
				{
					configRepo.SaveEntitySnapshot(items, new T1().StoragePath);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}
			}
		}

		/// <summary>
		/// Merges the versioned entries of T in the cached store through VersionedDataRepository,
		/// then saves them back to T's storage path.
		/// </summary>
		public void MergeDataSnapshot<T>() where T : IConfigDataObject<T>, new()
		{
			using (GetTimingTracker($"Merging { typeof(T).Name }").Track())
			{
				IDisposable tracker;
				IDictionary<string, List<VersionedData<T>>> items;
				tracker = GetTimingTracker($"Getting Data Store: { typeof(T).Name }").Track();
				try
				{
					items = GetConfigStore<T>();
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				tracker = GetTimingTracker($"Merging Items: { typeof(T).Name }").Track();
				try
				{
					VersionedDataRepository.MergeObjects(items);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				tracker = GetTimingTracker($"Saving Snapshot: { typeof(T).Name }").Track();
				try
				{
					configRepo.SaveEntitySnapshot(items, new T().StoragePath);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}
			}
		}

		/// <summary>
		/// Collection counterpart of MergeDataSnapshot. It uses the collection store and
		/// MergeCollection.
		/// </summary>
		public void MergeDataCollectionSnapshot<T>() where T : IConfigDataObject<T>, new()
		{
			using (GetTimingTracker($"Merging { typeof(T).Name }").Track())
			{
				IDisposable tracker;
				IDictionary<string, List<VersionedData<ICollection<T>>>> items;
				tracker = GetTimingTracker($"Getting Collection Store: { typeof(T).Name }").Track();
				try
				{
					items = GetConfigCollectionStore<T>();
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				tracker = GetTimingTracker($"Merging Collections: { typeof(T).Name }").Track();
				try
				{
					VersionedDataRepository.MergeCollection(items);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}

				tracker = GetTimingTracker($"Saving Snapshot: { typeof(T).Name }").Track();
				try
				{
					configRepo.SaveEntitySnapshot(items, new T().StoragePath);
				}
				finally
				{
					if (tracker != null) tracker.Dispose();
				}
			}
		}

		/// <summary>
		/// Builds each parent's member collection from configData. The result is keyed by the id as
		/// given. When IsUniqueIdRegex matches and has more than two groups, group 2 is used as the
		/// lookup id. Each id adds exactly one entry, and a duplicate id overwrites the earlier
		/// one.
		/// </summary>
		public Dictionary<string, ICollection<T>> GetDataCollection<T>(List<String> ids) where T : IConfigDataObject<T>, new()
		{
			var result = new Dictionary<string, ICollection<T>>();

			foreach (var id in ids)
			{
				var origId = id;
				var actId = id;
				if (ConfigHelper.IsUniqueIdRegex.IsMatch(id))
				{
					var match = ConfigHelper.IsUniqueIdRegex.Match(id);
					if (match.Groups.Count > 2)
					{
						actId = match.Groups[2].Value;
					}
				}

				var data = ConfigHelper.GetDataIndex<T>(configData, actId);
				result[origId] = data.Values;
			}

			return result;
		}

		/// <summary>
		/// The null passed here picks the DateTime? overload, so the lookup reads the latest
		/// versions rather than a point in time.
		/// </summary>
		public IConfigParticipant GetParticipant(string participantId, params ParticipantType[] exclusions)
		{
			return GetParticipant(participantId, null, exclusions);
		}

		/// <summary>
		/// Non-UTC times are converted with ToUniversalTime, and a DateTimeKind.Unspecified value
		/// is treated as local time by that call.
		/// </summary>
		public IConfigParticipant GetParticipantAtTime(string participantId, DateTime time, params ParticipantType[] exclusions)
		{
			if (time.Kind != DateTimeKind.Utc)
				time = time.ToUniversalTime();
			return GetParticipant(participantId, time, exclusions);
		}

		/// <summary>
		/// Tries each participant type in order and returns the first non-null hit. An id stored
		/// under both an Agent and a User therefore resolves to the Agent. Trunks are tried last
		/// and count as excluded only if all four trunk types are excluded.
		/// </summary>
		private IConfigParticipant ResolveFirstParticipant(string participantId, DateTime? time, params ParticipantType[] exclusions)
		{
			return
				GetParticipant<AgentConfig>(participantId, time, exclusions, ParticipantType.Agent) ??
				GetParticipant<UserConfig>(participantId, time, exclusions, ParticipantType.User) ??
				GetParticipant<IPConsoleConfig>(participantId, time, exclusions, ParticipantType.IPConsole) ??
				GetParticipant<SkillGroupConfig>(participantId, time, exclusions, ParticipantType.SkillGroup) ??
				GetParticipant<HuntGroupConfig>(participantId, time, exclusions, ParticipantType.HuntGroup) ??
				GetParticipant<RingGroupConfig>(participantId, time, exclusions, ParticipantType.RingGroup) ??
				GetParticipant<PickupGroupConfig>(participantId, time, exclusions, ParticipantType.PickupGroup) ??
				GetParticipant<ExpressGroupConfig>(participantId, time, exclusions, ParticipantType.ExpressGroup) ??
				GetParticipant<PathConfig>(participantId, time, exclusions, ParticipantType.Path) ??
				GetParticipant<TrunkConfig>(participantId, time, exclusions, ParticipantType.TrunkCO, ParticipantType.TrunkNonCO, ParticipantType.PrivateTrunk, ParticipantType.PublicTrunk);
		}

		/// <summary>
		/// Same priority order as ResolveFirstParticipant, but each type is matched on
		/// DirectoryNumber instead of by id.
		/// </summary>
		private IConfigParticipant ResolveFirstParticipantByDirectoryNumber(string participantId, DateTime? time, params ParticipantType[] exclusions)
		{
			return
				GetParticipantByDirectoryNumber<AgentConfig>(participantId, time, exclusions, ParticipantType.Agent) ??
				GetParticipantByDirectoryNumber<UserConfig>(participantId, time, exclusions, ParticipantType.User) ??
				GetParticipantByDirectoryNumber<IPConsoleConfig>(participantId, time, exclusions, ParticipantType.IPConsole) ??
				GetParticipantByDirectoryNumber<SkillGroupConfig>(participantId, time, exclusions, ParticipantType.SkillGroup) ??
				GetParticipantByDirectoryNumber<HuntGroupConfig>(participantId, time, exclusions, ParticipantType.HuntGroup) ??
				GetParticipantByDirectoryNumber<RingGroupConfig>(participantId, time, exclusions, ParticipantType.RingGroup) ??
				GetParticipantByDirectoryNumber<PickupGroupConfig>(participantId, time, exclusions, ParticipantType.PickupGroup) ??
				GetParticipantByDirectoryNumber<ExpressGroupConfig>(participantId, time, exclusions, ParticipantType.ExpressGroup) ??
				GetParticipantByDirectoryNumber<PathConfig>(participantId, time, exclusions, ParticipantType.Path) ??
				GetParticipantByDirectoryNumber<TrunkConfig>(participantId, time, exclusions, ParticipantType.TrunkCO, ParticipantType.TrunkNonCO, ParticipantType.PrivateTrunk, ParticipantType.PublicTrunk);
		}

		/// <summary>
		/// If no typed lookup finds the id, it is tried as a DirectoryConfig entry. That entry's
		/// directory number is then resolved against the other types. The DirectoryConfig object
		/// itself is never returned, and it returns null when the directory entry has no number.
		/// </summary>
		public IConfigParticipant GetParticipant(string participantId, DateTime? time, params ParticipantType[] exclusions)
		{
			var resolve = ResolveFirstParticipant(participantId, time, exclusions);
			if (resolve != null) return resolve;

			var directory = GetParticipant<DirectoryConfig>(participantId, time, exclusions, ParticipantType.Directory);
			var directoryNumber = directory?.DirectoryNumber;
			if (directoryNumber != null)
				return ResolveFirstParticipantByDirectoryNumber(directoryNumber, time, exclusions);

			return null;
		}

		/// <summary>
		/// Returns null when the id is null or empty, when no types are given, or when every given
		/// type is in exclusions. For example, a trunk lookup excluding only TrunkCO still
		/// proceeds, because three trunk types remain after Except.
		/// </summary>
		public IConfigParticipant GetParticipant<T>(string participantId, DateTime? time, ParticipantType[] exclusions, params ParticipantType[] participantTypes) where T : IConfigDataObject<T>, IConfigParticipant, new()
		{
			IConfigParticipant result = null;
			if (string.IsNullOrEmpty(participantId) == false && participantTypes.Any())
			{
				if (exclusions == null || participantTypes.Except(exclusions).Any())
				{
					result = time.HasValue
						? GetConfigObjectAtTime<T>(participantId, time.Value)
						: GetConfigObject<T>(participantId);
				}
			}
			return result;
		}

		/// <summary>
		/// Linear scan of all objects of T, at the time if one is given. It returns the first
		/// non-null item whose DirectoryNumber equals the given number exactly, and otherwise null.
		/// </summary>
		public IConfigParticipant GetParticipantByDirectoryNumber<T>(string directoryNumber, DateTime? time, ParticipantType[] exclusions, params ParticipantType[] participantTypes) where T : IConfigDataObject<T>, IConfigParticipant, new()
		{
			IConfigParticipant result = null;
			if (string.IsNullOrEmpty(directoryNumber) == false && participantTypes.Any())
			{
				if (exclusions == null || participantTypes.Except(exclusions).Any())
				{
					var config =
						time.HasValue ? GetConfigObjectsAtTime<T>(time.Value) : GetConfigObjects<T>();
					if (config != null)
					{
						foreach (var item in config)
						{
							if (item != null && item.DirectoryNumber == directoryNumber)
							{
								return item;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first current network element whose NodeId matches, or null when nodeId is
		/// null or nothing matches.
		/// </summary>
		public NetworkElementConfig GetNetworkElementEntry(string nodeId)
		{
			if (nodeId != null)
			{
				var elements = GetConfigObjects<NetworkElementConfig>();
				if (elements.Any())
				{
					return elements.FirstOrDefault(n => n.NodeId == nodeId);
				}
			}

			return null;
		}

		/// <summary>
		/// Same as GetNetworkElementEntry, but it scans the versions at the UTC-normalised time.
		/// </summary>
		public NetworkElementConfig GetNetworkElementEntryAtTime(string nodeId, DateTime time)
		{
			if (time.Kind != DateTimeKind.Utc)
				time = time.ToUniversalTime();

			if (nodeId != null)
			{
				var elements = GetConfigObjectsAtTime<NetworkElementConfig>(time);
				if (elements.Any())
				{
					return elements.FirstOrDefault(n => n.NodeId == nodeId);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the default of T for a null id. Otherwise it uses GetVersion, which tries
		/// node-qualified keys before the bare id.
		/// </summary>
		public T GetConfigObject<T>(string id) where T : IConfigDataObject<T>, new()
		{
			if (id != null)
			{
				return GetVersion<T>(GetConfigStore<T>(), id);
			}
			return default(T);
		}

		public T GetConfigObjectAtTime<T>(string id, DateTime time) where T : IConfigDataObject<T>, new()
		{
			if (time.Kind != DateTimeKind.Utc)
				time = time.ToUniversalTime();

			if (id != null)
			{
				return GetVersionAtTime<T>(GetConfigStore<T>(), id, time);
			}
			return default(T);
		}

		public List<T> GetConfigObjects<T>() where T : IConfigDataObject<T>, new()
		{
			return GetVersion<T>(GetConfigStore<T>());
		}

		public List<T> GetConfigObjectsAtTime<T>(DateTime time) where T : IConfigDataObject<T>, new()
		{
			if (time.Kind != DateTimeKind.Utc)
				time = time.ToUniversalTime();

			return GetVersionAtTime<T>(GetConfigStore<T>(), time);
		}

		/// <summary>
		/// A null id yields a new empty list rather than null. A non-null id returns whatever the
		/// versioned collection store holds for that key.
		/// </summary>
		public ICollection<T> GetConfigMemberList<T>(string id) where T : IConfigDataObject<T>, new()
		{
			if (id != null)
			{
				return GetVersion<ICollection<T>>(GetConfigCollectionStore<T>(), id);
			}
			return new List<T>();
		}

		public ICollection<T> GetConfigMemberListAtTime<T>(string id, DateTime time) where T : IConfigDataObject<T>, new()
		{
			if (time.Kind != DateTimeKind.Utc)
				time = time.ToUniversalTime();

			if (id != null)
			{
				return GetVersionAtTime<ICollection<T>>(GetConfigCollectionStore<T>(), id, time);
			}
			return new List<T>();
		}

		/// <summary>
		/// The store read here is keyed by TParent, and TMember only constrains the call.
		/// </summary>
		public List<ICollection<TParent>> GetConfigMembers<TMember, TParent>() where TMember : IConfigDataObject<TMember>, new()
																				 where TParent : IConfigDataObject<TParent>, new()
		{
			return GetVersion<ICollection<TParent>>(GetConfigCollectionStore<TParent>());
		}

		public List<ICollection<TParent>> GetConfigMembersAtTime<TMember, TParent>(DateTime time) where TMember : IConfigDataObject<TMember>, new()
		                                                                                               where TParent : IConfigDataObject<TParent>, new()
		{
			if (time.Kind != DateTimeKind.Utc)
				time = time.ToUniversalTime();

			return GetVersionAtTime<ICollection<TParent>>(GetConfigCollectionStore<TParent>(), time);
		}

		public List<T> GetVersion<T>(IDictionary<string, List<VersionedData<T>>> items)
		{
			return configRepo.GetVersion<T>(items);
		}

		/// <summary>
		/// Node-qualified resolution comes first, and the bare id is used only when that finds
		/// nothing.
		/// </summary>
		public T GetVersion<T>(IDictionary<string, List<VersionedData<T>>> items, string id)
		{
			var result = GetVersionUsingNode<T>(items, id);
			if (result == null)
				result = configRepo.GetVersion<T>(items, id);
			return result;
		}

		public List<T> GetVersionAtTime<T>(IDictionary<string, List<VersionedData<T>>> items, DateTime time)
		{
			return configRepo.GetVersionAtTime<T>(items, time);
		}

		public T GetVersionAtTime<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime time)
		{
			var result = GetVersionUsingNode<T>(items, id, time);
			if (result == null)
				result = configRepo.GetVersionAtTime<T>(items, id, time);
			return result;
		}

		/// <summary>
		/// Resolves an id stored under a "node:id" key. It first tries "*:id". It then tries a
		/// three-digit node prefix inside the id, and finally tries "n:id" for each known node n.
		/// For example, id "012345" parses "012" as 12; if "12" is a known node it tries "12:345"
		/// and then "*:345" before scanning every node with the full id.
		/// </summary>
		public T GetVersionUsingNode<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime? time = null)
		{
			var result = time.HasValue ? GetVersionAtTime<T>(items, id, "*", time.Value) : GetVersion<T>(items, id, "*");
			if (result == null)
			{
				if (cachedNodeIds == null)
				{
					cachedNodeIds = new HashSet<string>();
					var nodes = time.HasValue ? GetConfigObjectsAtTime<NodeConfig>(time.Value) : GetConfigObjects<NodeConfig>();
					foreach (var node in nodes)
					{
						cachedNodeIds.Add(node.Id);
					}
				}

				// Look for a NodeId prefix before resolution if we can
				if (id.Length >= 4)
				{
					int nodeNum;
					if (int.TryParse(id.Substring(0, 3), out nodeNum))
					{
						// The parsed number is compared as text, so a prefix "012" matches node
						// "12", not "012".
						if (cachedNodeIds.Contains(nodeNum.ToString()))
						{
							var uniqueWithoutNodeId = id.Substring(3);
							result = time.HasValue ? GetVersionAtTime<T>(items, uniqueWithoutNodeId, nodeNum.ToString(), time.Value) : GetVersion<T>(items, uniqueWithoutNodeId, nodeNum.ToString());
							if (result != null)
							{
								return result;
							}

							result = time.HasValue ? GetVersionAtTime<T>(items, uniqueWithoutNodeId, "*", time.Value) : GetVersion<T>(items, uniqueWithoutNodeId, "*");
							if (result != null)
							{
								return result;
							}
						}
					}
				}

				// Set iteration order is not fixed, so if an id exists under several nodes, which
				// node's version comes back is not defined.
				foreach (var node in cachedNodeIds)
				{
					result = time.HasValue ? GetVersionAtTime<T>(items, id, node, time.Value) : GetVersion<T>(items, id, node);
					if (result != null)
					{
						return result;
					}
				}
			}

			return result;
		}

		public T GetVersion<T>(IDictionary<string, List<VersionedData<T>>> items, string id, string nodeId)
		{
			// Builds the composite store key. For example, nodeId "12" and id "345" give "12:345".
			return configRepo.GetVersion<T>(items, nodeId + ":" + id);
		}

		public T GetVersionAtTime<T>(IDictionary<string, List<VersionedData<T>>> items, string id, string nodeId, DateTime time)
		{
			return configRepo.GetVersionAtTime<T>(items, nodeId + ":" + id, time);
		}

		/// <summary>
		/// Single-entry source for ConfigMeta. LastUpdate uses DateTime.Now, so it holds local
		/// time, not UTC.
		/// </summary>
		private Dictionary<string, ConfigMeta> CurrentConfigMeta()
		{
			return new Dictionary<string, ConfigMeta>
					   {
							{ currentConfigMetaKey, new ConfigMeta
							{
								Id = currentConfigMetaKey,
								LastUpdate = DateTime.Now
							} }
					   };
		}

		/// <summary>
		/// Returns DateTime.MinValue when no ConfigMeta has been stored yet.
		/// </summary>
		public DateTime GetLastUpdate()
		{
			var meta = GetConfigObject<ConfigMeta>(currentConfigMetaKey);
			return meta?.LastUpdate ?? DateTime.MinValue;
		}

		/// <summary>
		/// Returns the tracker for a label, creating and registering it on first use.
		/// </summary>
		private TimingTracker GetTimingTracker(string name)
		{
			TimingTracker result;
			if (!timingTrackers.TryGetValue(name, out result))
			{
				result = new TimingTracker();
				timingTrackers[name] = result;
			}
			return result;
		}

		/// <summary>
		/// Builds one line per tracker from its ToString. The text is built even when logging is
		/// off, and it is written only if LogTimings is set and a logger is present.
		/// </summary>
		public void LogTimingResults()
		{
			var builder = new StringBuilder();
			foreach (var tracker in timingTrackers)
			{
				builder.AppendLine($"{ tracker.Key } time: { tracker.Value }");
			}

			if (LogTimings && logger != null)
				logger.Info(builder.ToString());
		}
	}
}
