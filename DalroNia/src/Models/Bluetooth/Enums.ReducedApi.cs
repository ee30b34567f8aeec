/*
 * Declares the codes of a reduced device protocol as enums nested in the partial Enums class. They
 * cover device modes, swap types, command phases, recovery results, calibration-table indices,
 * button masks, calibration and startup results, sensor types and gas or unit selections. Every
 * member has an explicit value except the tail of REL_UNIT_GAS, whose values follow from
 * declaration order.
 */
using System;

namespace DalroNia.Models.Bluetooth
{
    public partial class Enums
    {
        #region [DEVICE MODE]

        /// <summary>
        /// Byte-backed, so each value fits one byte. POLLING is zero and every other member is a
        /// different single bit: three in the low nibble and four in the high nibble.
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

        public enum IGNORE
        {
            ALWAYS   = 0xFF
        }

        /// <summary>
        /// Every value uses only the top two bits of a byte (0x00, 0x40, 0x80, 0xC0), which leaves
        /// the low six bits clear.
        /// </summary>
        public enum PHASE
        {
            ON_AND   = 0x00,
            ON_OR    = 0x40,
            CONFIRM  = 0x80,
            OFF      = 0xC0,
        }

        /// <summary>
        /// Int-backed because most codes exceed 0xFF; only RECOVERY_SUCCESS is zero.
        /// </summary>
        public enum RECOVERY_STATUS
        {
            RECOVERY_SUCCESS   = 0x00,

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
            /// <summary>
            /// These indices reach positions 0 to 9 of the 15-element CalValues array in
            /// Structs.stCalTable.
            /// </summary>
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

        /// <summary>
        /// Each button is a distinct bit from 0x01 to 0x40, so all seven fit in one byte.
        /// </summary>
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
            /// <summary>
            /// Declaration order does not set the values here: STATUS_ERR is listed first yet holds
            /// 0x99, while PASS is 0.
            /// </summary>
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

        public enum SENSOR
        {
            /// <summary>
            /// Negative members stand for no sensor and for CSS1 error conditions. The sensor types
            /// run from 0 to 7, and CSS_OLD sits apart at 0xFF (255).
            /// </summary>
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

        public enum REL_UNIT_GAS
        {
            /// <summary>
            /// Values start at 0x100. Members after LOW_LEVEL_OXYGEN (0x103) have no explicit value
            /// and count up by one, so SULFURHEXAFLUORIDE is 0x104 and PROCESS_CUSTOM, the
            /// thirtieth implicit member, is 0x121. Inserting or moving a member renumbers every
            /// member that follows it.
            /// </summary>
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

        #endregion [Reduced API Protocol]
    }
}
