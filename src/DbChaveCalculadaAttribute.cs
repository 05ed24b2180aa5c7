using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Garlavel
{
	/// <summary>
	/// Property attribute holding an optional name and an auto-increment flag, both read-only after
	/// construction. IsDefined reports whether a property carries it.
	/// </summary>
	[ComVisible(false)]
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DbChaveCalculadaAttribute : Attribute
	{
		private bool fAutoIncrement = false;
		private string fName = null;

		public DbChaveCalculadaAttribute()
			: this(true)
		{
		}

		/// <summary>
		/// Like the parameterless constructor, this chains with auto-increment true, so only the
		/// bool constructor can turn it off.
		/// </summary>
		public DbChaveCalculadaAttribute(string name)
			: this(true)
		{
			fName = name;
		}

		public DbChaveCalculadaAttribute(bool autoIncrement)
		{
			fAutoIncrement = autoIncrement;
		}

		public bool AutoIncrement
		{
			get
			{
				return fAutoIncrement;
			}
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
			return Attribute.IsDefined(info, typeof(DbChaveCalculadaAttribute));
		}
	}
}
