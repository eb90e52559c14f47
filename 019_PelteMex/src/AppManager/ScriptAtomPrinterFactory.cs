/*
 * Holds one registered creator delegate; Create invokes it, so Register must run first, and later
 * registrations replace it.
 */
using System;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.AppManager
{
	public static class ScriptAtomPrinterFactory
	{
		private static Func<IScriptAtomPrinter> Creator;

		public static void Register(Func<IScriptAtomPrinter> creator)
		{
			Creator = creator;
		}

		public static IScriptAtomPrinter Create()
		{
			return Creator.Invoke();
		}
	}
}
