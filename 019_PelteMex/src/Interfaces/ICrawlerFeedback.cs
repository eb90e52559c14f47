namespace PelteMex.Interfaces
{
	/// <summary>
	/// Used by Crawler to provide feedback out of the scanning/crawling state machine.
	/// </summary>
	public interface ICrawlerFeedback
	{
		/// <summary>
		/// level gives the depth in the scanning hierarchy that the label belongs to.
		/// </summary>
		void SetCrawlerFeedback(string label, int level);
	}
}
