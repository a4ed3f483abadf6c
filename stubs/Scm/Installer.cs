// Stand-in for the base class System.Configuration.Install.Installer, whose Install and Uninstall do
// nothing on Mono: here they run the child installers and raise the events, as installutil expects.
// A project compiling it references <Reference Include="System.Configuration.Install" Aliases="global,MonoInstall" />.
extern alias MonoInstall;
using System.Collections;

namespace System.Configuration.Install
{
    public class Installer : MonoInstall::System.Configuration.Install.Installer
    {
        private bool uninstalling;

        public override void Install(IDictionary stateSaver)
        {
            // Mono's installutil runs OnBeforeUninstall and then Install for /u.
            if (uninstalling)
            {
                Uninstall(null);
                return;
            }
            OnBeforeInstall(stateSaver);
            foreach (MonoInstall::System.Configuration.Install.Installer child in Installers) child.Install(new Hashtable());
            OnAfterInstall(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            OnBeforeUninstall(savedState);
            foreach (MonoInstall::System.Configuration.Install.Installer child in Installers) child.Uninstall(null);
            OnAfterUninstall(savedState);
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            uninstalling = true;
            base.OnBeforeUninstall(savedState);
        }
    }
}
