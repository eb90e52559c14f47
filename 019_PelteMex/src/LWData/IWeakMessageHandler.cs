namespace PelteMex.LWData
{
	/// <summary>
	/// Implemented mainly for URLS right now  
	/// </summary>
	public interface IWeakMessageHandler<in TMessage>
	{
		/// <summary>
		/// Called with each message; TMessage is contravariant.
		/// </summary>
		void Handle(TMessage message);
	}
}
