/*
 * Registers the pxBgToLout command, which copies a selection of model-space objects into a new
 * block on a new layer, inserts that block at a fixed offset from the originals, and lays out nine
 * viewports on the current layout that show the copy from five orthographic and four isometric
 * directions. The offset is stored once per drawing in a named dictionary and read back on later
 * runs, so every assembly copy is moved by the same vector. Geometry work runs in one transaction.
 * The per-viewport layer isolation and 2D visual style are then queued as command-line strings
 * after that transaction commits.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System;
using AcObjectExtensions;

using pxCommands.ToolMain;
using pxCommands.ViewPortBaugruppe;

using Autodesk.AutoCAD.Colors;

namespace pxCommands
{
    /// <summary>
    /// Uses _ed, _db, _doc and _Color without declaring them, so they come from the acMain base
    /// class.
    /// </summary>
    class SplitForBGLayout: pxCommands.acMain.acMain
    {
        /// <summary>
        /// Offset from an assembly's real position to its copy. It is reloaded from the drawing's
        /// dictionary on every run, so a value left over from an earlier drawing is replaced before
        /// use.
        /// </summary>
        private static Vector3d _AddVec;
        /// <summary>
        /// Key of the named dictionary that holds the offset vector, shared by SaveToDictionary and
        /// ReadFromDictionary.
        /// </summary>
        private static string _DictKeyForPXBGBASEVECTOR = "PXBGBASEVECTOR";

        [CommandMethod("pxBgToLout", CommandFlags.CommandLine)]
        public void cmdpxBGtoLayout()
        {
            SplitIt();

        }

        /// <summary>
        /// The two picked corners frame a 3x3 grid on the layout. The front view takes the middle
        /// cell, side, top and bottom views take the edge cells, and the isometric views take the
        /// corners.
        /// </summary>
        public static void SplitIt()
        {
            // Called first, ahead of every use of _ed, _db and _doc below.
            _myInit();

            PromptPointOptions opt1 = new PromptPointOptions("\nAnsichten Positionierung - Erster Punkt: ");
            PromptPointResult res1 = _ed.GetPoint(opt1);
            // Cancelling either point prompt ends the command before anything is changed.
            if (res1.Status != PromptStatus.OK) { return; }
            Point3d pt1 = res1.Value;
            PromptCornerOptions opt2 = new PromptCornerOptions("\nAnsichten Positionierung - Zweiter Punkt: ", pt1);
            opt2.UseDashedLine = true;
            res1 = _ed.GetCorner(opt2);
            if (res1.Status != PromptStatus.OK) { return; }
            Point3d pt2 = res1.Value;

            // Middle cell of the grid; every viewport position below is an offset from this point.
            Point3d ptm = pt1.dtGetMidPointTo(pt2);

            // Absolute values make the grid independent of which corner was picked first.
            double dYheight = Math.Abs(pt2.Y - pt1.Y);
            double dXwidth = Math.Abs(pt2.X - pt1.X);

            // Each grid cell is a third of the frame. For corners (0,0) and (300,210) the offsets
            // are 100 and 70.
            double dYoffset = dYheight / 3;
            double dXoffset = dXwidth / 3;

            //Ansichten Versatz-Vektoren
            Vector3d vecRechtsLinks = new Vector3d(dXoffset, 0, 0);    //RECHTS - LINKS SIGHT
            Vector3d vecOben = new Vector3d(0, dYoffset, 0);           //OBERE - UNTERE SIGHT

            // Half a cell, so a viewport centred at c spans from c+vecSubtract to c+vecAdd. With
            // the example this is ±(50,35), giving the middle viewport corners (100,70) and
            // (200,140).
            Vector3d vecAdd = new Vector3d((dXoffset * 0.5), (dYoffset * 0.5), 0);
            Vector3d vecSubtract = new Vector3d((dXoffset * 0.5)*-1, (dYoffset * 0.5)*-1, 0);

            // Switches to model space so the following selection picks model-space objects.
            using (Transaction trans = _db.TransactionManager.StartTransaction())
            {
                //Turn Off Paperlayout
                Application.SetSystemVariable("TILEMODE", 1);

                trans.Commit();
            }

            PromptSelectionResult selRes = _ed.dtSelectObjects("*", "\nBaugruppenelemente wählen: ");
            // Returning here leaves TILEMODE at 1 with no other changes made.
            if (selRes.Status != PromptStatus.OK) { return; }

            Point3d ptBlockIns = new Point3d();
            
            List<int> layoutViewport_numbers = new List<int>();
            List<double> scaleList = new List<double>();

            string newlayername = "";

            //Layout Variables
            using (Transaction trans = _db.TransactionManager.StartTransaction())
            {
                //create new Layer = to Block Layer !!---------------                
                Dictionary<string, ObjectId> layList = _db.dtGetLayers(trans);
                // Layer and block get the same name, so a candidate is skipped if either a layer
                // or a block already uses it.
                List<string> gblnames = _db.dtGetBlockNames(trans);

                string newlayerblockname = "BG_";
                // Candidates are BG_0001, BG_0002 and so on. If BG_0001 and BG_0002 exist, the
                // loop stops at BG_0003.
                int num = 1;
                newlayername = newlayerblockname + num.ToString().PadLeft(4, '0');
                while ((layList.ContainsKey(newlayername) || gblnames.Contains(newlayername)))
                {
                    num = num + 1;
                    newlayername = newlayerblockname + num.ToString().PadLeft(4, '0');
                }
                // Looked up once and assigned to every new viewport below.
                ObjectId autoLayoutLayerId = _db.dtGetLayerTableRecord(trans, "Mansfen");
                ObjectId bgLayerId = _db.dtAddLayer(trans, newlayername);
                LayerTableRecord bgLayerRec = (LayerTableRecord)bgLayerId.GetObject(OpenMode.ForWrite);
                bgLayerRec.Color = _Color.dtConvertToAcColor(0x6F); //111
                bgLayerRec.Close();

                List<Entity> newEnts = new List<Entity>();

                // The loop builds one bounding box over all selected objects and collects clones
                // placed on the new layer. The originals themselves are not moved.
                ObjectIdCollection idCol = selRes.dtToObjectIdCollection();
                // Min starts at MaxValue and max at MinValue, so the first object's extents always
                // replace both.
                double minX = double.MaxValue;
                double maxX = double.MinValue;
                double minY = double.MaxValue;
                double maxY = double.MinValue;
                double minZ = double.MaxValue;
                double maxZ = double.MinValue;
                foreach (ObjectId id in idCol)
                {
                    Entity ent = (Entity)id.GetObject(OpenMode.ForWrite);

                    Extents3d dbExtent = ent.GeometricExtents;
                    if (dbExtent.MinPoint.X < minX) { minX = dbExtent.MinPoint.X; }
                    if (dbExtent.MinPoint.Y < minY) { minY = dbExtent.MinPoint.Y; }
                    if (dbExtent.MinPoint.Z < minZ) { minZ = dbExtent.MinPoint.Z; }

                    if (dbExtent.MaxPoint.X > maxX) { maxX = dbExtent.MaxPoint.X; }
                    if (dbExtent.MaxPoint.Y > maxY) { maxY = dbExtent.MaxPoint.Y; }
                    if (dbExtent.MaxPoint.Z > maxZ) { maxZ = dbExtent.MaxPoint.Z; }

                    Entity ne = (Entity)ent.Clone();
                    ne.Layer = newlayername;
                    newEnts.Add(ne);
                    ent.Close();
                }

                //Blockeinfuegepinkt
                ptBlockIns = new Point3d((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2);

                //Neuen Block anlegen und einfuegen
                ObjectId id_BTrec = _db.dtAddBlock(trans, newlayername, newEnts, ptBlockIns);

                // Returns the zero vector when the dictionary holds no entry, which triggers the
                // one-time prompt below.
                _AddVec = ReadFromDictionary(trans);

                // Only an exactly zero vector counts as unset.
                if(_AddVec.Length == 0)
                {
                    string hinweisText = "Hinweis zur folgenden Abfrage:\nDie für das Layout erzeugten Kopien der gewählten Baugruppen, müssen im Modellbereich platziert sein,\ndamit die Ansichten generiert werden können.\nDamit die Zuordnung der Baugruppe zum tatsächlichen Einbauort auch nachträglich möglich ist, wird für\ndie Generierung der Baugruppen immer der gleiche Versatz gewählt.\n\nBei der folgenden Eingabe wählen Sie bitte den Punkt außerhalb der geplanten Geometrie so, dass genügend\nPlatz für die noch folgenden Baugruppen ist.\n\nDieser Vorgang ist einmalig je Zeichnung erforderlich.";
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(hinweisText);

                    Point3d pteins = new Point3d(ptBlockIns.X, ptBlockIns.Y, ptBlockIns.Z);

                    PromptPointOptions opt = new PromptPointOptions("\nVerschiebung der Baugruppen, Punkt wählen: ");
                    opt.BasePoint = pteins;
                    opt.UseBasePoint = true;
                    opt.UseDashedLine = true;
                    opt.AllowNone = false;
                    PromptPointResult res = _ed.GetPoint(opt);
                    if (res.Status != PromptStatus.OK)
                    {
                        // On cancel, the offset falls back to the drawing's extents diagonal times
                        // 10000, which places the copy far outside the existing geometry.
                        _AddVec = _db.Extmin.GetVectorTo(_db.Extmax).MultiplyBy(10000);
                    }
                    else { _AddVec = pteins.GetVectorTo(new Point3d(res.Value.X, res.Value.Y, 0)); }
                    
                    // Saved inside the same transaction, so it persists only if that transaction
                    // commits at its end.
                    SaveToDictionary(trans, _AddVec);
                }
                // Every copy is displaced by the same stored vector, so subtracting it from a
                // copy's position recovers where the assembly sits.
                ptBlockIns = ptBlockIns.Add(_AddVec);

                BlockReference bgBlkRef = new BlockReference(ptBlockIns, id_BTrec);
                bgBlkRef.Layer = newlayername;
                
                //in ModelSpace einfuegen
                BlockTableRecord modelSpace = _db.dtGetModelSpace(trans);
                modelSpace.dtAppendEntity(trans, bgBlkRef);
                bgBlkRef.Close();
                modelSpace.Close();

                //Turn On Paperspace
                using (Transaction Trans = _db.TransactionManager.StartTransaction())
                {
                    // Back to paper space, so the viewports created below belong to the current
                    // layout.
                    Application.SetSystemVariable("TILEMODE", 0);
                    Trans.Commit();
                }

                //In Layouts Freeze Layer
                Dictionary<string, ObjectId> dict = _db.dtGetLayouts(trans);
                // Hides the new layer in every viewport that already exists in any layout, so the
                // copy appears only in the viewports created by this run.
                foreach (KeyValuePair<string, ObjectId> layout_item in dict)
                {
                    Layout lo = (Layout)layout_item.Value.GetObject(OpenMode.ForWrite);

                    //ViewPorts im Layout
                    ObjectIdCollection ids = lo.GetViewports();

                    foreach (ObjectId idd in ids)
                    {
                        Viewport vp = (Viewport)idd.GetObject(OpenMode.ForWrite);

                        // The new layer is added to the viewport's existing frozen list, so layers
                        // already frozen there stay frozen.
                        ObjectIdCollection lay_temp = vp.GetFrozenLayers();
                        lay_temp.Add(bgLayerId);
                        vp.FreezeLayersInViewport(lay_temp.GetEnumerator());
                        vp.Close();
                    }

                    lo.Close();
                }

                //3D Viewports im PaperSpace
                {
                    //Lagemarke Zeichnungsmitte                    
                    Point3d OrigCenDown = ptm;

                    //=============LAGEMARKE=CENTERVIEWPORTS========
                    Point3d vpCenter = OrigCenDown;
                    // Each view class gets the copy's insertion point as its target and the two
                    // cell corners. SetScale derives a fit from the copy's bounding-box sizes, and
                    // Number is kept so CVPORT can address the viewport later.
                    BGViewPort_FrontView vpCenDown = new BGViewPort_FrontView(ptBlockIns, vpCenter.Add(vecSubtract), vpCenter.Add(vecAdd));
                    vpCenDown.SetScale((maxX - minX), (maxY - minY), (maxZ - minZ));
                    vpCenDown.SetLayer(autoLayoutLayerId);
                    scaleList.Add(vpCenDown.Scale);
                    layoutViewport_numbers.Add(vpCenDown.Number);

                    //Linke Ansicht, rechts der Lagemarke
                    vpCenter = OrigCenDown.Add(vecRechtsLinks);
                    BGViewPort_LeftView vpCenL = new BGViewPort_LeftView(ptBlockIns, vpCenter.Add(vecSubtract), vpCenter.Add(vecAdd));
                    vpCenL.SetScale((maxX - minX), (maxY - minY), (maxZ - minZ));
                    vpCenL.SetLayer(autoLayoutLayerId);
                    scaleList.Add(vpCenL.Scale);
                    layoutViewport_numbers.Add(vpCenL.Number);

                    //Rechte Ansicht, links der Lagemarke
                    vpCenter = OrigCenDown.Add(vecRechtsLinks.Negate());
                    BGViewPort_RightView vpCenR = new BGViewPort_RightView(ptBlockIns, vpCenter.Add(vecSubtract), vpCenter.Add(vecAdd));
                    vpCenR.SetScale((maxX - minX), (maxY - minY), (maxZ - minZ));
                    vpCenR.SetLayer(autoLayoutLayerId);
                    scaleList.Add(vpCenR.Scale);
                    layoutViewport_numbers.Add(vpCenR.Number);

                    //Obere Ansicht, unterhalb der Lagemarke
                    vpCenter = OrigCenDown.Add(vecOben.Negate());
                    BGViewPort_TopView vpCenT = new BGViewPort_TopView(ptBlockIns, vpCenter.Add(vecSubtract), vpCenter.Add(vecAdd));
                    vpCenT.SetScale((maxX - minX), (maxY - minY), (maxZ - minZ));
                    vpCenT.SetLayer(autoLayoutLayerId);
                    scaleList.Add(vpCenT.Scale);
                    layoutViewport_numbers.Add(vpCenT.Number);

                    //Untere Ansicht, oberhalb der Lagemarke
                    vpCenter = OrigCenDown.Add(vecOben);
                    BGViewPort_BottomView vpCenB = new BGViewPort_BottomView(ptBlockIns, vpCenter.Add(vecSubtract), vpCenter.Add(vecAdd));
                    vpCenB.SetScale((maxX - minX), (maxY - minY), (maxZ - minZ));
                    vpCenB.SetLayer(autoLayoutLayerId);
                    scaleList.Add(vpCenB.Scale);
                    layoutViewport_numbers.Add(vpCenB.Number);                    

                    //=========SKALIERUNG====================
                    scaleList.Sort();
                    double smallestScale = scaleList[0];

                    //alle Ansichten auf kleinsten Scale-Faktor
                    vpCenDown.SetScale(smallestScale);
                    vpCenL.SetScale(smallestScale);
                    vpCenR.SetScale(smallestScale);
                    vpCenT.SetScale(smallestScale);
                    vpCenB.SetScale(smallestScale);
                    vpCenDown.Close();
                    vpCenL.Close();
                    vpCenR.Close();
                    vpCenT.Close();
                    vpCenB.Close();

                    //Sideview Isometric 
                    List<Vector3d> VecList = new List<Vector3d>();
                    // Direction i pairs with corner cell i of PtList. (1,1,1) goes to the cell
                    // below and right of the centre, (-1,1,1) above and right, (1,-1,1) below and
                    // left, and (-1,-1,1) above and left.
                    VecList.Add(new Vector3d(1, 1, 1));
                    VecList.Add(new Vector3d(-1, 1, 1));
                    VecList.Add(new Vector3d(1, -1, 1));
                    VecList.Add(new Vector3d(-1, -1, 1));

                    int cntr = 0;

                    //Positionen der isometrischen Ansichten um die Lagemarke
                    List<Point3d> PtList = new List<Point3d>();
                    PtList.Add( OrigCenDown.Add(vecOben.Negate()).Add(vecRechtsLinks));
                    PtList.Add(OrigCenDown.Add(vecOben).Add(vecRechtsLinks));
                    PtList.Add(OrigCenDown.Add(vecOben.Negate()).Add(vecRechtsLinks.Negate()));
                    PtList.Add(OrigCenDown.Add(vecOben).Add(vecRechtsLinks.Negate()));
                    foreach(Vector3d viewvec in VecList)
                    {
                        Point3d isoCenter = PtList[cntr];
                        cntr = cntr + 1;

                        BGViewPort_NonOrthoView vp_Non = new BGViewPort_NonOrthoView(ptBlockIns, viewvec, isoCenter.Add(vecSubtract), isoCenter.Add(vecAdd));
                        // Isometric views keep their own fitted scale and are not included in the
                        // shared orthographic scale.
                        vp_Non.SetScale((maxX - minX), (maxY - minY), (maxZ - minZ));
                        vp_Non.SetLayer(autoLayoutLayerId);
                        layoutViewport_numbers.Add(vp_Non.Number);
                        vp_Non.Close();
                    }

                    // Commits blocks, layer, dictionary entry and viewports together. An exception
                    // before this point leaves none of them in the drawing.
                    trans.Commit();
                }

            }//Using Transaction

            //LAYOUT-ERSTELLUNG 
            foreach (int vpNum in layoutViewport_numbers)
            {
                // Runs after the transaction, so the viewports exist when the queued strings
                // execute. For each recorded viewport number it activates that viewport in model
                // space and sets it current.
                _doc.SendStringToExecute("_mspace ", true, false, true);
                _doc.SendStringToExecute("CVPORT ", true, false, true);
                _doc.SendStringToExecute(vpNum + " ", true, false, true);

                // VPLAYER freezes every layer in the current viewport and then thaws only the new
                // BG layer, so each new viewport shows the copy alone.
                _doc.SendStringToExecute("_vplayer ", true, false, true);
                _doc.SendStringToExecute("_f ", true, false, true);
                _doc.SendStringToExecute("*\n", true, false, true);
                _doc.SendStringToExecute("_c ", true, false, true);
                _doc.SendStringToExecute("_t ", true, false, true);
                _doc.SendStringToExecute(newlayername + "\n", true, false, true);
                _doc.SendStringToExecute("_c ", true, false, true);
                // The blank entry ends the VPLAYER prompt sequence.
                _doc.SendStringToExecute(" ", true, false, true);

                // Sets the 2D visual style in the current viewport.
                _doc.SendStringToExecute("_-visualstyles ", true, false, true);
                _doc.SendStringToExecute("_c ", true, false, true);
                _doc.SendStringToExecute("_2d ", true, false, true);

                // Returns to paper space so the next iteration's _mspace and CVPORT start from the
                // same state.
                _doc.SendStringToExecute("_pspace ", true, false, true);
            }


        }

        /// <summary>
        /// Writes the vector as three numbers into an Xrecord stored under the key "VECTOR". A
        /// second save replaces that entry instead of adding another. If no dictionary id is
        /// returned, nothing is written.
        /// </summary>
        private static void SaveToDictionary(Transaction _t, Vector3d _Vector)
        {
            ObjectId DictId = _db.dtGetOrCreateDictionary(_t, _DictKeyForPXBGBASEVECTOR);
            if (DictId != ObjectId.Null)
            {
                DBDictionary DictObj = _t.GetObject(DictId, OpenMode.ForWrite) as DBDictionary;

                Xrecord dictResultBuffer = AcObjectExtensions.Helper.MakeXRecord(new object[] { _Vector.X, _Vector.Y, _Vector.Z });
                DictObj.SetAt("VECTOR", dictResultBuffer);
                dictResultBuffer.Close();

                DictObj.Close();
            }
        }
        /// <summary>
        /// Reads every entry of the offset dictionary and keeps only values with group code 1040.
        /// Each entry is decoded in turn, so the last one wins. An empty dictionary or a null id
        /// yields the zero vector.
        /// </summary>
        private static Vector3d ReadFromDictionary(Transaction _t)
        {
            Vector3d returnvalue = new Vector3d();

            ObjectId DictId = _db.dtGetOrCreateDictionary(_t, _DictKeyForPXBGBASEVECTOR);
            if (DictId != ObjectId.Null)
            {
                DBDictionary dict = _t.GetObject(DictId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in dict)
                {
                    ObjectId xrecId = entry.Value;
                    Xrecord xrec = _t.GetObject(xrecId, OpenMode.ForRead) as Xrecord;

                    List<double> list = new List<double>();
                    foreach (TypedValue tv in xrec.Data)
                    {
                        string stringValue;
                        switch (tv.TypeCode)
                        {
                            case 1001:
                            // String codes are read and discarded, so they do not affect the
                            // returned vector.
                            case 1000:
                            case 1003:
                                stringValue = (string)tv.Value;
                                break;
                            case 1040:
                                list.Add(System.Convert.ToDouble(tv.Value));
                                break;
                            default:
                                break;
                        }

                    }
                    // Takes the first three 1040 values in order as X, Y and Z. An entry with
                    // fewer than three such values throws here.
                    returnvalue = new Vector3d(list[0], list[1], list[2]);
                }
                dict.Close();
            }


            return returnvalue;
        }
    }

}
