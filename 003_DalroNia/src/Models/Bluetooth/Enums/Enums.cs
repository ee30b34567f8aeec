using System;

namespace DalroNia.Models.Bluetooth.Enums
{
    #region [DEVICE MODE]

    /// <summary>
    /// Modes 0x00 to 0x04 are values, while 0x10 to 0x80 are flag bits.
    /// </summary>
    public enum DEVICE_MODE : Byte
    {
        POLLING        = 0x00,
        AUTO_CALIB     = 0x01,
        CALIB_CERT     = 0x02,
        RECOVERY       = 0x04,

        ANOMALY        = 0x10,
        ALARM          = 0x20,
        SENSOR_ERROR   = 0x40,
        DEFAULT        = 0x80,
    }

    #endregion [DEVICE MODE]

    #region [Swap]

    /// <summary>
    /// Field widths used when converting byte order.
    /// </summary>
    public enum SWAP_TYPE : Byte
    {
        unsigned_8    = 0x00,
        unsigned_16   = 0x01,
        signed_16     = 0x02,
        unsigned_32   = 0x03,
        safe_float    = 0x04,
        unsigned_char = 0x05,
    }

    #endregion [Swap]

    #region [Reduced API Protocol]

    /// <summary>
    /// Value of the leading Ignore byte in every frame.
    /// </summary>
    public enum IGNORE
    {
        ALWAYS   = 0xFF
    }

    public enum COMMAND
    {
        QUERY            = 0x10,
        STATUS           = 0x11,
        POLL_READ        = 0x12,
        STOP             = 0x13,

        SETTINGS_READ    = 0x20,
        SETTINGS_WRITE   = 0x21,

        BAT_RETRIEVE     = 0x30,
        BAT_UPDATE       = 0x31,

        STARTUP_LCD_POS  = 0x40,

        CAL_TABLE_DEVICE = 0x53,
        CAL_STATE        = 0x55,
        CAL_STATUS       = 0x56,
        CAL_MAIN_DETECT  = 0x57,

        CAL_AUTO         = 0x58,

        CAL_CERT_INIT    = 0x60,
        CAL_CERT_PHASE0  = 0x61,
        CAL_CERT_PHASE1  = 0x62,
        CAL_CERT_PHASE2  = 0x63,
        CAL_CERT_PHASE3  = 0x64,
        CAL_CERT_NOTES   = 0x66,

        LOCATION_ID_W    = 0x70,
        LOCATION_ID_R    = 0x71,

        LOG_STATUS       = 0x80,
        LOG_LOAD         = 0x81,

        SYSTEM_ERASE     = 0x90,

        DEBUG_MESSAGE    = 0xCC,
        SENSOR_CODE      = 0xFF
    }

    /// <summary>
    /// The values use only the top two bits, so a phase can be OR-ed with a low 6-bit value.
    /// </summary>
    public enum PHASE
    {
        ON_AND   = 0x00,
        ON_OR    = 0x40,
        CONFIRM  = 0x80,
        OFF      = 0xC0,
    }

    public enum RECOVERY_STATUS
    {
        RECOVERY_SUCCESS   = 0x00,

        /// <summary>
        /// These members are named after their numeric codes.
        /// </summary>
        RECOVERY_0x63B     = 0x63B,
        RECOVERY_0x63D     = 0x63D,
        RECOVERY_0x700     = 0x700,
        RECOVERY_0x70B     = 0x70B,

        RECOVERY_CRC       = 0x701,

        RECOVERY_END       = 0x702,
        RECOVERY_NO_FILES  = 0x703
    }

    /// <summary>
    /// indices for the uint[] value table inside the cal table frame. 
    /// </summary>
    public enum CAL_TABLE_INDEX
    {
        INDEX_ADC_sensor       = 0x00,
        INDEX_STATUS           = 0x01,
        INDEX_ADC_main         = 0x02,
        INDEX_ADC_sub          = 0x03,
        INDEX_AutcalADC_main   = 0x04,
        INDEX_AutocalAVG_main  = 0x05,
        INDEX_AutcalADC_sub    = 0x06,
        INDEX_AutocalAVG2_main = 0x07,
        INDEX_AutocalAVG_sub   = 0x08,
        INDEX_AutocalAVG2_sub  = 0x09,
    }

