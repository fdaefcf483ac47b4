/*
 * Lists the device's 16-bit register addresses as constants and keeps a local array of register
 * values indexed by address. The addresses fall into groups. Channel values and states sit low in
 * the space, device configuration starts at 0xFE00, and status, clock and test registers start at
 * 0xFF00. Version and build registers start at 0xFFF0. The constructor zeroes the array, and
 * GetRegisterData reads one entry straight from it by address.
 */
using System;

namespace Dalmemex.Configurator.Devices.CellularDevice
{
    internal class RegisterMap
    {
        /// <summary>
        /// The four channel blocks start 0x40 apart, which leaves 64 addresses per block; for
        /// example, input values run from 0x0001 to 0x0040, and output values begin at 0x0041.
        /// </summary>
        public const UInt16 REG_INPUT_CHANNELS_VALUES = 0x0001;
        public const UInt16 REG_OUTPUT_CHANNELS_VALUES = 0x0041;
        public const UInt16 REG_INPUT_CHANNELS_STATES = 0x0081;
        public const UInt16 REG_OUTPUT_CHANNELS_STATES = 0x00C1;
        /// <summary>
        /// The configuration base and REG_IDENT share 0xFE00, so REG_IDENT is the first register of
        /// the configuration block.
        /// </summary>
        public const UInt16 REG_DEVICE_CFGBASE = 0xFE00;
        public const UInt16 REG_IDENT = 0xFE00;
        public const UInt16 REG_NETADDR = 0xFE01;
        public const UInt16 REG_TIMEOUT = 0xFE02;
        public const UInt16 REG_INPUT_CHANNELS_COUNT = 0xFE03;
        public const UInt16 REG_OUTPUT_CHANNELS_COUNT = 0xFE04;
        public const UInt16 REG_REINIT_IO_PERIOD = 0xFE05;
        public const UInt16 REG_UARTIFACE0_BAUD = 0xFE06;
        public const UInt16 REG_UARTIFACE0_PROPS = 0xFE07;
        public const UInt16 REG_UARTIFACE1_BAUD = 0xFE08;
        public const UInt16 REG_UARTIFACE1_PROPS = 0xFE09;
        public const UInt16 REG_TPWDG_TIMEOUT = 0xFE0A;
        public const UInt16 REG_CONSOLE_LANGUAGE = 0xFE0B;
        /// <summary>
        /// From 0xFE0B the ARM_ constants reuse addresses of the REG_ set. ARM_UARTIFACE2_BAUD has
        /// the same value as REG_CONSOLE_LANGUAGE, and ARM_CONSOLE_LANGUAGE sits further along at
        /// 0xFE10.
        /// </summary>
        public const UInt16 ARM_UARTIFACE2_BAUD = 0xFE0B;
        public const UInt16 ARM_UARTIFACE2_PROPS = 0xFE0C;
        public const UInt16 ARM_UARTIFACE0_TASK = 0xFE0D;
        public const UInt16 ARM_UARTIFACE1_TASK = 0xFE0E;
        public const UInt16 ARM_UARTIFACE2_TASK = 0xFE0F;
        public const UInt16 ARM_CONSOLE_LANGUAGE = 0xFE10;

        public const UInt16 REG_IDENT_EXT = 0xFEFE;
   
        public const UInt16 REG_DEV_STATUS  = 0xFF00;
        public const UInt16 REG_DEV_WORK_MODE = 0xFF01;
        public const UInt16 REG_DEV_SERVICE_CMDS = 0xFF02;
        /// <summary>
        /// Clock values take four registers, 0xFF03 to 0xFF06, and the RSTCLK set repeats that
        /// layout four addresses later, at 0xFF07 to 0xFF0A.
        /// </summary>
        public const UInt16 REG_DEV_CLK_SECMIN = 0xFF03;
        public const UInt16 REG_DEV_CLK_HRSDAY = 0xFF04;
        public const UInt16 REG_DEV_CLK_MTHYRS = 0xFF05;
        public const UInt16 REG_DEV_CLK_WEEKDAY = 0xFF06;
        public const UInt16 REG_DEV_RSTCLK_SECMIN = 0xFF07;
        public const UInt16 REG_DEV_RSTCLK_HRSDAY = 0xFF08;
        public const UInt16 REG_DEV_RSTCLK_MTHYRS = 0xFF09;
        public const UInt16 REG_DEV_RSTCLK_WEEKDAY = 0xFF0A;
        public const UInt16 REG_TEST_STATUS = 0xFF0B;
        public const UInt16 REG_TP_SIZE_LOW = 0xFF0C;
        public const UInt16 REG_TP_SIZE_HI = 0xFF0D;
        public const UInt16 REG_TP_ANA_VAR = 0xFF0E;
        public const UInt16 REG_TP_BOO_VAR = 0xFF0F;
        public const UInt16 REG_TP_DB_SIZE = 0xFF10;
         
        /// <summary>
        /// Fourteen consecutive ADI registers occupy 0xFF11 to 0xFF1E.
        /// </summary>
        public const UInt16 REG_ADI1 = 0xFF11;  
        public const UInt16 REG_ADI2 = 0xFF12;  
        public const UInt16 REG_ADI3 = 0xFF13;  
        public const UInt16 REG_ADI4 = 0xFF14;  
        public const UInt16 REG_ADI5 = 0xFF15;  
        public const UInt16 REG_ADI6 = 0xFF16;  
        public const UInt16 REG_ADI7 = 0xFF17;  
        public const UInt16 REG_ADI8 = 0xFF18;  
        public const UInt16 REG_ADI9 = 0xFF19;  
        public const UInt16 REG_ADI10 = 0xFF1A; 
        public const UInt16 REG_ADI11 = 0xFF1B; 
        public const UInt16 REG_ADI12 = 0xFF1C; 
        public const UInt16 REG_ADI13 = 0xFF1D; 
        public const UInt16 REG_ADI14 = 0xFF1E; 

        public const UInt16 REG_VERSION_NUMBER = 0xFFF0;
        public const UInt16 REG_SUBVERSION_NUMBER = 0xFFF1;
        public const UInt16 REG_BUILD_NUMBER = 0xFFF2;
        public const UInt16 REG_BUILD_DAY = 0xFFF3;
        public const UInt16 REG_BUILD_MONTH = 0xFFF4;
        public const UInt16 REG_BUILD_YEAR = 0xFFF5;

        /// <summary>
        /// Holds 0xFFFF (65535) values, indexed directly by register address.
        /// </summary>
        UInt16[] registerMap = new UInt16[0xFFFF];


        public RegisterMap()
        {
            ClearRegisterMap();
        }

        /// <summary>
        /// Array.Clear sets every element to zero, so every register reads as 0 right after
        /// construction.
        /// </summary>
        void ClearRegisterMap()
        {
            Array.Clear(registerMap, 0, registerMap.Length);
        }

        public UInt16 GetRegisterData(UInt16 registerAddress)
        {
            // The address is used as the array index directly, with no translation or offset from
            // a block base.
            return registerMap[registerAddress];
        }

    }
}
