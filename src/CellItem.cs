/*
 * Record for one inspected cell whose public properties define the storage schema. Both back ends
 * turn each property into a text column and an insert parameter by reflection, so adding, removing
 * or renaming a property changes newly created tables and the insert statements, while tables made
 * earlier keep their old columns.
 */
using System;
using System.Reflection;

namespace Database
{
    public class CellItem
    {
        public string CheckDate { get; set; }
        public string CheckTime { get; set; }
        public string Material { get; set; }
        public string WaferId { get; set; }
        public string LotNumber { get; set; }
        public char Class { get; set; }
        public string WaferX { get; set; }
        public string WaferY { get; set; }
        public string WaferT { get; set; }
        public string PrintX { get; set; }
        public string PrintY { get; set; }
        public string PrintT { get; set; }
        public string NG { get; set; }
        public string ImagePath { get; set; }
        public string Area { get; set; }
        public string Lenght { get; set; }
        public string Width { get; set; }

        /// <summary>
        /// Every string starts empty and Class starts as 'A', so no property is null when inserted.
        /// </summary>
        public CellItem()
        {
            CheckDate = "";
            CheckTime = "";
            Material = "";
            WaferId = "";
            LotNumber = "";
            Class = 'A';
            WaferX = "";
            WaferY = "";
            WaferT = "";
            PrintX = "";
            PrintY = "";
            PrintT = "";
            NG = "";
            ImagePath = "";
            Area = "";
            Lenght = "";
            Width = "";

        }


        /// <summary>
        /// Names come in GetProperties order, the order the table builders use for columns.
        /// </summary>
        public static string[] GetPropertyNames()
        {
            Type t = typeof(CellItem);
            PropertyInfo[] props = t.GetProperties();
            string[] ret = new string[props.Length];
            for(int i = 0; i < ret.Length; ++i)
            {
                ret[i] = props[i].Name;
            }
            return ret;
        }

        public static PropertyInfo[] GetProperties()
        {
            Type t = typeof(CellItem);
            return t.GetProperties();
        }

    }
}
