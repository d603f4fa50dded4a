using System;
using System.Collections;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace pxHelper
{
    /// <summary>
    /// Hilfsfunktionen: installierte Version, AutoCAD-Version, Farben und Lisp-Listen.
    /// </summary>
    public class PipeHelperClass : pxCommands.acMain.acMain
    {
        /// <summary>
        /// Schlüssel der Einstellungen unter HKEY_LOCAL_MACHINE; darunter je Version ein Unterschlüssel.
        /// </summary>
        public static string SettingsKey
        {
            get { return @"Software\" + _Company + @"\" + _ApplicationNameDisplayed; }
        }

        /// <summary>
        /// Liest die installierte Version (Wert "Version" des Einstellungsschlüssels). Ohne Installation
        /// bleibt _version unverändert und das Ergebnis ist false.
        /// </summary>
        public static bool GetPipeVersion(ref string _version)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SettingsKey))
            {
                object value = key == null ? null : key.GetValue("Version");
                if (value == null || value.ToString() == "")
                {
                    return false;
                }
                _version = value.ToString();
                return true;
            }
        }

        /// <summary>
        /// Version der laufenden AutoCAD-Anwendung, z. B. "19.1".
        /// </summary>
        public static bool GetAcadVersion(out string _version)
        {
            _version = Autodesk.AutoCAD.ApplicationServices.Application.Version.ToString();
            return _version != "";
        }

        /// <summary>
        /// Nächstliegender AutoCAD-Farbindex zu einer ARGB-Farbe (der Alpha-Anteil zählt nicht).
        /// </summary>
        public static int GetColorIndexByARGB(int _argb)
        {
            return EntityColor.LookUpAci((byte)(_argb >> 16), (byte)(_argb >> 8), (byte)_argb);
        }

        /// <summary>
        /// Hashtable als Lisp-Liste von Paaren ((Schlüssel . Wert) ...), beides als Text.
        /// </summary>
        public static ResultBuffer _DatenToResultBuffer(Hashtable _daten)
        {
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.ListBegin));
            foreach (DictionaryEntry entry in _daten)
            {
                rb.Add(new TypedValue((int)LispDataType.ListBegin));
                rb.Add(new TypedValue((int)LispDataType.Text, Convert.ToString(entry.Key)));
                rb.Add(new TypedValue((int)LispDataType.DottedPair));
                rb.Add(new TypedValue((int)LispDataType.Text, Convert.ToString(entry.Value)));
                rb.Add(new TypedValue((int)LispDataType.ListEnd));
            }
            rb.Add(new TypedValue((int)LispDataType.ListEnd));
            return rb;
        }
    }
}
