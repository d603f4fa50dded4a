using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace pxLic
{
    /// <summary>
    /// Lizenzprüfung einer Version: eine Lizenz (Schlüssel passend zu Rechner, Version und Produkt) oder
    /// eine Testphase ab dem bei der Installation eingetragenen Datum. Die Einträge liegen im Schlüssel
    /// der Version unter LIZENZ; fehlen sie, gilt die Prüfung als nicht bestanden.
    /// </summary>
    public class Lizenzierung
    {
        readonly string _version;
        readonly int _produkt;
        readonly int _testTage;
        readonly string _geheimnis;
        readonly string _acadVersion;

        public Lizenzierung(string version, int produkt, int testTage, string geheimnis, string acadVersion)
        {
            _version = version;
            _produkt = produkt;
            _testTage = testTage;
            _geheimnis = geheimnis;
            _acadVersion = acadVersion;
        }

        internal static object Eintrag(string version, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(pxHelper.PipeHelperClass.SettingsKey + @"\" + version + @"\LIZENZ"))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// MD5 (hexadezimal, groß) über die verketteten Teile.
        /// </summary>
        internal static string Hash(params object[] teile)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", teile).ToUpperInvariant()));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Die Lizenz gilt, wenn der eingetragene Schlüssel zu Rechner, Version, Produkt und AutoCAD-Version passt.
        /// </summary>
        public bool check_lizenz()
        {
            object key = Eintrag(_version, "KEY");
            return key != null && key.ToString() == Hash(Environment.MachineName, _version, _produkt, _acadVersion, _geheimnis);
        }

        /// <summary>
        /// Die Testphase gilt _testTage Tage ab dem eingetragenen Startdatum (yyyy-MM-dd), wenn das Datum
        /// mit seiner Prüfsumme eingetragen ist.
        /// </summary>
        public bool check_testPhase()
        {
            object start = Eintrag(_version, "TESTSTART");
            object check = Eintrag(_version, "TESTCHECK");
            DateTime begin;
            if (start == null || check == null || check.ToString() != Hash(start, Environment.MachineName, _produkt, _geheimnis))
            {
                return false;
            }
            if (!DateTime.TryParseExact(start.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out begin))
            {
                return false;
            }
            return DateTime.Today >= begin && DateTime.Today <= begin.AddDays(_testTage);
        }
    }

    /// <summary>
    /// Zeitlich begrenzte Lizenz: gültig bis zum eingetragenen Ablaufdatum, wenn dessen Prüfsumme stimmt.
    /// </summary>
    public class AecLifeTimeLic
    {
        public bool IsLic(out string _ablaufDatum)
        {
            string version = "";
            pxHelper.PipeHelperClass.GetPipeVersion(ref version);
            object datum = Lizenzierung.Eintrag(version, "ABLAUF");
            object check = Lizenzierung.Eintrag(version, "ABLAUFCHECK");
            _ablaufDatum = datum == null ? "" : datum.ToString();
            DateTime ende;
            if (datum == null || check == null || check.ToString() != Lizenzierung.Hash(datum, Environment.MachineName, version))
            {
                return false;
            }
            if (!DateTime.TryParseExact(_ablaufDatum, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out ende))
            {
                return false;
            }
            return DateTime.Today <= ende;
        }
    }
}
