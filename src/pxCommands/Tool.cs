using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using acApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using AcObjectExtensions;

namespace pxCommands
{
    /// <summary>
    /// Shared command helpers: bend-with-sleeve geometry, and locking or unlocking a drawing by
    /// swapping pipeline-layer block content into anonymous blocks and back.
    /// </summary>
    class Tool : acMain.acMain
    {
        /// <summary>
        /// Key of the named-object dictionary that maps each anonymous block's handle string to the
        /// original block name; unlock can only restore blocks recorded here.
        /// </summary>
        static string _DictKeyForLockConvert = "PXLOCKCONVERT";

        /// <summary>
        /// The sleeve length passed to GetPxObjects is _sizeMuffe, the same value as the sleeve
        /// diameter, so the sleeve cylinder is as long as its diameter.
        /// </summary>
        public static void RunTool(double _size, double _sizeMuffe, double _radius, double _winkel)
        {

            pxCommands.acMain.acMain._myInit();
            
            // Starten einer Transaktion
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                // Objekte erstellen
                ObjectId bId = CollectToUnnamedBlock(GetPxObjects(_size, _radius, _sizeMuffe, _sizeMuffe, _winkel ));
                // Inserted at the origin; the jig moves it, and it only reaches model space after
                // Drag returns.
                BlockReference blkRef = new BlockReference(new Point3d(0,0,0), bId);
                BlockRefAlignedPositionJig jig = new BlockRefAlignedPositionJig(blkRef);
                
                // Jig an den Editor übergeben
                // A cancelled drag places nothing.
                if (pxCommands.ToolMain.mInitialize._ed.Drag(jig).Status != PromptStatus.OK)
                {
                    return;
                }

                // Objekt veröffentlichen
                BlockTableRecord modelSpace = _Database.dtGetModelSpace(pxCommands.ToolMain.mInitialize._db, acTrans);
                _BlockTableRecord.dtAppendEntity(modelSpace, acTrans, blkRef);
                modelSpace.Close();
                acTrans.Commit();
            }
        }

        #region / Erstellen von Hauptobjekten
        /// <summary>
        /// Sleeve cylinder runs from Z=0 to Z=_lengthMuffe, and the bend starts at its top; e.g.
        /// radius 500 puts the arc centre at X=-500, so the arc begins at (0,0,_lengthMuffe) after
        /// alignment. _DNrohr and _DNmuffe are diameters and _winkel is in degrees.
        /// </summary>
        public static List<Entity> GetPxObjects(double _DNrohr, double _BiegeRadius, double _DNmuffe, double _lengthMuffe, double _winkel)
        {
            // Die Blaupause für den Bogen

            // Punkt 0
            Point3d p0 = new Point3d(-1*_BiegeRadius, 0, 0); //P.0

            // Arc für den Bogen        
            Arc _arc = new Arc(p0, _BiegeRadius, 0, _winkel * Math.PI / 180);

            // Matrix erstellen zum Anpassen der Position des Arcs im 3D-Raum
            Matrix3d m = Matrix3d.AlignCoordinateSystem(
                new Point3d(0,0,0),
                Vector3d.XAxis, Vector3d.ZAxis, Vector3d.YAxis,
                new Point3d(0,0,_lengthMuffe),
                Vector3d.XAxis,Vector3d.YAxis, Vector3d.ZAxis);

            // Übergabe der Matrix and den Arc
            _arc.TransformBy(m);

            // Achse des Bogens
            Line _Achse = new Line(new Point3d(0, 0, 0), new Point3d(0, 0, _lengthMuffe));

            // Rohrkreis
            Circle _circleRohr = new Circle(new Point3d(0, 0, _lengthMuffe), Vector3d.ZAxis, _DNrohr / 2);
            Circle _circleGross = new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, _DNmuffe / 2);
            
            // Kreis extrudieren
            Solid3d _solidgross = _circleGross.dtExtrude(_lengthMuffe);

            // rohr entlang bogen extrudieren
            Solid3d _solRohr = _circleRohr.dtExtrudeAlongPath(_arc);

            // * "Boolean Unite" zwischen _solRohr und _solgross 
            _solidgross.BooleanOperation(BooleanOperationType.BoolUnite, _solRohr);

