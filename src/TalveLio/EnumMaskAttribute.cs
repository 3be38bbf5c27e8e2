/*
 * Inspector attribute for an enum mask field. It keeps the enum type and throws
 * InvalidOperationException when given a non-enum type.
 */
using UnityEngine;

namespace TalveLio
{
	public class EnumMaskAttribute: PropertyAttribute
	{
		public System.Type EnumType;
		public int Mask;

		public EnumMaskAttribute(System.Type enumType)
		{
			if (enumType.IsEnum)
			{
				EnumType = enumType;
			}
			else
			{
				throw new System.InvalidOperationException(string.Format("{0} must be an Enum", enumType));
			}
		}
	}
}
