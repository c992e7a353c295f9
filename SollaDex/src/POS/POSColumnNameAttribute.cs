/*
 * Property attribute listing the column captions a POS field may appear under; the constructor
 * keeps the params array as passed.
 */
using System;
using System.Windows;

namespace SollaDex.POS
{
    [AttributeUsage(AttributeTargets.Property)]
    public class POSColumnNameAttribute: Attribute
    {
        /// <summary>
        /// 列名
        /// </summary>
        public string[] ColumnNames { get; set; }

        public POSColumnNameAttribute(params string[] name)
        {
            ColumnNames = name;
        }
    }
}
