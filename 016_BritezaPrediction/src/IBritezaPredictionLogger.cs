/*
 * Error logging contract: a message alone, or an exception with a message.
 */
using System;

namespace Briteza.Prediction
{
	public interface IBritezaPredictionLogger
	{
		void LogAndTrackError(string message);

		void LogAndTrackError(Exception ex, string message);
	}
}
