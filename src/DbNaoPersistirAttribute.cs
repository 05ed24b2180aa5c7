using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Garlavel
{
	/// <summary>
	/// Marker with no data. DbTabelaDef skips properties that carry it when building a row to save,
	/// and gives them Persistir false.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	[ComVisible(false)]
	public class DbNaoPersistirAttribute : Attribute
	{

		public DbNaoPersistirAttribute()
		{
		}

		public static bool IsDefined(PropertyInfo info)
		{
			return Attribute.IsDefined(info, typeof(DbNaoPersistirAttribute));
		}
	}
}
