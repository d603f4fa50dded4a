/*
 * Exposes AutoLISP-callable functions: a licence check, a pump-dialog result, a nested list of
 * registry standards, line and basic layer lookup and creation, an entity transform, a block layer
 * clean-up, a GAEB export, a solid/line intersection, a string conversion and an interactive part
 * insertion. Many entry points first call acMain._myInit and then CheckOrSetLayerVorgaben. That
 * helper copies line and basic layer settings from the registry object into the drawing when none
 * are stored, so later lookups through clLayerManagement can find them. Arguments arrive as a
 * ResultBuffer, are flattened with AsArray and are read by count or by type code. Results go back
 * as ResultBuffers built from TypedValues, or as strings, ints or bools. The editor, database,
 * document, pipe version, licence flag and registry object are all reached through
 * ToolMain.mInitialize.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace pxCommands
{
    /// <summary>
    /// Every public method here carries a LispFunction attribute. The class holds no fields of its
    /// own, so a Lisp call depends only on its arguments, the values reached through
    /// ToolMain.mInitialize and the settings stored in the drawing. The private helpers at the end
    /// build line layer names and copy settings into the drawing.
    /// </summary>
    public class LispFunctions : pxCommands.acMain.acMain
    {
        #region " Inhalt "

        #region " Funktion: Einstellungen aus dem Bauteil-Dialog adpatieren: dieser Code kommt aus der Funktion: PumpeDoit im modPumpe "

        /// <summary>
        /// Hands the pump dialog's data to Lisp. The Lisp arguments are not read at all.
        /// </summary>
        [LispFunction("PX-PunmpeDialog")]
        public ResultBuffer PX_PunmpeDialog(ResultBuffer _args)
        {
            // PumpeDoit yields a Hashtable of settings. A null result and an empty table are
            // treated alike: both mean there is nothing to return.
            System.Collections.Hashtable hData = PipePumpe.pxPumpeDialog.PumpeDoit();
            Autodesk.AutoCAD.DatabaseServices.ResultBuffer rBuffer = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer();
            if (hData != null && hData.Count > 0)
            {
                // The empty buffer created above is dropped and replaced by the one
                // _DatenToResultBuffer builds from the table.
                rBuffer = pxHelper.PipeHelperClass._DatenToResultBuffer(hData);
            }
            else
            {
                // A buffer holding only a Nil value reaches Lisp as nil, so the Lisp caller can
                // test the result with a plain if.
                Autodesk.AutoCAD.DatabaseServices.TypedValue value = new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.Nil);
                rBuffer.Add(value);
            }
            return rBuffer;
        }


        #endregion


        #region " Funktion: Haupt-Funktionen, die auch aus dem Lisp-Code heraus verfügbar sind und intern über pxCommands, pxPipeXpress bzw. SolsarenCommands aufgerufen werden. "

        #region " Funktionen: Lizenz, Registry-Daten "

        /// <summary>
        /// Returns true when one of three licence checks succeeds and false otherwise. The outcome
        /// is also stored in mInitialize._IsLicensed for later use.
        /// </summary>
        [LispFunction("SOLSAREN-CHECK-LICENCE")]
        public bool WSPcheckLicence(ResultBuffer _args)
        {
            string acAD_Version = "";
            // Both version lookups must succeed before anything else runs. GetPipeVersion writes
            // the pipe version into mInitialize by reference, and GetAcadVersion fills
            // acAD_Version. Because && short-circuits, a failed first lookup skips the second.
            // When either lookup fails, no message is written and the flag keeps whatever value it
            // already had.
            if ((pxHelper.PipeHelperClass.GetPipeVersion(ref pxCommands.ToolMain.mInitialize._pipeVersion)
              &&
              (pxHelper.PipeHelperClass.GetAcadVersion(out acAD_Version))))
            {
                // This runs before any message is written through mInitialize._ed.
                pxCommands.acMain.acMain._myInit(); //pxMain muss initialisiert werden, damit _db immer vorhanden ist, auch wenn Commands nicht verwendet werden. (grosser Scope)

                // The licence object receives the pipe version just read, fixed numeric and key
                // arguments, and the AutoCAD version string.
                pxLic.Lizenzierung l = new pxLic.Lizenzierung(pxCommands.ToolMain.mInitialize._pipeVersion, 100, 14, "LICENSE_KEY_PLACEHOLDER", acAD_Version);
                pxCommands.ToolMain.mInitialize._ed.WriteMessage("\n" + pxCommands.ToolMain.mInitialize._pipeVersion + " - LIZENZ-Check:");

                // The three checks run in order and stop at the first success: check_lizenz, then
                // check_testPhase, then _lic.IsLic below.
                bool bLicensed = l.check_lizenz();
                if (!bLicensed)
                {
                    pxCommands.ToolMain.mInitialize._ed.WriteMessage("\n... (1) keine Lizenz gefunden. Checke Testphase:");
                    // The test phase is only consulted after check_lizenz has failed. Its result
                    // replaces bLicensed.
                    bLicensed = l.check_testPhase();
                }

                if (bLicensed)
                {
                    pxCommands.ToolMain.mInitialize._ed.WriteMessage("\n... (2) (Test)Lizenz gefunden! Starte ...");
                    pxCommands.ToolMain.mInitialize._IsLicensed = true;
                }
                else
                {
                    // _xxx receives text from IsLic that is echoed in both outcomes: in the
                    // success message, and on failure in the expiry message box.
                    string _xxx = "";
                    if (_lic.IsLic(out _xxx))
                    {
                        pxCommands.ToolMain.mInitialize._ed.WriteMessage("\n... (2) TestLizenz (" + _xxx + ") gefunden! Starte ...");
                        pxCommands.ToolMain.mInitialize._IsLicensed = true;
                    }
                    else
                    {
                        // The message box is modal, so the Lisp call does not return until the
                        // user closes it. Only after that is the flag set to false and the message
                        // written.
                        System.Windows.Forms.MessageBox.Show("Lizenz am: " + _xxx + " abgelaufen!");
                        pxCommands.ToolMain.mInitialize._ed.WriteMessage("\n... (2) Keine (Test)Lizenz gefunden! Programm wird nicht gestartet.");
                        pxCommands.ToolMain.mInitialize._IsLicensed = false;
                    }
                }
            }
            // The result is read from the shared flag, not from a local value. After a failed
            // version lookup it therefore returns the outcome of an earlier call.
            return pxCommands.ToolMain.mInitialize._IsLicensed;
        }

        /// <summary>
        /// Builds one nested Lisp list of the registry standards for the current pipe version.
        /// Every entry is ListBegin, key text, a DottedPair marker, the value, ListEnd. Entries are
        /// grouped under named sections built in the same shape. ListBegin and ListEnd must
        /// balance: the first ListBegin opens the outer list that only the last ListEnd closes. So
        /// a new section needs its own matching open and close markers inside that outer list.
        /// </summary>
        [LispFunction("SOLSAREN-GET-REGDATA")]
        public ResultBuffer GetRegListe(ResultBuffer _args)
        {
            //.. hier werden für die in der Registry hinterlegten Standards die Werte aufgrund der Pipe-Version aufgelistet.
            PipeOptions.pxRegistry.PX_RegistryRead r = new PipeOptions.pxRegistry.PX_RegistryRead(pxCommands.ToolMain.mInitialize._pipeVersion);
            Autodesk.AutoCAD.DatabaseServices.ResultBuffer l = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer();
            // The three markers are built once and added again and again: tbO opens a list, tbC
            // closes one, and tbI sits between a key and its value.
            Autodesk.AutoCAD.DatabaseServices.TypedValue tbO = new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.ListBegin), -1);
            Autodesk.AutoCAD.DatabaseServices.TypedValue tbC = new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.ListEnd), -1);
            Autodesk.AutoCAD.DatabaseServices.TypedValue tbI = new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.DottedPair), -1);


            #region  ' MKL '
            // The first ListBegin opens the outer list that the final ListEnd of the method
            // closes. The second opens the MKL section, which holds the FILE and LISP entries.
            l.Add(tbO);//tb1_o
            l.Add(tbO);//tb1.1_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "MKL"));
            l.Add(tbI);
            l.Add(tbO);// tb1.2_o
            l.Add(tbO);// tb1.2.1_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "FILE"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.MKL_FILE));
            l.Add(tbC);// tb1.2.1_c
            l.Add(tbO);// tb1.2.2_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LISP"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.MKL_LISP));
            l.Add(tbC);// tb1.2.2_c

            l.Add(tbC);// tb1.2_c
            l.Add(tbC);// tb1.1_c
            #endregion

            #region  ' CUI '
            // CUI section with TYP, LOCAL and NETWORK entries, each value read directly from the
            // registry object.
            l.Add(tbO);//tb2_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "CUI"));
            l.Add(tbI);
            l.Add(tbO);//tb2.1_o
            l.Add(tbO);//tb2.1.1_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "TYP"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.CUI_TYP));
            l.Add(tbC);// tb2.1.1_c

            l.Add(tbO);//tb2.2_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LOCAL"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.CUI_LOCAL));
            l.Add(tbC);// tb2.2_c

            l.Add(tbO);//2/3_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "NETWORK"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.CUI_NETWORK));
            l.Add(tbC);// 2/3_c

            l.Add(tbC);// tb2.1_c
            l.Add(tbC);// tb2_c
            #endregion

            #region  ' Parts '
            // PARTS section with seven entries, from BAUTEILE to STARTZEILE, in the fixed order
            // written here.
            l.Add(tbO);// tb3_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "PARTS"));
            l.Add(tbI);
            l.Add(tbO);// tb3.0_o
            l.Add(tbO);// tb3.1_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "BAUTEILE"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.PARTS_BAUTEILE));
            l.Add(tbC);// tb3.1_c

            l.Add(tbO);// tb3.2_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "ATTSATZ"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.PARTS_ATTSATZ));
            l.Add(tbC);// tb3.2_c

            l.Add(tbO);// tb3.3_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "STLBLOCK"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.PARTS_STLBLOCK));
            l.Add(tbC);// tb3.3_c

            l.Add(tbO);// tb3.4_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "STLTITLE"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.PARTS_STLTITLE));
            l.Add(tbC);// tb3.4_c

            l.Add(tbO);//tb3.5_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "STLXLSVORLAGE"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.PARTS_STLXLSVORLAGE));
            l.Add(tbC);// tb3.5_c

            l.Add(tbO);//tb3.6_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "STARTSPALTE"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.STARTSPALTE));
            l.Add(tbC);// tb3.6_c

            l.Add(tbO);//tb3.7_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "STARTZEILE"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.STARTZEILE));
            l.Add(tbC);// tb3.7_c

            l.Add(tbC);// tb3.0_c
            l.Add(tbC);// tb3_c
            #endregion

            #region  ' BmpPlott '
            // BMPPLOTT section with a single PATH entry.
            l.Add(tbO);// tb4_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "BMPPLOTT"));
            l.Add(tbI);
            l.Add(tbO);// tb4.1_o
            l.Add(tbO);// tb4.2_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "PATH"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.BMPPLOTT));
            l.Add(tbC);// tb4.2_c
            l.Add(tbC);// tb4.1_c
            l.Add(tbC);// tb4_c
            #endregion

            #region  ' LTGLAYER '
            // LEITUNG section with one entry per item of r.RegLayers. An empty collection still
            // yields the section, with an empty inner list.
            l.Add(tbO);// tb5_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LEITUNG"));
            l.Add(tbI);
            l.Add(tbO);// tb5.1_o

            foreach (PipeOptions.pxRegistry.PX_RegLayer o in r.RegLayers)
            {
                l.Add(tbO);// tb5.1.1_o
                // The key is the line number formatted with "00": 3 becomes "03", 12 stays "12",
                // and 100 or more keeps all its digits.
                l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), o.Nummer.ToString("00")));
                l.Add(tbI);
                // The stored colour is converted to Int32 and passed to GetColorIndexByARGB as an
                // ARGB value. The resulting colour index is sent as its decimal string.
                l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(o.Color)).ToString()));
                l.Add(tbC);// tb5.1.1_c
            }

            l.Add(tbC);// tb5.1_c
            l.Add(tbC);// tb5_c
            #endregion

            #region  ' Attribute '
            // ATTRIBUTE section with seventeen entries. The DN key carries r.DN1, so here the key
            // and the property name differ.
            l.Add(tbO);// tb6_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "ATTRIBUTE"));
            l.Add(tbI);
            l.Add(tbO);// tb6.1_o

            l.Add(tbO);// tb6.1.0_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "BENENNUNG"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.BENENNUNG));
            l.Add(tbC);//tb6.1.0_c

            l.Add(tbO);// tb6.1.1_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LAENGE"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.LAENGE));
            l.Add(tbC);// tb6.1.1_c

            l.Add(tbO);// tb6.2_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LTGNR"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.LTGNR));
            l.Add(tbC);// tb6.2_c

            l.Add(tbO);// tb6.3_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "DN"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.DN1));
            l.Add(tbC);// tb6.3_c

            l.Add(tbO);// tb6.4_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "DN2"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.DN2));
            l.Add(tbC);// tb6.4_c

            l.Add(tbO);// tb6.5_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "PN"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.PN));
            l.Add(tbC);// tb6.5_c

            l.Add(tbO);// tb6.6_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "NORM"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.NORM));
            l.Add(tbC);// tb6.6_c

            l.Add(tbO);//tb6.7_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "WERKSTOFF"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.WERKSTOFF));
            l.Add(tbC);// tb6.7_c

            l.Add(tbO);// tb6.8_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "MKL"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.MKL));
            l.Add(tbC);// tb6.8_c

            l.Add(tbO);// tb6.9_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "S1"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.S1));
            l.Add(tbC);// tb6.9_c

            l.Add(tbO);// tb6.10_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "S2"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.S2));
            l.Add(tbC);// tb6.10_c

            l.Add(tbO);// tb6.11_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "DA1"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.DA1));
            l.Add(tbC);// tb6.11_c

            l.Add(tbO);//tb6.12_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "DA2"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.DA2));
            l.Add(tbC);// tb6.12_c

            l.Add(tbO);// tb6.13_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "HERSTELLER"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.HERSTELLER));
            l.Add(tbC);// tb6.13_c

            l.Add(tbO);// tb6.14_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "BESTELLNR"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.BESTELLNR));
            l.Add(tbC);// tb6.14_c

            l.Add(tbO);// tb6.15_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "GEWICHT"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.GEWICHT));
            l.Add(tbC);// tb6.15_c

            l.Add(tbO);// tb6.16_o
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "FREI1"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.FREI1));
            l.Add(tbC);//tb6.16_c
            l.Add(tbC);// tb6.1_c
            l.Add(tbC);// tb6_c
            #endregion

            #region  ' LAYER_OBJEKT '
            // LAYER_OBJEKT section with name and colour pairs for the insert, line, 3D, circle and
            // point layers. The keys 3D_LAYER and 3D_COLOR read D3_LAYER and Col3D, and the point
            // colour comes from ColHelpPoint.
            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LAYER_OBJEKT"));
            l.Add(tbI);
            l.Add(tbO);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "INSERT_LAYER"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.INSERT_LAYER));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "INSERT_COLOR"));
            l.Add(tbI);
            // Every colour entry in this section goes through the same ARGB-to-index conversion as
            // the LEITUNG section.
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(r.ColINSERT)).ToString()));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LINE_LAYER"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.LINE_LAYER));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LINE_COLOR"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(r.ColLINE)).ToString()));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "3D_LAYER"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.D3_LAYER));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "3D_COLOR"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(r.Col3D)).ToString()));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "CIRCLE_LAYER"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.CIRCLE_LAYER));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "CIRCLE_COLOR"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(r.ColCIRCLE)).ToString()));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "POINT_LAYER"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.POINT_LAYER));
            l.Add(tbC);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "POINT_COLOR"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(r.ColHelpPoint)).ToString()));
            l.Add(tbC);

            l.Add(tbC);
            l.Add(tbC);
            #endregion

            #region  ' Prefix '
            // LAYER_LEITUNG section holding only the registry's PREFIX value.
            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "LAYER_LEITUNG"));
            l.Add(tbI);
            l.Add(tbO);

            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "PREFIX"));
            l.Add(tbI);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), r.PREFIX));
            l.Add(tbC);

            l.Add(tbC);
            l.Add(tbC);
            #endregion

            #region  ' MKL-Daten '
            // MKLDATEN section with one sub-list per key of r.MKLausReg. Each sub-list holds that
            // key's own key/value pairs.
            l.Add(tbO);
            l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), "MKLDATEN"));
            l.Add(tbI);
            l.Add(tbO);
            //.. ausgelatertes Bauteil: die passenden Liste erstellen      
            foreach (string _key in r.MKLausReg.Keys)
            {
                // Each key is nested two levels deep: the entry (key marker (...)) and, inside it,
                // one pair per item of the inner Hashtable. Entries follow Hashtable enumeration
                // order, which is not sorted.
                l.Add(tbO);
                l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), _key));
                l.Add(tbI);
                l.Add(tbO);
                // Each value of MKLausReg is cast to Hashtable, and each inner value to string. A
                // value of any other type throws InvalidCastException, and the whole call fails
                // with no list returned.
                System.Collections.Hashtable h = (System.Collections.Hashtable)r.MKLausReg[_key];
                foreach (string k in h.Keys)
                {
                    l.Add(tbO);
                    l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), k));
                    l.Add(tbI);
                    l.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue(System.Convert.ToInt32(Autodesk.AutoCAD.Runtime.LispDataType.Text), (string)h[k]));
                    l.Add(tbC);
                }
                l.Add(tbC);
                l.Add(tbC);
            }
            // These three closes end the MKLDATEN inner list, the MKLDATEN section and the outer
            // list opened first.
            l.Add(tbC);//klammer 2.Level
            l.Add(tbC);//klammer 1.Level
            l.Add(tbC);//klammer Level 0
            #endregion

            // The buffer goes back to Lisp as one list of nine sections: MKL, CUI, PARTS,
            // BMPPLOTT, LEITUNG, ATTRIBUTE, LAYER_OBJEKT, LAYER_LEITUNG and MKLDATEN.
            return l;
        }
        #endregion
        #region " Funktionen: Layerhandling "
        #region " (Alt) Funktionen: Leitungen/Isolierungen "
        /// <summary>
        /// Finds or creates the line layer for a number and an optional name, and returns the
        /// string cmdGetSetLeitungLay yields for it. One argument gives the number; two give the
        /// number and the name. Any other count leaves the number at -1 and the name empty. Unlike
        /// the functions below, it calls neither _myInit nor CheckOrSetLayerVorgaben, and it
        /// expects a non-null buffer.
        /// </summary>
        [LispFunction("pxSetLeitungLayer")]
        public string pxSetLeitungLayer(ResultBuffer _rb)
        {
            string ltgName = "";
            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            int ic = args.Length;
            int ltgNummer = -1;
            switch (ic)
            {
                case 1:
                    // Convert.ToInt16 accepts any convertible number. It throws OverflowException
                    // outside -32768 to 32767, and FormatException for text that is not a number.
                    ltgNummer = System.Convert.ToInt16(args[0].Value);
                    break;
                case 2:
                    ltgNummer = System.Convert.ToInt16(args[0].Value);
                    // The cast needs a text argument; any other type throws InvalidCastException.
                    ltgName = (string)args[1].Value;
                    break;
                default:
                    break;
            }
            LayerHandling.clLeitungLayer cLeitLay = LayerHandling.clLayerManagement.cmdGetLayer(ltgNummer, ltgName);
            // The layer's own PXLeitungNummer is passed on rather than ltgNummer, so the number
            // cmdGetLayer settled on is the one that counts.
            return LayerHandling.clLayerManagement.cmdGetSetLeitungLay(cLeitLay.PXLeitungNummer);
        }

        /// <summary>
        /// Makes a line layer current and returns its number, or -1 when GetLeitungLayer finds
        /// none. With no arguments the search starts at 1, and with one Int16 argument it starts at
        /// that number. More than one argument skips the search and uses 1 directly.
        /// </summary>
        [LispFunction("pxSelectLeitung")]
        public int pxSelectLeitung(ResultBuffer _rb)
        {
            pxCommands.acMain.acMain._myInit();
            this.CheckOrSetLayerVorgaben();
            int _nr = 1;//Default-Wert
            // A Lisp call without arguments passes null, so an empty buffer is created and the
            // no-argument case applies.
            if (_rb == null)
            {
                _rb = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer();
            }

            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            int ic = args.Length;
            string _strName = CreateLayerNameByStandard(_nr);
            switch (ic)
            {
                case 0:
                    //.. wenn kein Wert übergeben wird, dann wird der oberste (kleinste) Default-Wert genommen.
                    _nr = LayerHandling.clLayerManagement.GetLeitungLayer(_nr);
                    break;
                case 1:
                    // Only an Int16 type code replaces the default. An argument of any other type
                    // keeps 1 but still goes through the search.
                    if (args[0].TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.Int16)
                    {
                        _nr = System.Convert.ToInt16(args[0].Value);
                    }
                    _strName = CreateLayerNameByStandard(_nr);
                    _nr = LayerHandling.clLayerManagement.GetLeitungLayer(_nr);
                    break;
                default:
                    break;
            }

            // A -1 from GetLeitungLayer means there is no layer: the current layer stays as it is
            // and -1 goes back to Lisp.
            if (_nr != -1)
            {
                // The name is rebuilt from the number the search returned. If the search returns
                // 4, for example, the name is the prefix plus "04".
                _strName = CreateLayerNameByStandard(_nr);
                LayerHandling.clLeitungLayer _Lay = LayerHandling.clLayerManagement.cmdGetLayer(_nr, _strName);
                // The number is read back from the layer object, so Lisp gets the number
                // cmdGetLayer actually used.
                _nr = _Lay.PXLeitungNummer;
                pxCommands.ToolMain.mInitialize._ed.WriteMessage("\n" + _Lay.PXLeitungNummer + " - " + _Lay.LayerName + " (" + _Lay.LayerDescription + ")");
                // The editor message is written first, then the layer is made current in the
                // shared database.
                _Lay.SetToCurrentLayer(pxCommands.ToolMain.mInitialize._db);
            }
            return _nr;
        }

        /// <summary>
        /// Does the same layer handling as pxSelectLeitung but returns the layer name instead of
        /// its number. An Int16 argument is used here without GetLeitungLayer, so only the
        /// no-argument case searches. The result is null when that search gives -1.
        /// </summary>
        [LispFunction("pxGetOrCreateLeitungLayer")]
        public string pxGetOrCreateLeitungLayer(ResultBuffer _rb)
        {
            pxCommands.acMain.acMain._myInit();
            this.CheckOrSetLayerVorgaben();
            int _nr = 1;//Default-Wert
            if (_rb == null)
            {
                _rb = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer();
            }

            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            int ic = args.Length;
            string _strName = CreateLayerNameByStandard(_nr);
            switch (ic)
            {
                case 0:
                    //.. wenn kein Wert übergeben wird, dann wird der oberste (kleinste) Default-Wert genommen.
                    _nr = LayerHandling.clLayerManagement.GetLeitungLayer(_nr);
                    break;
                case 1:
                    // With no search afterwards, the given number goes straight to cmdGetLayer
                    // below.
                    if (args[0].TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.Int16)
                    {
                        _nr = System.Convert.ToInt16(args[0].Value);
                    }
                    break;
                default:
                    break;
            }

            if (_nr != -1)
            {
                _strName = CreateLayerNameByStandard(_nr);
                //.. hier wird der Layer aus dem PX-Layer-Dictionary im DWG-File geholt bzw. angelegt (dazu wird AcAD-Layer angelegt und im Dictionary gespeichert)
                LayerHandling.clLeitungLayer _Lay = LayerHandling.clLayerManagement.cmdGetLayer(_nr, _strName);
                _nr = _Lay.PXLeitungNummer;
                pxCommands.ToolMain.mInitialize._ed.WriteMessage("\n" + _Lay.PXLeitungNummer + " - " + _Lay.LayerName + " (" + _Lay.LayerDescription + ")");
                _Lay.SetToCurrentLayer(pxCommands.ToolMain.mInitialize._db);
                return _Lay.LayerName;
            }
            return null;
        }

        /// <summary>
        /// Returns the line number of a layer whose name is given as a single text argument. Any
        /// other argument count, or one argument that is not text, returns the default 1 without a
        /// lookup.
        /// </summary>
        [LispFunction("pxGetLeitungLayerByName")]
        public int pxGetLeitungLayerByName(ResultBuffer _rb)
        {
            pxCommands.acMain.acMain._myInit();
            this.CheckOrSetLayerVorgaben();
            int _nr = 1;//Default-Wert
            if (_rb == null)
            {
                _rb = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer();
            }

            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            int ic = args.Length;
            string _strName = CreateLayerNameByStandard(_nr);
            switch (ic)
            {
                case 1:
                    if (args[0].TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.Text)
                    {
                        // The one-argument overload of cmdGetLayer is called with the name, and
                        // the layer's PXLeitungNummer becomes the result.
                        _nr = LayerHandling.clLayerManagement.cmdGetLayer(System.Convert.ToString(args[0].Value)).PXLeitungNummer;
                    }
                    break;
                case 0:
                    return _nr;
                default:
                    return _nr;
            }

            return _nr;
        }

        #endregion
        #region " (Alt )Funktionen: Sonstiges "
        /// <summary>
        /// Returns the name of a basic layer, creating it without making it current.
        /// pxGetOrCreateBasicLayer below does the same but makes the layer current.
        /// </summary>
        [LispFunction("pxGetBasicLayer")]
        public string pxGetBasicLayer(ResultBuffer _rb)
        {
            return this.pxGetBasicLayer(_rb, false);
        }

        /// <summary>
        /// Returns the colour of a basic layer after CreateLayer has run, without making the layer
        /// current.
        /// </summary>
        [LispFunction("pxGetBasicLayerColor")]
        public int pxGetBasicLayerColor(ResultBuffer _rb)
        {
            return this.pxGetBasicLayerColor(_rb, false);
        }

        /// <summary>
        /// The arguments are a layer name and an optional description. With zero or more than two
        /// arguments, empty strings are passed for both. The buffer must not be null, since AsArray
        /// is called on it directly.
        /// </summary>
        private int pxGetBasicLayerColor(ResultBuffer _rb, bool _SetToCurrent)
        {
            pxCommands.acMain.acMain._myInit();
            CheckOrSetLayerVorgaben();
            string _strName = "";
            string _strDescr = "";

            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            int ic = args.Length;
            switch (ic)
            {
                case 1:
                    _strName = System.Convert.ToString(args[0].Value);
                    break;
                case 2:
                    _strName = System.Convert.ToString(args[0].Value);
                    _strDescr = System.Convert.ToString(args[1].Value);
                    break;
                default:
                    break;
            }

            // cmdGetBasicLayer resolves the entry, and CreateLayer adds it to the shared database,
            // making it current only when _SetToCurrent is true. The colour returned is the one
            // held by the layer object.
            LayerHandling.clBasicLayer _Lay = LayerHandling.clLayerManagement.cmdGetBasicLayer(_strName, _strDescr);
            _Lay.CreateLayer(pxCommands.ToolMain.mInitialize._db, _SetToCurrent);
            return _Lay.Color;
        }

        /// <summary>
        /// Lisp entry that returns the basic layer name and makes that layer current.
        /// </summary>
        [LispFunction("pxGetOrCreateBasicLayer")]
        public string pxGetOrCreateBasicLayer(ResultBuffer _rb)
        {
            return this.pxGetBasicLayer(_rb, true);
        }

        /// <summary>
        /// Shares its argument handling with pxGetBasicLayerColor. The only difference is that it
        /// returns LayerName instead of Color.
        /// </summary>
        private string pxGetBasicLayer(ResultBuffer _rb, bool _SetToCurrent)
        {
            pxCommands.acMain.acMain._myInit();
            CheckOrSetLayerVorgaben();
            string _strName = "";
            string _strDescr = "";

            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            int ic = args.Length;
            switch (ic)
            {
                case 1:
                    _strName = System.Convert.ToString(args[0].Value);
                    break;
                case 2:
                    _strName = System.Convert.ToString(args[0].Value);
                    _strDescr = System.Convert.ToString(args[1].Value);
                    break;
                default:
                    break;
            }

            LayerHandling.clBasicLayer _Lay = LayerHandling.clLayerManagement.cmdGetBasicLayer(_strName, _strDescr);
            _Lay.CreateLayer(pxCommands.ToolMain.mInitialize._db, _SetToCurrent);
            return _Lay.LayerName;
        }
        #endregion
        #endregion
        #region " Funktionen: Extrusion/Transformation "

        /// <summary>
        /// Arguments are read by type code, not by position. An ObjectId is an entity name, a
        /// Point3d is a 3D point, and a T atom asks for the inverse transform. The first point becomes
        /// pt1 and every later point overwrites pt2.
        /// </summary>
        [LispFunction("pxTransObjectToWCS")]
        public void pxTransObjectToWCS(ResultBuffer _rb)
        {
            pxCommands.acMain.acMain._myInit();
            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            Autodesk.AutoCAD.DatabaseServices.ObjectId _obID = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
            bool bPoint3D = false;
            // Both points start at the origin, and arguments fill them in order.
            Autodesk.AutoCAD.Geometry.Point3d pt1 = new Autodesk.AutoCAD.Geometry.Point3d();
            Autodesk.AutoCAD.Geometry.Point3d pt2 = new Autodesk.AutoCAD.Geometry.Point3d();
            bool bInverse = false;
            // Later ObjectIds overwrite earlier ones, so the last entity name wins. Reals, strings
            // and any other types are ignored.
            foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue arg in args)
            {
                if (arg.TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.ObjectId)
                {
                    _obID = (Autodesk.AutoCAD.DatabaseServices.ObjectId)arg.Value;
                }
                else
                {
                    if (arg.TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.Point3d)
                    {
                        if (!bPoint3D)
                        {
                            pt1 = (Autodesk.AutoCAD.Geometry.Point3d)arg.Value;
                            bPoint3D = true;
                        }
                        else
                        {
                            pt2 = (Autodesk.AutoCAD.Geometry.Point3d)arg.Value;
                        }
                    }
                    else if (arg.TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.T_atom)
                    {
                        bInverse = true;
                    }
                }
            }
            // The direction from pt1 to pt2 becomes the plane normal. For pt1 (1,2,3) and pt2
            // (1,2,8), the vector is (0,0,5) and the normal is (0,0,1). With only one point given,
            // pt2 stays at the origin, so the normal points from pt1 toward (0,0,0).
            Autodesk.AutoCAD.Geometry.Vector3d zAxis = pt1.GetVectorTo(pt2).GetNormal();
            Autodesk.AutoCAD.Geometry.Plane plane = new Autodesk.AutoCAD.Geometry.Plane(pt1, zAxis);
            // WorldToPlane maps world coordinates into the coordinate system of a plane whose
            // origin is pt1. When a T atom was passed, the inverse maps plane coordinates back to
            // world.
            Autodesk.AutoCAD.Geometry.Matrix3d m = Autodesk.AutoCAD.Geometry.Matrix3d.WorldToPlane(plane);
            if (bInverse)
            {
                m = m.Inverse();
            }

            // The entity is opened for write inside a transaction and transformed in place. An
            // entity name must be among the arguments; otherwise _obID stays null for GetObject.
            using (Autodesk.AutoCAD.DatabaseServices.Transaction _trans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity _DBObj = (Autodesk.AutoCAD.DatabaseServices.Entity)_trans.GetObject(_obID, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                _DBObj.TransformBy(m);
                _DBObj.Close();
                _trans.Commit();
            }
        }
        #endregion
        #region " Funktionen: Blockbauteil-Manipulation "

        /// <summary>
        /// Moves the sub-entities of a block definition onto the standard basic layers. Only the
        /// first text argument is used as the block name, and if there is none, nothing
        /// happens.
        /// </summary>
        [LispFunction("pxMnuBlockBauteilSetLayers")]
        public void pxMnuBlockBauteilSetLayers(ResultBuffer _rb)
        {
            pxCommands.acMain.acMain._myInit();
            // A null buffer becomes an empty array, so a call without arguments ends with nothing
            // done.
            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb == null ? new Autodesk.AutoCAD.DatabaseServices.TypedValue[0] : _rb.AsArray();
            string _blkName = "";
            foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue arg in args)
            {
                if (arg.TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.Text)
                {
                    _blkName = (string)arg.Value;
                    break;
                }
            }

            // Layer settings are copied into the drawing only when there is a block name to
            // process.
            if (_blkName != "")
            {
                this.CheckOrSetLayerVorgaben();
                using (Autodesk.AutoCAD.DatabaseServices.Transaction _trans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
                {
                    // The four basic layers are created before the loop, so each assignment below
                    // names a layer that exists. None of them becomes current.
                    LayerHandling.clBasicLayer conturBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("ISO-Linien", "");
                    conturBasicLayer.CreateLayer(pxCommands.ToolMain.mInitialize._db, false);

                    LayerHandling.clBasicLayer HelpPointBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("Hilfspunkte", "");
                    HelpPointBasicLayer.CreateLayer(pxCommands.ToolMain.mInitialize._db, false);

                    LayerHandling.clBasicLayer SolidBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("3D-Geometrie", "");
                    SolidBasicLayer.CreateLayer(pxCommands.ToolMain.mInitialize._db, false);

                    LayerHandling.clBasicLayer CircleBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("ISO-Kreise", "");
                    CircleBasicLayer.CreateLayer(pxCommands.ToolMain.mInitialize._db, false);

                    Autodesk.AutoCAD.DatabaseServices.BlockTable myBt = (Autodesk.AutoCAD.DatabaseServices.BlockTable)_trans.GetObject(pxCommands.ToolMain.mInitialize._db.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                    // dtGetBlockTableRecord looks up the definition by name inside the same
                    // transaction. When it returns null, the loop is skipped, but the layers
                    // created above are still committed.
                    Autodesk.AutoCAD.DatabaseServices.BlockTableRecord Btr = AcObjectExtensions._BlockTable.dtGetBlockTableRecord(myBt, _trans, _blkName);
                    if (Btr != null)
                    {
                        // Enumerating the BlockTableRecord yields the ObjectId of each entity in
                        // the definition, and each entity is opened for write.
                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId _id in Btr)
                        {
                            Autodesk.AutoCAD.DatabaseServices.Entity _DBEntity = (Autodesk.AutoCAD.DatabaseServices.Entity)_trans.GetObject(_id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                            // Types are compared exactly with GetType, so derived types do not
                            // match. Any type not listed here keeps its layer and colour.
                            if (_DBEntity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.DBPoint))
                            {
                                _DBEntity.Layer = HelpPointBasicLayer.LayerName;
                                _DBEntity.Color = AcObjectExtensions._Color.dtConvertToAcColor(HelpPointBasicLayer.Color);
                            }
                            else if (_DBEntity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line) || _DBEntity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc))
                            {
                                // A line or arc counts as a help-point item when its layer,
                                // compared case-insensitively, is _HELPPOINT or already the
                                // help-point layer. Every other line or arc goes to the contour
                                // layer.
                                if (_DBEntity.Layer.ToUpper() == "_HELPPOINT" | _DBEntity.Layer.ToUpper() == HelpPointBasicLayer.LayerName.ToUpper())
                                {
                                    _DBEntity.Layer = HelpPointBasicLayer.LayerName;
                                    _DBEntity.Color = AcObjectExtensions._Color.dtConvertToAcColor(HelpPointBasicLayer.Color);
                                }
                                else
                                {
                                    _DBEntity.Layer = conturBasicLayer.LayerName;
                                    _DBEntity.Color = AcObjectExtensions._Color.dtConvertToAcColor(conturBasicLayer.Color);
                                }
                            }
                            else if (_DBEntity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Circle))
                            {
                                _DBEntity.Layer = CircleBasicLayer.LayerName;
                                _DBEntity.Color = AcObjectExtensions._Color.dtConvertToAcColor(CircleBasicLayer.Color);
                            }
                            else if (_DBEntity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Solid3d))
                            {
                                _DBEntity.Layer = SolidBasicLayer.LayerName;
                                // Solids always move to the 3D layer. Their colour is replaced
                                // only when it equals the colour dtConvertToAcColor yields for
                                // 256, so a solid with any other colour keeps it.
                                if (_DBEntity.Color == AcObjectExtensions._Color.dtConvertToAcColor(256))
                                {
                                    _DBEntity.Color = AcObjectExtensions._Color.dtConvertToAcColor(SolidBasicLayer.Color);
                                }
                            }
                            _DBEntity.Close();
                        }
                        Btr.Close();
                    }
                    myBt.Close();
                    _trans.Commit();
                }
            }
        }
        #endregion
        #region " Funktionen: GAEB-Export "

        /// <summary>
        /// Asks for project data, then turns a Lisp list of part records into a GAEB file next to
        /// the drawing. Nothing is parsed or written unless the dialog ends with OK.
        /// </summary>
        [LispFunction("pxExportGAEB")]
        public void pxExportGAEB(ResultBuffer _rb)
        {
            pxCommands.acMain.acMain._myInit();
            GAEB_StlWriter.ProjektDatenAbfrage _pdfDialog = new GAEB_StlWriter.ProjektDatenAbfrage();
            // ShowModalDialog blocks until the dialog closes; both branches then close and dispose
            // it.
            if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(_pdfDialog) == System.Windows.Forms.DialogResult.OK)
            {
                _pdfDialog.Close();
                _pdfDialog.Dispose();
                // The buffer must hold the record list, since AsArray is called on it directly.
                // The expected shape is an outer list of records, each a list of key/value pairs,
                // and the pairs may be dotted pairs or two-item lists.
                Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
                // The Lisp list is parsed as a small state machine. The first ListBegin opens the
                // outer list, the next one starts a record, and any further one starts a key/value
                // pair. The first atom after that is the key and the next atoms are the value.
                bool bFirst = false;
                bool bList = false;
                bool bListPair = false;
                bool bKey = false;
                // Trace for (((\"ANZ\" . \"2\") (\"DN1\" . \"100\"))). The first ListBegin sets
                // bFirst, the second opens a record and the third opens a pair. \"ANZ\" becomes
                // the key, \"2\" the value, and the DottedPair stores ANZ=2. The DN1 pair is
                // handled the same way. The next ListEnd finds no open pair and stores the record
                // as number 1; the last ListEnd changes nothing.
                System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, string>> _dictRecords = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, string>>();
                System.Collections.Generic.Dictionary<string, string> _dicValue = new System.Collections.Generic.Dictionary<string, string>();
                string key = "";
                string value = "";
                int i = 0;
                // Each TypedValue is handled by its type code. Every atom that is not a bracket or
                // pair marker, text and numbers alike, goes to the default branch.
                foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue arg in args)
                {
                    int _k = arg.TypeCode;
                    switch (_k)
                    {
                        case (int)Autodesk.AutoCAD.Runtime.LispDataType.ListBegin:
                            if (!bFirst)
                            {
                                bFirst = true;
                                _dictRecords = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, string>>();
                            }
                            else
                            {
                                if (bFirst & !bList)//somit vordere Listenklammer
                                {
                                    bList = true;
                                    _dicValue = new System.Collections.Generic.Dictionary<string, string>();
                                }
                                else
                                {
                                    if (bFirst & bList)
                                    {
                                        bListPair = true;
                                        bKey = true;
                                    }
                                }
                            }
                            break;

                        // A DottedPair or a ListEnd finishes the current pair. When no pair is
                        // open, it finishes the current record instead. Records are numbered
                        // from 1 in the order they are found.
                        case (int)Autodesk.AutoCAD.Runtime.LispDataType.DottedPair:
                            if (bListPair)
                            {
                                bListPair = false;
                                _dicValue.Add(key, value);
                            }
                            else
                            {
                                if (bList)
                                {
                                    bList = false;
                                    i++;
                                    _dictRecords.Add(i, _dicValue);
                                }
                            }
                            break;
                        case (int)Autodesk.AutoCAD.Runtime.LispDataType.ListEnd:
                            if (bListPair)
                            {
                                bListPair = false;
                                _dicValue.Add(key, value);
                            }
                            else
                            {
                                if (bList)
                                {
                                    bList = false;
                                    i++;
                                    _dictRecords.Add(i, _dicValue);
                                }
                            }
                            break;
                        default:
                            // key and value are not cleared between pairs, so a pair with only a
                            // key reuses the previous value. A key repeated within one record
                            // makes Dictionary.Add throw ArgumentException.
                            if (bKey)
                            {
                                key = arg.Value.ToString();
                                bKey = false;
                            }
                            else
                            {
                                // Each further atom overwrites value, so a pair with three atoms
                                // keeps only the last. Atoms are stored through ToString, so
                                // numbers arrive as their text.
                                value = arg.Value.ToString();
                            }
                            break;
                    }
                }

                // Each parsed record becomes one GAEB item.
                GAEB_StlWriter.GAEB_Items _items = new GAEB_StlWriter.GAEB_Items();
                foreach (int _k in _dictRecords.Keys)
                {
                    Dictionary<string, string> values = _dictRecords[_k];
                    List<string> valStrings = new List<string>();
                    foreach (string key2 in values.Keys)
                    {
                        // ANZ and BLKNAME are left out of the description lines. Every other key
                        // becomes a line such as \"DN1: 100\".
                        if (key2 != "ANZ" && key2 != "BLKNAME")
                        {
                            valStrings.Add(key2 + ": " + values[key2]);
                        }
                    }
                    // The title joins BENENNUNG, \", DN\", DN1 and HERSTELLER in parentheses:
                    // \"Bogen\", \"100\" and \"Muster\" give \"Bogen, DN100(Muster)\". Every
                    // record must contain BENENNUNG, DN1, HERSTELLER and ANZ, or the indexer
                    // throws KeyNotFoundException, and ANZ must convert to Int16. Record 3 passes
                    // 3 and 13 as its last two arguments.
                    _items.Add(new GAEB_StlWriter.GAEB_Item(valStrings, (values["BENENNUNG"] + ", DN" + values["DN1"] + "(" + values["HERSTELLER"] + ")"), Convert.ToInt16(values["ANZ"]), _k, _k + 10));
                }
                // The output goes next to the drawing with its extension replaced by .x81; the path
                // keeps its case. For example C:\a\b.dwg becomes C:\a\b.x81. An unsaved drawing's
                // name has no folder.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(pxCommands.ToolMain.mInitialize._doc.Name);
                _items.WriteTo(System.IO.Path.ChangeExtension(fileInfo.FullName, ".x81"), fileInfo.Name);
            }
            else
            {
                _pdfDialog.Close();
                _pdfDialog.Dispose();
            }
            // _myInit runs again once the dialog is gone, whatever the dialog returned.
            pxCommands.acMain.acMain._myInit();
        }

        #endregion
        #region " Funktion: GetIntersectionSolidLine "

        /// <summary>
        /// Intersects a solid with a line, given as two entity names in either order. The result is
        /// a list (point . point) built from dtGetIntersectWithLine. It is nil when the entity
        /// types do not fit or the result's Value has zero Length, and an empty buffer when the
        /// arguments are not two different entity names.
        /// </summary>
        [LispFunction("pxGetIntersectSolidLine")]
        public ResultBuffer pxGetIntersectSolidLine(ResultBuffer _rb)
        {
            pxCommands.acMain.acMain._myInit();
            Autodesk.AutoCAD.DatabaseServices.ResultBuffer Lispliste = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer();
            if (_rb == null)
            {
                _rb = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer();
            }
            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _rb.AsArray();
            Autodesk.AutoCAD.DatabaseServices.ObjectId sldID = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
            Autodesk.AutoCAD.DatabaseServices.ObjectId lineID = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
            // Exactly two arguments are required; any other count returns the empty buffer.
            if (args.Length == 2)
            {
                foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue item in args)
                {
                    // The first ObjectId fills sldID and the second fills lineID, whatever their
                    // entity types; the type check below decides which one is the solid.
                    if (item.TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.ObjectId & sldID == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
                    {
                        sldID = (Autodesk.AutoCAD.DatabaseServices.ObjectId)item.Value;
                    }
                    else if (item.TypeCode == (int)Autodesk.AutoCAD.Runtime.LispDataType.ObjectId & lineID == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
                    {
                        lineID = (Autodesk.AutoCAD.DatabaseServices.ObjectId)item.Value;
                    }
                }
                // Two equal ids end with the empty buffer. This includes the case where both are
                // still null because neither argument was an entity name.
                if (sldID != lineID)
                {
                    Autodesk.AutoCAD.DatabaseServices.Solid3d _solid = null;
                    Autodesk.AutoCAD.DatabaseServices.Line _line = null;
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction _trans = pxCommands.ToolMain.mInitialize._db.TransactionManager.StartTransaction())
                    {
                        Autodesk.AutoCAD.DatabaseServices.Entity _e1 = (Autodesk.AutoCAD.DatabaseServices.Entity)_trans.GetObject(sldID, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                        Autodesk.AutoCAD.DatabaseServices.Entity _e2 = (Autodesk.AutoCAD.DatabaseServices.Entity)_trans.GetObject(lineID, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                        // Only the exact types Solid3d and Line match. Any other pair, such as two
                        // lines, yields nil.
                        if (_e1.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Solid3d) && _e2.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                        {
                            _solid = (Autodesk.AutoCAD.DatabaseServices.Solid3d)_e1;
                            _line = (Autodesk.AutoCAD.DatabaseServices.Line)_e2;
                        }
                        else if (_e1.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line) && _e2.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Solid3d))
                        {
                            _solid = (Autodesk.AutoCAD.DatabaseServices.Solid3d)_e2;
                            _line = (Autodesk.AutoCAD.DatabaseServices.Line)_e1;
                        }

                        if (_solid != null & _line != null)
                        {
                            // dtGetIntersectWithLine returns a key/value pair. The Key is sent as
                            // a Point3d, and the Value's X, Y and Z become a second point.
                            var iPoint = AcObjectExtensions._Solid3d.dtGetIntersectWithLine(_solid, _trans, _line);
                            // A Value of zero Length is reported as nil rather than as a pair of
                            // points.
                            if (iPoint.Value.Length != 0)
                            {
                                // The buffer is ListBegin, point, DottedPair, point, ListEnd.
                                Lispliste.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.ListBegin));
                                Autodesk.AutoCAD.DatabaseServices.TypedValue tbP = new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.Point3d, iPoint.Key);
                                Lispliste.Add(tbP);
                                Lispliste.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.DottedPair));
                                Autodesk.AutoCAD.DatabaseServices.TypedValue t = new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.Point3d, new Autodesk.AutoCAD.Geometry.Point3d(iPoint.Value.X, iPoint.Value.Y, iPoint.Value.Z));
                                Lispliste.Add(t);
                                Lispliste.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.ListEnd));
                            }
                            else
                            {
                                Lispliste.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.Nil));
                            }
                        }
                        else
                        {
                            Lispliste.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.Nil));
                        }
                        // Both entities were opened only for read, so the drawing is not changed.
                        _e1.Close();
                        _e2.Close();
                    }
                }
            }
            return Lispliste;
        }
        #endregion
        #region " Funktion: ToString "
        /// <summary>
        /// Returns the text form of a single Lisp value, or an empty string for zero arguments or
        /// several.
        /// </summary>
        [LispFunction("pxToString")]
        public string pxToString(ResultBuffer _rb)
        {
            string retVal = "";
            // A call without arguments passes null.
            Autodesk.AutoCAD.DatabaseServices.TypedValue[] _rbArr = _rb == null ? new Autodesk.AutoCAD.DatabaseServices.TypedValue[0] : _rb.AsArray();
            if (_rbArr.Length == 1)
            {
                // Any exception from reading the value, such as ToString on a null Value, is
                // swallowed, and the empty string is returned.
                try
                {
                    Autodesk.AutoCAD.DatabaseServices.TypedValue _val = _rbArr[0];
                    retVal = _val.Value.ToString();
                }
                catch
                {
                }
            }
            return retVal;
        }
        #endregion
        #region " Funktion: Bauteile, ZCADBauteile "

        /// <summary>
        /// Inserts an elbow part from a catalogue interactively. Properties of PXBauteilDatenSatz
        /// and of the chosen part class are matched to Lisp arguments through the positions in
        /// their LispParameterPositionAttribute, and argument 0 is the catalogue file name. Values
        /// that are not supplied are asked for through FilterAttributeHelper, and the part is then
        /// placed with InsertJig.
        /// </summary>
        [LispFunction("px-DrawMuffenBogenDynamic")]
        public void lspDrawMuffenBogenDynamic(ResultBuffer _RBargs)
        {
            // The buffer must not be null, since AsArray is called on it directly.
            Autodesk.AutoCAD.DatabaseServices.TypedValue[] args = _RBargs.AsArray();
            string _bautType = "BM"; //default, da BM immer ein richtiges Attribute im PipeObjekt hat
            // First pass: the property named Kurzzeichen tells which argument position holds the
            // part type. If the argument list is too short, the type stays \"BM\".
            foreach (System.Reflection.PropertyInfo _pInfo in typeof(PX.Daten.PXBauteilDatenSatz).GetProperties())
            {
                object[] cAttrs = _pInfo.GetCustomAttributes(true);
                if (cAttrs.Length > 0)
                {
                    foreach (object cAttr in cAttrs)
                    {
                        if (cAttr.GetType() == typeof(PX.Daten.LispParameterPositionAttribute))
                        {
                            int _posDisp = ((PX.Daten.LispParameterPositionAttribute)cAttr).Position;
                            if (_pInfo.Name == "Kurzzeichen")
                            {
                                // With Kurzzeichen at position 1 and the arguments (\"file\"
                                // \"BS\"), for example, the type becomes \"BS\".
                                _bautType = args.Length > _posDisp ? args[_posDisp].Value.ToString() : "BM";
                            }
                        }
                    }
                }
            }
            System.Reflection.PropertyInfo[] _pInfos = typeof(PX.Daten.PXBauteilDatenSatz).GetProperties(); //default, alles
            // The type is matched case-insensitively. BM and BMK both use the properties of
            // PxMuffenbogen, BS uses those of PxSegmentbogen, and any other code keeps all
            // properties of PXBauteilDatenSatz. The spelling as given, not the upper-case form, is
            // passed on to PXBauteilDaten.
            switch (_bautType.ToUpper())
            {
                case "BM":
                    _pInfos = typeof(PX.Daten.Bauteil.PxMuffenbogen).GetProperties();
                    break;
                case "BMK":
                    _pInfos = typeof(PX.Daten.Bauteil.PxMuffenbogen).GetProperties();
                    break;
                case "BS":
                    _pInfos = typeof(PX.Daten.Bauteil.PxSegmentbogen).GetProperties();
                    break;
                default:
                    break;
            }

            // dictFilteredPInfos maps each Lisp position to its property, so two properties with
            // the same position make Add throw ArgumentException. dictFilteredFilterAttrPInfos is
            // used only to ask whether a property carries a FilterAttribute; its stored position
            // is not read here.
            Dictionary<int, System.Reflection.PropertyInfo> dictFilteredPInfos = new Dictionary<int, System.Reflection.PropertyInfo>();
            //.. filter
            Dictionary<System.Reflection.PropertyInfo, int> dictFilteredFilterAttrPInfos = new Dictionary<System.Reflection.PropertyInfo, int>();
            // The second pass runs over the chosen class's properties and collects the positions
            // and filter marks that drive the prompts below.
            foreach (System.Reflection.PropertyInfo _pInfo in _pInfos)
            {
                object[] cAttrs = _pInfo.GetCustomAttributes(true);
                if (cAttrs.Length > 0)
                {
                    foreach (object cAttr in cAttrs)
                    {
                        if (cAttr.GetType() == typeof(PX.Daten.FilterAttribute))
                        {
                            int _pos = ((PX.Daten.FilterAttribute)cAttr).Position;
                            dictFilteredFilterAttrPInfos.Add(_pInfo, _pos);
                        }
                        else if (cAttr.GetType() == typeof(PX.Daten.LispParameterPositionAttribute))
                        {
                            int _posDisp = ((PX.Daten.LispParameterPositionAttribute)cAttr).Position;
                            if (_pInfo.Name == "Kurzzeichen")
                            {
                                // Kurzzeichen is read again, from its position in the chosen
                                // class. This later value is the one passed to PXBauteilDaten.
                                _bautType = args.Length > _posDisp ? args[_posDisp].Value.ToString() : "BM";
                            }
                            dictFilteredPInfos.Add(_posDisp, _pInfo);
                        }
                    }
                }
            }


            // The first argument is always read as the catalogue file name. An empty argument list,
            // or a non-string first argument, throws here.
            string _strDateiName = (string)args[0].Value;

            // The active document comes from the DocumentManager, not from mInitialize, and is the
            // one handed to InsertJig.
            Autodesk.AutoCAD.ApplicationServices.Document myDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database acDatabase = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            // Layer settings are ensured and the four basic layers created in the working database
            // before the part data object is built, since the layers are passed into it.
            this.CheckOrSetLayerVorgaben();

            // ISO-Linien and Hilfspunkte are passed in this order to PXBauteilDaten.
            LayerHandling.clBasicLayer conturBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("ISO-Linien", "");
            conturBasicLayer.CreateLayer(acDatabase, false);

            LayerHandling.clBasicLayer HelpPointBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("Hilfspunkte", "");
            HelpPointBasicLayer.CreateLayer(acDatabase, false);

            LayerHandling.clBasicLayer SolidBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("3D-Geometrie", "");
            SolidBasicLayer.CreateLayer(acDatabase, false);

            LayerHandling.clBasicLayer CircleBasicLayer = LayerHandling.clLayerManagement.cmdGetBasicLayer("ISO-Kreise", "");
            CircleBasicLayer.CreateLayer(acDatabase, false);


            // PXBauteilDaten receives the type, the file name, the registry's PARTS_ATTSATZ value,
            // the working database by reference, and the four layers in the order contour, help
            // point, solid, circle.
            PX.Daten.PXBauteilDaten pxBautDaten = new PX.Daten.PXBauteilDaten(_bautType, _strDateiName, pxCommands.ToolMain.mInitialize._regObject.PARTS_ATTSATZ, ref acDatabase, conturBasicLayer, HelpPointBasicLayer, SolidBasicLayer, CircleBasicLayer);
            Dictionary<System.Reflection.PropertyInfo, object> _dictPinfos = new Dictionary<System.Reflection.PropertyInfo, object>();
            // Each positioned property either takes its Lisp value or gets one through
            // FilterAttributeGetValue.
            foreach (var itm in dictFilteredPInfos)
            {
                int _pos = itm.Key;
                System.Reflection.PropertyInfo _pInfo = itm.Value;
                // A position beyond the argument list, or a value of nil or T,
                // keeps the value the data record already holds. A supplied value is used only for
                // properties that also carry a FilterAttribute.
                if (args.Length > _pos && args[_pos].TypeCode != (int)Autodesk.AutoCAD.Runtime.LispDataType.Nil && args[_pos].TypeCode != (int)Autodesk.AutoCAD.Runtime.LispDataType.T_atom)
                {
                    if (dictFilteredFilterAttrPInfos.ContainsKey(_pInfo))
                    {
                        _dictPinfos.Add(_pInfo, args[_pos].Value);
                    }
                }
                else
                {
                    //.. bei NIL wird der ursprünglich vorhandene Wert übernommen. 
                    object _val = PX.Daten.FilterAttributeHelper.FilterAttributeGetValue(_pInfo, pxBautDaten);
                    // A cancelled prompt, or a catalogue with nothing to choose, inserts nothing.
                    if (_val == null)
                    {
                        return;
                    }
                    _dictPinfos.Add(_pInfo, _val);
                }
            }
            // By this point every prompt has returned a value, since a null from any of them has
            // already ended the call.
            pxBautDaten.InsertJig(myDoc, _dictPinfos);
        }

        #endregion
        #endregion

        #region " Funktionen: PRIVATE "

        #region " Helpers: PRIVATE "


        /// <summary>
        /// Builds a line layer name from the registry prefix and the number padded to two digits. 4
        /// gives the prefix plus \"04\", 12 gives \"12\", 123 keeps \"123\", and -1 gives \"-1\".
        /// </summary>
        private string CreateLayerNameByStandard(int _nr)
        {
            return pxCommands.ToolMain.mInitialize._regObject.PREFIX + _nr.ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// Makes sure the drawing holds line layer and basic layer settings, copying them from
        /// mInitialize._regObject when no line layers are found. The layer functions above, except
        /// pxSetLeitungLayer, call it before resolving layers through clLayerManagement, as do the
        /// block and part functions.
        /// </summary>
        private void CheckOrSetLayerVorgaben()
        {
            //.. Checker
            System.Collections.Generic.List<LayerHandling.clBasicLayer> colBasicLayer = LayerHandling.clLayerManagement.GetBasicLayerSettingsFromDrawing("PXBASICLAYERS");
            // Copying is triggered only by an empty line layer list; the basic layers are then
            // added in the same step.
            System.Collections.Generic.List<LayerHandling.clLeitungLayer> colLeitungLayer = LayerHandling.clLayerManagement.GetLayerSettingsFromDrawing("PXLEITUNGLAYERS");
            if (colLeitungLayer.Count == 0)
            {
                // Line numbers are found by reflection: every PX_RegistryRead property whose
                // upper-case name starts with COL0 or COL1 names one line. Splitting on 'L' gives
                // the number: Col05 becomes COL05, then [\"CO\",\"05\"], then \"05\". Names such
                // as ColLINE, Col3D or ColHelpPoint do not start that way and are skipped.
                System.Reflection.PropertyInfo[] _pInfos = typeof(PipeOptions.pxRegistry.PX_RegistryRead).GetProperties();
                System.Collections.Generic.List<string> _colStrLNr = new System.Collections.Generic.List<string>();
                foreach (System.Reflection.PropertyInfo _info in _pInfos)
                {
                    if ((_info.Name.ToUpper().StartsWith("COL0")) | (_info.Name.ToUpper().StartsWith("COL1")))
                    {
                        string[] _sArr = _info.Name.ToUpper().Split('L');
                        _colStrLNr.Add(_sArr[1]);
                    }
                }
                foreach (string _s in _colStrLNr)
                {
                    // For each number, a second pass over all properties picks out the colour,
                    // name and description that carry the same number.
                    int _LNr = System.Convert.ToUInt16(_s);
                    string _sLTGName = "";
                    string _sLTGDescr = "";
                    int _iColor = int.MaxValue;
                    foreach (System.Reflection.PropertyInfo _info in _pInfos)
                    {
                        if ((_info.Name.ToUpper().StartsWith("COL0")) | (_info.Name.ToUpper().StartsWith("COL1")))
                        {
                            string[] _sArr = _info.Name.ToUpper().Split('L');
                            if (System.Convert.ToInt16(_sArr[1]) == _LNr)
                            {
                                // The colour property must return a boxed int for this cast.
                                // int.MaxValue marks that no colour was found.
                                _iColor = (int)_info.GetValue(pxCommands.ToolMain.mInitialize._regObject, null);
                            }
                        }
                        else if ((_info.Name.ToUpper().StartsWith("LTGLAYNAME0")) | (_info.Name.ToUpper().StartsWith("LTGLAYNAME1")))
                        {
                            // Names are split the same way on a single letter: LTGLAYNAME05 split
                            // on 'E' gives \"05\", and LTGLAYDESCR05 split on 'R' gives \"05\";
                            // both match number 5.
                            string[] _sArr = _info.Name.ToUpper().Split('E');
                            if (System.Convert.ToInt16(_sArr[1]) == _LNr)
                            {
                                _sLTGName = (string)_info.GetValue(pxCommands.ToolMain.mInitialize._regObject, null);
                            }
                        }
                        else if ((_info.Name.ToUpper().StartsWith("LTGLAYDESCR0")) | (_info.Name.ToUpper().StartsWith("LTGLAYDESCR1")))
                        {
                            string[] _sArr = _info.Name.ToUpper().Split('R');
                            if (System.Convert.ToInt16(_sArr[1]) == _LNr)
                            {
                                _sLTGDescr = (string)_info.GetValue(pxCommands.ToolMain.mInitialize._regObject, null);
                            }
                        }
                    }
                    // A line layer is kept only when both a colour and a non-empty name were
                    // found. A missing description simply stays empty.
                    if (_iColor < int.MaxValue & _sLTGName != "")
                    {
                        colLeitungLayer.Add(new LayerHandling.clLeitungLayer(_LNr, _sLTGName, _iColor, _sLTGDescr));
                    }
                }
                // The line layers found are written to the drawing as one collection.
                // SaveToDrawing still runs when none qualified.
                LayerHandling.clLeitungLayersCollection pColLTGLayer = new LayerHandling.clLeitungLayersCollection();
                foreach (LayerHandling.clLeitungLayer _ltgLayer in colLeitungLayer)
                {
                    pColLTGLayer.Add(_ltgLayer);
                }
                pColLTGLayer.SaveToDrawing();

                // Six basic layers are built from the registry's layer and colour values. They use
                // the fixed names that cmdGetBasicLayer is later asked for, such as ISO-Linien and
                // Hilfspunkte.
                colBasicLayer.Add(new LayerHandling.clBasicLayer("Blöcke", pxCommands.ToolMain.mInitialize._regObject.INSERT_LAYER, System.Convert.ToInt32(pxCommands.ToolMain.mInitialize._regObject.ColINSERT)));
                colBasicLayer.Add(new LayerHandling.clBasicLayer("Mittellinien", pxCommands.ToolMain.mInitialize._regObject.MITTE_LAYER, System.Convert.ToInt32(pxCommands.ToolMain.mInitialize._regObject.ColMITTE)));
                colBasicLayer.Add(new LayerHandling.clBasicLayer("ISO-Linien", pxCommands.ToolMain.mInitialize._regObject.LINE_LAYER, System.Convert.ToInt32(pxCommands.ToolMain.mInitialize._regObject.ColLINE)));
                colBasicLayer.Add(new LayerHandling.clBasicLayer("ISO-Kreise", pxCommands.ToolMain.mInitialize._regObject.CIRCLE_LAYER, System.Convert.ToInt32(pxCommands.ToolMain.mInitialize._regObject.ColCIRCLE)));
                colBasicLayer.Add(new LayerHandling.clBasicLayer("3D-Geometrie", pxCommands.ToolMain.mInitialize._regObject.D3_LAYER, System.Convert.ToInt32(pxCommands.ToolMain.mInitialize._regObject.Col3D)));
                colBasicLayer.Add(new LayerHandling.clBasicLayer("Hilfspunkte", pxCommands.ToolMain.mInitialize._regObject.POINT_LAYER, System.Convert.ToInt32(pxCommands.ToolMain.mInitialize._regObject.ColHelpPoint)));
                LayerHandling.clBasicLayersCollection pColBasicLayer = new LayerHandling.clBasicLayersCollection();
                foreach (LayerHandling.clBasicLayer _basicLayer in colBasicLayer)
                {
                    pColBasicLayer.Add(_basicLayer);
                }
                pColBasicLayer.SaveToDrawing();
            }
            // A stored list with fewer than six basic layers gets a Mittellinien entry appended
            // and is saved again. After the copying branch above the list already holds at least
            // six, so this step acts only when line layers were already stored.
            if (colBasicLayer.Count < 6)
            {
                colBasicLayer.Add(new LayerHandling.clBasicLayer("Mittellinien", pxCommands.ToolMain.mInitialize._regObject.MITTE_LAYER, System.Convert.ToInt32(pxCommands.ToolMain.mInitialize._regObject.ColMITTE)));
                LayerHandling.clBasicLayersCollection pColBasicLayer = new LayerHandling.clBasicLayersCollection();
                foreach (LayerHandling.clBasicLayer _basicLayer in colBasicLayer)
                {
                    pColBasicLayer.Add(_basicLayer);
                }
                pColBasicLayer.SaveToDrawing();
            }
        }

        #endregion
        #endregion
        #endregion
    }
}
