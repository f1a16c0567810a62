using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using System;
using System.Collections.Generic;

namespace MiVBCommon.ConfigData
{
    public interface IConfigProvider
    {
        /// <summary>
        /// Retrieve the single configuration data object that matches the id. This method retrieves
        /// the latest version of the config data object, with any events applies. Events are used
        /// to infer additional information about configuration objects when it's not available 
        /// in the configuration data directly.
        /// </summary>
        /// <typeparam name="T">Type of the configuration data object.</typeparam>
        /// <param name="id">Id of the config data object.</param>
        /// <returns>Returns the configuration data object, or null if one could not be found.</returns>
        T GetConfigObject<T>(string id) where T : IConfigDataObject<T>, new();

        /// <summary>
        /// Retrieve the single configuration data object that matches the id. This method retrieves
        /// the version of the config data object as of the specified timestamp, with any events applied
        /// prior to the supplied timestamp. Events are used
        /// to infer additional information about configuration objects when it's not available 
        /// in the configuration data directly.
        /// </summary>
        /// <typeparam name="T">Type of the configuration data object.</typeparam>
        /// <param name="id">Id of the config data object.</param>
        /// <param name="time">The timestamp of the configuration data object relative to the time specified.</param>
        /// <returns>Returns the configuration data object, or null if one could not be found.</returns>
        T GetConfigObjectAtTime<T>(string id, DateTime time) where T : IConfigDataObject<T>, new();

        /// <summary>
        /// Retrieve a list of the latest configuration data objects available. This method retrieves
        /// the latest version of the config data object, with any events applies. Events are used
        /// to infer additional information about configuration objects when it's not available 
        /// in the configuration data directly.
        /// </summary>
        /// <typeparam name="T">Type of the configuration data object.</typeparam>
        /// <returns>List of configuration data objects.</returns>
        List<T> GetConfigObjects<T>() where T : IConfigDataObject<T>, new();

        /// <summary>
        /// Retrieve a list of configuration data objects as of the specified timestamp. This
        /// method retrieves the latest version of the config data object, with any events applied
        /// prior to the supplied timestamp. Events are used
        /// to infer additional information about configuration objects when it's not available 
        /// in the configuration data directly.
        /// </summary>
        /// <typeparam name="T">Type of the configuration data object.</typeparam>
        /// <param name="time">The timestamp of the configuration data objects relative to the time specified.</param>
        /// <returns>List of configuration data objects.</returns>
        List<T> GetConfigObjectsAtTime<T>(DateTime time) where T : IConfigDataObject<T>, new();

        /// <summary>
        /// Retrieve the configuration data members of a specified configuration data object.
        /// This method retrieves the latest version of the configuration data members, with any
        /// events applied. If the <code>T</code> type is a configuration data object and it references
        /// a configuration data object of the <code>TMember</code> type, this method returns all
        /// the <code>TMember</code> objects that belong to the <code>T</code> object with the given
        /// <code>id</code>. Events are used to infer additional information about configuration objects 
        /// when it's not available in the configuration data directly.
        /// </summary>
        /// <typeparam name="T">Type of the configuration data object.</typeparam>
        /// <param name="id">The identifier of the configuration data object.</param>
        /// <returns>The list of configuration data members referenced by the configuration data object.</returns>
        ICollection<T> GetConfigMemberList<T>(string id) where T : IConfigDataObject<T>, new();

        /// <summary>
        /// Retrieve the configuration data members of a specified configuration data object as of
        /// a specific time. If the <code>T</code> type is a configuration data object and it references
        /// a configuration data object of the <code>TMember</code> type, this method returns all
        /// the <code>TMember</code> objects that belong to the <code>T</code> object with the given
        /// <code>id</code>. Events are used to infer additional information about configuration objects 
        /// when it's not available in the configuration data directly.
        /// </summary>
        /// <typeparam name="T">Type of the configuration data object.</typeparam>
        /// <param name="id">The identifier of the configuration data object.</param>
        /// <param name="time">The timestamp of the configuration data members relative to the time specified.</param>
        /// <returns>The list of configuration data members referenced by the configuration data object.</returns>
        ICollection<T> GetConfigMemberListAtTime<T>(string id, DateTime time) where T : IConfigDataObject<T>, new();

        /// <summary>
        /// Retrieve the configuration data members of every configuration data object. This is
        /// efficient way to retrieve the configuration data from disk, rather than reading the 
        /// same data tables multiple times.
        /// </summary>
        /// <typeparam name="TMember">Type of the configuration data member object.</typeparam>
        /// <typeparam name="TParent">Type of the configuration data object.</typeparam>
        List<ICollection<TParent>> GetConfigMembers<TMember, TParent>() where TMember : IConfigDataObject<TMember>, new() where TParent : IConfigDataObject<TParent>,new();
        /// <summary>
        /// Same as GetConfigMembers, but uses the configuration and events as they stood at the
        /// given time.
        /// </summary>
        List<ICollection<TParent>> GetConfigMembersAtTime<TMember, TParent>(DateTime time) where TMember : IConfigDataObject<TMember>, new() where TParent : IConfigDataObject<TParent>, new();

        /// <summary>
        /// Looks up a participant by id using the latest configuration, skipping any types listed
        /// in exclusions.
        /// </summary>
        IConfigParticipant GetParticipant(string participantId, params ParticipantType[] exclusions);
        /// <summary>
        /// Same as GetParticipant, but uses the configuration as it stood at the given time.
        /// </summary>
        IConfigParticipant GetParticipantAtTime(string participantId, DateTime time, params ParticipantType[] exclusions);
        /// <summary>
        /// Accepts a time that may be null, so callers can pass an optional time to a single
        /// method.
        /// </summary>
        IConfigParticipant GetParticipant(string participantId, DateTime? time, params ParticipantType[] exclusions);
        /// <summary>
        /// Searches only configuration objects of type T, restricted to the listed participant
        /// types and skipping the types in exclusions.
        /// </summary>
        IConfigParticipant GetParticipant<T>(string participantId, DateTime? time, ParticipantType[] exclusions, params ParticipantType[] participantTypes)
            where T : IConfigDataObject<T>, IConfigParticipant, new();
    }
}
