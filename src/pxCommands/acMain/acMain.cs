namespace pxCommands.acMain
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Runtime;
    using pxCommands.ToolMain;

    public class acMain : mInitialize
	{
        #region initialize of the _db=this.ActiveDocument.Database;
        /// <summary>
        /// Initialize commands from other classes when executed
        /// write in _doc=Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        /// write in _ed=_doc.Editor;
        /// </summary>
        internal static void _myInit()
        {
            // Copies the current working database, document and editor into the shared static
            // fields of the base class so commands can use them.
            _db=HostApplicationServices.WorkingDatabase;
            // Must run before any command reads those fields, and again after the active drawing
            // changes, otherwise they still point at the previous drawing.
            _doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Throws if no document is active, since the editor is read from it.
            _ed = _doc.Editor;
        }
        #endregion
	}
}
