/*
 * A closable popup host, and a factory that creates one at given bounds.
 */
namespace PelteMex.Atom;

public interface ISysPopupHost
{
	void Close();
}


public interface ISysPopupHostFactory
{
	ISysPopupHost Create(PelteMex.AppManager.IAppMngr appMngr, Atom atom, int x,int y, int width ,int height, string title, bool modal );
}
