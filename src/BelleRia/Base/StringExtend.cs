/*
 * Trims strings longer than limit to limit characters ending in "..."; a limit of 3 or less
 * returns the input unchanged.
 */
namespace BelleRia.Base
{
public static class StringExtend
    {
        public static string ToShortString(this string str,int limit)
        {
            if(limit<=3)
            {
                return str;
            }
            else
            return str.Length > limit ? str.Substring(0, limit - 3) + "..." : str;
        }
    }
}
