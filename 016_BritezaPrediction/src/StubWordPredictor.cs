/*
 * A predictor that does no prediction work: every method returns or calls back at once, and
 * Dispose releases nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briteza.Prediction
{
	public class StubWordPredictor : IWordPredictor
	{
		public string EngineUid
		{
			get
			{
				return "00000000-0000-0000-0000-000000000000";
			}
		}

		public void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
		{

			// When no callback is given, nothing is called; otherwise it receives a new empty
			// list.
			predictionsAction?.Invoke(Enumerable.Empty<string>().ToList());
		}

		public void Dispose()
		{
		}

		public Task UpdateDynamicModel(string sequenceText)
		{
			return Task.CompletedTask;
		}
	}
}
