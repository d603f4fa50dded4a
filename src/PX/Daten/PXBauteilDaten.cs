/*
 * Loads the records of one component type from a text file, one record per line, and uses them to
 * place an AutoCAD block reference. InsertJig first sets the filter values and checks that a
 * record matches them. It then creates an anonymous block record and runs a position jig on a
 * reference to it, followed by a rotate jig when the snap allows. The SetBlockEntsByDN1 overloads
 * refill that block with the drawing of a matching record and copy that record's vectors and
 * points into this object. When the jigs finish, the block is renamed or swapped for an existing
 * one, given attributes, and appended to model space.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using PX.Daten.Bauteil;
using PX.Daten.Jigs;
using pxCommands.ToolMain;
using LayerHandling;
using pxCommands;
using AcObjectExtensions;
namespace PX.Daten
{
    /// <summary>
    /// Eine Liste, welche alle Bauteildaten eines bestimmten Typs enthält. Eine Blockreferenz mit passenden Filtereigenschaften kann aus den Daten erstellt werden. 
    /// </summary>
    public class PXBauteilDaten : List<PXBauteilDatenSatz>
    {

        /// <summary>
        /// The record whose entities were last drawn into _btrId; InsertJig takes the block name
        /// and attribute values from it. It is assigned only by the SetBlockEntsByDN1 overloads.
        /// </summary>
        private PXBauteilDatenSatz _CreatedBauteil; //erstellete Bauteil
        /// <summary>
        /// Set to InsertJig's transaction before the jigs run, so that code working during the drag
        /// uses the same open transaction.
        /// </summary>
        private Transaction _CurrentTransaction; //Im Jig muss der Block verändert werden. Transaction wird mit Objekt übergeben
        /// <summary>
        /// Anonymous block record created in InsertJig; both SetBlockEntsByDN1 overloads erase and
        /// refill its entities, so they need InsertJig to have set it first.
        /// </summary>
        private ObjectId _btrId; //Block namens _PXBauteil_
        private Database _db; //Datenbank. Diese Datei exsistiert auch im FileSystem
        /// <summary>
        /// The filter property whose FilterAttribute has CanOverwriteByJig set; the attribute-based
        /// SetBlockEntsByDN1 matches it against the DN1 attribute instead of the stored filter
        /// value.
        /// </summary>
        private PropertyInfo _OverWriteByJigProperty; //Eigenschaft, die durch JIG geändert werden kann.

        //MKL des geladenen Bauteiles
        string _MKL;
        /// <summary>
        /// Text before the first underscore of the data file name, set by both constructors and
        /// passed into every record they create.
        /// </summary>
        public string MKL
        {
            get { return _MKL; }
            set { _MKL = value; }
        }

        string _FileName;
        /// <summary>
        /// Der eindeutige Dateiname der Datei
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        string _AttributsatzDWG;
        /// <summary>
        /// Name of the attribute-set drawing without folder or extension, used as the block name to
        /// look up; for example "Atts.dwg" gives "Atts".
        /// </summary>
        private string _AttributsatzBlock
        {
            get
            {
                FileInfo _fi = new FileInfo(_AttributsatzDWG);
                return _fi.Name.Substring(0, _fi.Name.Length-_fi.Extension.Length);
            }
        }
        #region Geometrische Infos
        /// <summary>
        /// The vectors and points in this region are overwritten from the matched record each time
        /// a SetBlockEntsByDN1 overload draws one.
        /// </summary>
        Vector3d _lineLine_X;
        [Vector(Vector.VectorFor.LineLine_X)]
        public Vector3d LineLine_X
        {
            get { return _lineLine_X; }
            set { _lineLine_X = value; }
        }
        Vector3d _lineLine_Y;
        [Vector(Vector.VectorFor.LineLine_Y)]
        public Vector3d LineLine_Y
        {
            get { return _lineLine_Y; }
            set { _lineLine_Y = value; }
        }
        Vector3d _lineLine_Z;
        [Vector(Vector.VectorFor.LineLine_Z)]
        public Vector3d LineLine_Z
        {
            get { return _lineLine_Z; }
            set { _lineLine_Z = value; }
        }

        Vector3d _line_X;
        [Vector(Vector.VectorFor.Line_X)]
        public Vector3d Line_X
        {
            get { return _line_X; }
            set { _line_X = value; }
        }
        Vector3d _line_Y;
        [Vector(Vector.VectorFor.Line_Y)]
        public Vector3d Line_Y
        {
            get { return _line_Y; }
            set { _line_Y = value; }
        }
        Vector3d _line_Z;
        [Vector(Vector.VectorFor.Line_Z)]
        public Vector3d Line_Z
        {
            get { return _line_Z; }
            set { _line_Z = value; }
        }

        Vector3d _block_X;
        [Vector(Vector.VectorFor.Block_X)]
        public Vector3d Block_X
        {
            get { return _block_X; }
            set { _block_X = value; }
        }
        Vector3d _block_Y;
        [Vector(Vector.VectorFor.Block_Y)]
        public Vector3d Block_Y
        {
            get { return _block_Y; }
            set { _block_Y = value; }
        }
        Vector3d _block_Z;
        [Vector(Vector.VectorFor.Block_Z)]
        public Vector3d Block_Z
        {
            get { return _block_Z; }
            set { _block_Z = value; }
        }

        Point3d _LineLinePosition;
        [Position(Position.PositionFor.LineLinePosition)]
        public Point3d LineLinePosition
        {
            get { return _LineLinePosition; }
            set { _LineLinePosition = value; }
        }
        Point3d _BasePoint;
        [Position(Position.PositionFor.BasePoint)]
        public Point3d BasePoint
        {
            get { return _BasePoint; }
            set { _BasePoint = value; }
        }
        /// <summary>
        /// Vector from LineLinePosition to BasePoint; with LineLinePosition (0,0,0) and BasePoint
        /// (10,0,0) it is (10,0,0).
        /// </summary>
        public Vector3d MoveToLineLineVector
        {
            get { return _LineLinePosition.GetVectorTo(_BasePoint); }
        }
        #endregion




        /// <summary>
        /// Liefert den berechneten Punkt aus PointMonitor. Ist in erster Linie zur Findung von möglichen Snaps innerhalb des Bauteils gedacht.
        /// Beispielsweise werden wird auf den Ursprung des Bauteils und der angrenzenden Leitungen gesnappt
        /// </summary>
        public static Point3d _ByMouseComputedPoint;

        /// <summary>
        /// gibt den Bauteil Datensatz wieder, welcher den angegebenen DN hat
        /// </summary>
        /// <param name="_SearchValue"></param>
        /// <returns></returns>
        public PXBauteilDatenSatz GetByDN1(double _SearchValue)
        {
            // Returns the first record whose DN1 exactly equals the value, in file order, or null
            // when none matches or the list is empty.
            foreach (PXBauteilDatenSatz item in this)
            {
                if (item.DN1 == _SearchValue)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// enthält die Eigenschaften,nach denen beim Laden der Daten gefiltert werden muss.
        /// </summary>
        private Dictionary<PropertyInfo, Object> _FilterProperties = new Dictionary<PropertyInfo,object>();
        /// <summary>
        /// Initialsiert eine neue Instanz von PXBauteilDaten. Alle Datensätze vom DatenType werden aus einer Datei erstellt.
        /// </summary>
        /// <param name="_DatenType"></param>
        /// <param name="_DateiToLoadName"></param>
        /// <param name="_AttsatzDwg"></param>
        /// <param name="_CurrentDb"></param>
        public PXBauteilDaten(System.Type _DatenType, string _DateiToLoadName, string _AttsatzDwg, ref Database _CurrentDb)
        {
            // Reads the file and keeps only records of type PxMuffenbogen, built with the MKL
            // taken from the file name.
            _AttributsatzDWG = _AttsatzDwg;
            _FileName = _DateiToLoadName;
            FileInfo _fi = new FileInfo(_FileName);
            // Splits the file name without extension on "_"; for "K12_Boegen.csv" the parts are
            // "K12" and "Boegen", so MKL is "K12". A name without an underscore gives the whole
            // name.
            string[] _strArrSpl = _fi.Name.Substring(0, _fi.Name.Length - _fi.Extension.Length).Split(new string[] { "_" }, StringSplitOptions.None);//MKL ist der String vor dem ersten _
            _MKL = _strArrSpl[0];
            _FilterProperties = new Dictionary<PropertyInfo, object>();
            _db = _CurrentDb;
            // Each line of the file becomes one candidate record; records whose IsValid is false
            // are dropped.
            StreamReader _SR = new StreamReader(_FileName);
            while (_SR.EndOfStream == false)
            {
                string _LineText = _SR.ReadLine();
                PXBauteilDatenSatz _ToAdd = null;
                if (_DatenType == typeof(PxMuffenbogen))
                {
                    _ToAdd = new PxMuffenbogen(_MKL, _LineText);
                }
                if (_ToAdd.IsValid)
                {
                    Add(_ToAdd);
                }
            }
            _SR.Close();
            _SR.Dispose();
        }
        LayerHandling.clBasicLayer _ISOLinien;
        LayerHandling.clBasicLayer _Hilfspunkte;
        LayerHandling.clBasicLayer _3DGeometrie;
        LayerHandling.clBasicLayer _ISOKreise;
        /// <summary>
        /// Builds the records from a type code and gives every kept record the four layers, so its
        /// drawing can put entities on them.
        /// </summary>
        public PXBauteilDaten(string _DatenTypeKZ, string _DateiToLoadName, string _AttsatzDwg, ref Database _CurrentDb, LayerHandling.clBasicLayer _layISOLinien, LayerHandling.clBasicLayer _layHilfspunkte, LayerHandling.clBasicLayer _lay3DGeometrie, LayerHandling.clBasicLayer _layISOKreise)
        {
            _ISOLinien = _layISOLinien;
            _Hilfspunkte = _layHilfspunkte;
            _3DGeometrie = _lay3DGeometrie;
            _ISOKreise = _layISOKreise;
            _AttributsatzDWG = _AttsatzDwg;
            _FileName = _DateiToLoadName;
            FileInfo _fi = new FileInfo(_FileName);
            string[] _strArrSpl = _fi.Name.Substring(0,_fi.Name.Length-_fi.Extension.Length).Split(new string[] { "_" },StringSplitOptions.None);//MKL ist der String vor dem ersten _
            _MKL = _strArrSpl[0];
            _FilterProperties = new Dictionary<PropertyInfo, object>();
            _db = _CurrentDb;
            StreamReader _SR = new StreamReader(_FileName);
            while (_SR.EndOfStream==false)
            {
                string _LineText = _SR.ReadLine();
                PXBauteilDatenSatz _ToAdd = null;
                // "BM" and "BMK" create PxMuffenbogen records carrying that code; "BS" creates
                // PxSegmentbogen records.
                if (_DatenTypeKZ == "BM")
                {
                    _ToAdd = new PxMuffenbogen("BM",_MKL, _LineText);
                }
                if (_DatenTypeKZ == "BMK")
                {
                    _ToAdd = new PxMuffenbogen("BMK",_MKL, _LineText);
                }
                if (_DatenTypeKZ == "BS")
                {
                    _ToAdd = new PxSegmentbogen("BS",_MKL, _LineText);
                }

                if (_ToAdd.IsValid)
                {
                    // Only records that pass IsValid get the layers and are added to the list.
                    _ToAdd.ISOKreise =_ISOKreise;
                    _ToAdd.ISOLinien = _ISOLinien;
                    _ToAdd.Hilfspunkte = _Hilfspunkte;
                    _ToAdd.Geometrie3D = _3DGeometrie;
                    Add(_ToAdd);
                }
            }
            _SR.Close();
            _SR.Dispose();
        }

        /// <summary>
        /// gibt wieder, ob ein Datensatz mit den gefilteren Eigenschaften vorhanden ist.
        /// </summary>
        /// <returns>wenn true, ist ein Datensatz vorhanden; andernfalls false</returns>
        public bool Exist()
        {
            // Returns true as soon as one record matches every entry in _FilterProperties. With no
            // filters the first record matches, and an empty list returns false.
            bool _Search = false;
            foreach (PXBauteilDatenSatz item in this)
            {
                bool _SearchClass = true;
                foreach (PropertyInfo  _filterProp in _FilterProperties.Keys)
                {
                    // Both the property value and the filter value are unboxed as double, so every
                    // filter property must be of type double and every filter value a boxed
                    // double.
                    if ((double)_filterProp.GetValue(item, null) != (double)_FilterProperties[_filterProp])
                    {
                        _SearchClass = false;
                        break;
                    }                
                }
                if(_SearchClass == true)
                {
                    _Search = true;
                    break;
                }
            }
            return _Search;
        }
        /// <summary>
        /// gibt wieder, ob ein Datensatz mit den gefilteren Eigenschaften vorhanden ist.
        /// </summary>
        /// <param name="_FoundBts">Der gefundene Bauteildatensatz. Null wenn nicht vorhanden</param>
        /// <returns>Wenn true, ist ein Datensatz vorhanden; andernfalls false</returns>
        public bool Exist(out PXBauteilDatenSatz _FoundBts)
        {
            // Same search as Exist(), but it also hands back the first matching record; it stays
            // null when the result is false.
            _FoundBts = null;
            bool _Search = false;
            foreach (PXBauteilDatenSatz item in this)
            {
                bool _SearchClass = true;
                foreach (PropertyInfo _filterProp in _FilterProperties.Keys)
                {
                    if ((double)_filterProp.GetValue(item, null) != (double)_FilterProperties[_filterProp])
                    {
                        _SearchClass = false;
                        break;
                    }
                }
                if (_SearchClass == true)
                {
                    _Search = true;
                    _FoundBts = item;
                    break;
                }
            }
            return _Search;
        }

        /// <summary>
        /// Draws the first record that matches the current filters into the block _btrId. It
        /// replaces the block's entities and copies the record's vectors and points into this
        /// object. Matching uses _FilterProperties only.
        /// </summary>
        public void SetBlockEntsByDN1(double _SearchValue)
        {
            try
            {
                using (Transaction _tr = _db.TransactionManager.StartTransaction())
                {
                    PXBauteilDatenSatz _MatchedSatz = null;
                    if(Exist(out _MatchedSatz))
                    {
                        // The record is kept even if its drawing fails below, so InsertJig still
                        // names the block after it.
                        _CreatedBauteil = _MatchedSatz;
                        List<Entity> _EntsToAdd = new List<Entity>();
                        try
                        {
                            // If Draw throws, the catch leaves the list empty and the vector
                            // fields keep their earlier values.
                            _EntsToAdd = _MatchedSatz.Draw();
                            _block_X = _MatchedSatz.Block_X;
                            _block_Y = _MatchedSatz.Block_Y;
                            _block_Z = _MatchedSatz.Block_Z;
                            _line_X = _MatchedSatz.Line_X;
                            _line_Y = _MatchedSatz.Line_Y;
                            _line_Z = _MatchedSatz.Line_Z;
                            _lineLine_X = _MatchedSatz.LineLine_X;
                            _lineLine_Y = _MatchedSatz.LineLine_Y;
                            _lineLine_Z = _MatchedSatz.LineLine_Z;
                            _LineLinePosition = _MatchedSatz.LineLinePosition;
                            _BasePoint = _MatchedSatz.BasePoint;
                        }
                        catch { }

                        try
                        {
                            BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_btrId, OpenMode.ForWrite);

                            // Every entity already in the block is erased before the new ones are
                            // appended, so the block shows only the current record.
                            foreach (ObjectId item in _btr)
                            {
                                try
                                {
                                    Entity _item = (Entity)_tr.GetObject(item, OpenMode.ForWrite);
                                    _item.Erase(true);
                                    _item.Dispose();
                                }
                                catch { }

                            }
                            // Each new entity is appended to the block and registered with the
                            // transaction before it is closed.
                            foreach (Entity item in _EntsToAdd)
                            {
                                _btr.AppendEntity(item);
                                _tr.AddNewlyCreatedDBObject(item, true);
                                item.Close();
                            }
                            _btr.Close();
                        }
                        catch { }
                    }
                    // Commits even when no record matched; in that case nothing was changed.
                    _tr.Commit();
                }
            }
            catch { }
        }

        /// <summary>
        /// Chooses the record from the DN1 attribute of an existing block reference instead of the
        /// stored filter value. It redraws _btrId the same way as the other overload.
        /// </summary>
        public void SetBlockEntsByDN1(AttributeCollection _attsByBaseBlockReference)
        {
            foreach (PropertyInfo item in _FilterProperties.Keys)
            {

            }
            // A null or empty attribute collection leaves the block and fields unchanged.
            if (_attsByBaseBlockReference != null && _attsByBaseBlockReference.Count > 0)
            {
                try
                {
                    using (Transaction _tr = _db.TransactionManager.StartTransaction())
                    {

                        // If no attribute is tagged "DN1", the DN1 of the first record is used.
                        // This requires the list to hold at least one record.
                        double _DN = this[0].DN1;
                        foreach (ObjectId _attid in _attsByBaseBlockReference)
                        {
                            AttributeReference _att = (AttributeReference)_tr.GetObject(_attid, OpenMode.ForRead);
                            // The tag comparison is case-sensitive; the first "DN1" attribute
                            // found ends the scan.
                            if (_att.Tag == "DN1") //Der DN-Wert ist notwendig
                            {
                                _DN = Convert.ToDouble(_att.TextString);
                                _att.Close();
                                break;
                            }
                            _att.Close();

                        }
                        foreach (PXBauteilDatenSatz item in this)
                        {
                            // Needs _OverWriteByJigProperty set by InsertJig and of type double.
                            // For example, with filters DN1 = 100 plus one other value and an
                            // attribute text of "150", the record with DN1 150 and the same other
                            // value is chosen.
                            if ((double)_OverWriteByJigProperty.GetValue(item, null) == _DN)
                            {
                                bool _SearchClass = true;
                                foreach (PropertyInfo _filterProp in _FilterProperties.Keys)
                                {
                                    // The overridable property is skipped here because its value
                                    // comes from the attribute, not from _FilterProperties.
                                    if (_filterProp != _OverWriteByJigProperty && (double)_filterProp.GetValue(item, null) != (double)_FilterProperties[_filterProp])
                                    {
                                        _SearchClass = false;
                                        break;
                                    }
                                }
                                if (_SearchClass == true)
                                {
                                    _CreatedBauteil = item;
                                    List<Entity> _EntsToAdd = new List<Entity>();
                                    try
                                    {
                                        _EntsToAdd = item.Draw();
                                        _block_X = item.Block_X;
                                        _block_Y = item.Block_Y;
                                        _block_Z = item.Block_Z;
                                        _line_X = item.Line_X;
                                        _line_Y = item.Line_Y;
                                        _line_Z = item.Line_Z;
                                        _lineLine_X = item.LineLine_X;
                                        _lineLine_Y = item.LineLine_Y;
                                        _lineLine_Z = item.LineLine_Z;
                                        _LineLinePosition = item.LineLinePosition;
                                        _BasePoint = item.BasePoint;
                                    }
                                    catch { }
                                    try
                                    {
                                        BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_btrId, OpenMode.ForWrite);

                                        foreach (ObjectId _ItemsOfBtr in _btr)
                                        {
                                            try
                                            {
                                                Entity _item = (Entity)_tr.GetObject(_ItemsOfBtr, OpenMode.ForWrite);
                                                _item.Erase(true);
                                                _item.Dispose();
                                            }
                                            catch { }
                                        }
                                        foreach (Entity _item in _EntsToAdd)
                                        {
                                            _btr.AppendEntity(_item);
                                            _tr.AddNewlyCreatedDBObject(_item, true);
                                            _item.Close();
                                        }
                                        _btr.Close();
                                        // Stops at the first matching record, whether or not its
                                        // redraw succeeded.
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Runs even when nothing matched, after which the block and fields are as
                        // before.
                        _tr.Commit();

                    }
                }
                catch
                {

                }
            }
        }

        private void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // The field is static, so the last point from any instance's monitor is shared by all
            // instances.
            _ByMouseComputedPoint = e.Context.ComputedPoint;
        }

        /// <summary>
        /// Places one block reference in model space, interactively, for the record chosen by the
        /// given filters. The order is: check filters, set up snapping and monitoring, drag, then
        /// rename or reuse the block, add attributes and commit.
        /// </summary>
        public void InsertJig(Document _doc, Dictionary<PropertyInfo, object> _ToUseFilters)
        {
            // The filter dictionary is taken as passed, so later changes by the caller also affect
            // Exist and the redraw methods.
            _FilterProperties = _ToUseFilters;
            if (Exist() == false)
            {
                MessageBox.Show("Bauteil nicht gefunden!");
                return;
            }
            // Clears snap state from earlier placements so that the checks after the position jig
            // see only this drag's snap.
            pxCommands.ToolMain.pxBlockRefOsnapInfo.ResetOsnapInfo();
            pxCommands.ToolMain.pxBlockRefOsnapInfo.CurrentSnap = null;

            // If more than one filter property allows overwriting by the jig, the last one found
            // wins.
            foreach (PropertyInfo pi in _FilterProperties.Keys)
            {
                foreach (Object _att in pi.GetCustomAttributes(true))
                {
                    if (_att.GetType() == typeof(FilterAttribute))
                    {
                        if(((FilterAttribute)_att).CanOverwriteByJig == true)
                        {
                            _OverWriteByJigProperty = pi;
                        }
                    }
                }
            }

            // The custom snap mode and the PointMonitor handler stay active only during this call
            // and are removed on both exit paths.
            Autodesk.AutoCAD.DatabaseServices.CustomObjectSnapMode.Activate("pxOsnap");
            PointMonitorEventHandler _pmeh = new PointMonitorEventHandler(Editor_PointMonitor);
            _doc.Editor.PointMonitor += _pmeh;
            
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using(Transaction _tr = _db.TransactionManager.StartTransaction())
            {

              #region NewSymbolEntities erstellen
                //Zuerst sicherstellen, das alle Layer existieren
                _ISOLinien = LayerHandling.clLayerManagement.cmdGetBasicLayer("ISO-Linien", "");
                // Each layer is created in the database before any entities are drawn onto it.
                _ISOLinien.CreateLayer(_db,false);
                _Hilfspunkte = LayerHandling.clLayerManagement.cmdGetBasicLayer("Hilfspunkte", "");
                _Hilfspunkte.CreateLayer(_db, false);
                _3DGeometrie = LayerHandling.clLayerManagement.cmdGetBasicLayer("3D-Geometrie", "");
                _3DGeometrie.CreateLayer(_db, false);
                _ISOKreise = LayerHandling.clLayerManagement.cmdGetBasicLayer("ISO-Kreise", "");
                _ISOKreise.CreateLayer(_db, false);
                pxCommands.ToolMain.pxBlockRefOsnapInfo.CurrentSnap = null;
                BlockReference _br = null;
                // Stored so that code running during the drag can reach the same open transaction.
                _CurrentTransaction = _tr;
                /* der Block _PXBauteil_ als temporäre Blockreferenz wird erstellt und mit einem bestimmten Bauteil gefüllt.
                 * Dieser Block wird in der Houptschleife vermessen, gedreht und verschoben, danach wird überprüft, ob der Anschluss einer anderen Leitung oder eines Bauteils in der Nähe ist und angebaut wird
                 */
                _btrId = AcObjectExtensions._Database.dtAddUnnamedBlock(_db, _tr, "X");
                _br = new BlockReference(new Point3d(0, 0, 0), _btrId);
                // The jig receives this object, so it can call back into it while dragging.
                BlockRefAlignedPositionJig _PositionJig = new BlockRefAlignedPositionJig(_br,this);
                // A cancelled placement inserts nothing; the transaction is left uncommitted.
                if (ed.Drag(_PositionJig).Status != PromptStatus.OK)
                {
                    _doc.Editor.PointMonitor -= _pmeh;
                    Autodesk.AutoCAD.DatabaseServices.CustomObjectSnapMode.Deactivate("pxOsnap");
                    return;
                }
                // Rotation is offered only when there is no snap or the snap is a line or
                // component result; other snap types keep the orientation from the position jig.
                if (pxCommands.ToolMain.pxBlockRefOsnapInfo.CurrentSnap == null || pxCommands.ToolMain.pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(SnapPXLineResult) || pxCommands.ToolMain.pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(SnapPXBauteilResult))
                {
                    BlockRefAlignedRotateJig _RotateJig = new BlockRefAlignedRotateJig(_br);
                    ed.Drag(_RotateJig);
                }
                BlockTableRecord _ms = AcObjectExtensions._Database.dtGetModelSpace(_db, _tr);
              #endregion

              #region Es existiert der Block
                // Relies on _CreatedBauteil having been set by a SetBlockEntsByDN1 overload during
                // the drag.
                String _BlockName = _CreatedBauteil.GetBlockName();
                    ObjectId _ExistingBlockId = AcObjectExtensions._Database.dtGetBlockTableRecordId(_db, _tr, _BlockName);
                    // When no block of that name exists, the temporary block is renamed and used
                    // as the definition.
                    if (_ExistingBlockId == ObjectId.Null)
                    {

                        // The attribute-set block is imported from its drawing file only when the
                        // database does not already contain it.
                        ObjectId _AttsatzId = AcObjectExtensions._Database.dtGetBlockTableRecordId(_db, _tr, _AttributsatzBlock);
                        if (_AttsatzId == ObjectId.Null)
                        {
                            AcObjectExtensions._Database.dtImportBlockDWG(_db,_tr,_AttributsatzDWG, out _AttsatzId);
                        }
                        List<AttributeDefinition> _atts = new List<AttributeDefinition>();
                        if (_AttsatzId != ObjectId.Null)
                        {
                            BlockTableRecord _btrOfAtts = (BlockTableRecord)_tr.GetObject(_AttsatzId, OpenMode.ForRead);
                            // Only attribute definitions are cloned from the attribute-set block;
                            // the clones are added to the new definition, and the originals are
                            // left in place.
                            foreach (ObjectId _BtrToCheckIds in _btrOfAtts)
                            {
                                Entity _ent = (Entity)_tr.GetObject(_BtrToCheckIds, OpenMode.ForRead);
                                if (_ent.GetType() == typeof(AttributeDefinition))
                                {
                                    _atts.Add((AttributeDefinition)_ent.Clone());
                                }
                                _ent.Close();
                            }
                            _btrOfAtts.Close();
                        }

                        BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_btrId, OpenMode.ForWrite);
                        // Renaming turns the anonymous block into a named one, so later placements
                        // of the same record reuse it through the else branch.
                        _btr.Name = _BlockName;
                        foreach (AttributeDefinition item in _atts)
                        {
                            _btr.dtAppendEntity(_tr,item);
                        }
                        _btr.Close();

                    }
                    else
                    {
                        // An existing definition is reused, and the reference is pointed at it
                        // instead of at the temporary block.
                        _br.BlockTableRecord = _ExistingBlockId;
                    }
              #endregion
                
                  #region Attribute sind vorhanden laden von Bauteildaten

                    // The reference must be in model space before attributes can be added to it
                    // and filled.
                    _ms.dtAppendEntity(_tr,_br);
                    _br.dtAddBlockAttributes(_tr);
                    Dictionary<string, string> _attValues = _CreatedBauteil.GetAttributValues();
                    // Attribute values come from the chosen record and are written into the
                    // reference's attributes by tag.
                    _br.AttributeCollection.dtSetAttributes(_tr, _attValues);

                #endregion

                    _ms.Close();


                // Only a completed position drag reaches this commit; a cancel returns earlier
                // without committing.
                _tr.Commit();
                _tr.Dispose();

            }
            // Runs only on the normal path; the cancel path unregisters the handler and
            // deactivates the snap itself.
            _doc.Editor.PointMonitor -= _pmeh;
            Autodesk.AutoCAD.DatabaseServices.CustomObjectSnapMode.Deactivate("pxOsnap");
            
        }
    }
}
