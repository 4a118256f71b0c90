/*
 * Stores and reads settings under one subkey of the current user's registry hive. Save opens the
 * subkey with write access and creates it when absent, while Restore opens it read-only and never
 * creates it. Each class keeps the open key in a static field, so its Value overloads work only
 * between that class's Open and Close. The Write and Read overloads do the open, the single access
 * and the close in one call. Write returns 0 on success and -1 when the key cannot be opened, and
 * Read falls back to the caller's default when the key is missing.
 */
using System;
using Microsoft.Win32;

namespace RalraTor
{
    static class Save
    {
        /// <summary>
        /// Shared by every Save call, and still points at the closed key after Close.
        /// </summary>
        private static RegistryKey rk;

        public static short Open()
        {
            rk = Registry.CurrentUser.OpenSubKey("EVRAFENMidaVex", true); //this opens the key and gives us 
            // write access (because of the true). If you simple want read access, its better to just pass 
            // false (which gives you read access). Why don't we just always use write access then? Well its 
            // considered bad practice to access something with more rights then you need because it opens UP 
            // the possibility of changing that key when you really don't mean to - thus opening the door for 
            // your application to start causing some real damage.

            if (rk == null)
            {
                //this means that the key doesn't ACTUALLY exist - so we need to create it
                rk = Registry.CurrentUser.CreateSubKey("EVRAFENMidaVex");
                if (rk == null)
                {
                    // -1 only when both the open and the create return null.
                    return (-1);
                }
            }

            return (0);
        }

        public static void Close()
        {
            rk.Close();
        }

        /// <summary>
        /// Requires Open to have succeeded first; the 0 it returns does not report any outcome.
        /// </summary>
        public static short Value(String name, short value)
        {
            rk.SetValue(name, value);
            return (0);
        }

        public static short Value(String name, UInt16 value)
        {
            rk.SetValue(name, value);
            return (0);
        }

        public static short Value(String name, UInt32 value)
        {
            rk.SetValue(name, value);
            return (0);
        }

        public static short Value(String name, Int32 value)
        {
            // Only this overload names a kind, storing the Int32 as a 64-bit QWord value; the
            // others let SetValue pick the kind from the value's type.
            rk.SetValue(name, value, RegistryValueKind.QWord);
            return (0);
        }

        public static short Value(String name, String value)
        {
            rk.SetValue(name, value);
            return (0);
        }

        public static short Write(String name, short value)
        {
            if (Open() == 0)
            {
                // The result of Value is not checked, so once Open succeeds this returns 0.
                Value(name, value);
                Close();
                return (0);
            }

            return (-1);
        }

        public static short Write(String name, UInt16 value)
        {
            if (Open() == 0)
            {
                Value(name, value);
                Close();
                return (0);
            }

            return (-1);
        }

        public static short Write(String name, UInt32 value)
        {
            if (Open() == 0)
            {
                Value(name, value);
                Close();
                return (0);
            }

            return (-1);
        }

        public static short Write(String name, Int32 value)
        {
            if (Open() == 0)
            {
                Value(name, value);
                Close();
                return (0);
            }

            return (-1);
        }

        public static short Write(String name, String value)
        {
            if (Open() == 0)
            {
                Value(name, value);
                Close();
                return (0);
            }

            return (-1);
        }
    }

    static class Restore
    {
        private static RegistryKey rk;
        private static object s;

        public static short Open()
        {
            // Read-only, and unlike Save.Open a missing key is not created, so reading before any
            // save returns the defaults.
            rk = Registry.CurrentUser.OpenSubKey("EVRAFENMidaVex", false);

            if (rk == null)
            {
                return (-1);
            }

            return (0);
        }

        public static void Close()
        {
            rk.Close();
        }

        public static short Value(String name, short def)
        {
            // GetValue returns def when the name is absent. Convert then accepts whatever kind was
            // stored, and throws OverflowException if it does not fit, for example a stored 70000
            // read as Int16.
            s = rk.GetValue(name, def);
            return (Convert.ToInt16(s));
        }

        public static UInt16 Value(String name, UInt16 def)
        {
            s = rk.GetValue(name, def);
            return (Convert.ToUInt16(s));
        }

        public static UInt32 Value(String name, UInt32 def)
        {
            s = rk.GetValue(name, def);
            return (Convert.ToUInt32(s));
        }

        public static Int32 Value(String name, Int32 def)
        {
            s = rk.GetValue(name, def);
            return (Convert.ToInt32(s));
        }

        public static String Value(String name, String value)
        {
            // The cast throws InvalidCastException if the stored value is not a string, such as a
            // QWord written by the Int32 Save overload.
            return ((String)rk.GetValue(name, value));
        }

        public static short Read(String name, short value)
        {
            // v starts as the default, so a missing key returns it unchanged.
            short v = value;

            if (Open() == 0)
            {
                v = Value(name, value);
                Close();
            }

            return (v);
        }

        public static UInt16 Read(String name, UInt16 value)
        {
            UInt16 v = value;

            if (Open() == 0)
            {
                v = Value(name, value);
                Close();
            }

            return (v);
        }

        public static UInt32 Read(String name, UInt32 value)
        {
            UInt32 v = value;

            if (Open() == 0)
            {
                v = Value(name, value);
                Close();
            }

            return (v);
        }

        public static Int32 Read(String name, Int32 value)
        {
            Int32 v = value;

            if (Open() == 0)
            {
                v = Value(name, value);
                Close();
            }

            return (v);
        }

        public static String Read(String name, String value)
        {
            String v = value;

            if (Open() == 0)
            {
                v = Value(name, value);
                Close();
            }

            return (v);
        }
    }
}
