/*
 * Serialized asset that holds an asset's GUID, asset path and resource path as strings, together
 * with an attribute that records a type.
 */
using System;
using UnityEngine;

namespace TalveLio
{
	public class ResourceReferenceTypeAttribute: Attribute
	{
		public ResourceReferenceTypeAttribute(Type type)
		{
			Type = type;
		}

		public Type Type { get; protected set; }
	}

	public class ResourceReference: ScriptableObject
	{
		[SerializeField] protected string m_AssetGuid = null;
		[SerializeField] protected string m_AssetPath = null;
		[SerializeField] protected string m_ResourcePath = null;

		/// <summary>
		/// Assignments through these setters are ignored, so the values come only from the
		/// serialized fields.
		/// </summary>
		public string AssetGuid { get { return m_AssetGuid; } set { } }
		public string AssetPath { get { return m_AssetPath; } set { } }
		public string ResourcePath { get { return m_ResourcePath; } set {  } }
	}
}
