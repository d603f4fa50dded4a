using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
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

        static Acad()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")) && Path.GetDirectoryName(dir) != null)
                dir = Path.GetDirectoryName(dir);
            Root = dir;
            Environment.CurrentDirectory = Root;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "settings"));
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument == null)
                Host.NewDocument();
            Capture(() =>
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

        static string Capture(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try { action(); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }
    }
}
