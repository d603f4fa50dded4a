// Stand-in for AutoCAD (Autodesk.AutoCAD.Runtime): command and Lisp attributes, Lisp type codes,
// runtime classes and the extension-application interface. Not the real product; see README.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, CommandLine = 32, Session = 0x200000 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        /// <summary>
        /// The flags argument is dropped in this stub, while AutoCAD's attribute keeps it in its
        /// Flags property.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(globalName) { }
        public string GlobalName { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    /// <summary>The result-buffer type codes of Lisp values.</summary>
    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016,
        ListEnd = 5017, DottedPair = 5018, Nil = 5019, T_atom = 5021
    }

    public enum ErrorStatus { OK = 0, InvalidInput = 5, KeyNotFound = 52, DuplicateKey = 53, WasErased = 85, InvalidDwgVersion = 121, FileNotFound = 34 }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>The runtime class of a drawing object type, with its DXF name.</summary>
    public class RXClass
    {
        static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();
        static readonly Dictionary<string, string> dxf = new Dictionary<string, string>
        {
            { "Line", "LINE" }, { "Circle", "CIRCLE" }, { "Arc", "ARC" }, { "DBPoint", "POINT" }, { "Polyline", "LWPOLYLINE" },
            { "Solid3d", "3DSOLID" }, { "Region", "REGION" }, { "BlockReference", "INSERT" }, { "MInsertBlock", "INSERT" },
            { "AttributeDefinition", "ATTDEF" }, { "AttributeReference", "ATTRIB" }, { "Viewport", "VIEWPORT" },
            { "Table", "ACAD_TABLE" }, { "BlockTableRecord", "BLOCK_RECORD" }, { "LayerTableRecord", "LAYER" },
            { "DBDictionary", "DICTIONARY" }, { "Xrecord", "XRECORD" }, { "Layout", "LAYOUT" }, { "PlotSettings", "PLOTSETTINGS" }
        };
        RXClass(Type t) { Type = t; }
        internal Type Type { get; }
        public string DxfName { get { string d; return dxf.TryGetValue(Type.Name, out d) ? d : Type.Name.ToUpperInvariant(); } }
        internal static RXClass Of(Type t)
        {
            lock (classes)
            {
                RXClass c;
                if (!classes.TryGetValue(t, out c)) classes[t] = c = new RXClass(t);
                return c;
            }
        }
    }

    public abstract class RXObject : IDisposable
    {
        public static RXClass GetClass(Type t) { return RXClass.Of(t); }
        /// <summary>
        /// Dispose does nothing here, while in AutoCAD disposing releases the wrapped native
        /// object.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class DisposableWrapper : RXObject { }
}
