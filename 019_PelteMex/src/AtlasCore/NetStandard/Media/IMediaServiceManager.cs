/*
 * Contract for a media service that builds URIs, starts, suspends and resumes, and exposes its
 * sound manager.
 */
using System.Threading.Tasks;

namespace PelteMex.AtlasCore.NetStandard.Media;

public interface IMediaServiceManager
{
	string BuildUri(string atomMediaFile);
	void StartService();
	
	Task Initialize();
	
	ISoundManager SoundManager { get; }
	void SuspendService();
	void ResumeService();

}
