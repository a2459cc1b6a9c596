/*
 * Declares part of the XYTItem record, one inspection result held entirely as string properties,
 * plus static helpers that list its properties by reflection. AccessPgSql derives columns, insert
 * parameters and the trigger column from reflection. So every property here becomes a varchar(500)
 * column and an @NAME parameter, and adding or renaming one changes the layout of tables created
 * after the change.
 */
using System;

namespace Database
{
    public partial class XYTItem
    {
        /// <summary>
        /// CheckDate is text, so ORDER BY CheckDate DESC in AccessPgSql sorts by characters, not by
        /// time.
        /// </summary>
        public string CheckDate { get; set; }
        public string CheckTime { get; set; }
        public string Material { get; set; }
        public string WaferId { get; set; }
        public string CheckResult { get; set; }
        public string PrintX { get; set; }
        public string PrintY { get; set; }
        public string PrintT { get; set; }
        public string D1 { get; set; }
        public string D2 { get; set; }
        public string D3 { get; set; }
        public string D4 { get; set; }
        public string SgW { get; set; }
        public string BBW { get; set; }
        public string BBG { get; set; }
        public string W0 { get; set; }
        public string W1 { get; set; }
        public string W2 { get; set; }
        public string W3 { get; set; }
        public string W4 { get; set; }
        public string W5 { get; set; }
        public string W6 { get; set; }
        public string W7 { get; set; }
        public string W8 { get; set; }
        public string WM { get; set; }
        public string PA { get; set; }
        public string HVal { get; set; }
        public string SVal { get; set; }
        public string VVal { get; set; }
        public string BackVal { get; set; }
        public string ColorName { get; set; }
        public string colorIndex { get; set; }
        public string colorToPLC { get; set; }
        public string AppearanceToPLC { get; set; }
        public string Gap1 { get; set; }
        public string Gap2 { get; set; }
        public string Gap3 { get; set; }
        public string Gap4 { get; set; }
        public string Gap5 { get; set; }
        public string Gap6 { get; set; }
        public string Gap7 { get; set; }
        public string Gap8 { get; set; }
        public string Dist1 { get; set; }
        public string Dist2 { get; set; }
        public string Dist3 { get; set; }
        public string Dist4 { get; set; }
        public string Dist5 { get; set; }
        public string Dist6 { get; set; }
        public string Dist7 { get; set; }
        public string Dist8 { get; set; }

        /// <summary>
        /// Every property declared here starts as an empty string rather than null, so an insert
        /// binds '' for fields never set, and the fields GetDataFromAccss does not map read as ''.
        /// </summary>
        public XYTItem()
        {
            CheckDate = "";
            CheckTime = "";
            Material = "";
            WaferId = "";
            PrintX = "";
            PrintY = "";
            PrintT = "";
            D1 = "";
            D2 = "";
            D3 = "";
            D4 = "";
            SgW = "";
            BBW = "";
            BBG = "";
            W0 = "";
            W1 = "";
            W2 = "";
            W3 = "";
            W4 = "";
            W5 = "";
            W6 = "";
            W7 = "";
            W8 = "";
            WM = "";
            PA = "";
            HVal = "";
            SVal = "";
            VVal = "";
            BackVal = "";
            CheckResult = "";
            ColorName = "";
            colorToPLC = "";
            colorIndex = "";
            AppearanceToPLC = "";
            Gap1 = "";
            Gap2 = "";
            Gap3 = "";
            Gap4 = "";
            Gap5 = "";
            Gap6 = "";
            Gap7 = "";
            Gap8 = "";
            Dist1 = "";
            Dist2 = "";
            Dist3 = "";
            Dist4 = "";
            Dist5 = "";
            Dist6 = "";
            Dist7 = "";
            Dist8 = "";
        }

        public static string[] GetPropertyNames()
        {
            // Returns the names of all public properties of the whole type, across every part of
            // the partial class, in the order reflection yields them, which is not guaranteed to
            // be declaration order.
            Type t = typeof(XYTItem);
            var props = t.GetProperties();
            string[] ret = new string[props.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = props[i].Name;
            }
            return ret;
        }

        public static System.Reflection.PropertyInfo[] GetProperties()
        {
            // Gives the same set of properties whose names GetPropertyNames returns; being static,
            // it does not clash with the instance reflection API on Type.
            Type t = typeof(XYTItem);

            return t.GetProperties();
        }
    }
}
