/*
 * Builds the SELECT text for cascading filters: stations, then places within a named station, then
 * equipment at a named station and place. Each builder picks one of three shapes. A nonzero
 * voltClassKey filters by voltage class key. Otherwise the equipment string decides: Resources.All
 * means no type filter, Resources.Transformer gives VoltageClass.Transformer = 0, and any other
 * value gives 1. A non-empty color adds a FrequentlyControlled condition before the closing
 * semicolon. String values go through Escape, while the integer key is concatenated as is. The
 * methods only return text and run nothing.
 */
using SysavanPlugin.Properties;

namespace SysavanPlugin.Helpers
{
    /// <summary>
    /// A stateless static builder. Every call depends only on its arguments and Resources.
    /// </summary>
    public static class GetQueryForFiltering
    {
        /// <summary>
        /// Экранирует значение для вставки в строковый литерал SQL.
        /// </summary>
        private static string Escape(string value)
        {
            // Doubles single quotes, so a'b becomes a''b, which SQL reads as one quote inside a
            // '...' literal. Null stays null, and concatenating null adds nothing, so the
            // condition compares against ''.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Получает записи станций по заданным условиям.
        /// </summary>
        public static string GetStationsQuery(string equipment, int voltClassKey, string color)
        {
            string query;
            // Zero means no voltage class was chosen. With a nonzero key the equipment argument is
            // ignored.
            if (voltClassKey == 0)
            {
                // Equals is called on equipment, so equipment must not be null whenever
                // voltClassKey is 0.
                if (equipment.Equals(Resources.All))
                {
                    // This query has no join, so it also lists stations with no passport rows.
                    query = "SELECT DISTINCT TransformerStation.TransformerStationKey, TransformerStation.TransformerStation FROM TransformerStation;";

                    if(!string.IsNullOrEmpty(color))
                    {
                        // The inner join keeps only stations that have at least one passport row
                        // with the given color. DISTINCT removes the repeats the join produces.
                        query = "SELECT DISTINCT TransformerStation.TransformerStationKey, TransformerStation.TransformerStation " +
                                "FROM TransformerStation INNER JOIN TransformerPassportTable ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey " +
                                "WHERE TransformerPassportTable.FrequentlyControlled = '" + Escape(color) + "';";
                    }
                }
                else
                {
                    // For example, equipment equal to Resources.Transformer yields "WHERE
                    // VoltageClass.Transformer=0". Any other non-All value yields 1.
                    query = "SELECT DISTINCT TransformerStation.TransformerStationKey, TransformerStation.TransformerStation " +
                            "FROM TransformerStation INNER JOIN (VoltageClass INNER JOIN TransformerPassportTable " +
                            "ON VoltageClass.VoltageClassKey=TransformerPassportTable.VoltageClassKey) ON TransformerStation.TransformerStationKey=TransformerPassportTable.TransformerStationKey " +
                            "WHERE VoltageClass.Transformer=" + (equipment.Equals(Resources.Transformer) ? 0 : 1);

                    if (!string.IsNullOrEmpty(color))
                    {
                        // Conditions are appended before the terminating semicolon added next.
                        query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                    }
                    query += ";";
                }
            }
            else
            {
                // The key is compared as a quoted literal, such as '5'. SQLite affinity converts
                // it for the integer key column.
                query = "SELECT DISTINCT TransformerStation.TransformerStationKey, TransformerStation.TransformerStation " +
                                "FROM TransformerStation INNER JOIN TransformerPassportTable " +
                                "ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey " +
                                "WHERE TransformerPassportTable.VoltageClassKey = '" + voltClassKey + "'";

                if (!string.IsNullOrEmpty(color))
                {
                    query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                }
                query += ";";
            }
            
            return query;
        }

        /// <summary>
        /// Получает записи мест установки по заданным условиям.
        /// </summary>
        public static string GetPlacesQuery(string equipment, string station, int voltClassKey, string color)
        {
            string query;
            if (voltClassKey == 0)
            {
                if (equipment.Equals(Resources.All))
                {
                    // The station is matched by name, not by key, so two stations with the same
                    // name have their places merged.
                    query = "SELECT DISTINCT TransformerPlace.TransformerPlaceKey, TransformerPlace.TransformerPlace " +
                            "FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN TransformerPassportTable ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) " +
                            "ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey WHERE TransformerStation.TransformerStation='" + Escape(station) + "'";

                    if (!string.IsNullOrEmpty(color))
                    {
                        query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                    }
                    query += ";";
                }
                else
                {
                    // Here the Transformer flag is quoted ('0' or '1'), unlike in
                    // GetStationsQuery. Affinity makes both compare as numbers.
                    query = "SELECT DISTINCT TransformerPlace.TransformerPlaceKey, TransformerPlace.TransformerPlace " +
                                                                    "FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN (VoltageClass INNER JOIN TransformerPassportTable " +
                                                                    "ON VoltageClass.VoltageClassKey=TransformerPassportTable.VoltageClassKey) ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) " +
                                                                    "ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey WHERE VoltageClass.Transformer='"
                                + (equipment.Equals(Resources.Transformer) ? 0 : 1) + "' AND TransformerStation.TransformerStation='" + Escape(station) + "'";

                    if (!string.IsNullOrEmpty(color))
                    {
                        query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                    }
                    query += ";";
                }
            }
            else
            {
                // With a class key the type flag is not used, and the filter goes through the
                // VoltageClass join.
                query = "SELECT DISTINCT TransformerPlace.TransformerPlaceKey, TransformerPlace.TransformerPlace " +
                                                               "FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN (VoltageClass INNER JOIN TransformerPassportTable " +
                                                               "ON VoltageClass.VoltageClassKey=TransformerPassportTable.VoltageClassKey) ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) " +
                                                               "ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey WHERE VoltageClass.VoltageClassKey='"
                                + voltClassKey + "' AND TransformerStation.TransformerStation='" + Escape(station) + "'";

                if (!string.IsNullOrEmpty(color))
                {
                    query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                }
                query += ";";
            }
            
            return query;
        }

        /// <summary>
        /// Получает записи оборудования по заданным условиям.
        /// </summary>
        public static string GetEquipmentsQuery(string equipment, string station, string place,int voltClassKey, string color)
        {
            string query;
            if (voltClassKey == 0)
            {
                if (equipment.Equals(Resources.All))
                {
                    // There is no DISTINCT here, so the query returns one row per passport record:
                    // name, color, then key, in that column order.
                    query = "SELECT TransformerPassportTable.TransformerName, TransformerPassportTable.FrequentlyControlled, TransformerPassportTable.TransformerKey " +
                                    "FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN TransformerPassportTable ON TransformerPlace.TransformerPlaceKey=TransformerPassportTable.TransformerPlaceKey) " +
                                    "ON TransformerPassportTable.TransformerStationKey=TransformerStation.TransformerStationKey WHERE TransformerStation.TransformerStation='" + Escape(station) +
                                    "' AND TransformerPlace.TransformerPlace='" + Escape(place) + "'";

                    if (!string.IsNullOrEmpty(color))
                    {
                        query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                    }
                    query += ";";
                }
                else
                {
                    // The same station and place filter as above, narrowed by the equipment type
                    // flag taken from VoltageClass.
                    query = "SELECT TransformerPassportTable.TransformerName, TransformerPassportTable.FrequentlyControlled, TransformerPassportTable.TransformerKey " +
                                                                   "FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN (VoltageClass INNER JOIN TransformerPassportTable " +
                                                                   "ON VoltageClass.VoltageClassKey=TransformerPassportTable.VoltageClassKey) ON TransformerPlace.TransformerPlaceKey=TransformerPassportTable.TransformerPlaceKey) " +
                                                                   "ON TransformerPassportTable.TransformerStationKey=TransformerStation.TransformerStationKey WHERE TransformerStation.TransformerStation='" + Escape(station) +
                                                                   "' AND TransformerPlace.TransformerPlace='" + Escape(place) + "' AND VoltageClass.Transformer="
                                + (equipment.Equals(Resources.Transformer) ? 0 : 1);

                    if (!string.IsNullOrEmpty(color))
                    {
                        query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                    }
                    query += ";";
                }                
            }
            else
            {
                // The class key and the station and place names together select the equipment. The
                // equipment type is ignored.
                query = "SELECT TransformerPassportTable.TransformerName, TransformerPassportTable.FrequentlyControlled, TransformerPassportTable.TransformerKey " +
                                                               "FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN (VoltageClass INNER JOIN TransformerPassportTable " +
                                                               "ON VoltageClass.VoltageClassKey=TransformerPassportTable.VoltageClassKey) ON TransformerPlace.TransformerPlaceKey=TransformerPassportTable.TransformerPlaceKey) " +
                                                               "ON TransformerPassportTable.TransformerStationKey=TransformerStation.TransformerStationKey WHERE TransformerStation.TransformerStation='" + Escape(station) +
                                                               "' AND TransformerPlace.TransformerPlace='" + Escape(place) + "' AND VoltageClass.VoltageClassKey='"
                                + voltClassKey + "'";

                if (!string.IsNullOrEmpty(color))
                {
                    query += " AND TransformerPassportTable.FrequentlyControlled='" + Escape(color) + "'";
                }
                query += ";";
            }
            
            // The returned text always ends with a semicolon, whichever branch built it.
            return query;
        }
    }
}
