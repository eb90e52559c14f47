/*
 * Predictor contract: results arrive through a callback, not a return value; model updates run as
 * tasks; instances are disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.Prediction
{
	public interface IWordPredictor : IDisposable
	{
		string EngineUid { get; }

		void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction);

		Task UpdateDynamicModel(string sequenceText);
	}
}
