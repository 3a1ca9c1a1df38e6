/*
 * Persists two first-run flags in a small XML preference file in the per-version folder, one
 * element per setting with its text in a Value attribute. Reads scan the file and fall back to a
 * default on any error. Writes load or recreate the document, update or append the element, and
 * save. One lock serializes reads and writes within the process.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace TelneBex
{
    internal class AppSettings
    {
        // Don't apply Capture FX default values, if the plugin is updated.
        public static bool NeedToApplyCaptureDefaultValues { get { return readXmlData<bool>("NeedToApplyCaptureDefaultValues", true); } set { writeXmlData<bool>("NeedToApplyCaptureDefaultValues", value); } }
        // Don't apply custom render default profile, if the plugin is updated.
        public static bool NeedToApplyRenderDefaultProfile { get { return readXmlData<bool>("NeedToApplyRenderDefaultProfile", true); } set { writeXmlData<bool>("NeedToApplyRenderDefaultProfile", value); } }

        private static readonly string settingsFileName = @"SonicStudioApp.pref";
        private static readonly string settingsFilePath = Common.tempFolderPath + @"\" + settingsFileName;

        private static readonly object mutex = new object();

        // Read XML Data file.
        private static T readXmlData<T>(string name, T defaultValue)
        {
            T toReturn = defaultValue;
            lock (mutex)
            {
                try
                {
                    // Disposed when the try block is left, also when Read throws on a malformed file.
                    using XmlTextReader reader = new XmlTextReader(settingsFilePath);
                    // With the resolver cleared, no external entities or DTDs are fetched while
                    // reading.
                    reader.XmlResolver = null;

                    // Parse the file and read the name.
                    while (reader.Read())
                    {
                        reader.MoveToElement();
                        // This matches the first node of any kind, at any depth, whose name equals
                        // the setting name. A missing file, a missing element or a failed read
                        // leaves the default.
                        if (reader.Name.Equals(name))
                        {
                            toReturn = Parse<T>(reader.GetAttribute("Value"));
                            break;
                        }
                    }
                    // Close the XmlTextReader.
                    reader.Close();
                }
                catch (Exception)
                { }
                return toReturn;
            }
        }

        // Write XML Data file.
        private static void writeXmlData<T>(string name, T value)
        {
            lock (mutex)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;

                try
                {
                    xmlDocument.Load(settingsFilePath);
                }
                catch
                {
                    // A missing or unparsable file is replaced by an empty Settings root, so the
                    // saved file then holds only this setting.
                    var xmlElement = xmlDocument.CreateElement("Settings");
                    xmlDocument.AppendChild(xmlElement);
                }

                XmlNode settingsNode = xmlDocument.DocumentElement;
                // The name is evaluated as an XPath relative to the root, so only direct children
                // of Settings match.
                XmlNode propertyNode = settingsNode.SelectSingleNode(name);

                if (propertyNode != null)
                {
                    propertyNode.Attributes["Value"].Value = value.ToString();
                }
                else
                {
                    XmlElement property = xmlDocument.CreateElement(name);
                    property.SetAttribute("Value", value.ToString());
                    settingsNode.AppendChild(property);
                }

                try
                {
                    xmlDocument.Save(settingsFilePath);
                }
                catch (Exception)
                { }
            }
        }

        // Get the value as a T type.
        public static T Parse<T>(string value)
        {
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                // Invariant culture keeps values round-tripping across locales. A null or
                // unconvertible value makes the converter throw, and default(T) is returned. For
                // example, an element without a Value attribute reads as false for bool, not as
                // the caller's default.
                object result = converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
                return (T)result;
            }
            catch (Exception)
            { }
            return default(T);
        }
    }
}
