using System;
using System.Collections.ObjectModel;
using ET9300Utilities.ET9300Project;
using ET9300Utilities.ET9300Project.Configuration;

namespace ET9300Utilities.ET9300Project.GenericSettingOption
{
    /// <summary>
    /// A container class to store the <see cref="GenericSetting"/> by 
    /// there group path, which is equal to the Key.
    /// </summary>
    internal class SettingGroupInfo
    {
        /// <summary>
        /// Groups path used as key to get the <see cref="GenericSetting"/>.
        /// </summary>
        internal String Path { get; set; }

        /// <summary>
        /// Identifies if this <see cref="SettingGroupInfo"/> contains <see cref="GenericSetting"/> marked as advanced.
        /// </summary>
        internal bool Advanced { get; set; }
    }

    /// <summary>
    /// A setting group to <see cref="GenericSetting"/>. Supports a simple way of getting a <see cref="GenericSetting"/> by
    /// its group path string.
    /// </summary>
    internal class SettingGroupInfoCollection : KeyedCollection<string,SettingGroupInfo>
    {
        /// <inheritdoc />
        protected override string GetKeyForItem(SettingGroupInfo item)
        {
            // The group path is the key, so two groups with the same path cannot both be added and
            // a lookup by path is case-sensitive by default.
            return item.Path;
        }

        /// <summary>
        /// Clones this <see cref="SettingGroupInfoCollection"/>
        /// </summary>
        /// <returns>A <see cref="SettingGroupInfoCollection"/> with the same elements contained
        /// in this <see cref="SettingGroupInfoCollection"/>.
        /// </returns>
        internal SettingGroupInfoCollection Copy()
        {
            // New SettingGroupInfo objects are created, so changing Advanced in the copy does not
            // touch the original.
            SettingGroupInfoCollection list = new SettingGroupInfoCollection();
            foreach (SettingGroupInfo group in this) 
            {
                SettingGroupInfo info = new SettingGroupInfo();
                info.Advanced = group.Advanced;
                info.Path = group.Path;
                list.Add(info);
            }
            return list;
        }
    }
}
