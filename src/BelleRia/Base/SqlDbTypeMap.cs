/*
 * Converts between SqlDbType values and numeric type codes in both directions. A switch turns a
 * code into a SqlDbType, and an array indexed by the enum's underlying value turns a SqlDbType
 * back into a code.
 */
namespace BelleRia.Base
{
	using System;
	using System.Data;

	public class SqlDbTypeMap
	{
		
		/// <summary>
		/// Position i holds the code for the SqlDbType whose underlying value is i, so the order
		/// must follow the enum; for example SqlDbType.Int is 8, map[8] is 56, and getSqlDbType
		/// maps 56 back to Int.
		/// </summary>
		private static int[] map = new int[] 	{
													127,
													173,
													104,
													175,
													 61,
													106,
													 62,
													 34,
													 56,
													 60,
													239,
													 99,
													231,
													 59,
													 36,
													 58,
													 52,
													122,
													 35,
													189,
													 48,
													165, 
													167,					//SqlDbType.VarChar 对应的映射编码
													 98, 
													108,
													231
													};

		public SqlDbTypeMap()
		{
		}




		public static System.Data.SqlDbType getSqlDbType(int order)
		{
			switch( order )
			{
				case 127: return SqlDbType.BigInt;
				case 173: return SqlDbType.Binary;
				case 104: return SqlDbType.Bit;
				case 175: return SqlDbType.Char;
				case  61: return SqlDbType.DateTime;
				case 106: return SqlDbType.Decimal;
				case  62: return SqlDbType.Float;
				case  34: return SqlDbType.Image;
				case  56: return SqlDbType.Int;
				case  60: return SqlDbType.Money;
				case 239: return SqlDbType.NChar;
				case  99: return SqlDbType.NText;
				case 231: return SqlDbType.NVarChar;
				case  59: return SqlDbType.Real;
				case  58: return SqlDbType.SmallDateTime;
				case  52: return SqlDbType.SmallInt;
				case 122: return SqlDbType.SmallMoney;
				case  35: return SqlDbType.Text;
				case 189: return SqlDbType.Timestamp;
				case  48: return SqlDbType.TinyInt;
				case  36: return SqlDbType.UniqueIdentifier;
				case 165: return SqlDbType.VarBinary;
				case 167: return SqlDbType.VarChar;
				case  98: return SqlDbType.Variant;
				// Any code not listed, including 108 from the array, falls back to Variant.
				default : return SqlDbType.Variant;
			}		
		}



		public static int getSqlDbTypeOrder( SqlDbType type )
		{
			// An enum's GetHashCode returns its underlying value; values past the array end, such
			// as SqlDbType.Date, use Variant's slot and return 98.
			return map[type.GetHashCode() < map.Length ? type.GetHashCode() : (int)SqlDbType.Variant];
		}
	}
}
