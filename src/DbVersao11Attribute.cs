using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Garlavel
{
	/// <summary>
	/// Marker with no data. When saving, properties that carry it are left out unless dbSql reports
	/// that both columns checked in MontarRegistro exist.
	/// </summary>
	[ComVisible(false)]
	[AttributeUsage(AttributeTargets.Property)]
	public class DbVersao11Attribute : Attribute
	{

		public DbVersao11Attribute()
		{

		}

		public static bool IsDefined(PropertyInfo info)
		{
			return Attribute.IsDefined(info, typeof(DbVersao11Attribute));
		}
	}
}
