/*
 * Inspector property attribute carrying a callback that decides whether the field is disabled, an
 * indent, and whether to hide the field rather than disable it.
 */
using UnityEngine;

namespace TalveLio
{
	public class DisableAttribute: PropertyAttribute
	{
		public delegate bool DisableCallback(Object obj);

		/// <summary>
		/// The callback is the type's static method of that name; without one, DefaultIsDisabled.
		/// </summary>
		public DisableAttribute(System.Type type, string callbackMethodName, int indent = 0, bool hide = false)
		{
			// Only static methods are searched, public or not, so an instance method of that name
			// is not found.
			System.Reflection.MethodInfo method = type.GetMethod(callbackMethodName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			// Because throwOnBindFailure is false, a method whose signature doesn't match
			// DisableCallback yields null and falls back as well.
			IsDisabled = method != null ? (DisableCallback)System.Delegate.CreateDelegate(typeof(DisableCallback), method, false) : null;
			IsDisabled = IsDisabled ?? DefaultIsDisabled;
			Indent = indent;
			HideWhenDisabled = hide;
		}

		/// <summary>
		/// Lets callers pass hide before indent.
		/// </summary>
		public DisableAttribute(System.Type type, string callbackMethodName, bool hide, int indent = 0): this(type, callbackMethodName, indent, hide)
		{
		}

		public DisableCallback IsDisabled { get; protected set; }
		public int Indent { get; protected set; }
		public bool HideWhenDisabled { get; protected set; }

		protected static bool DefaultIsDisabled(Object obj)
		{
			return false;
		}
	}
}
