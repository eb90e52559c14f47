using System.Collections.Generic;
using System.Linq;

namespace Briteza.Prediction
{
	public class PredictionManager
	{
		readonly List<IPredictionEngine> _engines = new List<IPredictionEngine>();

		/// <summary>
		/// Adds a new prediction engine to use.
		/// </summary>
		/// <param name="engine">an instance of an engine.</param>
		/// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
		public bool RegisterEngine(IPredictionEngine engine)
		{
			// Registering an engine twice changes nothing and still reports true, so each engine
			// appears only once.
			if (_engines.Contains(engine))
			{
				return true;
			}


			_engines.Add(engine);
			return true;

		}

		/// <summary>
		/// Removes a prediction engine from list of enginges available for use.
		/// </summary>
		/// <param name="engine">an instance of an engine.</param>
		/// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
		public bool UnregisterEngine(IPredictionEngine engine)
		{
			// Reports false when the engine was never registered.
			if (!_engines.Contains(engine))
				return false;

			return _engines.Remove(engine);
		}

		/// <summary>
		/// Checks if any engine can handle the language
		/// </summary>
		public bool HasLanguage(string languageCode)
		{
			// Stops at the first engine supporting the language; with no engines registered the
			// answer is false.
			foreach (IPredictionEngine engine in _engines)
			{
				if (engine.HasLanguage(languageCode))
				{
					return true;
				}
			}
			return false;
		}

		///<summary>
		/// Gets a registered engine for use.
		/// </summary>
		public IPredictionEngine GetEngine(string engineUid)
		{
			// The match is case-sensitive, and a null uid matches nothing, so the result is null.
			return _engines.FirstOrDefault(engine => engine.Info.Uid.Equals(engineUid));
		}

		/// <summary>
		/// Creates a word predictor that implement a given interface.
		/// </summary>
		/// <returns>An instance of the class implementing <c>IWordPredictor</c>.</returns>
		public IWordPredictor FactoryWordPredictor(string languageCode, string preferredEngineUid = null)
		{
			// The preferred engine is used only if it also supports the language; otherwise
			// engines are tried in registration order.
			var engine = GetEngine(preferredEngineUid);
			if (engine != null && engine.HasLanguage(languageCode))
			{
				return engine.FactoryWordPredictor(languageCode);
			}

			//fall back to searching for a matching engine
			foreach (IPredictionEngine eng in _engines)
			{
				if (eng.HasLanguage(languageCode))
				{
					return eng.FactoryWordPredictor(languageCode);
				}
			}

			// Never returns null, so callers need no null check.
			return new StubWordPredictor();
		}
	}
}
