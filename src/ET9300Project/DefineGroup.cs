/*
 * Pairs a group name with a list of slave settings; it can be compared directly against a plain
 * string.
 */
using System;
using System.Collections.Generic;

namespace ET9300Utilities.ET9300Project
{
    struct DefineGroup {
        internal string Name;
        internal List<SlaveSetting> SettingList;
        internal DefineGroup(string _Name) {
            Name = _Name;
            SettingList = new List<SlaveSetting>();
        }


        public override bool Equals(object obj) {
            // A string argument matches on Name alone; any other object uses the struct's
            // field-by-field value comparison.
            if (obj.GetType().Equals(typeof(string))) {
                return Name.Equals(obj);
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

    }
}
