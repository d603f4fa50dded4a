// Stand-in for AutoCAD (Autodesk.AutoCAD.DatabaseServices): an in-memory drawing database with
// handles, object ids, transactions, symbol tables, dictionaries and layouts. Not the real
// product; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() { return Value.ToString("X"); }
    }

    /// <summary>Identifies an object of an in-memory database; it holds the object itself.</summary>
    public struct ObjectId
    {
        internal readonly DBObject Obj;
        internal ObjectId(DBObject o) { Obj = o; }
        public static ObjectId Null { get { return new ObjectId(); } }
        public bool IsNull { get { return Obj == null; } }
        public bool IsErased { get { return Obj != null && Obj.IsErased; } }
        public Handle Handle { get { return Obj == null ? new Handle() : Obj.Handle; } }
        public Database Database { get { return Obj == null ? null : Obj.Database; } }
        public RXClass ObjectClass { get { return Obj == null ? null : RXClass.Of(Obj.GetType()); } }
        public DBObject Open(OpenMode mode) { return Open(mode, false); }
        /// <summary>
        /// The open mode is ignored and nothing tracks it, so changing an object opened ForRead, or
        /// one after Close (which does nothing), works here. AutoCAD throws eNotOpenForWrite in
        /// that case.
        /// </summary>
        public DBObject Open(OpenMode mode, bool openErased)
        {
            if (Obj == null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eNullObjectId");
            if (Obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased, "eWasErased");
            return Obj;
        }
        public DBObject GetObject(OpenMode mode) { return Open(mode, false); }
        public static bool operator ==(ObjectId a, ObjectId b) { return ReferenceEquals(a.Obj, b.Obj); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !ReferenceEquals(a.Obj, b.Obj); }
        public override bool Equals(object o) { return o is ObjectId && (ObjectId)o == this; }
        public override int GetHashCode() { return Obj == null ? 0 : RuntimeHelpers.GetHashCode(Obj); }
        public override string ToString() { return "(" + Handle.Value + ")"; }
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        readonly List<ObjectId> ids = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { this.ids.AddRange(ids); }
        public int Add(ObjectId id) { ids.Add(id); return ids.Count - 1; }
        public int Count { get { return ids.Count; } }
        public IEnumerator<ObjectId> GetEnumerator() { return ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return ids.GetEnumerator(); }
    }

    public class DBObjectCollection : IEnumerable<DBObject>
    {
        readonly List<DBObject> items = new List<DBObject>();
        public int Add(DBObject o) { items.Add(o); return items.Count - 1; }
        public int Count { get { return items.Count; } }
        public DBObject this[int i] { get { return items[i]; } }
        public IEnumerator<DBObject> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public abstract class DBObject : RXObject
    {
        internal Database db;
        internal DBObject owner;
        long handle;

        public ObjectId ObjectId { get { return db == null ? ObjectId.Null : new ObjectId(this); } }
        public ObjectId OwnerId { get { return owner == null ? ObjectId.Null : owner.ObjectId; } }
        public Handle Handle { get { return new Handle(handle); } }
        public Database Database { get { return db; } }
        public bool IsErased { get; private set; }
        public void Erase() { Erase(true); }
        public virtual void Erase(bool erasing) { IsErased = erasing; }
        public void Close() { }
        public void UpgradeOpen() { }

        internal void Attach(Database d, DBObject own)
        {
            db = d; owner = own;
            if (handle == 0) handle = d.NextHandle(this);
        }

        /// <summary>A copy that belongs to no database.</summary>
        public virtual object Clone()
        {
            var c = (DBObject)MemberwiseClone();
            c.db = null; c.owner = null; c.handle = 0; c.IsErased = false;
            c.CopyDeep();
            return c;
        }
        /// <summary>Lets a clone take its own copies of mutable parts.</summary>
        internal virtual void CopyDeep() { }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() { return "(" + TypeCode + "," + Value + ")"; }
    }

    public class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) { values.Add(value); }
        public TypedValue[] AsArray() { return values.ToArray(); }
        public IEnumerator<TypedValue> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }

    public sealed class HostApplicationServices
    {
        HostApplicationServices() { }
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        public static Database WorkingDatabase { get; set; }
        /// <summary>The host's registry root for the user's settings, under HKEY_CURRENT_USER.</summary>
        public string UserRegistryProductRootKey { get { return @"Software\Autodesk\AutoCAD\R19.1\ACAD-D001:409"; } }
    }

    public class TransactionManager
    {
        readonly Stack<Transaction> open = new Stack<Transaction>();
        public Transaction StartTransaction() { var t = new Transaction(this); open.Push(t); return t; }
        public Transaction TopTransaction { get { return open.Count > 0 ? open.Peek() : null; } }
        internal void End(Transaction t) { if (open.Count > 0 && open.Peek() == t) open.Pop(); }
    }

    /// <summary>Objects live in memory, so a transaction only hands them out; nothing is rolled back.</summary>
    public class Transaction : IDisposable
    {
        readonly TransactionManager manager;
        bool ended;
        internal Transaction(TransactionManager m) { manager = m; }
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.Open(mode, false); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { End(); }
        public void Dispose() { End(); }
        void End() { if (!ended) { ended = true; manager.End(this); } }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    /// <summary>A table of named records; names compare without case, erased records don't count.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable
    {
        internal readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();
        int anonymous;

        internal SymbolTableRecord Find(string name)
        {
            return records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }
        public bool Has(string name) { return Find(name) != null; }
        public ObjectId this[string name]
        {
            get
            {
                var r = Find(name);
                if (r == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound: " + name);
                return r.ObjectId;
            }
        }
        /// <summary>Adds a record; a name of "*" and one letter (as "*U") gets a free anonymous number.</summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            if (record.Name != null && record.Name.Length == 2 && record.Name[0] == '*')
            {
                string n;
                do { n = record.Name + (++anonymous); } while (Has(n));
                record.Name = n;
            }
            if (string.IsNullOrEmpty(record.Name) || Has(record.Name))
                throw new Runtime.Exception(ErrorStatus.DuplicateKey, "eDuplicateRecordName: " + record.Name);
            record.Attach(db, this);
            records.Add(record);
            return record.ObjectId;
        }
        public IEnumerator GetEnumerator() { return records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator(); }
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public string Description { get; set; } = "";
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal readonly List<Entity> entities = new List<Entity>();

        public Point3d Origin { get; set; }
        public ObjectId LayoutId { get; internal set; }
        public bool IsLayout { get { return !LayoutId.IsNull; } }
        public bool IsAnonymous { get { return !IsLayout && Name != null && Name.StartsWith("*"); } }
        /// <summary>
        /// These are always false, since this stub can't attach external references. AutoCAD
        /// reports true for xref and overlay blocks.
        /// </summary>
        public bool IsFromExternalReference { get { return false; } }
        public bool IsFromOverlayReference { get { return false; } }

        public ObjectId AppendEntity(Entity entity)
        {
            if (db == null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eNoDatabase");
            entity.Attach(db, this);
            if (entity.layer == null) entity.layer = ((LayerTableRecord)db.Clayer.Obj).Name;
            entities.Add(entity);
            return entity.ObjectId;
        }
        public IEnumerator GetEnumerator() { return entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator(); }

        /// <summary>The references to this block anywhere in the database.</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var ids = new ObjectIdCollection();
            foreach (var r in db.AllEntities().OfType<BlockReference>())
                if (r.BlockTableRecord == ObjectId) ids.Add(r.ObjectId);
            return ids;
        }
    }

    public class DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>A dictionary of named objects; keys compare without case and keep their order.</summary>
    public class DBDictionary : DBObject, IEnumerable
    {
        readonly List<KeyValuePair<string, DBObject>> items = new List<KeyValuePair<string, DBObject>>();
        int Index(string key) { return items.FindIndex(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)); }
        public bool Contains(string key) { return Index(key) >= 0; }
        public int Count { get { return items.Count; } }
        public ObjectId SetAt(string key, DBObject value)
        {
            value.Attach(db, this);
            int i = Index(key);
            if (i >= 0) { items[i].Value.Erase(); items[i] = new KeyValuePair<string, DBObject>(key, value); }
            else items.Add(new KeyValuePair<string, DBObject>(key, value));
            return value.ObjectId;
        }
        public ObjectId GetAt(string key)
        {
            int i = Index(key);
            if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound: " + key);
            return items[i].Value.ObjectId;
        }
        public void Remove(string key)
        {
            int i = Index(key);
            if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound: " + key);
            items.RemoveAt(i);
        }
        public IEnumerator GetEnumerator() { return items.Select(p => new DBDictionaryEntry(p.Key, p.Value.ObjectId)).ToList().GetEnumerator(); }
    }

    /// <summary>The page setup a layout carries: the plot device and the paper.</summary>
    public class PlotSettings : DBObject
    {
        public PlotSettings(bool modelType) { ModelType = modelType; }
        public bool ModelType { get; }
        public string PlotSettingsName { get; set; } = "";
        public string PlotConfigurationName { get; internal set; } = "None";
        public string CanonicalMediaName { get; internal set; } = "";
        /// <summary>
        /// Copies only the device and paper names, unlike AutoCAD's CopyFrom, which copies every
        /// plot setting. The setup name and the model flag stay as they were.
        /// </summary>
        public void CopyFrom(DBObject other)
        {
            var p = (PlotSettings)other;
            PlotConfigurationName = p.PlotConfigurationName;
            CanonicalMediaName = p.CanonicalMediaName;
        }
        /// <summary>Stores a copy of this page setup under its name in the drawing's page-setup dictionary.</summary>
        public void AddToPlotSettingsDictionary(Database database)
        {
            var copy = new PlotSettings(ModelType) { PlotSettingsName = PlotSettingsName };
            copy.CopyFrom(this);
            database.NamedDictionary("ACAD_PLOTSETTINGS").SetAt(PlotSettingsName, copy);
        }
    }

    public class PlotSettingsValidator
    {
        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();
        public void SetPlotConfigurationName(PlotSettings settings, string plotConfigurationName, string mediaName)
        {
            settings.PlotConfigurationName = plotConfigurationName;
            // Takes any device and paper name without checking that they exist, and a null paper
            // becomes empty. AutoCAD throws for a device or paper it doesn't know.
            settings.CanonicalMediaName = mediaName ?? "";
        }
    }

    public class Layout : PlotSettings
    {
        internal Layout(bool model) : base(model) { }
        public string LayoutName { get { return PlotSettingsName; } set { PlotSettingsName = value; } }
        public int TabOrder { get; set; }
        public ObjectId BlockTableRecordId { get; internal set; }
        /// <summary>The viewports of this layout, in the order they were added.</summary>
        public ObjectIdCollection GetViewports()
        {
            var ids = new ObjectIdCollection();
            foreach (var v in ((BlockTableRecord)BlockTableRecordId.Obj).entities.OfType<Viewport>())
                if (!v.IsErased) ids.Add(v.ObjectId);
            return ids;
        }
    }

    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();
        static Database Db { get { return HostApplicationServices.WorkingDatabase; } }
        public string CurrentLayout { get { return Db.currentLayout; } }
        public ObjectId GetLayoutId(string name)
        {
            var dict = Db.NamedDictionary("ACAD_LAYOUT");
            return dict.Contains(name) ? dict.GetAt(name) : ObjectId.Null;
        }
        public bool LayoutExists(string name) { return !GetLayoutId(name).IsNull; }
        public void SetCurrentLayout(string name)
        {
            if (!LayoutExists(name)) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound: " + name);
            // Only records the current layout name and leaves TILEMODE as it was. In AutoCAD,
            // making a paper layout current sets TILEMODE to 0, and making Model current sets it
            // to 1.
            Db.currentLayout = ((Layout)GetLayoutId(name).Obj).LayoutName;
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }
        internal static Extents3d Empty { get { var m = double.MaxValue; return new Extents3d(new Point3d(m, m, m), new Point3d(-m, -m, -m)); } }
        internal static Extents3d Of(IEnumerable<Point3d> points)
        {
            var e = Empty;
            foreach (var p in points) e.AddPoint(p);
            return e;
        }
    }

    /// <summary>An in-memory drawing: block table, layer table, named-objects dictionary and layouts.</summary>
    public class Database : IDisposable
    {
        readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        long nextHandle = 0x10;
        readonly DBDictionary named;
        internal string currentLayout = "Model";
        /// <summary>The paper layout that was current when TILEMODE last went to 1.</summary>
        internal string lastPaperLayout;

        /// <summary>
        /// Both arguments are ignored, so every database starts with layer 0, Model and Layout1.
        /// That includes one that ReadDwgFile fills next, whereas AutoCAD's Database(false, ...)
        /// starts empty for reading a file.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
            var bt = new BlockTable(); bt.Attach(this, null); BlockTableId = bt.ObjectId;
            var lt = new LayerTable(); lt.Attach(this, null); LayerTableId = lt.ObjectId;
            named = new DBDictionary(); named.Attach(this, null);
            NamedDictionary("ACAD_LAYOUT");
            Clayer = lt.Add(new LayerTableRecord { Name = "0" });
            AddLayout("Model", BlockTableRecord.ModelSpace);
            AddLayout("Layout1", BlockTableRecord.PaperSpace);
        }

        internal long NextHandle(DBObject o) { long h = nextHandle++; objects[h] = o; return h; }
        internal DBDictionary NamedDictionary(string key)
        {
            if (!named.Contains(key)) named.SetAt(key, new DBDictionary());
            return (DBDictionary)named.GetAt(key).Obj;
        }
        internal BlockTable Blocks { get { return (BlockTable)BlockTableId.Obj; } }
        internal ObjectId AddLayout(string name, string blockName)
        {
            for (int n = 0; Blocks.Has(blockName); n++) blockName = BlockTableRecord.PaperSpace + n; // further paper layouts: *Paper_Space0, 1, ...
            var btr = new BlockTableRecord { Name = blockName };
            Blocks.Add(btr);
            var layouts = NamedDictionary("ACAD_LAYOUT");
            var layout = new Layout(name == "Model") { LayoutName = name, TabOrder = layouts.Count, BlockTableRecordId = btr.ObjectId };
            btr.LayoutId = layouts.SetAt(name, layout);
            return btr.LayoutId;
        }
        /// <summary>Every live entity of every block, attributes included.</summary>
        internal IEnumerable<Entity> AllEntities() { return objects.Values.OfType<Entity>().Where(e => !e.IsErased && e.owner != null && !e.owner.IsErased).ToList(); }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get { return named.ObjectId; } }
        public ObjectId Clayer { get; set; }
        public string Filename { get; internal set; } = "";

        Extents3d ModelExtents
        {
            get { return Extents3d.Of(((BlockTableRecord)Blocks[BlockTableRecord.ModelSpace].Obj).entities.Where(e => !e.IsErased).SelectMany(e => new[] { e.GeometricExtents.MinPoint, e.GeometricExtents.MaxPoint })); }
        }
        /// <summary>
        /// Computed from model space on each read, so they follow every change, while AutoCAD
        /// stores EXTMIN and EXTMAX and may leave them stale. An empty model space gives
        /// double.MaxValue and its negative here, not AutoCAD's 1E+20 and -1E+20.
        /// </summary>
        public Point3d Extmin { get { return ModelExtents.MinPoint; } }
        public Point3d Extmax { get { return ModelExtents.MaxPoint; } }

        /// <summary>Looks an object up by its handle.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            DBObject o;
            return objects.TryGetValue(objHandle.Value, out o) ? o.ObjectId : ObjectId.Null;
        }

        /// <summary>Reads a drawing file: here a drawing script of the host's drawing commands.</summary>
        public void ReadDwgFile(string fileName, System.IO.FileShare share, bool allowCPConversion, string password)
        {
            if (!System.IO.File.Exists(fileName)) throw new Runtime.Exception(ErrorStatus.FileNotFound, "eFileNotFound: " + fileName);
            Filename = System.IO.Path.GetFullPath(fileName);
            Autodesk.AutoCAD.Host.DrawingScript.Run(this, System.IO.File.ReadAllLines(fileName));
        }

        /// <summary>Copies the model space of another database into a new block of this one.</summary>
        public ObjectId Insert(string blockName, Database source, bool preserveSourceDatabase)
        {
            // preserveSourceDatabase is ignored, and only cloned model-space entities are copied.
            // The layers and blocks they refer to are not brought over, unlike AutoCAD's Insert,
            // which copies them too.
            var btr = new BlockTableRecord { Name = blockName };
            Blocks.Add(btr);
            foreach (var e in ((BlockTableRecord)source.Blocks[BlockTableRecord.ModelSpace].Obj).entities.Where(e => !e.IsErased))
                btr.AppendEntity((Entity)e.Clone());
            return btr.ObjectId;
        }

        public void Dispose() { }
    }
}
