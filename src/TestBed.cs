/*
 * Builds ten CellItem records, with WaferId 1 to 10 and Class cycling A, B, C by i % 3, and passes
 * the whole list to Access.Instance.Insert in one call.
 */
using System.Collections.Generic;

namespace Database
{
    /// <summary>
    /// 数据库应用的简单测试
    /// </summary>
    public static class TestBed
    {
        public static void Insert()
        {
            char[] ss = new char[3] { 'A', 'B', 'C' };
            List<CellItem> listItems = new List<CellItem>();
            for (int i = 0; i < 10; i++)
            {
                CellItem cell = new CellItem();
                cell.WaferId = (i + 1).ToString();
                cell.Class = ss[i % 3];
                listItems.Add(cell);
            }

            Access.Instance.Insert(listItems);
        }
    }
}
