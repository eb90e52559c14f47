/*
 * Design tool provider that holds no state: SetCurrentGadget, CommitOp and CancelOp do nothing,
 * and GetToolAtoms always throws NotSupportedException.
 */
using System;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
	public class GadgetToolProvider : IDesignToolProvider
	{
		public void SetCurrentGadget(string filename)
		{
		}

		public void CommitOp()
		{
		}

		public void CancelOp()
		{
		}

		public ToolItem[] GetToolAtoms(MainWindow mainWindow)
		{
			throw new NotSupportedException();
		}
	}
}
