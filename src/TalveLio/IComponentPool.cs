namespace TalveLio
{
	/// <summary>
	/// A pool that takes back an element handed out from it.
	/// </summary>
	public interface IComponentPool
	{
		void Cleanup(IComponentPoolElement element);
	}
}
