using System;
using System.Configuration;
using System.Linq;

namespace Welnemex.K3000UninstallCleanUpUtility
{
    /// <summary>
    /// Used to inquire about application specific settings, queried from the application manifest file 'App.config'.
    /// </summary>
    public static class ApplicationSettingsHelper
    {
    /// <summary>
    /// Retrieves a setting out of the application manifest file and converts it to the correct type.
    /// </summary>
    /// <typeparam name="TReturnType">File type of the returning setting</typeparam>
    /// <param name="name">Name of the setting</param>
    /// <param name="required">True, if the setting is required; Otherwise, false.</param>
    /// <param name="defaultValue">Default value in case the setting isn't required.</param>
    /// <exception cref="ConfigurationErrorsException">If a required setting is not defined, a ConfigurationErrorsException is thrown.</exception>
    /// <returns>Typesafe setting from the application manifest.</returns>
        private static TReturnType LoadAppSetting<TReturnType>(string name, bool required, TReturnType defaultValue)
        {
            // The key is checked first so an absent optional setting returns the default;
            // AppSettingsReader.GetValue would throw for a missing key. A required one fails with
            // a message that names the key.
            if (!ConfigurationManager.AppSettings.AllKeys.Contains(name))
            {
                if (required)
                {
                    throw new ConfigurationErrorsException(String.Format("Required setting missing: {0}", name));
                }

                return defaultValue;
            }

            AppSettingsReader reader = new AppSettingsReader();
            // The stored text is converted to TReturnType, e.g. "true" becomes the bool true. Text
            // that cannot be converted throws rather than falling back to the default. Every
            // property read loads the setting again.
            return (TReturnType)reader.GetValue(name, typeof(TReturnType));
        }

        /// <summary>
        /// True, if the log should be generated without performing the actual dellete operations; Otherwise, false.
        /// </summary>
        public static bool UseDryRunMode { get { return LoadAppSetting<bool>("UseDryRunMode", false, false); } }

        /// <summary>
        /// True, if the log file should provide more technical details about errors; Otherwise, false.
        /// </summary>
        public static bool ShowExceptionInformation { get { return LoadAppSetting<bool>("ShowExceptionInformation", false, false); } }

        /// <summary>
        /// The full qualified name of the directory in which to place the log file.
        /// </summary>
        public static string LogFileDirectory { get { return LoadAppSetting<string>("LogFileDirectory", false, @"C:\ProgramData\"); } }
       
    }
}
