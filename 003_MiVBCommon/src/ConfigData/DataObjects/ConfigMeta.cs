/*
 * Stores a single last-update time under the MiVBConfigMeta path; StoragePath returns one shared
 * static array on each call rather than a new one.
 */
using System;
using MiVBCommon.ConfigData.MiXML;

namespace MiVBCommon.ConfigData.DataObjects
{
    public class ConfigMeta : ConfigDataObject<ConfigMeta>
    {
        public DateTime LastUpdate { get; set; }

        static readonly string[] storagePath = { "MiVBConfigMeta" };
        public override string[] StoragePath => storagePath;

        public override bool Equals(ConfigMeta other)
        {
            // Always false, so two ConfigMeta instances never compare equal, whatever their
            // LastUpdate.
            return false;
        }
    }
}
