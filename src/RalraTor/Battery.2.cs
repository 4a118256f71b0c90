/*
 * Holds the battery state as static values shared across the program, decoding a status flag byte
 * and a charge percentage into the Accurate, ExtPower and Low booleans. WiMax.StoreBatteryLevel
 * sets Flags before Percent, so the Low test in Percent sees the ExtPower decoded from the same
 * record. Voltages are stored as given, except the supply reading, which is scaled from a raw
 * count.
 */
using System;

namespace RalraTor
{
    public static class Battery
    {
        public static bool Accurate = false;
        public static bool ExtPower = true;
        public static bool Low = false;
        private static ushort battery_voltage;
        private static ushort supply_voltage;
        private static byte flags;
        private static ushort LowCount = 0;
		private static ushort percent = 0;

        public static byte Flags
        {
            get
            {
                return(flags);
            }
            set
            {
                flags = value;

                // Bit 0x02 clears Accurate and bit 0x04 sets ExtPower, while other bits are only
                // kept in flags. For example, 0x06 gives Accurate false and ExtPower true.
                if ((flags & 0x02) > 0)
                    Accurate = false;
                else
                    Accurate = true;

                if ((flags & 0x04) > 0)
                    ExtPower = true;
                else
                    ExtPower = false;
            }
        }

        public static ushort Percent
        {
            get
            {
                return (percent);
            }
            set
            {
                // Values above 100 are clamped, so 150 is stored as 100. Low is set only at 0
                // percent while ExtPower is false.
                percent = Math.Min(value, (ushort)100);

                if ((percent < 1) && (!ExtPower))
                    Low = true;
                else
                    Low = false;
            }
        }

        public static ushort BatteryVoltage
        {
            get
            {
                return (battery_voltage);
            }
            set
            {
                battery_voltage = value;
            }
        }

        public static ushort SupplyVoltage
        {
            get
            {
                return (supply_voltage);
            }

            set
            {
                supply_voltage = value;
            }
        }

        public static void LoadSupplyVoltage(ushort raw)
        {
            // The product is computed in int, so it cannot overflow before the ushort cast. For
            // example, raw 512 gives 512 * 15500 / 1024 = 7750.
            SupplyVoltage = (ushort)(raw * 15500 / 1024);
        }

        private static void LowHit(bool hit)
            {
            // Each hit while LowCount is below 5 only adds to the count, so Low turns true on the
            // sixth hit in a row. Any miss clears Low and restarts the count.
            if (hit)
                {
                if (LowCount < 5)
                    {
                    LowCount++;
                    Low = false;
                    }
                else
                    Low = true;
                }
            else
                {
                Low = false;
                LowCount = 0;
                }
            }
    } //end Battery
} //end namespace
