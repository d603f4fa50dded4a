/*
 * Marks an installer class with RunInstaller(true) so the .NET install tools run it. Install,
 * Uninstall and Rollback only pass on to the base Installer, and the container created in the
 * constructor is disposed along with the installer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;

namespace pxCommands
{
    [RunInstaller(true)]
    public class OnInstall : Installer
    {
        private IContainer components;

        public OnInstall()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
