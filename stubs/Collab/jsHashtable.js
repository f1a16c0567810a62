// Stand-in for a script of the collaboration server's admin pages, which can't be had here: a small
// hashtable (keys kept in insertion order) for the call flow page's script. Plain ES5.
function Hashtable() {
    this.keyList = [];
    this.entries = {};
}

Hashtable.prototype.slot = function (key) {
    return "k_" + String(key);
};

Hashtable.prototype.put = function (key, value) {
    var slot = this.slot(key);
    if (!Object.prototype.hasOwnProperty.call(this.entries, slot)) {
        this.keyList.push(String(key));
    }
    this.entries[slot] = value;
};

Hashtable.prototype.get = function (key) {
    var slot = this.slot(key);
    return Object.prototype.hasOwnProperty.call(this.entries, slot) ? this.entries[slot] : null;
};

Hashtable.prototype.containsKey = function (key) {
    return Object.prototype.hasOwnProperty.call(this.entries, this.slot(key));
};

Hashtable.prototype.remove = function (key) {
    var slot = this.slot(key), i;
    if (!Object.prototype.hasOwnProperty.call(this.entries, slot)) {
        return;
    }
    delete this.entries[slot];
    for (i = 0; i < this.keyList.length; i++) {
        if (this.keyList[i] === String(key)) {
            this.keyList.splice(i, 1);
            break;
        }
    }
};

Hashtable.prototype.size = function () {
    return this.keyList.length;
};

// New arrays each time, so callers may change them.
Hashtable.prototype.keys = function () {
    return this.keyList.slice(0);
};

Hashtable.prototype.values = function () {
    var result = [], i;
    for (i = 0; i < this.keyList.length; i++) {
        result.push(this.entries[this.slot(this.keyList[i])]);
    }
    return result;
};
