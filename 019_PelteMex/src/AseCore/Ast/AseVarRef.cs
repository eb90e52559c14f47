/*
 * Binds a name in an IAseVariableStore to an AseVariable, so that a value can be assigned through
 * the name.
 */
namespace PelteMex.AseCore.Ast
{
	public class AseVarRef
	{
		// Members
		IAseVariableStore _varStore;
		string _name;
		AseVariable _var;

		public AseVariable Var { get { return _var; } set { _var = value; } }
		public string Name { get { return _name; } }

		// Ctor/Dtor
		public AseVarRef(IAseVariableStore varStore, string name, AseVariable var)
		{
			_varStore = varStore;
			_name = name;
			_var = var;
		}

		// General
		public bool SetValue(object value)
		{
			if (_varStore == null)
				return false;

			if (value is AseVariable)
			{
				_var = (AseVariable)value;
				return (_varStore.SetVariable(_name, _var) != null);
			}
			else if (_var == null)
			{
				_var = new AseSingleVar(value);
				return (_varStore.SetVariable(_name, _var) != null);
			}
			else
			{
				// An existing variable is updated in place, so the store is not called again and
				// the result is true.
				_var.Value = value;
			}

			return true;
		}
	}
}
