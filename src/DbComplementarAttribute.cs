using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Garlavel
{
	/// <summary>
	/// Attribute for at most one use per property. Complementar always returns the value from the
	/// field initializer, because no constructor or setter changes it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	[ComVisible(false)]
	public class DbComplementarAttribute : Attribute
	{
		private int fComplementar = 1000000;

		public DbComplementarAttribute()
		{
		}

		public int Complementar
		{
			get
			{
				return fComplementar;
			}
		}

		public static bool IsDefined(PropertyInfo info)
		{
			return Attribute.IsDefined(info, typeof(DbComplementarAttribute));
		}
	}
}