    public enum BUTTON_INPUT
    {
        CAL_OK        = 0x01,
        CAL_OPTION    = 0x02,
        CAL_LEFT      = 0x04,
        CAL_RIGHT     = 0x08,
        CAL_UP        = 0x10,
        CAL_DOWN      = 0x20,
        CAL_CENTER    = 0x40
    }

    public enum CAL_RESULT
    {
        STATUS_ERR = 0x99,
        PASS       = 0x00,
        FAIL       = 0x01,
        CANCEL     = 0x02
    }

    public enum STARTUP_LEVELS
    {
        STARTUP_DISABLED = 0x00,
        STARTUP_COMPLETE = 0x01,
        STARTUP_TESTING  = 0x02
    }

    public enum STARTUP_TEST_RESULT
    {
        STARTUP_RESULT_NO = 0x00,
        STARTUP_RESULT_YES = 0x01
    }

    /// <summary>
    /// Wire booleans: 1 is TRUE and 0 is FALSE. Any other byte matches neither member.
    /// </summary>
    public enum BOOLEAN
    {
        TRUE  = 0x01,
        FALSE = 0x00
    }

    public enum UNIT_TYPE
    {
        CELSIUS = 0x00,
        FTD     = 0x01,
        PPMV    = 0x02,
        PPMW    = 0x03,
        GM3     = 0x04,
        LBMMSCF = 0x05
    }

    public enum PRESSURE_UNITS
    {
        BARG  = 0x00,
        PSIG  = 0x01,
        KPA   = 0x02,
        KGCM2 = 0x03
    }

    public enum GAS_TYPE
    {
        NATURAL_GAS   = 0x00,
        DRY_AIR       = 0x01,
        BUTANE        = 0x02,
        CO2           = 0x03,
        CO            = 0x04,
        ETHANE        = 0x05,
        ETHYLENE      = 0x06,
        HELIUM        = 0x07,
        HYDROGEN      = 0x08,
        METHANE       = 0x09,
        NITROGEN      = 0x0A,
        MSG69         = 0x0B,
        OXYGEN        = 0x0C,
        PROPANE       = 0x0D,
        TETRAFLUORO   = 0x0E
    }

    public enum GAS_MOL_WEIGHT_TYPE
    {
        USER_SET    = 0x00,
        NPL_TABLE_1 = 0x01
    }

    public enum LANGUAGE
    {
        ENGLISH    = 0x00,
        SPANISH    = 0x01,
        GERMAN     = 0x02,
        FRENCH     = 0x03,
        FARSI      = 0x04,
        PORTUGESE  = 0x05,
        ARABIC     = 0x06,
        CHINESE    = 0x07,
    }

    public enum DATE_FORMAT
    {
        MMDDYY = 0x00,
        DDMMYY = 0x01
    }

    /// <summary>
    /// Negative members are error states and never appear in a single unsigned sensor byte.
    /// </summary>
    public enum SENSOR
    {
        NO_SENSOR                  = -5,

        CSS1_ERR_ACTION_REQUIRED   = -4,
        CSS1_ERR_DEWPOINT0_TOOHIGH = -3,
        CSS1_ERR_DEWPOINT0_TOOLOW  = -2,
        CSS1_ERR_SETTINGS          = -1,
        CSS1                       = 0x00,
        CSS2                       = 0x01,
        COOLED                     = 0x02,
        D31                        = 0x03,
        ALUMINA                    = 0x04,
        ALUMINUM_OXIDE             = 0x05,
        MOO3                       = 0x06,
        CUSTOM                     = 0x07,
        CSS_OLD                    = 0xFF
    }

