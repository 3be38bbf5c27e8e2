/*
 * Waits for both a camera and a player completion signal, then calls the handler given to Reset
 * once.
 */
using System;
using UnityEngine;

namespace App.Game.Actions
{
	public class ActionSnap: MonoBehaviour
	{
		private bool _cameraFlag = false;
		private bool _playerFlag = false;

		#region Properties

		private bool CameraFlag
		{
			get { return _cameraFlag; }
			set { Check(value, _playerFlag); }
		}

		private bool PlayerFlag
		{
			get { return _playerFlag; }
			set { Check(_cameraFlag, value); }
		}

		private System.Action CompletionHandler { get; set; }

		#endregion
		#region Methods

		/// <summary>
		/// Only a change to either flag is acted on, so repeated completion calls do nothing more.
		/// The handler runs when both flags become true and is then dropped, so it fires at most
		/// once per Reset.
		/// </summary>
		private void Check(bool cameraFlag, bool playerFlag)
		{
			if (_cameraFlag == cameraFlag && _playerFlag == playerFlag)
			{
				return;
			}
			_cameraFlag = cameraFlag;
			_playerFlag = playerFlag;
			if (_cameraFlag && _playerFlag && CompletionHandler != null)
			{
				CompletionHandler();
				CompletionHandler = null;
			}
		}

		public void CameraComplete()
		{
			CameraFlag = true;
		}

		public void PlayerComplete()
		{
			PlayerFlag = true;
		}

		/// <summary>
		/// Writes the flags directly instead of going through Check, so clearing them never fires a
		/// handler. Call this before the signals of each round.
		/// </summary>
		public void Reset(System.Action completionHandler)
		{
			_cameraFlag = false;
			_playerFlag = false;
			CompletionHandler = completionHandler;
		}

		#endregion
	}
}
