/*
 * Adds AutoCAD commands and AutoLISP functions for layout plot settings, nested block counts,
 * block listings, machine identifiers, INI files, strings, the clipboard, a folder dialog and a
 * point-in-polygon test. GetBlock is the shared scan of the block table. It returns names, hex
 * handles and contained entity handles in parallel arrays, which the layout copy, the block
 * counter and the Lisp block query read by position. The block counter builds a name-to-parents
 * table with BlockAround and BlockInBlock, then walks it from model space with GetAnzahlOverMS,
 * adding into the static _summe, so the sum must be reset before each walk. INI sections and keys
 * are read line by line, and values go through the Win32 profile calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections.Specialized;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Collections;
using System.Security.Cryptography;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.PlottingServices;

namespace DT_LispExtension
{
    /// <summary>
    /// Every member is static except DT_INI_WriteKey and the two ReDim helpers, so most entry
    /// points run without an instance of the class.
    /// </summary>
    public class DTLispExtension
    {
        /// <summary>
        /// These initialisers run whenever an instance is created, so they hold the working
        /// database and the active editor of that moment; static members cannot reach them.
        /// </summary>
        Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        #region Layout
        /// <summary>
        /// Copies the plot settings of the current layout onto every other layout of the drawing.
        /// Objects are opened with Open and closed by hand rather than through a transaction, so
        /// each Open below has a matching Close, and the master layout stays open for the whole
        /// loop.
        /// </summary>
        [CommandMethod("CopyLayoutSettings")]
        public static void DT_LayoutsettingsCopy()
        {
            Database database = HostApplicationServices.WorkingDatabase;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            LayoutManager layoutMgr = LayoutManager.Current;

            // CurrentLayout gives the layout name, for example Layout1. It is replaced below by
            // the name of the layout's block record, because GetBlock lists block record names
            // such as *Paper_Space.
            string currentLayoutName = layoutMgr.CurrentLayout;

            // Filter 5 keeps only layout block records and never reads the pattern, so null is
            // accepted here. Entry [0][0] holds the names and [1][0] the hex handles, both in
            // block table order.
            string[][][] layoutBlocks = GetBlock(5, null);

            //Get Master Layout
            ObjectId idCurLayout = layoutMgr.GetLayoutId(currentLayoutName);
            // The master is read here and used as the settings source for every target, so it is
            // closed only after the last target.
            Layout LayoutMain = (Layout)idCurLayout.Open(OpenMode.ForRead);
            ObjectId idlayoutMainBtr = LayoutMain.BlockTableRecordId;

            BlockTableRecord layoutMainBtr = (BlockTableRecord)idlayoutMainBtr.Open(OpenMode.ForRead);
            currentLayoutName = layoutMainBtr.Name;
            layoutMainBtr.Close();

            //Blocke holen
            for (int i = 0; i < layoutBlocks[0][0].Length; i++)
            {
                string strLayoutName = layoutBlocks[0][0][i];

                if (strLayoutName == currentLayoutName)
                {
                    // GetBlock stored handles as hex text, so base 16 turns them back into
                    // numbers; the text 1F gives 31. The next loop repeats this conversion for
                    // each target.
                    Handle handle = new Handle(System.Convert.ToInt64(layoutBlocks[1][0][i], 16));
                    // The first argument is false, so no new id is made for a handle the database
                    // lacks; the last argument is passed as 0.
                    ObjectId layoutBlockId = database.GetObjectId(false, handle, 00);
                }
            }

            // Second pass over the same list: every layout block record whose name differs from
            // the master's receives the master's settings. Model space is a layout record too, so
            // it is included whenever a paper layout is current.
            for (int i = 0; i < layoutBlocks[0][0].Length; i++)
            {
                string strLayoutName = layoutBlocks[0][0][i];

                if (strLayoutName != currentLayoutName)
                {
                    //Handle Brechnen
                    Handle handle = new Handle(System.Convert.ToInt64(layoutBlocks[1][0][i], 16));
                    ObjectId layoutBlockId = database.GetObjectId(false, handle, 00);

                    //Layout holen
                    BlockTableRecord targetBtr = (BlockTableRecord)layoutBlockId.Open(OpenMode.ForRead, false);
                    // The block record only points to its layout, and the plot settings live on
                    // the Layout object. The id is therefore taken and the record closed before
                    // the layout is opened.
                    ObjectId targetLayoutId = targetBtr.LayoutId;
                    targetBtr.Close();

                    // Opened for write because CopyFrom and AddToPlotSettingsDictionary change it;
                    // it must be closed at the end of each pass.
                    Layout targetLayout = (Layout)targetLayoutId.Open(OpenMode.ForWrite);
                    

                    //Print Config Neu
                    PlotSettings settingNeu = new PlotSettings(LayoutMain.ModelType);
                    // A fresh PlotSettings with the master's model-type flag takes the master's
                    // values through CopyFrom, and the target is filled from it rather than from
                    // the master object.
                    settingNeu.CopyFrom(LayoutMain);
                    PlotInfo plotInfo = new PlotInfo();
                    // The validator checks the copied settings as overrides for the master layout
                    // before anything is written to a target.
                    plotInfo.Layout = LayoutMain.ObjectId; // Bei Master Layout muss diese stehen

                    plotInfo.OverrideSettings = settingNeu;
                    PlotInfoValidator validator = new PlotInfoValidator();
                    validator.Validate(plotInfo);

                    //Neues Layout muss vorhanden sein.
                    targetLayout.CopyFrom(settingNeu);
                    // Once the settings are copied, the target is also entered into the drawing's
                    // plot settings dictionary.
                    targetLayout.AddToPlotSettingsDictionary(database);

                    plotInfo.Layout = targetLayout.ObjectId;
                    targetLayout.Close();
                }

            }

            // Closed last, because every pass of the loop above reads from it.
            LayoutMain.Close();
        }
        #endregion

        #region Blocks
        /// <summary>
        /// For each ordinary block, prints its name and the number of its inserts reached from
        /// model space, with nested inserts multiplied through each level. Filter 2 excludes
        /// layouts, anonymous blocks and references. Each name triggers its own full scan of the
        /// block table.
        /// </summary>
        [CommandMethod("BCOUNTER")] //MS LE, UE, LM ist nicht drinn
        public static void DT_Blocks_Count()
        {
            string[][][] DT_BlocksList = GetBlock(2, null);
            for (int i = 0; i < DT_BlocksList[0][0].Length; i++)  //BlockList Beinhaltet : BlockName / BlockHandle / Nested Blocks
            {
                string BcounterName = DT_BlocksList[0][0][i];
                DT_Blocks_CountGet(BcounterName);
            }
        }

        /// <summary>
        /// Counts one block name. BlockAround returns a table that maps each block name to an inner
        /// table of the records that contain it and the insert count in each. The counted block's
        /// own entry is then taken out and passed separately; the remaining entries are the
        /// containers walked from model space.
        /// </summary>
        public static void DT_Blocks_CountGet(string BCountName)
        {
            Database database = HostApplicationServices.WorkingDatabase;

            Autodesk.AutoCAD.EditorInput.Editor thisEditor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // The transaction only bounds the read of the block table; the records below are
            // opened with Open and closed inside BlockAround and BlockInBlock.
            Transaction transaction = database.TransactionManager.StartTransaction();
            BlockTable blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);

            System.Collections.Hashtable _DAT = new System.Collections.Hashtable();
            _DAT.Add(BCountName, null);
            // The null placeholder makes the key present before the search and is replaced only
            // when some record contains the block. When none does, it stays null, the leftover
            // table is empty after the removal below, and the printed total is 0.
            _DAT = BlockAround(blockTable, BCountName, _DAT);

            blockTable.Close();
            blockTable.Dispose();
            transaction.Dispose();

            // Both names refer to the same table, so removing the counted block's entry also
            // changes _DAT. _BlockTable keeps that entry's inner table, for example {A: 3} when
            // block A holds three inserts.
            System.Collections.Hashtable _HashTableRds = _DAT;
            System.Collections.Hashtable _BlockTable = (System.Collections.Hashtable)_DAT[BCountName];
            _HashTableRds.Remove(BCountName);

            // GetAnzahlOverMS only adds to _summe, so the field must be cleared before each name;
            // the command loop depends on this reset.
            _summe = 0;

            // Worked case: model space holds 2 inserts of A, and A holds 3 of the counted block.
            // The walk finds A under *Model_Space with 2, descends into A and adds 2 * 3 = 6 to
            // _summe. Inserts reached only through paper-space layouts are not counted, since the
            // walk starts at *Model_Space.
            GetAnzahlOverMS(_HashTableRds, "*Model_Space", _BlockTable, 0, false);
            // The walk never reaches direct inserts in model space, so they are added here; with 4
            // direct inserts the worked case above prints 10.
            if (_BlockTable != null && _BlockTable.ContainsKey("*Model_Space")) //Bei Gebäudetechnik gibt es auch Block der in _BlockTable ist!!
            {
                _summe = _summe + (int)_BlockTable["*Model_Space"];
            }

            thisEditor.WriteMessage("\n" + BCountName + ": " + _summe.ToString());
        }

        /// <summary>
        /// Running total for GetAnzahlOverMS. It is static, so every count in the session uses this
        /// one field.
        /// </summary>
        private static System.Int32 _summe = 0;
        /// <summary>
        /// Recursive walk downward from VonBlock. _dat maps each container block to its parents and
        /// insert counts, _BlockTable maps the parents of the counted block to its insert counts,
        /// and istAnz is how many copies of VonBlock exist in model space. For each container
        /// inserted in VonBlock it descends with the product of the counts. When VonBlock itself
        /// holds the counted block, istAnz times that count is added to _summe.
        /// </summary>
        private static int GetAnzahlOverMS(System.Collections.Hashtable _dat, string VonBlock, System.Collections.Hashtable _BlockTable, int istAnz, bool IsAdded)
        {
            System.Collections.ArrayList BlockName = new System.Collections.ArrayList();
            BlockName.AddRange(_dat.Keys);

            for (int i = 0; i < _dat.Count; i++)
            {
                // Whatever IsAdded arrived with, the first pass clears it, so the direct inserts
                // of VonBlock can be added once in this call.
                if (i == 0) { IsAdded = false; } // Setzen der Variable wenn _summe hinzugefügt wird. Nur ein Mal. 
                System.Collections.Hashtable _HT_Deeper = (System.Collections.Hashtable)_dat[BlockName[i]];
                string _NewBlockName = (string)BlockName[i];

                // True when the container named by this key is inserted in VonBlock; Anz is how
                // many times.
                if (_HT_Deeper.ContainsKey(VonBlock))
                {
                    int Anz = (int)_HT_Deeper[VonBlock];
                    // At the top level the count in model space starts the product; deeper levels
                    // multiply it by the number of inserts in the parent. istAnz itself stays as
                    // it is for the further siblings.
                    int _NewAnz;
                    if (VonBlock == "*Model_Space")
                    {
                        IsAdded = false;
                        _NewAnz = Anz;
                    }
                    else
                    {
                        _NewAnz = Anz * istAnz; //VonBlockname In Block vorhanden
                    }
                    GetAnzahlOverMS(_dat, _NewBlockName, _BlockTable, _NewAnz, IsAdded);

                }
                else if (IsAdded == false && VonBlock != "*Model_Space" && _BlockTable.ContainsKey(VonBlock)) // nur Aufgerufen wenn der letzte Block _summe hinzufügen soll
                {
                    // The IsAdded guard means that, among several keys that do not descend,
                    // VonBlock's own inserts of the counted block are added only once per call.
                    IsAdded = true;
                    // For example, 2 copies of A that each hold 3 inserts add 2 * 3 = 6.
                    _summe = istAnz * (int)_BlockTable[VonBlock] + _summe;
                }
            }
            // Returns the incoming multiplier unchanged; the count itself is carried in _summe.
            return istAnz;
        }

        /// <summary>
        /// Counts upward instead. _dat[VonBlock] lists the parents of VonBlock with insert counts,
        /// and each parent's own count from model space is found by recursion. A parent named
        /// *Model_Space gives its count directly, and a parent with no entry in _dat, such as a
        /// paper-space layout, yields 0. Only the top call (Oben true) sums over parents; deeper
        /// calls return the product for the last key visited.
        /// </summary>
        private static int GetAnzahl(System.Collections.Hashtable _dat, string VonBlock, string MasterName, int subsumme, int summe, bool Oben)
        {
            int anzahl = 0;
            int anzcount = 0;

            System.Collections.Hashtable _HT = _dat[VonBlock] as System.Collections.Hashtable;
            if (_HT != null)
            {
                System.Collections.ArrayList BlockName = new System.Collections.ArrayList();
                BlockName.AddRange(_HT.Keys);

                if (_HT.Count > 1)
                {
                    subsumme = 0;
                }

                for (int i = 0; i < _HT.Count; i++)
                {
                    if (i > 0)
                    {
                        subsumme = anzahl;
                    }
                    string key = (string)BlockName[i];
                    int _count = (int)_HT[key];
                    if (key == "*Model_Space")
                    {
                        anzahl = _count;
                    }
                    else
                    {
                        // Trace: X sits in A 3 times and A in *Model_Space 2 times. The inner call
                        // returns 2, so anzahl is 3 * 2 = 6, and the top call returns 6.
                        int v = GetAnzahl(_dat, key, MasterName, subsumme, summe, false);
                        anzahl = _count * v;
                    }

                    if (Oben)
                    {
                        summe = summe + anzahl;
                    }
                }
            }
            else
            {
                anzahl = 0;
            }
            if (Oben)
            {
                return summe;
            }
            else
            {
                return (anzahl);
            }
        }

        /// <summary>
        /// Fills _returnHS upward from BCountName. Every record that contains BCountName goes into
        /// one inner table keyed by that record's name with its insert count, and the method then
        /// recurses on that record to find its own containers. The result maps each block name on a
        /// path to the top onto its parents. Each recursion scans the whole block table again, so
        /// cost grows with nesting depth times table size.
        /// </summary>
        private static System.Collections.Hashtable BlockAround(BlockTable _bt, string BCountName, System.Collections.Hashtable _returnHS)
        {
            Bcounter TempBcount = null;
            System.Collections.Hashtable anz = new System.Collections.Hashtable();

            foreach (ObjectId bid in _bt) //keine andere loop verwenden.
            {
                DBObject obj = bid.Open(OpenMode.ForRead);
                BlockTableRecord btr = obj as BlockTableRecord;
                // null when this record holds no insert of BCountName.
                TempBcount = BlockInBlock(btr, BCountName);
                if (TempBcount != null)
                {
                    // A block table lists each record once, so one call never adds the same parent
                    // twice and Hashtable.Add never meets a duplicate key.
                    anz.Add(TempBcount.ParentName, TempBcount.Anzahl);
                    // The same inner table object is stored again on each hit, so the entry always
                    // shows all parents found so far.
                    _returnHS[BCountName] = anz;

                    // Recursing on the parent's name looks for where the parent itself is
                    // inserted. A parent reached by two paths is scanned again, and its entry is
                    // replaced with a table of the same content.
                    _returnHS = BlockAround(_bt, btr.Name, _returnHS);
                }
                // The record is closed only after the recursion, so it stays open for read while
                // the deeper scans run.
                obj.Close();
                obj.Dispose();
            }
            return _returnHS; //hashTablevariable ist der Rückgabewert in Rekursion notwendig um Werte weiterzugeben.
        }
        /// <summary>
        /// Counts the inserts of one block name inside one block record. The first match creates
        /// the Bcounter with the record's id and name, and each later match calls CountAdd on it.
        /// Returns null when nothing matches.
        /// </summary>
        private static Bcounter BlockInBlock(BlockTableRecord ParentBtr, string BCountName)
        {
            // Both sides are compared in upper case, so door and DOOR count as the same block.
            BCountName = BCountName.ToUpper();
            Bcounter TempBcount = null;

            foreach (ObjectId _oid in ParentBtr)
            {
                string dxfName = GetDxfName(_oid);
                // Only entities whose DXF class name is INSERT are opened, so no other entity
                // needs to be opened at all.
                if (dxfName == "INSERT")
                {
                    BlockReference blockRef = (BlockReference)_oid.Open(OpenMode.ForRead);
                    string blockName = blockRef.Name;

                    if (blockName.ToUpper() == BCountName)
                    {
                        if (TempBcount == null)
                        {
                            TempBcount = new Bcounter(ParentBtr.ObjectId, ParentBtr.Name, BCountName);
                        }
                        else
                        {
                            TempBcount.CountAdd();
                        }
                    }
                    blockRef.Close();
                    blockRef.Dispose();
                }
            }
            return TempBcount;
        }

        //Get Blocks - Get Attributes
        [LispFunction("FENLAVIA-Blocks-Get")]
        public static ResultBuffer DT_Blocks_Get(ResultBuffer args)
        {
            // Lisp entry that lists block records. Its arguments, in order, are the GetBlock
            // filter (0 to 6), a regular expression used by filters 1 and 3, and an output mode.
            // Mode 0 yields names and 1 yields handles. Mode 2 yields a group per block with name
            // and handle, and any other number also adds the handles of every entity in the
            // record. All three arguments must be given, since each is read by position.
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            //WasType
            argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0);
            // Convert.ToInt32 accepts whichever integer type the Lisp value arrives as.
            int WasType = System.Convert.ToInt32(argTv.Value);

            //String
            argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1);
            // An empty string keeps every record under filters 1 and 3. Under filter 1, each ? is
            // turned into a space before the pattern is compiled.
            string Pattern = System.Convert.ToString(argTv.Value);

            //WasInfo
            argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(2);
            int WasInfo = System.Convert.ToInt32(argTv.Value);

            ResultBuffer rb = new ResultBuffer();


            string[][][] BlockDat = GetBlock(WasType, Pattern);
            //da primitve Datatypes IN Lisp als String übergeben wird muss extra hier umgewandelt werden!!!

            //Allocate memory
            string[] _names = new string[BlockDat[0][0].Length];
            // The three arrays are indexed alike: position i in names, handles and nested handles
            // describes the same record.
            System.Array.Copy(BlockDat[0][0], _names, BlockDat[0][0].Length);

            string[] _handles = new string[BlockDat[1][0].Length];
            System.Array.Copy(BlockDat[1][0], _handles, BlockDat[1][0].Length);

            string[][] _blockIDs = new string[BlockDat[2].Length][];
            System.Array.Copy(BlockDat[2], _blockIDs, BlockDat[2].Length);
            //
            // Add first node with a value of -1 to indicate the start of the list.
            //
            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
            // Each block becomes one element of the outer list, shaped by WasInfo.
            for (int i = 0; i < _names.Length; i++)
            {
                string _name = _names[i];
                string _handle = _handles[i];
                string[] _ids = _blockIDs[i];
                switch (WasInfo)
                {
                    case 0: //Name
                        {

                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _name));
                        }
                        break;
                    case 1: //HANDLE
                        {
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _handle));
                        }
                        break;
                    // Inside one ListBegin/ListEnd group, the name and the handle are separated by
                    // a DottedPair marker.
                    case 2: //Handle + Inside Blocks
                        {
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));

                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _name));

                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.DottedPair), -1));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _handle));

                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));

                        }
                        break;
                    // Groups the name and handle around a DottedPair marker, then adds a list of
                    // every entity handle in the record; an empty record still gets an empty list
                    // group.
                    default: //All
                        {
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));

                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _name));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.DottedPair), -1));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _handle));

                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.DottedPair), -1));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
                            for (int j = 0; j < _ids.Length; j++)
                            {
                                rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _ids[j]));
                                //BlockIDs
                            }
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));

                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
                        }
                        break;
                }

            }
            //
            // Close and return the node list.
            //
            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
            // Closes the outer list. With no matching records, the buffer holds just the begin and
            // end markers.
            return rb;
        }
        #endregion

        #region Win32
        /// <summary>
        /// Returns the address of the first network adapter that WMI reports as IP-enabled, wrapped
        /// as a single text value, or an empty string when there is none.
        /// </summary>
        [LispFunction("FENLAVIA-SYS-GetMacAdress")]
        public static ResultBuffer DT_SYS_GetMacAdress(ResultBuffer args)
        {
            ResultBuffer rb = new ResultBuffer();

            string _return = GetMacAdress();

            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _return));

            return rb;
        }

        //ProcessorID
        [LispFunction("FENLAVIA-SYS-GetProcessorID")]
        public static string DT_Sys_GetProcessorID(ResultBuffer args)
        {
            // GetProcessorID does not query the processor. It builds its value from the serial
            // number of volume C, so the result follows that disk volume.
            string _Ergebnis = GetProcessorID();

            return _Ergebnis;
        }

        /// <summary>
        /// Takes two strings, joins them and returns the MD5 hash of the upper-cased text as 32
        /// upper-case hex characters. Arguments abc and 1 hash the text ABC1, so letter case in the
        /// input does not change the result.
        /// </summary>
        [LispFunction("FENLAVIA-MD5")]
        public static string DT_MD5(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            string _text; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _text = System.Convert.ToString(argTv.Value);
            string _mach; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _mach = System.Convert.ToString(argTv.Value);

            _mach = HashLic(_text + _mach, true);
            return _mach;
        }
        #endregion

        #region INI-Datei
        /// <summary>
        /// Returns the section names of an INI file in file order, with duplicates kept. When the
        /// file is missing or cannot be read, a message box is shown and the result is nil.
        /// </summary>
        [LispFunction("FENLAVIA-INI-ReadSections")]
        public static ResultBuffer DT_INI_ReadSections(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();
            ResultBuffer rb = new ResultBuffer();

            string _fileName; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _fileName = System.Convert.ToString(argTv.Value);

            List<string> Sections = INIGetSections(_fileName);
            // A missing or unreadable file has shown its message; the answer is nil.
            if (Sections == null)
            {
                return null;
            }

            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
            foreach (string _name in Sections)
            {
                rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _name));
            }
            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));

            return rb;
        }

        /// <summary>
        /// Returns the key names of one section. The section name must match exactly, including
        /// case.
        /// </summary>
        [LispFunction("FENLAVIA-INI-ReadKeys")]
        public static ResultBuffer DT_INI_ReadKeys(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();
            ResultBuffer rb = new ResultBuffer();

            string _fileName; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _fileName = System.Convert.ToString(argTv.Value);
            string _section; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _section = System.Convert.ToString(argTv.Value);

            List<string> Keys = INIGetKeys(_fileName, _section);
            // A missing or unreadable file has shown its message; the answer is nil.
            if (Keys == null)
            {
                return null;
            }

            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
            foreach (string _name in Keys)
            {
                rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _name));
            }
            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));

            return rb;
        }

        /// <summary>
        /// Returns the value of one key, cut at the first semicolon; see INIReadKey for the empty
        /// and missing cases.
        /// </summary>
        [LispFunction("FENLAVIA-INI-ReadKey")]
        public static string DT_INI_ReadKey(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            string _fileName; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _fileName = System.Convert.ToString(argTv.Value);
            string _section; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _section = System.Convert.ToString(argTv.Value);
            string _key; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(2); _key = System.Convert.ToString(argTv.Value);

            string _ergebnis = INIReadKey(_fileName, _section, _key);

            return _ergebnis;
        }

        /// <summary>
        /// Unlike its neighbours this method is not static, so calling it requires an instance of
        /// the class, and creating one runs the db and ed initialisers. It returns the value passed
        /// in whether or not the write took place.
        /// </summary>
        [LispFunction("FENLAVIA-INI-WriteKey")]
        public string DT_INI_WriteKey(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            string _fileName; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _fileName = System.Convert.ToString(argTv.Value);
            string _section; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _section = System.Convert.ToString(argTv.Value);
            string _key; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(2); _key = System.Convert.ToString(argTv.Value);
            string _Val; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(3); _Val = System.Convert.ToString(argTv.Value);

            // Writes only when the file already exists and section and key are non-empty;
            // otherwise a message box is shown and nothing is written.
            INIWriteKey(_fileName, _section, _key, _Val);

            return _Val;
        }
        
        /// <summary>
        /// Returns every section with its keys and values. Each section group holds the name, a
        /// DottedPair marker and a list of key groups, and each key group holds the key, a
        /// DottedPair marker and the value.
        /// </summary>
        [LispFunction("FENLAVIA-INI-ReadComplete")]
        public static ResultBuffer DT_INI_ReadComplete(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();
            ResultBuffer rb = new ResultBuffer();

            string _fileName; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _fileName = System.Convert.ToString(argTv.Value);

            List<string> _SectionList = INIGetSections(_fileName);
            // A missing or unreadable file has shown its message; the answer is nil.
            if (_SectionList == null)
            {
                return null;
            }
            string[] _Sections = _SectionList.ToArray();

            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
            for (int i = 0; i < _Sections.Length; i++)
            {
                string _sectionName = _Sections[i];

                rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
                    rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _sectionName));
                    rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.DottedPair), -1));

                    rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));

                    // The file is reopened for every section, and INIReadKey reads it again for
                    // every key, so cost grows with sections times keys. Lines before the first
                    // section belong to no section and are not returned.
                    string[] _Keys = INIGetKeys(_fileName, _Sections[i]).ToArray();

                    for (int j = 0; j < _Keys.Length; j++)
                    {
                        string _Key = _Keys[j];
                        // Values come through GetPrivateProfileString, so they are cut at the
                        // first semicolon and at 254 characters.
                        string _val = INIReadKey(_fileName, _Sections[i], _Keys[j]);
                        rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _Key));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.DottedPair), -1));
                            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _val));
                        rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
                    }
                    rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
                rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
            }

            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
            return rb;
        }
        #endregion

        #region String
        /// <summary>
        /// Pads the string on the left with a single character up to a total width. Text 7, pad 0
        /// and width 3 give 007; a string already at or beyond the width is returned unchanged.
        /// </summary>
        [LispFunction("FENLAVIA-String-PadLeft")]
        public static string DT_String_PadLeft(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            string _String; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _String = System.Convert.ToString(argTv.Value);
            string _Pad; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _Pad = System.Convert.ToString(argTv.Value);
            // Convert.ToInt16 limits the width to 32767; a larger value throws OverflowException.
            int _Num; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(2); _Num = System.Convert.ToInt16(argTv.Value);

            // Convert.ToChar on a string needs exactly one character; an empty or longer pad
            // string throws FormatException.
            char _P = System.Convert.ToChar(_Pad);
            _String = _String.PadLeft(_Num, _P);
            
            return  _String;
        }

        /// <summary>
        /// Right-hand counterpart of PadLeft: text ab, pad - and width 4 give ab--.
        /// </summary>
        [LispFunction("FENLAVIA-String-PadRight")]
        public static string DT_String_PadRight(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            string _String; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _String = System.Convert.ToString(argTv.Value);
            string _Pad; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _Pad = System.Convert.ToString(argTv.Value);
            int _Num; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(2); _Num = System.Convert.ToInt16(argTv.Value);

            char _P = System.Convert.ToChar(_Pad);
            _String = _String.PadRight(_Num, _P);

            return _String;
        }

        /// <summary>
        /// Splits on a single character and keeps empty parts, so a;;b split on ; yields a, an
        /// empty string and b. A string without the separator yields a one-element list.
        /// </summary>
        [LispFunction("FENLAVIA-String-Split")]
        public static ResultBuffer DT_String_Split(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();
            ResultBuffer rb = new ResultBuffer();

            string _String; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _String = System.Convert.ToString(argTv.Value);
            string _keyword; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _keyword = System.Convert.ToString(argTv.Value);

            // The separator must be exactly one character, as Convert.ToChar requires.
            char _kw = System.Convert.ToChar(_keyword);
            char[] chKeys = { _kw };
            var parts = _String.Split(chKeys, StringSplitOptions.None);
            
            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListBegin), -1));
            foreach (string _name in parts)
            {
                rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.Text), _name));
            }
            rb.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(LispDataType.ListEnd), -1));
            
            return rb;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Puts the text on the Windows clipboard and returns it. Clipboard.SetText throws on an
        /// empty string and must run on a single-threaded apartment thread.
        /// </summary>
        [LispFunction("FENLAVIA-ClipBoard-Put")]
        public static string DT_ClipBoard_Put(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            string _text; argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _text = System.Convert.ToString(argTv.Value);

            System.Windows.Forms.Clipboard.SetText(_text);
            return _text;
        }
        #endregion

        #region File
        /// <summary>
        /// Opens a folder browser with a description text, a start folder and a flag for the
        /// new-folder button, and returns the chosen path.
        /// </summary>
        [LispFunction("FENLAVIA-File-GetFolder")]
        public static string DT_File_GetFolder(ResultBuffer args)
        {
            Autodesk.AutoCAD.DatabaseServices.TypedValue argTv;
            System.Array argLispArray = args.AsArray();

            string _SetFolder, _Description, _Ergebnis;
            bool _NewFolder;
            argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(0); _Description = System.Convert.ToString(argTv.Value);
            argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(1); _SetFolder = System.Convert.ToString(argTv.Value);
            // Convert.ToBoolean needs a convertible value, such as a boolean or a number, where 0
            // means false.
            argTv = (Autodesk.AutoCAD.DatabaseServices.TypedValue)argLispArray.GetValue(2); _NewFolder = System.Convert.ToBoolean(argTv.Value);

            _Ergebnis = File_GetFolder(_Description, _SetFolder, _NewFolder);

            return _Ergebnis;
        }
        #endregion

        #region Math
        /// <summary>
        /// Tests whether a point lies inside a polygon. The arguments are a Lisp list of 2D points
        /// as the outline and a 3D point to test, whose Z value is ignored. Elements are recognised
        /// by their type codes and list markers, not by argument position.
        /// </summary>
        [LispFunction("FENLAVIA-Curve-IsPointInside")]
        public static bool DT_Curve_IsPointInside(ResultBuffer args)
        {
            Point2d[] PointCurve = new Point2d[0];
            Point3d PointObj = new Point3d();
            Boolean IstList = false;
            int PointCount = 0;
            
            Array argLispArray = args.AsArray();

            foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue argTv in argLispArray)
            {
                // The end marker is checked before the list flag is read, so the marker itself is
                // never taken as a vertex. The begin marker is checked after it for the same
                // reason.
                if (argTv.TypeCode == Convert.ToInt32(LispDataType.ListEnd))
                {
                    IstList = false;
                }
                if (IstList == true)
                {
                    Point2d[] NewCurve = new Point2d[PointCount + 1];
                    if (PointCount != 0)
                    {
                        System.Array.Copy(PointCurve, NewCurve, PointCount);
                    }
                    PointCurve = NewCurve;
                    // Each value inside the list must be a Point2d; any other type there, a 3D
                    // point included, makes the cast throw. The array grows by one copy per
                    // vertex.
                    PointCurve[PointCount] = (Point2d)argTv.Value;
                    PointCount = PointCount + 1;
                }
                if (argTv.TypeCode == Convert.ToInt32(LispDataType.ListBegin))
                {
                    IstList = true;
                }
                // The last 3D point in the buffer becomes the test point; with none, the origin is
                // tested.
                if (argTv.TypeCode == Convert.ToInt32(LispDataType.Point3d))
                {
                    PointObj = (Point3d)argTv.Value;
                }
            }

            double[] x = new double[PointCurve.Length];
            double[] y = new double[PointCurve.Length];

            PointCount = 0;
            foreach (Point2d p2d in PointCurve)
            {
                x[PointCount] = p2d.X;
                y[PointCount] = p2d.Y;
                PointCount = PointCount + 1;
            }
            // Only X and Y are passed on, so the test is made in the XY plane.
            bool bInside = isPointInsidePolygon(x, y, PointObj.X, PointObj.Y);

            return bInside;
        }

        /// <summary>
        /// Even-odd ray test: an odd number of polygon edges crossing the horizontal line through
        /// the point, to the left of it, means inside. The outline closes itself, since the last
        /// vertex pairs with the first. A repeated closing vertex forms a zero-length edge that
        /// never counts. Empty arrays return false.
        /// </summary>
        public static bool isPointInsidePolygon(double[] x, double[] y, double pointX, double pointY)
        {
            bool result = false;
            int count = x.Length;
            int j = 0;
            for (int i = 0; i < count; i++)
            {
                // j runs one ahead of i and wraps to 0 at the end, so the edges are (0,1), (1,2)
                // and so on up to (count-1,0).
                j++;
                if (j == (count))
                {
                    j = 0;
                }
                // An edge counts when one end lies below the point's Y and the other at or above
                // it. This half-open rule makes a vertex lying exactly on the line count once, and
                // it ensures y[j] differs from y[i] before the division below.
                if (((y[i] < pointY) && (y[j] >= pointY)) ||
                    ((y[j] < pointY) && (y[i] >= pointY)))
                {
                    // This is the X where the edge meets the line; when it lies left of the point,
                    // the result flips. For the square (0,0),(10,0),(10,10),(0,10) and the point
                    // (5,5), edge (10,0)-(10,10) crosses at X 10, which is not to the left. Edge
                    // (0,10)-(0,0) crosses at X 0, to the left, so the result is true.
                    if (x[i] + (pointY - y[i]) / (y[j] - y[i]) * (x[j] - x[i]) < pointX)
                    {
                        result = !result;
                    }
                }
            }
            return result;
        }
        #endregion

        #region SubFunktionen

        /// <summary>
        /// Shows the dialog and returns SelectedPath. The dialog result is not read, so cancelling
        /// returns the folder that was preset, and an empty path gives an empty string.
        /// </summary>
        private static string File_GetFolder(string Description, string SetFolder, bool NewFolder)
        {
            string _Ergebnis;

            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

            folderBrowserDialog.Description = Description;
            folderBrowserDialog.SelectedPath = SetFolder;
            folderBrowserDialog.ShowNewFolderButton = NewFolder;
            folderBrowserDialog.ShowDialog();

            _Ergebnis = folderBrowserDialog.SelectedPath;
            if (!String.IsNullOrEmpty(_Ergebnis))
            {
                return _Ergebnis;
            }
            else
            {
                return "";
            }
        }
        
        #region Machine-Code
        /// <summary>
        /// Upper-cases the text, hashes its ASCII bytes with MD5 and returns the 16 bytes as 32
        /// upper-case hex digits.
        /// </summary>
        private static string HashLic(string _val, bool GrossKlein)
        {
            _val = _val.ToUpper();

            System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider();

            // ASCII encoding turns every character outside 0 to 127 into a question mark, so such
            // characters all hash alike.
            byte[] bs = System.Text.Encoding.ASCII.GetBytes(_val);

            bs = x.ComputeHash(bs);

            _val = "";

            foreach (byte b in bs)
            {
                // Each byte becomes two hex digits: 10 gives a, padded to 0a, and upper-cased to
                // 0A after the loop.
                _val += System.Convert.ToString(b, 16).PadLeft(2, '0');
            }
            _val = _val.ToUpper();

            return _val;


        }

        /// <summary>
        /// Walks the adapter configurations from WMI and keeps the MacAddress of the first one with
        /// IPEnabled true. Later adapters are still enumerated and disposed but not read.
        /// </summary>
        private static string GetMacAdress()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string MACAddress = string.Empty;
            foreach (ManagementObject mo in moc)
            {
                if (MACAddress == string.Empty)
                {
                    if ((bool)mo["IPEnabled"] == true) MACAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }
            return MACAddress;
        }

        /// <summary>
        /// Reads ProcessorId from every Win32_Processor instance. With several processors, the last
        /// one enumerated is returned; with none, an empty string.
        /// </summary>
        private static string ProcessorIdGet()
        {
            string Results = "";
            ManagementClass mangnmt = new ManagementClass("Win32_Processor");
            ManagementObjectCollection mcol = mangnmt.GetInstances();
            foreach (ManagementObject strt in mcol)
            {
                Results = strt.GetPropertyValue("ProcessorId").ToString();
            }
            return Results;
        }

        /// <summary>
        /// Builds an identifier from a disk volume serial. An empty drive selects the root of the
        /// first ready drive, and a root such as C:\ is cut to the letter C. The serial is placed
        /// on both sides of a fixed literal, so serial 1234ABCD yields 1234ABCD, the literal, then
        /// 1234ABCD.
        /// </summary>
        private static string getUniqueID(string drive)
        {
            if (drive == string.Empty)
            {
                //find first ready drive
                foreach (System.IO.DriveInfo allDrive in System.IO.DriveInfo.GetDrives())
                {
                    if (allDrive.IsReady == true)
                    {
                        drive = allDrive.RootDirectory.ToString();
                        break;
                    }
                }
            }

            if (drive.EndsWith(":\\"))
            {
                //C:\ -> C
                drive = drive.Substring(0, drive.Length - 2);
            }

            string volumeSerial = getVolumeSerial(drive);
            // cpuId holds the volume serial; no processor value enters the result.
            string cpuId = volumeSerial;

            return cpuId + "DT2009" + volumeSerial;
        }

        /// <summary>
        /// Looks up the logical disk by its device id. The caller passes a bare letter and the
        /// colon is appended here, so C becomes C:.
        /// </summary>
        private static string getVolumeSerial(string drive)
        {
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + ":\"");
            disk.Get();

            string volumeSerial = disk["VolumeSerialNumber"].ToString();
            disk.Dispose();

            return volumeSerial;
        }

        /// <summary>
        /// Returns the ProcessorId of the first processor WMI lists and then stops, or an empty
        /// string when none is listed.
        /// </summary>
        private static string getCPUID()
        {
            string cpuInfo = "";
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (cpuInfo == "")
                {
                    //Get only the first CPU's ID
                    cpuInfo = mo.Properties["processorID"].Value.ToString();
                    break;
                }
            }

            return cpuInfo;
        }

        /// <summary>
        /// Passes the letter c, so the result always comes from volume C.
        /// </summary>
        private static string GetProcessorID()
        {
            return getUniqueID("c");
        }

        /// <summary>
        /// Prints every property of every Win32_DiskDrive instance to the command line and to the
        /// console. Property names come from the class definition, so each drive lists the same
        /// names, with empty values where an instance has none.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("HDDINFO")]
        public static void HDDinfo()
        {
            StringCollection strCol = new StringCollection();

            ManagementClass MgmtClass = new ManagementClass("Win32_DiskDrive");

            PropertyDataCollection props = MgmtClass.Properties;
            foreach (PropertyData prop in props)
            {
                strCol.Add(prop.Name);
            }

            int i = 0;
            ManagementObjectCollection MOC = MgmtClass.GetInstances();
            // Drives are numbered from 1 in WMI enumeration order.
            foreach (ManagementObject MO in MOC) // For Each Drive
            {
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("");
                Console.WriteLine(" ******** Drive({0}) Properties ************", i + 1);
                ed.WriteMessage("******** Drive({0}) Properties ************", i + 1);
                //loop thro each property of device

                foreach (string str in strCol)
                {
                    ed.WriteMessage("\n" + str + " -- " + MO[str]);
                    Console.WriteLine("Property: {0}, Value: {1}", str, MO[str]);
                }
                i++;
            }
        }
        #endregion

        /// <summary>
        /// Scans the block table once and keeps the records that pass the filter _WasType. It
        /// returns a three-part jagged array: [0][0] the names, [1][0] the handles as hex text, and
        /// [2][i] the hex handles of every entity in the i-th kept record, all in block table
        /// order. A filter number outside 0 to 6 keeps nothing and returns empty arrays.
        /// </summary>
        public static string[][][] GetBlock(int _WasType, string _Pattern)
        {
            // [][][] 1 ->  0 = Array.. 1= ArrayList Handle 2= ArrayList Nested Blocks
            ReDim ReSize = new ReDim();
            bool isAdd = false;

            Database database = HostApplicationServices.WorkingDatabase;
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            string[] bName = new string[0];
            string[] bHandle = new string[0];
            string[][] bID = new string[0][];

            using (Transaction acTrans = database.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)acTrans.GetObject(database.BlockTableId, OpenMode.ForRead);

                foreach (ObjectId btrId in bt)
                {
                    isAdd = false;

                    DBObject obj = acTrans.GetObject(btrId, OpenMode.ForRead);
                    BlockTableRecord btr = obj as BlockTableRecord;

                    
                    if (btr != null)
                    {
                        switch (_WasType)
                        {
                            case 0: //Alle
                                {
                                    isAdd = true;
                                    break;
                                }
                            case 1: //ALLE BLÖCKE
                                {
                                    if (!btr.IsLayout && !btr.IsFromExternalReference && !btr.IsFromOverlayReference) //OHNE MS LE, UE, LM, XREF, OVERLAY
                                    {
                                        isAdd = true;
                                        // Each ? becomes a space before the text is compiled as a
                                        // regular expression, and a new Regex is built for each
                                        // record. An empty pattern keeps every block, and the
                                        // pattern A?B matches a name containing A B. The pattern
                                        // must not be null here.
                                        _Pattern = _Pattern.Replace("?", " ");
                                        System.Text.RegularExpressions.Regex PatternTEST = new System.Text.RegularExpressions.Regex(_Pattern);
                                        if (_Pattern != "" && !PatternTEST.IsMatch(btr.Name))
                                        {
                                            isAdd = false;
                                        }
                                    }
                                    break;
                                }
                            case 2: //NUR BLÖCKE
                                {
                                    if (!btr.IsLayout && !btr.IsAnonymous && !btr.IsFromExternalReference && !btr.IsFromOverlayReference) //OHNE MS LE, UE, LM, ANONYME BLÖCKE, XREF, OVERLAY
                                    {
                                        isAdd = true;
                                    }
                                    break;
                                }
                            case 3: //Anonyme BLÖCKE
                                {
                                    if (!btr.IsLayout && btr.IsAnonymous && !btr.IsFromExternalReference && !btr.IsFromOverlayReference) // Block ist nicht MS LE, UE, LM, XREF, OVERLAY
                                    {
                                        isAdd = true;
                                        // Anonymous records use the pattern as given, without the
                                        // ? replacement.
                                        System.Text.RegularExpressions.Regex PatternTEST = new System.Text.RegularExpressions.Regex(_Pattern);
                                        if (_Pattern != "" && !PatternTEST.IsMatch(btr.Name))
                                        {
                                            isAdd = false;
                                        }
                                    }
                                    break;
                                }
                            case 4: //XREF - OVERLAY
                                {
                                    // Both reference flags must be set, so only overlaid
                                    // references pass; an attached reference has
                                    // IsFromExternalReference alone.
                                    if (!btr.IsLayout && !btr.IsAnonymous && btr.IsFromExternalReference && btr.IsFromOverlayReference) // Block ist nicht MS LE, UE, LM, Anonyme
                                    {
                                        isAdd = true;
                                    }
                                    break;
                                }
                            case 5: //Nur Layouts
                                {
                                    // Model space is a layout record as well, so it is kept
                                    // alongside the paper-space layouts.
                                    if (btr.IsLayout && !btr.IsAnonymous && !btr.IsFromExternalReference && !btr.IsFromOverlayReference) //Alle Layouts
                                    {
                                        isAdd = true;
                                    }
                                    break;
                                }
                            case 6: //Nur ModelSpace
                                {
                                    // Checks the fixed name *Model_Space in addition to the layout
                                    // flag.
                                    if (btr.IsLayout && btr.Name == "*Model_Space") //ModelSpace
                                    {
                                        isAdd = true;
                                    }
                                    break;
                                }
                        }

                        if (isAdd)
                        {
                            // Nested here means every entity the record owns, not only block
                            // references; their handles are collected in the order the record
                            // enumerates them.
                            string[] NestedBlocks = new string[0];
                            //Nested Blocks
                            foreach (ObjectId id in btr)
                            {
                                // Each value is written to the last slot right after the array is
                                // grown. Names, handles and nested lists are grown together for
                                // each kept record, so they stay aligned by index.
                                NestedBlocks = ReSize.ReDimToString(NestedBlocks);
                                NestedBlocks[NestedBlocks.Length - 1] = Convert.ToString(id.Handle);
                            }
                            
                            bID = ReSize.ReDimJaggedString(bID);
                            bID[bID.Length - 1] = NestedBlocks;

                            bName = ReSize.ReDimToString(bName);
                            bName[bName.Length - 1] = btr.Name;

                            
                            bHandle = ReSize.ReDimToString(bHandle);
                            bHandle[bHandle.Length - 1] = Convert.ToString(btr.Handle);
                        }
                    }

                    obj.Close();
                    obj.Dispose();
                }

                bt.Close();
                bt.Dispose();
                acTrans.Commit();
            }

            // The result is rebuilt into fresh arrays of the final sizes.
            string[][][] _ret = new string[3][][];
            _ret[0] = new string[1][];
            _ret[1] = new string[1][];
            _ret[2] = new string[bID.Length][];

            _ret[0][0] = new string[bName.Length];
            _ret[1][0] = new string[bName.Length];

            System.Array.Copy(bName, _ret[0][0], bName.Length);
            System.Array.Copy(bHandle, _ret[1][0], bHandle.Length);

            for (int i = 0; i < bID.Length; i++)
            {
                _ret[2][i]=new string[bID[i].Length];
                System.Array.Copy(bID[i], _ret[2][i], bID[i].Length);
            }

            return _ret;
        }

        /// <summary>
        /// Returns a copy one slot longer; the new last slot is null for the caller to fill.
        /// </summary>
        private Document[] ReDimAcadDocument(Document[] InputArray)
        {
            Document[] Ret = new Document[InputArray.Length + 1];
            System.Array.Copy(InputArray, Ret, InputArray.Length);
            return Ret;
        }
        
        /// <summary>
        /// The same one-slot growth, for palette sets.
        /// </summary>
        private Autodesk.AutoCAD.Windows.PaletteSet[] ReDimPaletteSet(Autodesk.AutoCAD.Windows.PaletteSet[] InputArray)
        {
            Autodesk.AutoCAD.Windows.PaletteSet[] Ret = new Autodesk.AutoCAD.Windows.PaletteSet[InputArray.Length + 1];
            System.Array.Copy(InputArray, Ret, InputArray.Length);
            return Ret;
        }

        #region Draw_Block
        /// <summary>
        /// Inserts a reference to the existing block definition nameOfBlock at pos in model space
        /// and returns its id. The name must be in the block table. Only the reference is appended;
        /// no attribute references are created from the definition's attributes.
        /// </summary>
        public static ObjectId CreateBlock(string nameOfBlock, Point3d pos)
        {
            Database database = HostApplicationServices.WorkingDatabase;

            Transaction transaction = database.TransactionManager.StartTransaction();
            BlockTable blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
            BlockTableRecord modelSpace = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

            BlockReference blockReference = new BlockReference(pos, blockTable[nameOfBlock]);
            modelSpace.AppendEntity(blockReference);
            // The new object must be registered with the transaction before Commit so that it is
            // saved with the database.
            transaction.AddNewlyCreatedDBObject(blockReference, true);

            ObjectId id = blockReference.ObjectId;

            transaction.Commit();
            transaction.Dispose();

            return id;
        }
        #endregion

        #region Reg-Editor
        /// <summary>
        /// Tests whether a named value exists under SubKey, opened read-only. GetValue returns null
        /// for a missing value, ToString then throws, and the catch turns that into false. Only the
        /// subkey opened here is closed; the key passed in stays open.
        /// </summary>
        private static bool RegValueExists(Microsoft.Win32.RegistryKey RegKey, string SubKey, string FieldName)
        {
            RegKey = RegKey.OpenSubKey(SubKey, false);
            if (RegKey != null)
            {
                try
                {
                    RegKey.GetValue(FieldName).ToString();
                    return true;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (RegKey != null)
                    {
                        RegKey.Close();
                    }
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the named value as a string, or an empty string when the subkey or the value is
        /// missing. The cast accepts only string data, so a numeric value throws
        /// InvalidCastException.
        /// </summary>
        private static string GetRegValue(Microsoft.Win32.RegistryKey RegKey, string SubKey, string FieldName)
        {
            RegKey = RegKey.OpenSubKey(SubKey);
            if (RegKey != null)
            {
                if (RegKey.GetValue(FieldName) != null)
                {
                    return (string)RegKey.GetValue(FieldName);
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Opens SubKey for writing, creates it when missing and stores FieldValue as a string
        /// value. Any exception, for example from missing rights, returns false instead of
        /// propagating.
        /// </summary>
        private static bool SetRegValue(Microsoft.Win32.RegistryKey RegKey, string SubKey, string FieldName, string FieldValue)
        {
            //Wert in die Registry schreiben

            try
            {
                Microsoft.Win32.RegistryKey OpenKey = RegKey.OpenSubKey(SubKey, true); //Schlüssel öffnen

                if (OpenKey == null)
                {
                    OpenKey = RegKey.CreateSubKey(SubKey); //Schlüssel anlegen
                }
                OpenKey.SetValue(FieldName, FieldValue); //Wert in Registry schreiben

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a value. A missing subkey counts as success. A missing value makes DeleteValue
        /// throw because of the true flag, which shows a message box and returns false.
        /// </summary>
        private static bool DeleteRegValue(Microsoft.Win32.RegistryKey RegKey, string SubKey, string FieldName)
        {
            try
            {
                RegKey = RegKey.OpenSubKey(SubKey, true);
                if (RegKey != null)
                {
                    RegKey.DeleteValue(FieldName, true);
                }
                return true;
            }
            catch (System.Exception ErrMsg)
            {
                System.Windows.Forms.MessageBox.Show("Feld konnte nicht gelöscht werden:\r" + 
                                                     "Fehler: " + ErrMsg.Message, "TORDARIX Software Solutions", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Reads the DXF class name without opening the object and upper-cases it, for example
        /// INSERT for a block reference.
        /// </summary>
        private static string GetDxfName(Autodesk.AutoCAD.DatabaseServices.ObjectId _oID)
        {
            return _oID.ObjectClass.DxfName.ToUpper();
        }
        
        /// <summary>
        /// Asks for a table and copies block content along each row from left to right. Each cell
        /// takes the id of the cell to its left after that cell has already been overwritten, so
        /// the first column spreads across the row: blocks A, B, C become A, A, A.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("XXY")]
        public static void GetTable()
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            PromptEntityResult per = acEd.GetEntity("\nSelect table : ");
            if (per.Status == PromptStatus.OK)
            {
                Transaction tr = acDoc.TransactionManager.StartTransaction();
                ObjectId Tid = per.ObjectId;
                // The picked entity must be a table; anything else gives null here, and reading
                // the row count below then throws.
                Table t = Tid.GetObject(OpenMode.ForWrite) as Table;
                int tableRowNumber = t.NumRows;
                int tableColNumber = t.NumColumns;
                for (int i = 0; i < tableRowNumber; i++)
                {
                    for (int j = 0; j + 1 < tableColNumber; j++)
                    {
                        ObjectId cellBlockId = t.GetBlockTableRecordId(i, j, 0);
                        // Content index 0 is read and written, so only the first content of each
                        // cell is used.
                        t.SetBlockTableRecordId(i, (j + 1), cellBlockId, true);
                    }
                }
                t.Close();
                tr.Commit();
            }
        }
        #endregion

        #region INI-Datei

        /// <summary>
        /// Reads a whole INI file into a one-element jagged array: [0][0] holds the section names
        /// and [0][1] holds, per section, one array per line split on =. Lines before the first
        /// section are gathered and then cleared at the first header, so they are dropped. Comment
        /// and blank lines are kept as one-part arrays, and a=b=c splits into three parts.
        /// </summary>
        private static System.Array INIGetAll(string FileName)
        {
            int Order = 0;
            char[] trenner = new char[1] { '=' };

            List<string> _Section = new List<string>();
            List<System.Array> _Keys = new List<System.Array>();
            List<System.Array> _Result = new List<System.Array>();

            try
            {
                if (System.IO.File.Exists(FileName))
                {
                    using (StreamReader sr = new StreamReader(FileName))
                    {
                        string[] Read;
                        string line;

                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line.StartsWith("[") && line.EndsWith("]"))
                            {
                                _Section.Add(line.Replace("[", "").Replace("]", ""));
                                // The first header has no earlier section to close, so nothing is
                                // stored yet; each later header stores the lines gathered for the
                                // section before it.
                                if (Order > 0)
                                {
                                    _Result.Add(_Keys.ToArray());
                                }
                                _Keys.Clear();
                                Order = Order + 1;
                            }
                            else
                            {
                                Read = line.Split(trenner);
                                _Keys.Add(Read);
                            }
                        }
                    }
                    // The last section has no following header, so its lines are stored after the
                    // reader ends.
                    _Result.Add(_Keys.ToArray());
                    System.Array ArrayResult;
                    System.Array ArraySection;
                    System.Array[][] All = new System.Array[1][];

                    ArrayResult = _Result.ToArray();
                    ArraySection = _Section.ToArray();
                    All[0] = new System.Array[2];

                    All[0][0] = ArraySection; //Sections
                    All[0][1] = ArrayResult;  //Keys

                    return All;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("INI-Datei nicht gefunden!", "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return null;
                }
            }
            catch (System.Exception ErrMsg)
            {
                System.Windows.Forms.MessageBox.Show("Datei konnte nicht gelesen werden!\r" +
                                                     "Fehler: " + ErrMsg.Message, "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return null;
            }
        }

        /// <summary>
        /// Returns the names from lines that start with [ and end with ], in file order. All
        /// brackets are removed from the name, so [A[1]] gives A1, and an indented header is not
        /// recognised. A missing or unreadable file shows a message box and returns null.
        /// </summary>
        private static List<string> INIGetSections(string FileName)
        {
            List<string> _Result = new List<string>();

            try
            {
                if (System.IO.File.Exists(FileName))
                {
                    using (StreamReader sr = new StreamReader(FileName))
                    {
                        string line;
                        //Section Rausholen
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line.StartsWith("[") && line.EndsWith("]"))
                            {
                                _Result.Add(line.Replace("[", "").Replace("]", ""));
                            }
                        }
                        return _Result;
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("INI-Datei nicht gefunden!", "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return null;
                }
            }
            catch (System.Exception ErrMsg)
            {
                System.Windows.Forms.MessageBox.Show("Datei konnte nicht gelesen werden!\r" +
                                                     "Fehler: " + ErrMsg.Message, "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return null;
            }
        }

        /// <summary>
        /// Returns the part before = of every line in the matching section, skipping lines that
        /// start with ;. Blank lines in the section come back as empty names. A section that occurs
        /// twice contributes keys from both occurrences, since the flag is set again at each
        /// matching header.
        /// </summary>
        private static List<string> INIGetKeys(string FileName, string Section)
        {
            bool sFound = false;

            char[] trenner = new char[1] { '=' };

            List<string> _Result = new List<string>();

            try
            {
                if (System.IO.File.Exists(FileName))
                {
                    using (StreamReader sr = new StreamReader(FileName))
                    {
                        string line;
                        //Section Rausholen
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line.StartsWith("[") && line.EndsWith("]"))
                            {
                                // The comparison is exact after the brackets are removed, so
                                // [Main] matches Main but not main.
                                if (line.Replace("[", "").Replace("]", "") == Section)
                                {
                                    sFound = true;
                                }
                                else
                                {
                                    sFound = false;
                                }
                            }
                            else
                            {
                                if (sFound == true && !line.StartsWith(";"))
                                {
                                    //Keys Rausholen
                                    _Result.Add(line.Split(trenner)[0]);
                                }
                            }
                        }
                        return _Result;
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("INI-Datei nicht gefunden!", "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return null;
                }
            }
            catch (System.Exception ErrMsg)
            {
                System.Windows.Forms.MessageBox.Show("Datei konnte nicht gelesen werden!\r" +
                                                     "Fehler: " + ErrMsg.Message, "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return null;
            }
        }

        /// <summary>
        /// Reads one value through GetPrivateProfileString with a 255-character buffer and returns
        /// the text before the first ;, so the value 42 ;note gives 42 followed by a space. An
        /// absent key gives an empty string. An empty section or key gives null, and a missing file
        /// shows a message box and gives null.
        /// </summary>
        private static string INIReadKey(string FileName, string Section, string Key)
        {
            char[] trenner = new char[1] { ';' };

            if (System.IO.File.Exists(FileName))
            {
                if (Section.Equals("") || Key.Equals(""))
                {
                    return null;
                }
                else
                {
                    System.Text.StringBuilder Daten = new System.Text.StringBuilder(255);
                    // The Win32 call copies at most 254 characters plus the terminator, so longer
                    // values are truncated.
                    GetPrivateProfileString(Section, Key, "", Daten, 255, FileName);
                    return Daten.ToString().Split(trenner)[0];
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("INI-Datei nicht gefunden!", "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return null;
            }
        }

        /// <summary>
        /// Writes one value through WritePrivateProfileString, which adds the section and the key
        /// when they are absent; the file itself must already exist.
        /// </summary>
        private static void INIWriteKey(string FileName, string Section, string Key, string Val)
        {
            if (!String.IsNullOrEmpty(FileName) && System.IO.File.Exists(FileName))
            {
                if (Section.Equals("") || Key.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show("Parameter sind unvollständig!", "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                else
                {
                    WritePrivateProfileString(Section, Key, Val, FileName);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("INI-Datei nicht gefunden!", "CymeFen", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Declared without CharSet, so strings are marshalled as ANSI, and characters outside the
        /// system code page do not round-trip.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Fills retVal with the stored value, or with def when the key is absent; size is the
        /// buffer length in characters.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
        #endregion
    }
}
