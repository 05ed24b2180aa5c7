/*
 * Attaches a maximum length to a property. GetTamanho returns that length, or -1 when the
 * attribute is absent.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Garlavel
{
	[AttributeUsage(AttributeTargets.Property)]
	[ComVisible(false)]
	public class DbTamanhoAttribute : Attribute
	{
		private int fTamanho;

		public DbTamanhoAttribute(int tamanho)
		{
			// An explicit 0 becomes 50, and the parameterless constructor stores -2. DbTabelaDef
			// trims strings only when the length is above 0, so -2 and -1 both mean no trimming.
			if (tamanho == 0)
				tamanho = 50;
			fTamanho = tamanho;
		}

		public DbTamanhoAttribute()
			: this(-2)
		{
		}

		public int Tamanho
		{
			get
			{
				return fTamanho;
			}
		}

		public static bool IsDefined(PropertyInfo info)
		{
			return Attribute.IsDefined(info, typeof(DbTamanhoAttribute));
		}

		public static int GetTamanho(PropertyInfo info)
		{
			int tamanho = -1;
			var atributo = (DbTamanhoAttribute)Attribute.GetCustomAttribute(info, typeof(DbTamanhoAttribute));
			if (atributo != null)
				tamanho = atributo.Tamanho;
			return tamanho;
		}
	}
}
