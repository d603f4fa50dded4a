/*
 * Hooks a pipe plug-in into AutoCAD through IExtensionApplication, whose Initialize runs when the
 * assembly loads. Initialize registers a custom object snap for block references and lines, reads
 * the installed pipe version and builds a registry reader from it, and registers demand-loading
 * entries from the static command lists. It then hooks the Options dialog to add a tab, prints a
 * banner and subscribes to document events. Whenever a drawing is created, activated or becomes
 * current, its layer table is scanned to set LAYOUTREGENCTL. The static _db, _doc and _ed fields
 * are shared with subclasses, which fill them through acMain._myInit.
 */
namespace pxCommands.ToolMain
{
    #region Imports
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
    using pxHelper;
    using PipeOptions;
    using PipeOptions.pxRegistry;
    using pxCommands.AssemblyInfo;
    using Autodesk.AutoCAD.Colors;
    using System.Windows.Forms;
    using Autodesk.AutoCAD.GraphicsInterface;
    using MLoader;
    #endregion

    /// <summary>
    /// Class running into AutoCAD
    /// </summary>
    public class mInitialize : IExtensionApplication
    {

        protected const string _Company = "Northwind Tooling";
        protected const string _ApplicationNameDisplayed = "pipeXPRESS";
        protected const string _Kennung = "PX_";

        

        public static Point3d _ByMouseComputedPoint = new Point3d(0, 0, 0);
        /// <summary>
        /// Held in a field so the snap mode object stays referenced after Initialize returns.
        /// </summary>
        CustomObjectSnapMode _pxMode;

        protected static string ApplicationName = "";
        protected static string ApplicationLocation = "";
        protected static string ApplicationFileBaseName = "";

        /// <summary>
        /// These three lists are passed as they stand to the demand-loading registration in
        /// Initialize.
        /// </summary>
        protected static List<string> CommandsGlobal = new List<String>();
        protected static List<String> CommandsLocal = new List<String>();
        protected static List<String> CommandGroups = new List<String>();
        /// <summary>
        /// Each entry is printed on its own line in the load banner, between the two separator
        /// lines.
        /// </summary>
        private static List<string> _CommandsDisplayed = new List<string>();

        #region Global Pipe-Properties
        protected static String _pipeVersion;
        /// <summary>
        /// Static and created lazily, so one options control is shared by every showing of the
        /// Options dialog.
        /// </summary>
        static private PipeOptions.pipeOptionsControl _uc = null; // Optionen für die Version der pipe
        #endregion

        #region Global Licensing Vars
        protected static bool _IsLicensed;
        /// <summary>
        /// For reading out the values in the path to the fileserver: license, dlls, mulit-user-site
        /// </summary>
        protected static PX_RegistryRead _regObject;
        #endregion

        #region Global Variables of AutoCAD and the drawing database
        /// <summary>
        /// Static, so every subclass sees the same values; acMain._myInit fills them from the
        /// working database and the active document.
        /// </summary>
        protected static Database _db = null;
        protected static Document _doc = null;
        protected static Editor _ed = null;
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public mInitialize()
		{
		}

        pxBlockRefOsnapInfo _pxInfo = new pxBlockRefOsnapInfo();
        pxBlockRefGlyph _pxGlyph = new pxBlockRefGlyph();
        protected pxLic.AecLifeTimeLic _lic = new pxLic.AecLifeTimeLic();