            // Ergebnisliste erstellen
            List<Entity> _ents = new List<Entity>();
            // The profile circles, axis and path arc are returned along with the solid, so they
            // end up in the block too; the bend solid is merged into the sleeve solid and not
            // listed on its own.
            _ents.Add(_circleRohr);
            _ents.Add(_Achse);
            _ents.Add( _circleGross );
            _ents.Add( _arc );
            _ents.Add( _solidgross );

            return _ents;
        }

        /// <summary>
        /// Uses its own committed transaction, so the block exists before the caller creates a
        /// reference to it.
        /// </summary>
        public static ObjectId CollectToUnnamedBlock(List<Entity> _ents)
        {
            ObjectId bId = ObjectId.Null;
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                bId = _Database.dtAddUnnamedBlock(pxCommands.ToolMain.mInitialize._db, acTrans, "U", _ents);
                acTrans.Commit();
            }
            return bId;
        }

        /// <summary>
        /// Aktualisierung der Objekte im Blcok mit den Parametern von _command_PromptFor_BogenStat
        /// </summary>
        /// <param name="_BlockTableRecordId"> Id des Blocks</param>
        /// <param name="_DNrohr"> DN in mm für das Haupt-Rohr </param>
        /// <param name="_BiegeRadius"> Radius des Bogens</param>
        /// <param name="_DNmuffe"> DN der Muffe (Formrohr) .. bezogen auf den äußeren Rohrmittel Punkten (AGFW)</param>
        /// <param name="_lengthMuffe"> Gesamtlänge der Muffe (incl. Achtung: Hier bitte nur die Bauteillänge eingeben.. ohne Endkappen) </param>
        /// <param name="_winkel"> Winkel in Grad des Biegebogen im Block</param>
        public static void UpdateBlockTableRecord(ObjectId _BlockTableRecordId, double _DNrohr, double _BiegeRadius, double _DNmuffe, double _lengthMuffe, double _winkel)
        {
            // Mittels transaktionsmanager die TopTransaktion ziehen.
            // Normalerweise würde hier eine neue Transaktion gestartet (mit "using"-Anweisung).. das wäre aber quatsch, weil die Blöcke ja bereits geöffnet sind.

            Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.TopTransaction;

            // Expects an open top transaction; with none, TopTransaction is null and this call
            // fails.
            BlockTableRecord btr = (BlockTableRecord)acTrans.GetObject(_BlockTableRecordId, OpenMode.ForWrite);
            
            // Löschen aller Objekte in der Gruppe
            foreach (ObjectId id in btr)
            {
                // Every entity in the block is assumed to be an Entity; another object type would
                // fail the cast.
                Entity ent = (Entity)acTrans.GetObject(id, OpenMode.ForWrite);
                ent.Erase();
            }

            // Neue Objekte in den Bogen-Block schreiben
            List<Entity> _ents = GetPxObjects(_DNrohr, _BiegeRadius, _DNmuffe, _lengthMuffe, _winkel);

            // New geometry replaces the erased one in the same block, so existing references show
            // the new bend without being touched.
            foreach (Entity ent in _ents)
            {
                // ent an btr "anhängen"
                _BlockTableRecord.dtAppendEntity(btr, acTrans, ent);                
                // Schließen
                ent.Close();
            }
            btr.Close();
   
        }
        #endregion

        #region / Jig-Events
        /// <summary>
        /// Selects a fixed 10x10 window around the origin, not around the cursor, and only reports
        /// the count.
        /// </summary>
        static void _ed_PromptingForPoint(object sender, PromptPointOptionsEventArgs e)
        {
            // Einfügeposition an Umrisse ausrichten

            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            
            Point3d pDown = new Point3d(0, 0, 0);
            Point3d pUp = pDown.Add(new Vector3d(5, 5, 0));
            Point3d pDD = pDown.Add(new Vector3d(-5, -5, 0));
            

            ObjectIdCollection outputObjIds = _EditorSelectionSet.dtSelectWindow(ed, pDD, pUp, true);

            if (outputObjIds != null && outputObjIds.Count > 0)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(outputObjIds.Count.ToString());
                return;
            }
            else
            {
                ed.WriteMessage("\n" + pUp.X.ToString());
            }
 
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        static void _ed_Dragging(object sender, DraggingEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Three steps, each in its own transaction: redirect pipeline-layer block references to
        /// anonymous copies, move pipeline-layer model-space entities into one anonymous block,
        /// then purge the now unused named blocks.
        /// </summary>
        public static void LockDrawing ()
        {
            
            pxCommands.acMain.acMain._myInit();
            
            // Any answer other than exactly "Nein" counts as yes.
            PromptResult pr = _Editor.dtGetYesNo(pxCommands.ToolMain.mInitialize._ed, "Wollen Sie die Zeichnung wirklich sperren?", false);

            if (pr.Status != PromptStatus.OK) return;
            // The comparison is case sensitive and uses the German keyword.
            if (pr.StringResult == "Nein") return;

            // Layer names are compared against ent.Layer.ToUpper(), so this list must hold
            // upper-case names.
            List<string> _LeitungLayerNames = LayerHandling.clLayerManagement.GetLeitungLayerNamen(true);
            
            // Sicherheitshalber noch mal nachfragen
            DialogResult res = MessageBox.Show("Möchten Sie die Zeichnung wirklich sperren?", "Zeichnung sperren", MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
            // A second confirmation, since the lock renames blocks and only the convert dictionary
            // can undo it.
            if (res == DialogResult.No) return;
            
            ObjectIdCollection _btrs;
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {   
                // false requests named block records; unlock passes true for the anonymous ones.
                _btrs = _Database.dtGetBlockTableRecords(pxCommands.ToolMain.mInitialize._db, acTrans, false);
                foreach (ObjectId _btrId in _btrs)
                    CloneBtrToUnnamedBtr(_btrId, _LeitungLayerNames);
                
                acTrans.Commit();
            }

            // Transaktion starten
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                // ModelSpace-Blocktabellensatz holen
                BlockTableRecord msBtr = _Database.dtGetModelSpace(pxCommands.ToolMain.mInitialize._db, acTrans);

                // UnnamedBlock vorbereiten
                List<Entity> _ents = new List<Entity>();
                // Entities are cloned out and erased; the clones go into one anonymous block so
                // that they cannot be picked one by one.
                foreach (ObjectId idObj in msBtr)
                {
                    Entity ent = (Entity)acTrans.GetObject(idObj, OpenMode.ForWrite);
                    
                    // Objekt an den Unnamed-Block anfügen, wenn es sich um ein Objekt im DRGL-Layer handelt
                    if (_LeitungLayerNames.Contains(ent.Layer.ToUpper()))
                    {
                        // Object clonen, anhängen, löschen
                        _ents.Add((Entity)ent.Clone());
                        ent.Erase();
                    }

                    // Close inside a transaction is effectively a no-op; the commit ends the
                    // object access.
                    ent.Close();
                }

                
                // Unnamed-Block anlegen
                ObjectId ubtrId = _Database.dtAddUnnamedBlock(pxCommands.ToolMain.mInitialize._db, acTrans, "X", _ents);

                // Minsert-Block erzeugen und anhängen
                MInsertBlock minsert = new MInsertBlock(new Point3d(0, 0, 0), ubtrId, 2, 2, 0, 0);
                // A 2x2 MInsert with zero spacing stacks four copies at the same place, and
                // MInsert blocks cannot be exploded by the usual command.
                _BlockTableRecord.dtAppendEntity(msBtr, acTrans, minsert);

                minsert.Close();
                msBtr.Close();

                acTrans.Commit();
            }

            // purge-Aufräumen
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                _Database.dtPurge(pxCommands.ToolMain.mInitialize._db, acTrans);
                acTrans.Commit();
            }

        }

        /// <summary>
        /// Reverses LockDrawing: rebuild named blocks from the recorded anonymous ones, explode
        /// every MInsert of an anonymous block in model space, then purge.
        /// </summary>
        public static void UnLockDrawing ()
        {
            pxCommands.acMain.acMain._myInit();

            List<string> _LeitungLayerNames = LayerHandling.clLayerManagement.GetLeitungLayerNamen(true);

            // Zuerst... NamenZuordnung aus der Tabelle laden...
            Dictionary<string, string> _NameZuordnung;
            // Laden der UnnamedBlocktableRecords
            ObjectIdCollection _ubtrs;
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                _NameZuordnung = ReadFromConvertTable(acTrans);
               
                // Anonymous blocks not listed in the convert dictionary are skipped inside
                // CloneBtrFromUnnamedBtr.
                _ubtrs = _Database.dtGetBlockTableRecords(pxCommands.ToolMain.mInitialize._db, acTrans, true);
                foreach (ObjectId _ubtrId in _ubtrs)
                    CloneBtrFromUnnamedBtr(_ubtrId, _NameZuordnung);

                acTrans.Commit();
            }

            

            // Transaktion starten
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                // ModelSpace-Blocktabellensatz holen
                BlockTableRecord msBtr = _Database.dtGetModelSpace(pxCommands.ToolMain.mInitialize._db, acTrans);

                List<Entity> _ents = new List<Entity>();
                foreach (ObjectId idObj in msBtr)
                {
                    Entity ent = (Entity)acTrans.GetObject(idObj, OpenMode.ForWrite);

                    // Exact type match on an MInsert of an anonymous block, as LockDrawing makes
                    // it; MInserts of named blocks stay.
                    if (ent.GetType() == typeof(MInsertBlock) && ((BlockTableRecord)acTrans.GetObject(((MInsertBlock)ent).BlockTableRecord, OpenMode.ForRead)).IsAnonymous)
                    {
                        MInsertBlock minsert = (MInsertBlock)ent;
                        // Rows or columns at zero spacing are identical copies (the lock stacks four),
                        // so only one of them comes back.
                        if (minsert.RowSpacing == 0)
                        {
                            minsert.Rows = 1;
                        }
                        if (minsert.ColumnSpacing == 0)
                        {
                            minsert.Columns = 1;
                        }
                        minsert.ExplodeToOwnerSpace();
                        ent.Erase();
                    }
                    ent.Close();
                }
                msBtr.Close();

                acTrans.Commit();
            }

            // purge-Aufräumen
            using (Transaction acTrans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                _Database.dtPurge(pxCommands.ToolMain.mInitialize._db, acTrans);
                acTrans.Commit();
            }

            
        }

        #region / UnnamedBtr Arbeiten


        /// <summary>
        /// Copies a block's content into an anonymous block at the same origin and repoints only
        /// references on pipeline layers; others keep the named block. Returns ObjectId.Null for
        /// empty blocks.
        /// </summary>
        private static ObjectId CloneBtrToUnnamedBtr(ObjectId _btrIdToClone, List<string> _LeitungLayerNames)
        {
            Database _db = _btrIdToClone.Database;

            ObjectId _UBtrId = ObjectId.Null;
            using (Transaction acTrans = _db.TransactionManager.StartTransaction())
            {
                List<Entity> _ents = new List<Entity>();

                BlockTableRecord btr = (BlockTableRecord)acTrans.GetObject(_btrIdToClone, OpenMode.ForRead);
                string origName = btr.Name;
                foreach (ObjectId id in btr)
                {
                    Entity ent = (Entity)acTrans.GetObject(id, OpenMode.ForWrite);
                    Entity entClone = (Entity)ent.Clone();
                    _ents.Add(entClone);

                    ent.Close();
                }

                if (_ents.Count > 0)
                {
                    _UBtrId = _db.dtAddUnnamedBlock(acTrans, "X", _ents, btr.Origin);

                    // The handle string is the dictionary key, so unlock can find the original
                    // name from the anonymous block's handle.
                    string UBtrName = _UBtrId.Handle.ToString();
                    ObjectIdCollection _bRefs = btr.GetBlockReferenceIds(true, true);
                    btr.Close();

                    // Intern den neuen Namnen im Table SaveToConvertTables
                    SaveToConvertTable(acTrans, origName, UBtrName);


                    // BTR der BlockReferences ändern...
                    foreach (ObjectId id in _bRefs)
                    {
                        BlockReference _bRef = (BlockReference)acTrans.GetObject(id, OpenMode.ForWrite);
                        if (_LeitungLayerNames.Contains(_bRef.Layer.ToUpper()))
                        {
                            _bRef.BlockTableRecord = _UBtrId;
                        }
                        _bRef.Close();
                    }

                }

                acTrans.Commit();
            }

            return _UBtrId;
        }

        private static void CloneBtrFromUnnamedBtr(ObjectId _ubtrIdToClone, Dictionary<string, string> _NamenZuordnung)
        {
            Database _db = _ubtrIdToClone.Database;

            using (Transaction acTrans = _db.TransactionManager.StartTransaction())
            {
                List<Entity> _ents = new List<Entity>();

                BlockTableRecord btr = (BlockTableRecord)acTrans.GetObject(_ubtrIdToClone, OpenMode.ForRead);
                string btrName = btr.Name;

                // Reset-Status aus den Namenzuordnungen der Tabelle...
                if (_NamenZuordnung.ContainsKey(_ubtrIdToClone.Handle.ToString()))
                {
                    foreach (ObjectId id in btr)
                    {
                        Entity ent = (Entity)acTrans.GetObject(id, OpenMode.ForWrite);
                        Entity entClone = (Entity)ent.Clone();
                        _ents.Add(entClone);

                        ent.Close();
                    }

                    if (_ents.Count > 0)
                    {
                        // Adding under the original name assumes purge removed the old block; if
                        // it still exists, the name clashes.
                        ObjectId _btrId = _db.dtAddBlock(acTrans, _NamenZuordnung[_ubtrIdToClone.Handle.ToString()], _ents, btr.Origin);
                        
                        ObjectIdCollection _bRefs = btr.GetBlockReferenceIds(true, true);
                        btr.Close();

                        // BTR der BlockReferences ändern...
                        foreach (ObjectId id in _bRefs)
                        {
                            BlockReference _bRef = (BlockReference)acTrans.GetObject(id, OpenMode.ForWrite);
                            // Unlike the lock step, every reference is repointed, with no layer
                            // filter.
                            _bRef.BlockTableRecord = _btrId;
                            _bRef.Close();
                        }

                    }
                }

                acTrans.Commit();
            }
        }
        #endregion

        #region / Convert-Routinen
        /// <summary>
        /// SetAt under an existing key replaces the earlier mapping.
        /// </summary>
        private static void SaveToConvertTable(Transaction _t, string _origName, string _UnnamedName)
        {

            ObjectId _DictId = _DbDictionary.dtGetOrCreateDictionary(pxCommands.ToolMain.mInitialize._db, _t, _DictKeyForLockConvert);
            
            if (_DictId != ObjectId.Null)
            {
                DBDictionary _dict = (DBDictionary)_t.GetObject(_DictId, OpenMode.ForWrite);

                Xrecord xRec = Helper.MakeXRecord(new object[] { _origName });
                _dict.SetAt(_UnnamedName, xRec);

                xRec.Close();
                _dict.Close();

                
            }
        }

        private static Dictionary<string, string> ReadFromConvertTable(Transaction _t)
        {
            Dictionary<string, string> _NamenZuordnung = new Dictionary<string, string>();

            ObjectId _DictId = _DbDictionary.dtGetOrCreateDictionary(pxCommands.ToolMain.mInitialize._db, _t, _DictKeyForLockConvert);

            if (_DictId != ObjectId.Null)
            {
                DBDictionary _dict = (DBDictionary)_t.GetObject(_DictId, OpenMode.ForRead);

                foreach (DBDictionaryEntry item in _dict)
                {
                    String _key = item.Key;           // Name des uBtr
                    ObjectId _value = item.Value;     // Xrecord-ObjectId

                    Xrecord _xRec = (Xrecord)_t.GetObject(_value, OpenMode.ForRead);

                    String origName = "";
                    foreach (TypedValue data in _xRec.Data)
                    {
                        // Type code 1 is the DXF text code; the last such value wins, and a record
                        // without one maps to an empty name.
                        if (data.TypeCode == 1)
                        {
                            origName = (string)data.Value;
                        }
                    }

                    // Add throws on a duplicate key; dictionary keys are unique, so this cannot
                    // occur here.
                    _NamenZuordnung.Add(_key, origName);
                }

                _dict.Close();
            }


            return _NamenZuordnung;
        }

        #endregion
    }
}
