// Stand-in for AutoCAD: the host's typed input. Lines come from a start script, from tests, or
// from the console (read on its own thread, so that open windows keep working while a prompt
// waits). Not the real product; see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Host
{
    public static class Input
    {
        static readonly LinkedList<KeyValuePair<string, bool>> lines = new LinkedList<KeyValuePair<string, bool>>();
        static bool closed;

        /// <summary>Queues typed lines (script or test input); they are echoed when read.</summary>
        public static void Enqueue(params string[] typed)
        {
            lock (lines) { foreach (var l in typed) lines.AddLast(new KeyValuePair<string, bool>(l, true)); Monitor.PulseAll(lines); }
        }
        /// <summary>Puts answers in front of the queue, as the rest of a command line typed after the name.</summary>
        internal static void PushFront(IEnumerable<string> typed)
        {
            lock (lines) { foreach (var l in typed.Reverse()) lines.AddFirst(new KeyValuePair<string, bool>(l, true)); }
        }
        public static void Clear() { lock (lines) lines.Clear(); }

        /// <summary>Reads the console on a background thread until it ends, then closes the input.</summary>
        internal static void StartConsole()
        {
            new Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null)
                    lock (lines) { lines.AddLast(new KeyValuePair<string, bool>(l, false)); Monitor.PulseAll(lines); }
                lock (lines) { closed = true; Monitor.PulseAll(lines); }
            }) { IsBackground = true }.Start();
        }
        /// <summary>Without a console, the input ends when the queue is empty.</summary>
        internal static bool Interactive;

        /// <summary>Prints the prompt and returns the next line, null when the input has ended.</summary>
        public static string ReadLine(string prompt)
        {
            Console.Write("\n" + prompt);
            while (true)
            {
                lock (lines)
                {
                    if (lines.Count > 0)
                    {
                        var l = lines.First.Value;
                        lines.RemoveFirst();
                        if (l.Value) Console.Write(l.Key);
                        return l.Key;
                    }
                    if (closed || !Interactive) { Console.Write("*Cancel*"); return null; }
                    Monitor.Wait(lines, 20);
                }
                // The host's message loop runs while a prompt waits, as AutoCAD's does (windows, clipboard requests).
                System.Windows.Forms.Application.DoEvents();
            }
        }

        internal static void Error(string message) { Console.Write("\n" + message); }

        static readonly char[] comma = { ',' };
        /// <summary>"x,y" or "x,y,z".</summary>
        public static bool TryParsePoint(string s, out Point3d p)
        {
            p = new Point3d();
            var parts = s.Trim().Split(comma);
            var v = new double[3];
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        /// <summary>The object with a hexadecimal handle, or null.</summary>
        public static DBObject ByHandle(Database db, string hex)
        {
            long h;
            if (!long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h)) return null;
            var id = db.GetObjectId(false, new Handle(h), 0);
            return id.IsNull || id.IsErased ? null : id.Obj;
        }
    }
}
