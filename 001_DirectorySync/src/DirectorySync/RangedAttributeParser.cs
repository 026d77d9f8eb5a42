using System;

#nullable disable
namespace DirectorySync
{
    public class RangedAttributeParser
    {
        /// <summary>
        /// "member;range=0-1499" gives 1499, while "member;range=1500-*" and names without
        /// ";range=" give null because no number follows the dash.
        /// </summary>
        public static int? ParseRangeUpperBound(string attributeName)
        {
            string[] strArray = attributeName.Split(";range=");
            int result;
            if (strArray.Length > 1)
            {
                strArray = strArray[1].Split('-');
                if (strArray.Length > 1 && int.TryParse(strArray[1], out result))
                    return result;
            }
            int? upperBoundInclusive = new int?();
            return upperBoundInclusive;
        }
    }
}
