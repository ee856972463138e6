using System;
using System.Text;
using System.Resources;
using System.Threading;
using System.Globalization;

namespace App.Localization
{
    // Provides functionality to read a string from a ressource file
    // depending on the current language.
    //
    // String gets the string, current language is issued by Thread.CurrentThread.CurrentUICulture
    //
    internal class Localizer
    {
        public Localizer()
        {
        }

        /// <summary>
        /// Unterstützung für Mehrsprachigkeit: static object holds current ressources of .resx file
        /// </summary>
        private static System.Resources.ResourceManager rm = null;

        /// <summary>
        /// Get string item from ressource file, note: ResourceName is a name of a string table,
        /// not a context of item
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public static string Translate(string resourceName)
        {
            // This lazy creation is unlocked. The manager is separate from
            // UiStrings.ResourceManager but is built with the same StringTable index.
            if (rm == null)
            {
                rm = new System.Resources.ResourceManager(StringTable.cc0a6723eeb301596d90563a72b47e2f8(17151), typeof(Localizer).Assembly);
            }

            // Wird keine Zeichenkette gefunden, so wird der Schlüssel einfach zurück gegeben
            try
            {
                string rs = "";
                // When the UI culture name equals this StringTable entry, only the invariant
                // resources are read.
                if (Thread.CurrentThread.CurrentUICulture.ToString() == StringTable.cc0a6723eeb301596d90563a72b47e2f8(8172))
                {
                    rs = rm.GetString(resourceName, CultureInfo.InvariantCulture); // gibt die Zeichenkette des Resource-Files in der hinterlegten Sprache zurück
                }
                else
                {
                    rs = rm.GetString(resourceName);
                }

                // An empty result counts as missing and is retried with the invariant culture. An
                // empty invariant result is returned as is, because only null falls back to the
                // key.
                if (rs == null || rs == "")
                {
                    rs = rm.GetString(resourceName, CultureInfo.InvariantCulture); 
                    
                    if (rs == null)
                    {
                        return resourceName;
                    }
                    else
                    {
                        return rs;
                    }
                }
                else 
                {
                    return rs;
                }
            }
            catch
            {
                // Any exception returns the key. A null resourceName makes GetString throw, so
                // null comes back.
                return resourceName;
            }
        }
    }
}
