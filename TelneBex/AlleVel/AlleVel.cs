/*
 * Merges a theme's XAML resource dictionary, packaged inside this assembly, into a caller's
 * ResourceDictionary. Any load failure becomes a ThemeNotFoundException that carries the theme
 * name.
 */
using System;
using System.Windows;

namespace AlleVel
{
    /// <summary>
    /// LoadTheme throws this in place of whatever exception the XAML load raised, and the original
    /// is not passed on as the inner exception.
    /// </summary>
    public class ThemeNotFoundException : Exception
    {
        public ThemeNotFoundException() { }

        public ThemeNotFoundException(string message) : base(message) { }

        public ThemeNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
    internal static class AlleVel
    {
        /// <summary>
        /// Loads "AlleVel/&lt;themeName&gt;/Theme.xaml" from this assembly into resources. Success
        /// returns true; any failure while loading is rethrown as ThemeNotFoundException, never
        /// returned as false.
        /// </summary>
        public static bool LoadTheme(ResourceDictionary resources, string themeName)
        {
            try
            {
                LoadResources(resources, "AlleVel/" + themeName + "/Theme.xaml");
                return true;
            }
            catch
            {
                throw new ThemeNotFoundException("Theme " + themeName + " not found");
            }
        }
        private static void LoadResources(ResourceDictionary resources, string xamlResourceFile)
        {
            var resourceDictionary = new ResourceDictionary();
            var assemblyName = typeof(AlleVel).Assembly.GetName().Name;
            var uri = String.Format("pack://application:,,,/{0};component/{1}", assemblyName, xamlResourceFile);
            resourceDictionary.Source = new Uri(uri);

            resources.MergedDictionaries.Add(resourceDictionary);
        }
    }
}
