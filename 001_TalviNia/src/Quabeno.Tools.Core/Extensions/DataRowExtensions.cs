using System;
using System.Data;

namespace Quabeno.Tools.Core.Extensions
{
    /// <summary>
    /// Supplies additional methods for System.Data.DataRow.
    /// </summary>
    internal static class DataRowExtensions
    {
        /// <summary>
        /// Gets the value from a datacolumn in a data row. Returns null, if the value was
        /// not accessible due to database filter rights.
        /// </summary>
        /// <param name="dataRow">The data row containing the data.</param>
        /// <param name="columnName">The column name to access.</param>
        /// <returns>Value, or null</returns>
        public static object GetValueOrNull( this DataRow dataRow, string columnName )
        {
            try
            {
                if ( dataRow.Table.Columns.Contains( columnName ) )
                {
                    var value = dataRow[ columnName ];

                    if ( !Convert.IsDBNull( value ) )
                    {
                        return value;
                    }
                }
            }
            catch
            {
                // Ignore
            }

            return null;
        }
    }
}
