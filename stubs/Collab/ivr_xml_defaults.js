// Stand-in for a script of the collaboration server's admin pages, which can't be had here: the
// default properties of each call flow node type and the helpers the call flow page's script uses to
// build its nodes. A node is a plain object: nodeID, name, type, props and propValues (same index),
// exitPoints and exitPointValues (same index). Plain ES5.
var gNodeDefaults = {
    menuNode: { greeting: "", timeout: "5", retries: "3" },
    messageNode: { greeting: "" },
    mailboxNode: { mailbox: "" },
    blindXferNode: { extension: "" },
    supervisedXferNode: { extension: "", timeout: "20" },
    screenedXferNode: { extension: "", timeout: "20" },
    alternateXferNode: { extension: "", timeout: "20" },
    dialByNameNode: { greeting: "" }
};

function newIvrNode(type, nodeID, name) {
    var node = {
        nodeID: String(nodeID),
        name: String(name),
        type: String(type),
        props: [],
        propValues: [],
        exitPoints: [],
        exitPointValues: []
    };
    var defaults = gNodeDefaults[type] || {}, prop;
    for (prop in defaults) {
        if (Object.prototype.hasOwnProperty.call(defaults, prop)) {
            setNodeProp(node, prop, defaults[prop]);
        }
    }
    return node;
}

function setNodeProp(node, prop, value) {
    var i;
    for (i = 0; i < node.props.length; i++) {
        if (node.props[i] === prop) {
            node.propValues[i] = value;
            return;
        }
    }
    node.props.push(prop);
    node.propValues.push(value);
}

// The target is a node id, kept as a string.
function setNodeExit(node, exitPoint, target) {
    var i, value = target === null ? null : String(target);
    for (i = 0; i < node.exitPoints.length; i++) {
        if (node.exitPoints[i] === exitPoint) {
            node.exitPointValues[i] = value;
            return;
        }
    }
    node.exitPoints.push(String(exitPoint));
    node.exitPointValues.push(value);
}
