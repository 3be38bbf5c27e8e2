/*
 * On Escape, which is the Android back key, this either quits the application or sends
 * BackButtonPressed to the chosen delegate.
 */
using UnityEngine;

public class BackButtonListener : MonoBehaviour
{
	public bool quitOnBack;
	public MonoBehaviour backButtonPressedDelegate;

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (quitOnBack)
			{
				Application.Quit();
			}
			else if (backButtonPressedDelegate != null)
			{
				backButtonPressedDelegate.SendMessage("BackButtonPressed");
			}
		}
	}
}
