using System.Diagnostics.CodeAnalysis;

namespace PelteMex.Core
{
	/// <summary>
	/// Used to keep track of an unset reference.
	/// </summary>
	public struct NullableRef<T>
	{
		private T _obj;
		/// <summary>
		/// _set tells a value explicitly assigned as default(T) or null apart from one never
		/// assigned.
		/// </summary>
		private bool _set;

		public T Value
		{
			get
			{
				return _obj;
			}
			set
			{
				_obj = value;
				_set = true;
			}
		}
		public bool HasValue
		{
			get
			{
				return _set;
			}
		}

		/// <summary>
		/// Reset to not set and no referecen.
		/// </summary>
		public void Reset()
		{
			_obj = default(T);
			_set = false;
		}
	}
}
