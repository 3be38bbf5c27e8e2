using UnityEngine;

/// <summary>
/// Moves the object from its position at enable time to target over duration seconds with quadratic
/// ease in and out.
/// </summary>
public class OceanSwimmerTween : MonoBehaviour {

	Vector3 startPosition;
	public Vector3 target;
	float startTime;
	public float duration;
	public System.Action completionDelegate;

	void OnEnable () {
		startPosition = transform.position;
		startTime = Time.time;

	}
	
	void Update () {
		var elapsedTime = Time.time - startTime;
		// Past duration the eased curve falls back below 1, so the time is held at duration and
		// the last frame lands exactly on target.
		var t = easeInOutQuadratic (Mathf.Min (elapsedTime, duration), 0, 1, duration);
		transform.position = Vector3.Lerp (startPosition, target, t);
		if (elapsedTime >= duration) {
			enabled = false;
			if(completionDelegate != null)
				completionDelegate();
		}
	}

	public static void TweenObj(GameObject obj, System.Action onComplete, Vector3 target, float duration) {
		var tween = obj.AddComponent<OceanSwimmerTween> ();
		// Disabling first and then enabling again makes OnEnable run after target and duration are
		// set, taking the start position and time then.
		tween.enabled = false;
		tween.target = target;
		tween.completionDelegate = onComplete;
		tween.duration = duration;
		tween.enabled = true;
	}

	// t: current time, b: starting value, c: final value, d: duration
	static float easeInOutQuadratic(float t, float b, float c, float d)
	{
		// t is rescaled so 0..1 is the ease-in half and 1..2 the ease-out half; e.g. d=2, t=1
		// gives t=1 and so the result b+c/2.
		t /= d * 0.5f;
		if (t < 1) return c * 0.5f * t * t + b;
		t--;
		return -c * 0.5f * (t * (t - 2f) - 1f) + b;
	}
}
