using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MongoDB.Bson;
using Obsalin.WebView2.Page;

namespace Obsalin.Helpers
{
    public static class StringHelper
    {
        public static bool IsEmpty(string text) => string.IsNullOrWhiteSpace(text);
        public static string ST(this string text) => (text ?? "").Trim();
        public static string ClearSpace(this string text) => string.Concat((text ?? "").Where(c => !char.IsWhiteSpace(c)));
        public static bool IsNumber(this string text) => int.TryParse(text, out _);
        /// <summary>0 for what isn't a number.</summary>
        public static int ToInt(this string text) => int.TryParse(text, out var value) ? value : 0;
        public static string ToStr(this object value) => value?.ToString() ?? "";
    }

    public static class DataHelper
    {
        /// <summary>The documents as a table whose columns are their BSON element names ("_id" among them).</summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> list)
        {
            var table = new DataTable();
            foreach (var document in list.Select(item => item.ToBsonDocument()))
            {
                var row = table.NewRow();
                foreach (var element in document)
                {
                    if (!table.Columns.Contains(element.Name)) table.Columns.Add(element.Name, typeof(object));
                    row[element.Name] = BsonTypeMapper.MapToDotNetValue(element.Value) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>Adds a row to table for each item, filling the named columns from the item's properties.</summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> list, List<string> columns, DataTable table)
        {
            foreach (var item in list)
                table.Rows.Add(columns.Select(c => typeof(T).GetProperty(c)?.GetValue(item)).ToArray());
            return table;
        }
    }

    public static class ScrapingHelper
    {
        /// <summary>A new id for each run of the account.</summary>
        public static string GetSessionId(Account account) => $"{account.Code}-{account.Id}-{ObjectId.GenerateNewId()}";
    }

    public static class Helper
    {
        /// <summary>Prepares the view's DevTools connection for the driver.</summary>
        public static void SetupPlaywright(object sender, EventArgs e) =>
            ((WebView2DevToolsContext)sender).View.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.enable", "{}");
    }
}
