namespace PelteMex.Interfaces
{
	/// <summary>
	/// Collects the symbols, slots and scripts referenced by exported content.
	/// </summary>
	public interface IExportDiscovery
	{
		/// <summary>
		/// Each call records one dependency that the export must carry with it.
		/// </summary>
		void AddSymbol(string symbolIdentifier);
		void AddSlot(string slotName);
		void AddScript(string script);
	}
}