        #region Public Functions
        /// <summary>
        /// Function for auto-start
        /// </summary>
        public void Initialize()
        {
            #region Create and register Pipe Object Snap
            //define the parameters for your snap mode when adding it
            _pxMode = new CustomObjectSnapMode("pxOsnap", "pxOsnap", "pipeXPRESS-BauteilPunktFang", _pxGlyph);
            // Only block references and lines get pipe snap points, each through its own callback
            // on _pxInfo; other entity types are not handled by this snap mode.
            _pxMode.ApplyToEntityType(RXObject.GetClass(typeof(BlockReference)), new AddObjectSnapInfo(_pxInfo.SnapInfoBlockReference));
            _pxMode.ApplyToEntityType(RXObject.GetClass(typeof(Line)), new AddObjectSnapInfo(_pxInfo.SnapInfoLine));
            #endregion

            #region retrieving the version of the installation which was performed
            // Must run before the registry reader and the options control are built, because both
            // take _pipeVersion, which this call fills through the ref parameter.
            PipeHelperClass.GetPipeVersion(ref _pipeVersion);

            _regObject = new PipeOptions.pxRegistry.PX_RegistryRead(_pipeVersion);

            pxCommands.AssemblyInfo.AssemblyInfo checkAssemblyInfo = new pxCommands.AssemblyInfo.AssemblyInfo();
            #endregion
                        
            //Register the global and local commands of the toolbox
            RegistryUpdate.CreateDemandLoadingEntries(ApplicationName, ApplicationLocation + ApplicationFileBaseName + ".dll", CommandsGlobal, CommandsLocal, CommandGroups, 2, true);

            // The handler is static, so it adds the tab to every Options dialog that AutoCAD shows
            // while the plug-in is loaded.
            var tabDlg = new TabbedDialogEventHandler(Application_DisplayingOptionDialog);
            Autodesk.AutoCAD.ApplicationServices.Application.DisplayingOptionDialog += tabDlg;

            //Auxiliary commands which one can use and also which are supported
            _CommandsDisplayed.Add("pxLayerHandling Einstellungen: \"pxLayerSettings\"");
            
            #region Write out the version-numbers of the executed dll and the whole pipeXPRESS

            // Only the active document's editor is used for the banner; when the plug-in loads
            // with no drawing open, there is none and no banner is written.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                Editor ed = doc.Editor;
                ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
                ed.WriteMessage("\nNorthwind Tooling");
                ed.WriteMessage("\npipeXPRESS.Net-Module");
                foreach(string item in _CommandsDisplayed)
                {
                   ed.WriteMessage("\n" + item);
                }
                ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
            }
            #endregion


            #region pxLayer_Handling registration of new blocked events
            // All three events go to one handler, so LAYOUTREGENCTL is recomputed for the affected
            // drawing whenever any of them fires.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += DocumentManager_DocumentActivated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentBecameCurrent += DocumentManager_DocumentActivated;
            #endregion
 
        }

        private void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            // Uses the database of the document carried by the event, not the current working
            // database.
            SetLAYOUTREGENCTL(e.Document.Database);
        }

        public void Terminate()
        {
        }
        #endregion

        #region _SPECIAL_FUNCTIONS
        /// <summary>
        /// Function for setting the LAYOUTREGENCTL systemvariable
        /// 
        /// set LAYOUTREGENCTL-Variable to 0 if the drawing contains a layer whose name starts with "BG_", otherwise to 1
        /// </summary>
        private void SetLAYOUTREGENCTL(Database database)
        {
            // Defaults to 1 and drops to 0 on the first match. With layers "0" and "BG_Walls" the
            // result is 0; with "0" and "Pipes" it stays 1. The match is case-sensitive, so
            // "bg_walls" leaves it at 1.
            int value = 1;
            // Objects are only read, so the transaction is never committed; disposing it discards
            // nothing.
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)trans.GetObject(database.LayerTableId, OpenMode.ForRead);
                foreach (ObjectId layerId in lt)
                {
                    LayerTableRecord ltr = (LayerTableRecord)trans.GetObject(layerId, OpenMode.ForRead);
                    if (ltr.Name.StartsWith("BG_"))
                    {
                        value = 0;
                        // One matching layer decides the result, so the scan stops at the first
                        // one.
                        break;
                    }
                }
            }
            // Set after the transaction has been disposed, once the scan is complete.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTREGENCTL", value);
        }
        #endregion


        #region _OPTIONS Management
        private static void Application_DisplayingOptionDialog(object sender, TabbedDialogEventArgs e)
        {
            // The control is built only on the first showing, using the version read in
            // Initialize.
            if (_uc == null)
            {
                _uc = new pipeOptionsControl(_pipeVersion);
            }
                

            // Wraps the shared _uc control together with the four button callbacks defined below.
            TabbedDialogExtension tde =
             new TabbedDialogExtension(_uc,
                                        new TabbedDialogAction(OnOK),
                                        new TabbedDialogAction(OnCancel),
                                        new TabbedDialogAction(OnHelp),
                                        new TabbedDialogAction(OnApply)
                                      );

            // The tab caption is the displayed application name, not the registry application
            // name.
            e.AddTab(_ApplicationNameDisplayed, tde);
        }

        private static void OnOK()
        {
        }

        private static void OnCancel()
        {
        }

        private static void OnHelp()
        {
        }

        private static void OnApply()
        {
        }
        #endregion
    }
}
