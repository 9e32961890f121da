/*
 * Plain record of a member's name, two flags, a default value and a Type.
 */
using System;

namespace SuperFilter
{
	public struct MemberFieldData
	{
		public string Name;

		public bool isSave;

		public bool isfromCFG;

		public object defVal;

		public Type _type;
	}
}
