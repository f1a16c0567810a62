using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AgentPluginCommon.Config
{
  /// <summary>
  /// Keeps per-id histories of values, each with an AssertTime and an optional RetractTime. A null
  /// RetractTime marks the active version. Histories are assumed to be appended in AssertTime
  /// order.
  /// </summary>
  public class VersionedDataRepository
  {
    private readonly IStorageRepository configRepo;
    /// <summary>
    /// Negative so it can be added to a time to step back ten minutes. Nothing in this class reads
    /// it.
    /// </summary>
    public const int DataCacheMinutes = -10;

    public VersionedDataRepository(IStorageRepository storageRepository)
    {
      configRepo = storageRepository;
    }

    public IDictionary<string, List<VersionedData<T>>> LoadEntitySnapshot<T>(string[] storagePath)
    {
      // A missing or empty snapshot yields an empty dictionary, so callers never get null.
      var dictionary = configRepo.GetSnapshot<IDictionary<string, List<VersionedData<T>>>>(storagePath);
      if (dictionary == null)
        return new Dictionary<string, List<VersionedData<T>>>();
      return dictionary;
    }

    public void SaveEntitySnapshot<T>(IDictionary<string, List<VersionedData<T>>> dictionary, string[] storagePath)
    {
      configRepo.SaveSnapshot(dictionary, storagePath);
    }

    /// <summary>
    /// Returns the active value of each id. Ids whose versions are all retracted are left out.
    /// </summary>
    public List<T> GetVersion<T>(IDictionary<string, List<VersionedData<T>>> items)
    {
      var list = new List<T>();
      foreach (var kvp in items)
      {
        var value = GetActive(kvp.Value);
        if (value != null)
          list.Add(value.Value);
      }
      return list;
    }

    /// <summary>
    /// Returns default(T) when the id is unknown or has no active version.
    /// </summary>
    public T GetVersion<T>(IDictionary<string, List<VersionedData<T>>> items, string id)
    {
      if (!items.TryGetValue(id, out var versionedList))
        return default;
      var value = GetActive(versionedList);
      if (value == null)
        return default;
      return value.Value;
    }

    /// <summary>
    /// Picks, per id, the version valid at the given time. Ids with no version at that time are
    /// skipped.
    /// </summary>
    public List<VersionedData<T>> GetAllVersionedAtTime<T>(IDictionary<string, List<VersionedData<T>>> items, DateTime time)
    {
      var list = new List<VersionedData<T>>();
      foreach (var kvp in items)
      {
        var value = GetVersionAtTime(kvp.Value, time);
        if (value != null)
          list.Add(value);
      }
      return list;
    }

    public List<T> GetVersionAtTime<T>(IDictionary<string, List<VersionedData<T>>> items, DateTime time)
    {
      return GetAllVersionedAtTime(items, time).Select(x => x.Value).ToList();
    }

    public T GetVersionAtTime<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime time) => GetVersionAtTime(items, cache: null, id, time);

    /// <summary>
    /// A cache hit skips the dictionary lookup. Only found versions are cached, so misses are
    /// looked up again every time.
    /// </summary>
    public T GetVersionAtTime<T>(IDictionary<string, List<VersionedData<T>>> items, VersionedDataCache<T> cache, string id, DateTime time)
    {
      if (cache != null && cache.GetFromCache(id, time, out var value))
      {
        return value;
      }
      if (!items.TryGetValue(id, out var versionedList))
        return default;
      var versionedItemAtTime = GetVersionAtTime(versionedList, time);
      if (versionedItemAtTime == null)
        return default;

      cache?.UpdateCache(versionedItemAtTime);

      return versionedItemAtTime.Value;
    }

    /// <summary>
    /// Updates the versioned data with the value if the value has a new version.
    /// If the value found at 'time' is different than the given value, returns true.
    /// </summary>
    public bool CheckReplaceCollection<T>(IDictionary<string, List<VersionedData<ICollection<T>>>> items, string id, DateTime time, ICollection<T> value)
    {
      return CheckReplaceObject(items, id, time, value, (existingVal, newVal) => existingVal.SequenceEqual(newVal));
    }

    /// <summary>
    /// Updates the versioned data with the value if the value has a new version.
    /// If the value found at 'time' is different than the given value, returns true.
    /// </summary>
    public bool CheckReplaceObject<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime time, T value)
    {
      return CheckReplaceObject(items, id, time, value, (existingVal, newVal) => EqualityComparer<T>.Default.Equals(existingVal, newVal));
    }

    /// <summary>
    /// Updates the versioned data with the value if the value has a new version.
    /// If the value found at 'time' is different than the given value, returns true.
    /// </summary>
    public bool CheckReplaceObject<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime time, T value, Func<T, T, bool> equalityCompare)
    {
      return CheckAddOrReplaceObject(items, id, time, value, equalityCompare, replace: true);
    }

    /// <summary>
    /// Updates the versioned data with the value if the value has a new version.
    /// If the value found at 'time' is different than the given value, returns true.
    /// We also add back any new fields that were added to our schema later.
    /// </summary>
    public bool CheckAddCollection<T>(IDictionary<string, List<VersionedData<ICollection<T>>>> items, string id, DateTime time, ICollection<T> value)
    {
      return CheckAddObject(items, id, time, value, (existingVal, newVal) => existingVal.SequenceEqual(newVal));
    }

    /// <summary>
    /// Updates the versioned data with the value if the value has a new version.
    /// If the value found at 'time' is different than the given value, returns true.
    /// We also add back any new fields that were added to our schema later.
    /// </summary>
    public bool CheckAddObject<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime time, T value)
    {
      return CheckAddObject(items, id, time, value, (existingVal, newVal) => EqualityComparer<T>.Default.Equals(existingVal, newVal));
    }

    /// <summary>
    /// Updates the versioned data with the value if the value has a new version.
    /// If the value found at 'time' is different than the given value, returns true.
    /// We also add back any new fields that were added to our schema later.
    /// </summary>
    public bool CheckAddObject<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime time, T value, Func<T, T, bool> equalityCompare)
    {
      return CheckAddOrReplaceObject(items, id, time, value, equalityCompare, replace: false);
    }

    /// <summary>
    /// Updates the versioned data with the value if the value has a new version.
    /// </summary>
    public bool CheckAddOrReplaceObject<T>(IDictionary<string, List<VersionedData<T>>> items, string id, DateTime time, T value, Func<T, T, bool> equalityCompare, bool replace)
    {

      // The first version of an id gets no AssertTime, so it keeps DateTime's default value. That
      // makes it valid for any earlier time in GetVersionAtTime.
      if (!items.TryGetValue(id, out var existingList))
      {
        existingList = new List<VersionedData<T>>()
        {
          new VersionedData<T>()
          {
            Id = id,
            Value = value
          }
        };
        items[id] = existingList;
        return true; // New item, we had to add it.
      }
      else
      {
        // If every version is retracted, no comparison is made and a new version is simply
        // appended.
        var activeVersion = GetActive(existingList);
        if (activeVersion != null)
        {
          // Backfill runs before the equality check, so older versions get the new schema fields
          // even when the value is unchanged.
          BackfillProperties(existingList, value);

          if (equalityCompare(activeVersion.Value, value))
          {
            return false; //Same value, no need to update the list.
          }

          // Retract the old version
          if (replace)
          {
            // Replace mode drops the old version, so the history keeps no trace of it. Add mode
            // keeps it and closes it at the given time.
            existingList.Remove(activeVersion);
          }
          else
          {
            activeVersion.RetractTime = time;
          }
        }
        // Add the versioned snapshot
        existingList.Add(new VersionedData<T>()
        {
          AssertTime = time,
          Id = id,
          Value = value
        });
        return true; // This was either a new item, or a new version, updated the list.
      }
    }

    public static bool MergeCollection<T>(IDictionary<string, List<VersionedData<ICollection<T>>>> items)
    {
      return MergeObjects(items, (existingVal, newVal) => existingVal.SequenceEqual(newVal));
    }

    public static bool MergeObjects<T>(IDictionary<string, List<VersionedData<T>>> items)
    {
      return MergeObjects(items, (existingVal, newVal) => EqualityComparer<T>.Default.Equals(existingVal, newVal));
    }

    /// <summary>
    /// Always returns true, whether or not anything was merged.
    /// </summary>
    public static bool MergeObjects<T>(IDictionary<string, List<VersionedData<T>>> items, Func<T, T, bool> equalityCompare)
    {
      foreach (var entries in items.Values)
      {
        MergeEntries(entries, equalityCompare);
      }
      return true;

    }

    // Assumes sorted by Assert Time, we have a linear scan for a match, since its
    // rare to have more than one while stepping through time.
    private static VersionedData<T> GetVersionAtTime<T>(IList<VersionedData<T>> list, DateTime time)
    {
      // Scans from the end, so when versions overlap the most recently appended one wins.
      int i = list.Count;
      while (i > 0)
      {
        i--;

        var item = list[i];
        if (item.AssertTime <= time &&
          ((item.RetractTime == null) || item.RetractTime > time))
        {
          return item;
        }
      }

      return null; // key not found
    }

    private static VersionedData<T> GetActive<T>(IList<VersionedData<T>> list)
    {
      int i = list.Count;
      while (i > 0)
      {
        i--;

        var item = list[i];
        if (item.RetractTime == null)
        {
          return item;
        }
      }

      return null; // key not found
    }

    /// <summary>
    /// Retracts the active version of every id not in knownIds. Returns true if at least one was
    /// retracted.
    /// </summary>
    public bool CheckRetractObjects<T>(IDictionary<string, List<VersionedData<T>>> items, ISet<string> knownIds, DateTime time)
    {
      bool retracted = false;
      foreach (var kvp in items)
      {
        var id = kvp.Key;
        if (!knownIds.Contains(id))
        {
          var activeVersion = GetActive(kvp.Value);
          if (activeVersion != null)
          {
            activeVersion.RetractTime = time;
            retracted = true;
          }
        }
      }
      return retracted;
    }

    /// <summary>
    /// Fills in properties for old versions if the latest version has them.
    /// And if the latest version has a newer schema.
    /// </summary>
    private static void BackfillProperties<T>(List<VersionedData<T>> entries, T value)
    {
      // Only properties marked AddedInSchema with Fill set are copied. They go to entries whose
      // SchemaVersion is below that attribute's Schema. For example, a field added in schema 3 is
      // filled into versions saved at schema 2.
      if (GetBackfillProperties<T>(out var validProps))
      {
        foreach (var item in validProps)
        {
          var attribute = (AddedInSchemaAttribute)item.GetCustomAttribute(typeof(AddedInSchemaAttribute), inherit: false);
          if (attribute.Fill == true)
          {
            foreach (var entry in entries)
            {
              var type = entry.Value.GetType();
              if (type != null)
              {
                var schemaVersionProp = type.GetProperty("SchemaVersion");
                // The cast assumes SchemaVersion is an int. A null entry Value would throw at
                // GetType above.
                if (schemaVersionProp != null && (int)schemaVersionProp.GetValue(entry.Value) < attribute.Schema)
                {
                  var prop = type.GetProperty(item.Name);
                  if (prop != null)
                  {
                    // Every matching old entry receives the same value as the new object, not a
                    // per-time value.
                    prop.SetValue(entry.Value, item.GetValue(value));
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Joins adjacent equal versions. The earlier one keeps its AssertTime and takes the later
    /// one's RetractTime.
    /// </summary>
    private static void MergeEntries<T>(List<VersionedData<T>> entries, Func<T, T, bool> equalityCompare)
    {
      int size = entries.Count;

      // We merge from beginning to end. This tends to keeps AssertTime equal to when the
      // data assumed the value, where merging the end to the front could leave us with
      // an AssertTime when the value was retracted. Without adding in some extra
      // logic we want to avoid potential issues with assumptions between AssertTime
      // and RetractTime being slightly off.
      for (int i = 1; i < size; ++i)
      {
        if (equalityCompare(entries[i - 1].Value, entries[i].Value))
        {
          entries[i - 1].RetractTime = entries[i].RetractTime;
          entries.RemoveAt(i);
          // Steps back so the merged entry is compared again with the next one. That way a run of
          // three equal values collapses into one.
          i--;
          size--;
        }
      }
    }

    /// <summary>
    /// Is this type a valid candidate for backfilling? 
    /// Tells us if backfilling is enabled, and find the properties that we can backfill,
    /// as they were added in a schema version.
    /// </summary>
    private static bool GetBackfillProperties<T>(out List<PropertyInfo> validProps)
    {
      var props = typeof(T)?.GetProperties();
      // Types without a SchemaVersion property are never backfilled.
      if (props != null && props.Where(p => p.Name == "SchemaVersion").FirstOrDefault() != null)
      {
        validProps = props.Where(p => (p.GetCustomAttribute(typeof(AddedInSchemaAttribute), inherit: false) != null)).ToList();
        if (validProps != null && validProps.Any())
        {
          return true;
        }
      }
      validProps = null;
      return false;
    }
  }
}
