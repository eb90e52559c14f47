/*
 * Defines a closed atom that stands for a screen model item and takes that item's bounding box
 * when it is built.
 */
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Atom
{
  public class VirtualTargetAtom : AtomClosed
  {
    private IScreenModelItem _parentItem;
    private IScreenModelItem ParentItem { get { return _parentItem; } set { _parentItem = value; } }

    public VirtualTargetAtom(IScreenModelItem parent, MainWindow mainWindow) : base(mainWindow)
    {
      ParentItem = parent;
      // The parent must not be null, because its BoundingBox is read here.
      BoundingBox = parent.BoundingBox;
    }
  }
}
