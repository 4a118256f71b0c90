/*
 * Keeps the latest battery report as static state: a flags byte that sets Accurate and ExtPower, a
 * charge percentage that sets Low, and two voltages. Flags must be written before Percent, because
 * the Percent setter reads ExtPower to decide Low.
 */
using System;
namespace RalraTor
{
    public static class Battery
    {
        public static bool Accurate = false;
        public static bool ExtPower = true;
        public static bool Low = false;
        private static byte flags = 0;
        private static UInt16 LowCount = 0;
        private static UInt16 percent = 0;
        private static UInt16 battery_voltage;
        private static UInt16 supply_voltage;
        /// <summary>
        /// Writing stores the byte and decodes two bits: bit 0x02 set clears Accurate, and bit 0x04
        /// set sets ExtPower. For example, 0x06 gives Accurate false and ExtPower true, while 0x00
        /// gives Accurate true and ExtPower false.
        /// </summary>
        public static byte Flags
        {
            get
            {
                return flags;
            }

            set
            {
                flags = value;
                if ((flags & 0x02) > 0)
                {
                    Accurate = false;
                }
                else
                {
                    Accurate = true;
                }

                if ((flags & 0x04) > 0)
                {
                    ExtPower = true;
                }
                else
                {
                    ExtPower = false;
                }
            }
        }
        /// <summary>
        /// Low becomes true only at 0 percent while ExtPower is false; any other percentage, or
        /// external power, clears it.
        /// </summary>
        public static UInt16 Percent
        {
            get
            {
                return percent;
            }

            set
            {
                // Never report more than 100%.
                percent = Math.Min(value, (UInt16)100);
                
                // Set the battery low flag.
                if (percent < 1 && !ExtPower)
                {
                    Low = true;
                }
                else
                {
                    Low = false;
                }
            }
        }
        public static UInt16 BatteryVoltage
        {
            get
            {
                return battery_voltage;
            }

            set
            {
                battery_voltage = value;
            }
        }
        public static UInt16 SupplyVoltage
        {
            get
            {
                return supply_voltage;
            }

            set
            {
                supply_voltage = value;
            }
        }
        /// <summary>
        /// Integer arithmetic truncates the result: raw 512 gives 7750, and raw 100 gives 1513.
        /// </summary>
        public static void LoadSupplyVoltage(UInt16 raw)
        {
            // Convert to millivolts.
            SupplyVoltage = (UInt16)(raw * 15500 / 1024);
        }
        /// <summary>
        /// Each hit while LowCount is below 5 increments it and keeps Low false, so Low first turns
        /// true on the sixth hit in a row; a single miss clears Low and restarts the count.
        /// </summary>
        private static void LowHit(bool hit)
        {
            if (hit == true)
            {
                // Wait several readings before declaring empty.
                if (LowCount < 5)
                {
                    LowCount++;
                    Low = false;
                }
                else
                {
                    // Set the battery low flag.
                    Low = true;
                }
            }
            else
            {
                // Clear the flag, and reset the counter.
                Low = false;
                LowCount = 0;
            }
        }
    }
}
