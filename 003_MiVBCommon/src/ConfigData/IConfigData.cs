using System.Collections.Generic;

namespace MiVBCommon.ConfigData
{
    /// <summary>
    /// Interface for configuration data gathered from MiTai
    /// </summary>
    public interface IConfigData
    {
        /// <summary>
        /// MiTai node identifier from which the data was collected.
        /// </summary>
        string NodeId { get; }

        /// <summary>
        /// Callback method that is invoked before data is collected. Implementations should use
        /// this method to setup any data structures that will be used when collecting data.
        /// </summary>
        void Prepare();

        /// <summary>
        /// Callback method that is invoked after all data collection. Implementations should use
        /// this method to clean up any resources that were used to collect data.
        /// </summary>
        void Cleanup();
    }

    /// <summary>
    /// A configuration data type that has a ConfigDataObject as the primary data 
    /// </summary>
    /// <typeparam name="T">The configuration data object.</typeparam>
    public interface IConfigData<T> : IConfigData
    {
        /// <summary>
        /// Get a list of the configuration data objects that were collected.
        /// </summary>
        /// <returns>List of configuration data objects.</returns>
        List<T> Get();
    }

    /// <summary>
    /// A configuration data type for collecting types that are one-to-many configuration 
    /// data objects. 
    /// </summary>
    /// <typeparam name="T">A one in a one-to-many configuration data object.</typeparam>
    public interface IConfigMemberData<T> : IConfigData
    {
        /// <summary>
        /// Get the member data for the a given many in the one-to-many configuration 
        /// data object.
        /// </summary>
        /// <param name="id">The many in the one-to-many configuration data object.</param>
        /// <returns>A list of members.</returns>
        List<T> Get(string id);
    }
}
