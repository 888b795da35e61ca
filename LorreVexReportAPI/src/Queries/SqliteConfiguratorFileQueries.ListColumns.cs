/*
 * Converts a stored serialized value into a list of strings or doubles, returning an empty list
 * when the value is null.
 */
using LorreVex.Share.Utils;
using Dapper;

namespace LorreVex.Report.API.Queries;

public partial class SqliteConfiguratorFileQueries : IConfiguratorFileQueries
{
    private static List<string> deserializeToStringList(string value){
        // Null is checked here, so SerializeFuncs never receives it.
        if(value==null) return new List<string>();
        return SerializeFuncs.StringArrayFrom(value);
    }
    private static List<double> deserializeToDoubleList(string value){
        if (value==null) return new List<double>();
        return SerializeFuncs.DoubleArrayFrom(value);
    }
}
