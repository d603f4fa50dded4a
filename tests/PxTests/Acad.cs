using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Autodesk.AutoCAD.Host;

namespace PxTests
{
    /// <summary>
    /// Runs the plug-ins in the host stand-in as a user would: typed command lines and Lisp calls,
    /// with the answers to their prompts queued beforehand. Output is what the command line shows.
    /// </summary>
    public static class Acad
    {
        public static readonly string Root;
        /// <summary>What the plug-ins printed when they were loaded.</summary>
        public static readonly string StartOutput;

        static Acad()
        {
            string dir = Path.GetDirectoryName(typeof(Acad).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "stubs")) && Path.GetDirectoryName(dir) != null)
                dir = Path.GetDirectoryName(dir);
            Root = dir;
            Environment.CurrentDirectory = Root;
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument == null)
                Host.NewDocument();
            StartOutput = Capture(() =>
            {
                Host.Load(typeof(pxCommands.Commands).Assembly);
                Host.Load(typeof(DT_LispExtension.DTLispExtension).Assembly);
            });
        }

        /// <summary>A new current drawing built from drawing commands.</summary>
        public static Document NewDrawing(params string[] script)
        {
            Document doc = Host.NewDocument();
            DrawingScript.Run(doc.Database, script);
            return doc;
        }

        /// <summary>Runs a typed line (command or Lisp call) with queued answers; returns the output.</summary>
        public static string Run(string line, params string[] answers)
        {
            return Capture(() =>
            {
                Input.Clear();
                Input.Enqueue(answers);
                Host.Execute(line);
            });
        }

        /// <summary>The printed result of a Lisp call.</summary>
        public static string Lisp(string expression, params string[] answers)
        {
            string result = null;
            Capture(() =>
            {
                Input.Clear();
                Input.Enqueue(answers);
                result = Host.Lisp(expression);
            });
            return result;
        }

        public static string List() { return Run("LIST"); }

        /// <summary>
        /// Acts on the next modal window (dialog or message box) that opens: act fills it in and
        /// presses a button, as a user would.
        /// </summary>
        public static void OnDialog(Action<Form> act)
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                Application.Idle -= idle;
                act(form);
            };
            Application.Idle += idle;
        }

        /// <summary>Clicks the button whose text (without its access key) is given.</summary>
        public static void Press(Control parent, string text)
        {
            Button button = Find<Button>(parent, b => b.Text.Replace("&", "") == text);
            button.PerformClick();
        }

        public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T;
                if (found != null && match(found))
                    return found;
                found = Find(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        static string Capture(Action action)
        {
            // The host runs from the repository root (the settings' paths are relative to it); a
            // folder dialog may have moved the current directory since.
            Environment.CurrentDirectory = Root;
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try { action(); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }
    }
}
