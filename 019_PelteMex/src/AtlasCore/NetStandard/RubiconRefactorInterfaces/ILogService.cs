/*
 * Logging contract with six levels, from trace to critical; each takes a file name and a message.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public interface ILogService
	{
		void LogTrace(string fileName, string message);

		void LogDebug  (string fileName, string message);

		void LogInformation  (string fileName, string message);

		void LogWarning(string fileName, string message);
		
		void LogError(string fileName, string message);
		
		void LogCritical(string fileName, string message);
	}
}
