namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// predefined additional setting names.
    /// Additional settings are added to the device settings collection but not shown within the property grid.
    /// </summary>
    public static class AdditionalSettingNames
    {
        /// <summary>
        /// Specifies if the file names of configuration files which are used to generate the slave stack code shall be added to the esi
        /// </summary>
        public static string AdditonalInfoAddCodeConfigToEsi
        {
            // Additional setting names are kept apart from SettingNames because these entries are
            // not shown in the property grid.
            get { return "ADDITIONAL_INFO_ADD_CODE_CONFIG_TO_ESI"; }
        }

        /// <summary>
        /// Specifies if the tracefiles and object lists shall be added as references to the esi file.
        /// </summary>
        public static string AdditonalInfoAddTraceFileReferenceToEsi
        {
            get { return "ADDITIONAL_INFO_ADD_TRACE_FILE_REFERENCE_TO_ESI"; }
        }
    }

    /// <summary>
    /// predifined definition names.
    /// </summary>
    public static class SettingNames
    {
        /// <summary>
        /// Specifies the vendor name for the esi file.
        /// </summary>
        public static string VendorName
        {
            // These names are the keys under which settings and defines are looked up, so each
            // returned string must stay exactly as the generated code and configuration files
            // spell it.
            get { return "VENDOR_NAME"; }
        }

        /// <summary>
        /// Specifies the vendor image for the esi file.
        /// </summary>
        public static string VendorImage
        {
            get { return "VENDOR_IMAGE"; }
        }

        /// <summary>
        /// Specifies the group name for the esi file.
        /// </summary>
        public static string GroupName
        {
            get { return "GROUP_NAME"; }
        }

        /// <summary>
        /// Specifies the group image for the esi file.
        /// </summary>
        public static string GroupImage
        {
            get { return "GROUP_IMAGE"; }
        }

        /// <summary>
        /// Specifies the device name for the esi file.
        /// </summary>
        public static string DeviceName
        {
            get { return "DEVICE_NAME"; }
        }

        /// <summary>
        /// Specifies the device name length for the esi file.
        /// </summary>
        public static string DeviceNameLength
        {
            get { return "DEVICE_NAME_LEN"; }
        }

        /// <summary>
        /// Specifies the device image for the esi file.
        /// </summary>
        public static string DeviceImage
        {
            get { return "DEVICE_IMAGE"; }
        }

        /// <summary>
        /// Specifies the vendor id for the esi file.
        /// </summary>
        public static string VendorID
        {
            get { return "VENDOR_ID"; }
        }

        /// <summary>
        /// Specifies the product code for the esi file.
        /// </summary>
        public static string ProductCode
        {
            get { return "PRODUCT_CODE"; }
        }

        /// <summary>
        /// Specifies the revision number for the esi file.
        /// </summary>
        public static string RevisionNumber
        {
            get { return "REVISION_NUMBER"; }
        }

        /// <summary>
        /// Specifies the serial number for the esi file.
        /// </summary>
        public static string SerialNumber
        {
            get { return "SERIAL_NUMBER"; }
        }
       
        /// <summary>
        /// Specifies the hardware version of the device for the esi file.
        /// </summary>
        public static string HardwareVersion
        {
            get { return "DEVICE_HW_VERSION"; }
        }

        /// <summary>
        /// Specifies the software version of the device for the esi file.
        /// </summary>
        public static string SoftwareVersion
        {
            get { return "DEVICE_SW_VERSION"; }
        }
        /// <summary>
        /// Can be used to override the transition time of the pre operational or bootstrap to safe operational state change.
        /// </summary>
        public static string PreopTimeout
        {
            get { return "PREOPTIMEOUT"; }
        }

        /// <summary>
        ///Can be used to override the transition time of the safe operational to operational state change.
        /// </summary>
        public static string SafeopOpTimeout
        {
            get { return "SAFEOP2OPTIMEOUT"; }
        }
       
        public static string ExplicitDeviceId
        {
            get { return "EXPLICIT_DEVICE_ID"; }
        }

        public static string BootStateSupported
        {
            get { return "BOOTSTRAPMODE_SUPPORTED"; }
        }

        /// <summary>
        /// Define, which specifies the device profile type
        /// </summary>
        public static string DeviceProfile0x1000
        {
            get { return "DEVICE_PROFILE_TYPE"; }
        }


        /// <summary>
        /// Define specifies if the PIC24u commands are included.
        /// </summary>
        public static string PIC24uController
        {
            // The leading underscore is part of the define name and must be kept.
            get { return "_PIC24"; }
        }

        /// <summary>
        /// Define specifies if the PIC18u commands are included.
        /// </summary>
        public static string PIC18uController
        {
            get { return "_PIC18"; }
        }
        /// <summary>
        /// defines specifies if the new FC1100 Windows 32 driver shall be used
        /// </summary>
        public static string FC1100_HW_WIN32
        {
            get { return "FC1100_HW"; }
        }

        public static string EL9800_HW
        {
            get { return "EL9800_HW"; }
        }

        public static string EscConfigData
        {
            get { return "ESC_CONFIG_DATA"; }
        }

        public static string Esc32BitAccess
        {
            get { return "ESC_32BIT_ACCESS"; }
        }

        public static string Esc16BitAccess
        {
            get { return "ESC_16BIT_ACCESS"; }
        }
        public static string CheckSmParamAlignment
        {
            get { return "CHECK_SM_PARAM_ALIGNMENT"; }
        }
        
        public static string HardwareFile
        {
            get { return "HW_ACCESS_FILE"; }
        }

        public static string CreateEepromContent
        {
            get { return "CREATE_EEPROM_CONTENT"; }
        }

        public static string EepromSize
        {
            get { return "ESC_EEPROM_SIZE"; }
        }

        public static string EepromEmulation
        {
            get { return "ESC_EEPROM_EMULATION"; }
        }

        public static string TestApplication
        {
            get { return "TEST_APPLICATION"; }
        }

        public static string TestApplicationReducedMemory
        {
            get { return "TEST_APPLICATION_REDUCED_MEMORY"; }
        }

        public static string El9800Application
        {
            get { return "EL9800_APPLICATION"; }
        }

        public static string Cia402SampleApplication
        {
            get { return "CiA402_SAMPLE_APPLICATION"; }
        }

        public static string SampleApplication
        {
            get { return "SAMPLE_APPLICATION"; }
        }
        public static string SampleApplicationInterface
        {
            get { return "SAMPLE_APPLICATION_INTERFACE"; }
        }
        public static string ApplicationFile
        {
            get { return "APPLICATION_FILE"; }
        }

        public static string BootloaderSample
        {
            get { return "BOOTLOADER_SAMPLE"; }
        }
       
        public static string MaxPdOutSize
        {
            get { return "MAX_PD_OUTPUT_SIZE"; }
        }
        public static string OutPdSmAddress
        {
            // Unlike most entries here, the sync manager address names carry a DEF_ prefix in the
            // key itself.
            get { return "DEF_PD_WRITE_ADDRESS"; }
        }
        public static string MaxPdInSize
        {
            get { return "MAX_PD_INPUT_SIZE"; }
        }
        public static string InPdSmAddress
        {
            // Paired with OutPdSmAddress above; both keep the DEF_ prefix.
            get { return "DEF_PD_READ_ADDRESS"; }
        }

        public static string CoeSupported
        {
            get { return "COE_SUPPORTED"; }
        }

        public static string CoeCompleteAccessSupported
        {
            get { return "COMPLETE_ACCESS_SUPPORTED"; }
        }

        public static string CoeSegmentedSupported
        {
            get { return "SEGMENTED_SDO_SUPPORTED"; }
        }
        public static string AoeSupported
        {
            get { return "AOE_SUPPORTED"; }
        }
        public static string VoeSupported
        {
            get { return "VOE_SUPPORTED"; }
        }
        public static string SoeSupported
        {
            get { return "SOE_SUPPORTED"; }
        }
        public static string EoeSupported
        {
            get { return "EOE_SUPPORTED"; }
        }
        public static string FoeSupported
        {
            get { return "FOE_SUPPORTED"; }
        }
        public static string MailboxSupported
        {
            get { return "MAILBOX_SUPPORTED"; }
        }
        public static string DiagnosisSupported
        {
            get { return "DIAGNOSIS_SUPPORTED"; }
        }
        public static string MaxDiagMessages
        {
            get { return "MAX_DIAG_MSG"; }
        }
        public static string BackupSupported
        {
            get { return "BACKUP_PARAMETER_SUPPORTED"; }
        }

        public static string MinMbxSize
        {
            get { return "MIN_MBX_SIZE"; }
        }

        public static string DefMbxSize
        {
            get { return "DEF_MBX_SIZE"; }
        }

        public static string MaxMbxSize
        {
            get { return "MAX_MBX_SIZE"; }
        }

        public static string MinMbxWriteAddress
        {
            get { return "MIN_MBX_WRITE_ADDRESS"; }
        }
        public static string DefMbxWriteAddress
        {
            get { return "DEF_MBX_WRITE_ADDRESS"; }
        }
        public static string MaxMbxWriteAddress
        {
            get { return "MAX_MBX_WRITE_ADDRESS"; }
        }
        public static string MinMbxReadAddress
        {
            get { return "MIN_MBX_READ_ADDRESS"; }
        }
        public static string DefMbxReadAddress
        {
            get { return "DEF_MBX_READ_ADDRESS"; }
        }
        public static string MaxMbxReadAddress
        {
            get { return "MAX_MBX_READ_ADDRESS"; }
        }
        public static string MailboxQueue
        {
            get { return "MAILBOX_QUEUE"; }
        }
        
        public static string EmergencySupported
        {
            get { return "EMERGENCY_SUPPORTED"; }
        }

        public static string AlEventEnabled
        {
            get { return "AL_EVENT_ENABLED"; }
        }

        public static string DcSupported
        {
            get { return "DC_SUPPORTED"; }
        }

        public static string OutputDelayTime
        {
            get { return "PD_OUTPUT_DELAY_TIME"; }
        }

        public static string OutputCalcAndCopyTime
        {
            get { return "PD_OUTPUT_CALC_AND_COPY_TIME"; }
        }

        public static string InputCalcAndCopyTime
        {
            get { return "PD_INPUT_CALC_AND_COPY_TIME"; }
        }

        public static string InputDelayTime
        {
            get { return "PD_INPUT_DELAY_TIME"; }
        }

        public static string MinPdCycleTime
        {
            get { return "MIN_PD_CYCLE_TIME"; }
        }
    }

}
