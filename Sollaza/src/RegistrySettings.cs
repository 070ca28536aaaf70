using System;
using System.Globalization;
using Microsoft.Win32;

namespace Sollaza
{
    /// <summary>
    /// Loads/Stores settings to the registry.
    /// </summary>
    internal static class RegistrySettings
    {
        /// <summary>
        /// The registry key to base the names off of...
        /// </summary>
        public static RegistryKey BaseKey;

        /// <summary>
        /// Loads the registry value, using the default value if it does not exist...
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="valueName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetValue<T>(string valueName, T defaultValue)
        {
            return GetValue<T>(null, valueName, defaultValue);
        }

        /// <summary>
        /// Loads the registry value, using the default value if it does not exist
        /// The qualifier is relative from BaseKey.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="qualifier"></param>
        /// <param name="valueName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetValue<T>(string qualifier, string valueName, T defaultValue)
        {
            // we don't handle dates natively, so we cheat and format them as strings.
            // that should allow you to directly change them in the registry editor..
            if (typeof(T) == typeof(DateTime))
            {
                string defaultKeyString = ((DateTime)(object)defaultValue).ToString("O");
                string result = GetValue<string>(qualifier, valueName, defaultKeyString);
                return (T)(object)DateTime.Parse(result, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            RegistryKey subKey = null;
            if (!string.IsNullOrEmpty(qualifier))
            {
                subKey = BaseKey.OpenSubKey(qualifier);
                if (subKey == null)
                    return defaultValue;
            }
            try
            {
                // SetValue stores types the registry has no kind for, such as bool and long, as text.
                return (T)Convert.ChangeType((subKey ?? BaseKey).GetValue(valueName, defaultValue), typeof(T), CultureInfo.InvariantCulture);
            }
            finally
            {
                if (subKey != null)
                    subKey.Close();
            }
        }

        /// <summary>
        /// Sets the registry value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        public static void SetValue<T>(string valueName, T value)
        {
            SetValue<T>(null, valueName, value);
        }

        /// <summary>
        /// Sets the registry value; the qualifier is relative from BaseKey.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="qualifier"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        public static void SetValue<T>(string qualifier, string valueName, T value)
        {
            if (typeof(T) == typeof(DateTime))
            {
                SetValue<string>(qualifier, valueName, ((DateTime)(object)value).ToString("O"));
                return;
            }

            RegistryKey subKey = null;

            if (!string.IsNullOrEmpty(qualifier))
                subKey = BaseKey.CreateSubKey(qualifier, RegistryKeyPermissionCheck.ReadWriteSubTree);

            try
            {
                (subKey ?? BaseKey).SetValue(valueName, value);
            }
            finally
            {
                if (subKey != null)
                    subKey.Close();
            }
        }
    }
}
