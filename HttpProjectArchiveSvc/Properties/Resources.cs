using System;
using System.IO;
using System.Reflection;

namespace HttpProjectArchiveSvc.Properties
{
    /// <summary>
    /// The files shipped inside this assembly as embedded resources (see the project file).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The special scope variables file (Properties\SpecialScopeVariables.xml) as text.
        /// </summary>
        internal static string SpecialScopeVariables_xml
        {
            get { return ReadText("HttpProjectArchiveSvc.Properties.SpecialScopeVariables.xml"); }
        }

        private static string ReadText(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
