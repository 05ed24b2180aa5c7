/*
 * Attribute for at most one use per property that carries a name given at construction. IsDefined
 * reports whether a property has it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Garlavel
{
	[ComVisible(false)]
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DbChaveAttribute : Attribute
	{
		private string fName;

		public DbChaveAttribute(string name)
		{
			fName = name;
		}

		public string Name
		{
			get
			{
				return fName;
			}
		}

		public static bool IsDefined(PropertyInfo info)
		{
			return Attribute.IsDefined(info, typeof(DbChaveAttribute));
		}
	}
}
