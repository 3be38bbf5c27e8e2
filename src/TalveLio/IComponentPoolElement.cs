namespace TalveLio
{
	/// <summary>
	/// Told when it leaves its pool and when it goes back.
	/// </summary>
	public interface IComponentPoolElement
	{
		void OnDepool(IComponentPool pool);
		void OnRepool(IComponentPool pool);
	}
}
