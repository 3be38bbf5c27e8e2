using App.Game.Flows;
using UnityEngine;

namespace App.Game.Actions.Portals
{
	/// <summary>
	/// Holds only what Hint reads: the state, Idle once started, and the child flow named
	/// "DisappearFlow".
	/// </summary>
	public class PortalController : ActionController<PortalState>
	{
		public Flow DisappearFlow { get; private set; }

		public virtual void Awake()
		{
			DisappearFlow = GetComponent<Transform>().Find("DisappearFlow").GetComponent<Flow>();
		}

		public override void Start()
		{
			base.Start();
			State = PortalState.Idle;
		}
	}
}
