/*
 * Registers AutoCAD commands that only delegate: three call layer-management routines, two of them
 * passing the pipe version held by mInitialize, and two lock or unlock the drawing through Tool.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using acCore = Autodesk.AutoCAD.ApplicationServices.Core;
using acApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows.Forms;

namespace pxCommands
{
    public class Commands : acMain.acMain
    {
        /// <summary>
        /// Methode (Befehl) für das Starten des Fensters zur Layereinstellung
        /// </summary>
        [CommandMethod("pxLayerSettings")]
        public void pxLayerSettings()
        {
            LayerHandling.clLayerManagement.cmdLayerConfig(pxCommands.ToolMain.mInitialize._pipeVersion);
        }

        [CommandMethod("pxSetLtgLay")]
        public void pxSetLtgLay()
        {
            LayerHandling.clLayerManagement.cmdGetSetLeitungLay();
        }

        [CommandMethod("pxLeitungLayerPalette")]
        public void pxLeitungLayerPalette()
        {
            LayerHandling.clLayerManagement.cmdLayerPalette(pxCommands.ToolMain.mInitialize._pipeVersion);
        }

        [CommandMethod("pxLockDrawing")]
        public void cmdpxLockDrawing()
        {
            // Asks for confirmation twice, then moves pipe-layer content into anonymous blocks and
            // records each original block name in the PXLOCKCONVERT dictionary.
            Tool.LockDrawing();
        }


        [CommandMethod("pxUnlockDrawing")]
        public void cmdpxUnlockDrawing()
        {
            // Rebuilds the blocks named in that dictionary, then explodes the MInserts of
            // anonymous blocks in model space.
            Tool.UnLockDrawing();
        }

    }

}
