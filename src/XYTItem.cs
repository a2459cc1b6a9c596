/*
 * Adds a constructor that runs the parameterless one, then sets D1 to D4 to "0" and the three
 * print values.
 */
namespace Database
{
    /// <summary>
    /// 坐标和时间
    /// </summary>
    public partial class XYTItem
    {
        public XYTItem(string x, string y, string t) : this()
        {
            D1 = "0";
            D2 = "0";
            D3 = "0";
            D4 = "0";
            PrintX = x; PrintY = y; PrintT = t;
        }
    }
}
