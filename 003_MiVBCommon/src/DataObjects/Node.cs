/*
 * Builds a flow node from a loosely typed object by reading its members dynamically. The node's
 * type string becomes a NodeType, and its parallel name and value arrays become the Properties and
 * ExitPoints dictionaries. Type is set before the properties are read because it decides which
 * property values are kept.
 */
using System.Collections.Generic;

namespace MiVBCommon.DataObjects
{
    public class Node
    {
        /// <summary>
        /// The argument is read late-bound, so a missing member fails only at run time, inside
        /// LoadFromDynamic.
        /// </summary>
        public Node(object node)
        {
            LoadFromDynamic(node);
        }
        public string Id { get; set; }
        public string Name { get; set; }
        public NodeType Type { get; set; }
        public Dictionary<string, object> Properties { get; set; }
        public Dictionary<string, string> ExitPoints { get; set; }

        public void LoadFromDynamic(dynamic node)
        {
            Id = node.nodeID;
            Name = node.name;
            Type = TypeFromString(node.type);

            // props and propValues are parallel arrays matched by index, so propValues needs at
            // least props.Length entries. A repeated name keeps its last value.
            Properties = new Dictionary<string, object>();
            for (var i = 0; i < node.props.Length; i++)
            {
                var value = node.propValues[i] as string;
                if (value != null)
                {
                    Properties[node.props[i]] = value;
                }
                // Only Schedule nodes keep collection values. For every other type, values that
                // are not strings are dropped.
                if (Type == NodeType.Schedule)
                {
                    var prop = node.propValues[i] as ICollection<dynamic>;
                    if (prop != null)
                    {
                        Properties[node.props[i]] = prop;
                    }
                }
            }

            ExitPoints = new Dictionary<string, string>();
            // exitPointValues must line up index for index with exitPoints, and a duplicate exit
            // name overwrites the earlier one.
            for (var i = 0; i < node.exitPoints.Length; i++)
            {
                ExitPoints[node.exitPoints[i]] = node.exitPointValues[i];
            }
        }

        public NodeType TypeFromString(string nodeType)
        {
            switch (nodeType)
            {
                case "menuNode": return NodeType.Menu;
                case "overRideNode": return NodeType.Override;
                case "scheduleNode": return NodeType.Schedule;
                case "messageNode": return NodeType.Message;
                case "blindXferNode": return NodeType.BlindTransfer;
                case "supervisedXferNode": return NodeType.SupervisedTransfer;
                case "screenedXferNode": return NodeType.ScreenedTransfer;
                case "alternateXferNode": return NodeType.AlternateTransfer;
                case "mailboxNode": return NodeType.Voicemail;
                case "dialByNameNode": return NodeType.DialByName;
                case "intExtFilterNode": return NodeType.IntExtCallHandling;
                case "callerIdFilterNode": return NodeType.CallerIDFilter;
                case "dailyGreetingNode": return NodeType.DailyGreeting;
                case "languageRouterNode": return NodeType.LanguageRouter;
                case "messageCenterNode": return NodeType.MessageCenter;
            }
            // Unmatched strings, including null, fall through to Unknown rather than throwing.
            return NodeType.Unknown;
        }
    }
}
