using System;
using System.Linq;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// represents a define which is used within the SSC Code.
    /// A define may have a default value.
    /// For some of the defines a GUI is implemented, where the user is able to change the default value.
    /// These defines have then have a non null user value.
    /// Additionally some defines are calculated due to the underlying hardware from the flash management (PicDependDefines)
    /// The current value of a define is either the user value or if not defined the default value.
    /// If both are null the define is not used within the source code generation.
    /// The class can also be used in order to handle other project specific defines or parameters.
    /// </summary>
    public class Define : AdminInstanceCheck
    {
        string _Name = null;
        string _Value = null;

        /// <summary>
        /// Gets/Sets the name of the define within the SSC Code.
        ///  		
        /// 		    To avoid Name crashes the assembler defines always have the prefix DEF_  and the path around 
        ///  		    the new OP refin order to ensure unique define names
        ///  		    e.g. Vendor ID results into #define DEF_NETI_EtherCAT_VENDOR_ID (the underscore is removed)
        ///  
        ///  		    If a sample process is used then the data types are prefiexed with SampleApp
        ///  		    If a Sample Object is used than this object got the prefix @ and the path is also added.
        ///  		    e.g. ProdCode (the _ is removed) results into #define SampleApp_EtherCAT_MasterObject_Sample_Object_PROD_CODE	
        ///  		
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                }
            }
        }

        /// <summary>
        /// Gets a collection of default values of the define. 
        /// If more than one default values are included there shall be a specific value for this define.
        /// 
        /// </summary>
        public DefineValueCollection DefaultValues { get; protected set; }

        /// <summary>
        ///  Gets/Sets the value of the define within the SSC Code.
        /// </summary>
        public virtual string Value
        {
            get
            {
                // A null stored value reads back as an empty string, so callers never see null
                // from this getter.
                if (_Value != null)
                    return _Value;
                else
                    return string.Empty;
            }
            set
            {
                // Assigning the same value again is a no-op; only a different string is stored.
                if (_Value != value)
                {
                    _Value = value;
                }
            }
        }



        /// <summary>
        /// Creates a new <see cref="Define"/> object with the specified name.
        /// </summary>
        /// <param name="name">The name of the define.</param>
        public Define(string name)
        {
            // A define built this way starts with no stored value and an empty list of default
            // values.
            _Name = name;
            DefaultValues = new DefineValueCollection();
            _Value = null;
        }
        /// <summary>
        /// Creates a new <see cref="Define"/> object with the specified name and specified value
        /// </summary>
        /// <param name="name">The name of the define.</param>
        /// <param name="value">The value of the define</param>
        public Define(string name, string value)
        {
            _Name = name;
            this.DefaultValues = new DefineValueCollection();
            _Value = value;
        }

        /// <summary>
        /// Text representation of the define.
        /// </summary>
        /// <returns>Name of the define and in case of user defines also the value.</returns>
        public override string ToString()
        {
            // Value never returns null, so this branch always runs; a define without a value
            // prints as its name followed by " - ".
            if (this.Value != null)
                return _Name + " - " + Value;
            else
                return _Name;
        }

        /// <summary>
        /// function checks if the defines are equal. comparison performed on the define name.
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>true if the objects are equal, false otehrwise</returns>
        public override bool Equals(object obj)
        {
            // Two defines are equal when their names match, whatever their values.
            if (obj is Define)
                return (this.Name == (obj as Define).Name);
            return base.Equals(obj);
        }

        /// <summary>
        /// gets the hash code of the define object
        /// </summary>
        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            // The hash comes from the name, as equality does.
            return Name == null ? 0 : Name.GetHashCode();
        }

        /// <summary>
        /// calculates the value of the define.
        /// </summary>
        /// <param name="defines">collection of defines which are used to calculate the value</param>
        /// <returns>calculated value of the define</returns>
        string CalculateValue(DefineCollection defines)
        {
            return CalculateValue(null, defines, false);
        }

        /// <summary>
        /// calculates the value of the define.
        /// </summary>
        /// <param name="TriggerDefine">if a default value should be taken that one which triggers the activation expression of the value. May be null if one of the defines changed.</param>
        /// <param name="defines">collection of defines which are used to calculate the value</param>
        /// <param name="updateValue">decides if the value of the define shall be updated</param>
        /// <returns>calculated value of the define</returns>
        internal string CalculateValue(Define TriggerDefine, DefineCollection defines, bool updateValue)
        {
            // Starts from the current value, so a define with no default values keeps the value it
            // already has.
            string calculatedvalue = this.Value;

            if (DefaultValues != null)
            {
                // A single default value is taken without evaluating its expression, even when
                // that expression is set.
                if (DefaultValues.Count == 1)
                {
                    calculatedvalue = ValueExpression.GetValue(DefaultValues[0].Value, defines, false);
                }
                else if (DefaultValues.Count > 0)
                {
                    // With several defaults the first one whose expression is empty or true wins,
                    // so list order sets the priority; if none match, the current value stays.
                    for (int n = 0; n < DefaultValues.Count; n++)
                    {
                        if (string.IsNullOrEmpty(DefaultValues[n].Expression) || ET9300Utilities.ET9300Project.CodeGenerator.EvaluateBooleanExpression(TriggerDefine, DefaultValues[n].Expression, defines))
                        {
                            calculatedvalue = ValueExpression.GetValue(DefaultValues[n].Value, defines, false);
                            break;
                        }

                    }
                }
            }

            // The value is written back only when asked and only when it actually changed.
            if (updateValue && calculatedvalue != this.Value)
            {
                this.Value = calculatedvalue;
            }

            return calculatedvalue;
        }

        /// <summary>
        /// calculates the value of the define.
        /// </summary>
        /// <param name="TriggerDefine">if a default value should be taken that one which triggers the activation expression of the value. May be null if one of the defines changed.</param>
        /// <param name="settings">collection of device settings which are used to calculate the value</param>
        /// <param name="updateValue">decides if the value of the define shall be updated</param>
        /// <returns>calculated value of the define</returns>
        public string CalculateValue(Define TriggerDefine, SlaveSettingCollection settings, bool updateValue)
        {
            // Same selection rules as the DefineCollection overload, but expressions and values
            // are resolved against the device settings.
            string calculatedvalue = this.Value;

            if (DefaultValues != null)
            {
                if (DefaultValues.Count == 1)
                {
                    // A lone default value is used unconditionally, as in the other overload.
                    calculatedvalue = ValueExpression.GetValue(DefaultValues[0].Value, settings, false);
                }
                else if (DefaultValues.Count > 0)
                {
                    // The first default whose expression is empty or true wins; order in the list
                    // decides between overlapping conditions.
                    for (int n = 0; n < DefaultValues.Count; n++)
                    {
                        if (string.IsNullOrEmpty(DefaultValues[n].Expression) || ET9300Utilities.ET9300Project.CodeGenerator.EvaluateBooleanExpression(TriggerDefine, DefaultValues[n].Expression, settings))
                        {
                            calculatedvalue = ValueExpression.GetValue(DefaultValues[n].Value, settings, false);
                            break;
                        }

                    }
                }
            }

            if (updateValue && calculatedvalue != this.Value)
            {
                this.Value = calculatedvalue;
            }

            return calculatedvalue;
        }

        /// <summary>
        /// Clears the list of default values.
        /// </summary>
        public void ClearDefaultValueList()
        {
            // DefaultValues may be replaced by a derived class through its protected setter, so it
            // is checked for null before clearing.
            if (DefaultValues != null)
            {
                DefaultValues.Clear();
            }
        }

    }
}
