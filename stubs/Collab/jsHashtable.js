// Stand-in for a script of the collaboration server's admin pages, which can't be had here: a small
// hashtable (keys kept in insertion order) for the call flow page's script. Plain ES5.
function Hashtable() {
    this.keyList = [];
    this.entries = {};
}

Hashtable.prototype.put = function (key, value) {
    var slot = "k_" + String(key);
    if (!Object.prototype.hasOwnProperty.call(this.entries, slot)) {
        this.keyList.push(String(key));
    }
    this.entries[slot] = value;
};

// New arrays each time, so callers may change them.
Hashtable.prototype.keys = function () {
    return this.keyList.slice(0);
};

Hashtable.prototype.values = function () {
    var result = [], i;
    for (i = 0; i < this.keyList.length; i++) {
        result.push(this.entries["k_" + this.keyList[i]]);
    }
    return result;
};
