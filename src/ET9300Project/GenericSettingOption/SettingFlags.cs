using System.Data.SqlTypes;
using ET9300Utilities.ET9300Project;
using ET9300Utilities.ET9300Project.Configuration;

namespace ET9300Utilities.ET9300Project.GenericSettingOption
{
    /// <summary>
    /// This class covers the flags for generic ET9+ Config Tool settings.
    /// A Setting should support all flags on default, but may modify these flags according to
    /// internal implementation.
    /// </summary>
    public class SettingFlags
    {
        /// <summary>
        /// flag to control the visibility of the Setting in advanced mode
        /// </summary>
        public Tristate bAdvanced { get; set; }

        /// <summary> 
        /// flag to control the visibility of the Setting (normal/advanced)
        /// </summary>
        public Tristate bVisible { get; set; }

        /// <summary>
        /// flag to control if the Setting should be evaluated during Slave build 
        /// </summary>
        public Tristate bEvaluate { get; set; }

        /// <summary>
        /// flag to control if the settings is static and cannot be changed within the ET9+ Config Tool
        /// </summary>
        public Tristate bReadOnly { get; set; }

        /// <summary>
        /// Creates a copy of this Setting flag <see cref="SettingFlags"/>.
        /// </summary>
        /// <returns>The copy of this <see cref="SettingFlags"/></returns>
        internal SettingFlags CopyTo() 
        {
            // The Tristate values are copied by assignment, so the copy's flags can be changed
            // without affecting this instance.
            return new SettingFlags 
            { 
                bAdvanced = this.bAdvanced, 
                bEvaluate = this.bEvaluate, 
                bReadOnly = this.bReadOnly, 
                bVisible = this.bVisible };
        }
    }
}
