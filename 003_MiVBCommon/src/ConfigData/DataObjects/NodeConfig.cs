/*
 * Bare node record that adds only its "MiVBNode" storage path.
 */
using MiVBCommon.DataObjects;

namespace MiVBCommon.ConfigData.DataObjects
{
    public class NodeConfig : ConfigDataObject<NodeConfig>
    {
        public override string[] StoragePath => new[] { "MiVBNode"};
    }
}
