/*
 * Looks up settings in Provisioning.conf in the application base directory, reading and parsing
 * the whole file again on every lookup, so a file rewritten at run time is seen by the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Provisioning_Utils
{
    public class ProvisioningConf
    {
        static String CONF_FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Provisioning.conf");

        public static string getStringValue(string key)
        {
            Dictionary<string, string> props = getPropertiesFromString(File.ReadAllText(CONF_FILE));
            if (props.ContainsKey(key))
            {
                return props[key];
            }
            return null;
        }

        public static int getIntValue(string key)
        {
            string value = getStringValue(key);
            // Missing and empty values both give -1; any other text goes to int.Parse, which
            // throws on text that is not a number.
            if (value == null || value.Equals(""))
            {
                return -1;
            }
            return int.Parse(value);
        }

        public static bool getBoolValue(string key)
        {
            // Only "true" in any letter case is true; a missing key compares null and gives false.
            return "true".Equals(getStringValue(key), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads key=value lines, e.g. "AUTHTOKEN=ab12" and "RESULT=TRUE"; blank lines, lines
        /// starting with # and lines without = are skipped.
        /// </summary>
        public static Dictionary<string, string> getPropertiesFromString(string str)
        {
            Dictionary<string, string> props = new Dictionary<string, string>();
            foreach (string rawLine in str.Split('\n'))
            {
                // Trim also removes the '\r' that splitting "\r\n" text on '\n' leaves behind.
                string line = rawLine.Trim();
                int eq = line.IndexOf('=');
                if (line.Equals("") || line.StartsWith("#") || eq == -1)
                {
                    continue;
                }
                // Only the first '=' splits, so "AUTHTOKEN=ab=12==" keeps "ab=12=="; a repeated
                // key keeps its last value.
                props[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return props;
        }
    }
}
