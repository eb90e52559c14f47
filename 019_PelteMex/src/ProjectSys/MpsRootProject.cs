/*
 * A project with its own type ID that can rebuild every media reference below it.
 * ReReferenceProject clears all references and walks each child through IncrementRefs with commits
 * held pending. It then restores the earlier pending state and commits only when the caller asks
 * for it.
 */
using System.IO;
using System.Xml.XPath;
using PelteMex.Atom;
using PelteMex.Core;
using DataManager;

namespace ProjectSys
{
    public class MpsRootProject : MpsProject
    {
        public override int ObjectTypeID
        {
            get { return (int)MpsObjectType.RootProject; }
        }

        public MpsRootProject()
            : base()
        {
        }

        public MpsRootProject(string name)
            : base(name)
        {
        }

        public void ReReferenceProject(PelteMex.AppManager.IAppMngr appMngr, PelteMex.Core.IAtomDC dc, bool doCommit, StreamWriter logWriter)
        {
            using (ImportInfo info = new ImportInfo(appMngr, this.DataManager as MpsManager, dc))
            {
                // The earlier pending flag is restored afterwards, so a caller that was already
                // holding commits keeps holding them.
                var wasPending = info.MainWindow.MediaManager.PendCommits;
                info.MainWindow.MediaManager.LogWriter = logWriter;
                info.MainWindow.MediaManager.PendCommits = true;
                info.MainWindow.MediaManager.ClearAllReferences();

                foreach (DataRecord rec in this)
                {
                    // Page thumbnails are regenerated here, because the default argument is used.
                    IncrementRefs(info, rec);
                }

                info.MainWindow.MediaManager.PendCommits = wasPending;

                if (doCommit)
                {
                    info.MainWindow.MediaManager.CommitReferences();
                }

                // The log writer is detached, so the media manager stops writing to the caller's
                // stream.
                info.MainWindow.MediaManager.LogWriter = null;
            }
        }
    }
}
