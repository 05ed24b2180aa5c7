/*
 * Holds one column's name, value, declared type and key flags for a row to be written. The
 * constructor turns DBNull into null, so later checks can test against null.
 */
using System;

namespace Garlavel
{
	/// <summary>
	/// Represent a table field.
	/// </summary>
	public class DbSqlField
	{
		private bool fComplementar;
		private Type fDataType;
		private string fFieldName;
		private object fValue;
		private bool fAutoIncrement;

		public DbSqlField(string fieldName, object value, Type dataType, bool complementar)
		{
			if (value == DBNull.Value)
				value = null;
			fFieldName = fieldName;
			fValue = value;
			fDataType = dataType;
			fComplementar = complementar;
		}

		public DbCampoChaves Chave { get; set; }

		public bool Complementar
		{
			get
			{
				return fComplementar;
			}
		}

		public Type DataType
		{
			get
			{
				return fDataType;
			}
		}

		public string FieldName
		{
			get
			{
				return fFieldName;
			}
			set
			{
				fFieldName = value;
			}
		}

		public object Value
		{
			get
			{
				return fValue;
			}
			set
			{
				fValue = value;
			}
		}

		public bool AutoIncrement
		{
			get
			{
				return fAutoIncrement;
			}
			set
			{
				fAutoIncrement = value;
			}
		}


		/// <summary>
		/// For int and long columns, only a positive value counts as set, so 0 or a negative ID is
		/// treated as empty. Any other type counts as set when its text form is non-empty.
		/// </summary>
		public bool HasValue()
		{
			if (fDataType.Equals(typeof(int)) ||
				(fDataType.Equals(typeof(long))))
			{
				if (Value == null || Value == DBNull.Value)
					return false;
				return Convert.ToInt64(Value) > 0;
			}
			return !string.IsNullOrEmpty($"{Value}");
		}

		/// <summary>
		/// Returns 0 unless the declared type is one of the listed integer types and the value's
		/// text parses as an Int32. A long above Int32.MaxValue therefore yields 0.
		/// </summary>
		public int GetIntValue()
		{
			int codigo = 0;

			if (DataType == typeof(Int16) || DataType == typeof(Int32) || DataType == typeof(UInt32) || DataType == typeof(Int64) || DataType == typeof(UInt64))
			{
				if ((Value != null) && (Value != DBNull.Value))
					Int32.TryParse(Value.ToString(), out codigo);
			}

			return codigo;
		}
	}
}
