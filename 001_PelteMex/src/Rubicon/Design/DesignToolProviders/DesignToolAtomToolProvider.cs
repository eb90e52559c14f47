/*
 * Builds the atom that a design tool places. The tool's XML definition is parsed, the node at the
 * tool's key is loaded into an instance of the tool's class, and the atom is named and wrapped in
 * a single ToolItem. CreateToolAtom returns null on any lookup failure, and GetToolAtoms turns
 * that null into an exception.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using Common.NetStandard.RubiconInterface;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Atoms;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
	public class DesignToolAtomToolProvider : IDesignToolProvider
	{
		private readonly DesignTool _designTool;
        private readonly ITranslationService _translationService;

        public DesignToolAtomToolProvider(DesignTool designTool, ITranslationService translationService)
		{
			_designTool = designTool;
		    _translationService = translationService;
		}
		
		public ToolItem[] GetToolAtoms(MainWindow mainWindow)
		{
			Atom.Atom atom = CreateToolAtom(mainWindow);
			if (atom == null)
			{
				throw new InvalidOperationException("Attempted to create an atom for a tool that doesn't have an atom!");
			}

			// The display name is looked up by a key built from a fixed prefix plus the atom's
			// friendly object name.
			atom.Name = _translationService.Translate(
				new TranslatableString("editor.friendlyObjectName." + atom.FriendlyObjectName, atom.FriendlyObjectName));

			_designTool.ConfigureCreatedAtom?.Invoke(atom);
			
			// The offset is minus half of each bounding-box dimension, so an 80x40 atom gets (-40,
			// -20).
			return new[]
			{
				new ToolItem
				{
					TargetAtom = atom,
					AtomOffset = new Point(-atom.BoundingBox.Width / 2, -atom.BoundingBox.Height / 2)
				}
			};
		}

        public void CommitOp() 
        {
        }

        public void CancelOp()
        {
        }

		private Atom.Atom CreateToolAtom(MainWindow mainWindow)
		{
			XPathDocument doc = new XPathDocument(new StringReader(_designTool.AtomDefinition));
			XPathNavigator nav = doc.CreateNavigator();
			// The tool's Key is used as an XPath expression against the definition, and if nothing
			// matches, null is returned.
			XPathNavigator atomNode = nav.SelectSingleNode(_designTool.Key);
			if (atomNode == null)
				return null;
				
			Type t;
			
			// Type.GetType with a bare type name searches only the calling assembly and the core
			// library, so on failure the name is retried qualified with the AtlasCore.NetStandard
			// assembly.
			t = Type.GetType(_designTool.Class);
			if (t == null)
				t = Type.GetType(_designTool.Class + ",AtlasCore.NetStandard");
				
			if (t != null)
			{
				// The class needs an instance constructor, public or not, that takes exactly one
				// MainWindow; without one, null is returned.
				ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(MainWindow) }, null);
				if (ci != null)
				{
					Atom.Atom atom = (Atom.Atom)ci.Invoke( new object[] { mainWindow });
					atom.Load( atomNode, false );
					// After loading, every atom reachable from the new one gets a regenerated
					// unique id.
					AtomVisitor.VisitAtoms(atom, a => a.GenerateUniqueId(true));
					return atom;
				}	
			}

			return null;
		}
	}
}
