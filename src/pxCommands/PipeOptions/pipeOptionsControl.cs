/*
 * Builds a tab page that shows the given version above a two-column list of that version's
 * settings, filled by reflection from the string and int properties of a PX_RegistryRead created
 * for that version.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace PipeOptions
{
    /// <summary>
    /// Registerkarte im Optionen-Dialog: zeigt die Einstellungen der installierten Version.
    /// </summary>
    public class pipeOptionsControl : UserControl
    {
        public pipeOptionsControl(string version)
        {
            Label caption = new Label();
            caption.Text = "Version: " + version;
            caption.Dock = DockStyle.Top;

            ListView list = new ListView();
            list.View = View.Details;
            list.Dock = DockStyle.Fill;
            list.FullRowSelect = true;
            list.Columns.Add("Einstellung", 180);
            list.Columns.Add("Wert", 320);

            pxRegistry.PX_RegistryRead settings = new pxRegistry.PX_RegistryRead(version);
            // Properties of any other type are skipped, and Convert.ToString turns a null value
            // into an empty cell.
            foreach (PropertyInfo p in typeof(pxRegistry.PX_RegistryRead).GetProperties())
            {
                if (p.PropertyType == typeof(string) || p.PropertyType == typeof(int))
                {
                    list.Items.Add(new ListViewItem(new string[] { p.Name, Convert.ToString(p.GetValue(settings, null)) }));
                }
            }

            // The Fill list is added before the Top caption, so the caption docks first and the
            // list takes the remaining space.
            Controls.Add(list);
            Controls.Add(caption);
        }
    }
}