    /// <summary>
    /// Starts at 0x100 so it does not overlap SENSOR values. Members without a value count up from
    /// 0x103.
    /// </summary>
    public enum REL_UNIT_GAS
    {
        N_A                        = 0x100,
        UNKNOWN                    = 0x101,
        RELATIVE_HUMIDITY          = 0x102,
        LOW_LEVEL_OXYGEN           = 0x103,
        SULFURHEXAFLUORIDE         ,
        SULFURHEXAFLUORIDE_PPB     ,
        SULFURDIOXIDE              ,
        NITROUSOXIDE               ,
        NITROGENTRIFLUORIDE        ,
        ACETYLENE                  ,
        ARGON                      ,
        BORONTRIFLUORIDE           ,
        BORONTRIFLUORIDE_PPB       ,
        NITRIC_OXIDE               ,
        NITROGENDIOXIDE            ,
        DIMETHYLSULFIDE            ,
        HYDROGENCHLORIDE           ,
        HYDROGENBROMIDE            ,
        CARBONYLSULFIDE            ,
        HYDROGENSULFIDE            ,
        PROCESS_40                 ,
        PROCESS_60                 ,
        PROCESS_100                ,
        PROCESS_150                ,
        PROCESS_300                ,
        PROCESS_400                ,
        PROCESS_450                ,
        PROCESS_900                ,
        PROCESS_1000               ,
        PROCESS_1250               ,
        PROCESS_2050               ,
        PROCESS_4650               ,
        PROCESS_4750               ,
        PROCESS_CUSTOM             ,
    }

    public enum BTH_ERRORS
    {
        AGENT_FULL     = 0x0001,
        AGENT_EXIST    = 0x0002,
        AGENT_PURGE    = 0x0004,
        AGENT_INDEX    = 0x0008
    }

    /// <summary>
    /// DEVICE_STATUS_1 uses the low bits and DEVICE_STATUS_2 the high bits, so the two can be
    /// combined into one word.
    /// </summary>
    public enum DEVICE_STATUS_1
    {
        STATUS_SWITCHED   = 0x0001,
        STATUS_BATTERY    = 0x0002,
        STATUS_RECHARGE   = 0x0004,
        STATUS_LOWBATTERY = 0x0008,

        STATUS_CAL_PHASE0 = 0x0010,
        STATUS_CAL_PHASE1 = 0x0020,
        STATUS_CAL_PHASE2 = 0x0040,
        STATUS_CAL_PHASE3 = 0x0080,

        STATUS_ENABLED    = 0x0100,
        STATUS_RETRY      = 0x0200,

        STATUS_SPC_ACTIVE = 0x0400
    }

    public enum DEVICE_STATUS_2
    {
        STATUS_SUB_SWITCH  = 0x0800,

        STATUS_SD_CARD     = 0x1000,
        STATUS_HIDDEN      = 0x2000,

        STATUS_LEGACY_MODE = 0x4000,

        STATUS_SPC_REF     = 0x8000
    }

    /// <summary>
    /// Each value is a bit flag and the members are not in numeric order. A new member needs a free
    /// bit.
    /// </summary>
    public enum DEVICE_ERRORS
    {
        ERROR_FLASH_WRITE  = 0x0001,
        ERROR_FLASH_ERASE  = 0x0002,
        ERROR_CLOCK        = 0x0004,
        ERROR_SD_CARD      = 0x0008,
        ERROR_CRC          = 0x0010,
        ERROR_CUSSED       = 0x0100,
        ERROR_COLD         = 0x0080,

        ERROR_CALISSUES    = 0x0020,
        ERROR_CAL_MAIN     = 0x0200,
        ERROR_CAL_SUB      = 0x0400,

        ERROR_SENSOR_LEVEL = 0x0040,
        ERROR_SENSOR_TESTS = 0x0800,
        
        ERROR_CUST_CAL     = 0x1000,
    }

    public enum SENSOR_STATUS
    {
        SENSOR_POWER = 0x01,
        SENSOR_CAL   = 0x02,
        SENSOR_USER  = 0x04,
        SENSOR_ENV   = 0x08,
    }

    #endregion [Reduced API Protocol]
}
