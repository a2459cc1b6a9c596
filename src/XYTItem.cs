using System;
using System.Reflection;

namespace Database
{
    /// <summary>
    /// 坐标和时间
    /// </summary>
    public class XYTItem
    {
        public string PrintX { get; set; }
        public string PrintY { get; set; }
        public string PrintT { get; set; }

        public string D1 { get; set; }
        public string D2 { get; set; }
        public string D3 { get; set; }
        public string D4 { get; set; }
        public string WaferId { get; set; }

        public XYTItem()
        {
            D1 = "0";
            D2 = "0";
            D3 = "0";
            D4 = "0";
        }

        public XYTItem(string x, string y, string t)
        {
            D1 = "0";
            D2 = "0";
            D3 = "0";
            D4 = "0";
            PrintX = x; PrintY = y; PrintT = t;
        }

        public static string[] GetPropertyNames()
        {
            Type t = typeof(XYTItem);
            PropertyInfo[] props = t.GetProperties();
            string[] ret = new string[props.Length];
            for (int i = 0; i < ret.Length; ++i)
            {
                ret[i] = props[i].Name;
            }
            return ret;
        }

        public static PropertyInfo[] GetProperties()
        {
            Type t = typeof(XYTItem);
            return t.GetProperties();
        }
    }
}
