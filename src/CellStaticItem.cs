/*
 * Record of per-shift totals: an Id, insert date, shift name, cell count and pass ratio. It has
 * the same reflection helpers as CellItem for listing its public properties, and the constructor
 * sets Id to 0 and every string to empty.
 */
using System;
using System.Reflection;

namespace Database
{

    /// <summary>
    /// 电芯统计
    /// 
    /// </summary>
    public class CellStaticItem
    {
        public int Id { get; set; }
        public string InsertDate { get; set; }
        public string ShiftName { get; set; }

        public string CellCnt { get; set; }

        public string PassRatio { get; set; }



        public CellStaticItem()
        {
            Id = 0;
            InsertDate = "";
            ShiftName = "";
            CellCnt = "";
            PassRatio = "";

        }


        public static string[] GetPropertyNames()
        {
            Type t = typeof(CellStaticItem);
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
            Type t = typeof(CellStaticItem);
            return t.GetProperties();
        }

    }
}
