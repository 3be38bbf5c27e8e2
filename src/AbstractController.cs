/*
 * Base behaviour for game controllers. It finds the GameController among its parents and reaches
 * the camera and player controllers through it, and it converts screen points into world points at
 * this object's depth.
 */
using App.Game.Cameras;
using App.Game.Players;
using UnityEngine;

namespace App.Game
{
	public class AbstractController: MonoBehaviour
	{
		[System.NonSerialized]
		private GameController m_GameController = null;

		public GameController GameController
		{
			get
			{
				m_GameController = m_GameController ?? GetComponentInParent<GameController>();
				return m_GameController;
			}
		}

		public CameraController CameraController
		{
			get { return GameController.CameraController; }
		}

		public PlayerController PlayerController
		{
			get { return GameController.PlayerController; }
		}

		public Vector3 ScreenToWorldPosition(Vector2 screenPosition)
		{
			Vector3 position = screenPosition;
			// ScreenToWorldPoint reads z as the distance from the camera, so this object's depth
			// minus the camera's puts the point in this object's plane; for example, object z 0
			// and camera z -10 give 10.
			position.z = GetComponent<Transform>().position.z - CameraController.GetComponent<Transform>().position.z;
			return CameraController.GetComponent<Camera>().ScreenToWorldPoint(position);
		}
	}
}
