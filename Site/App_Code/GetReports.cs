using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>Runs the stored procedures; the pages' own report methods are in GetReports.*.cs.</summary>
public partial class GetReports
{
    private static string ConnectionString
    {
        get { return ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString; }
    }

    /// <summary>A stored procedure command on an open connection, its parameters from the table.</summary>
    public static SqlCommand GetDataCommand(string procedure, Hashtable parameters)
    {
        SqlConnection connection = new SqlConnection(ConnectionString);
        SqlCommand command = new SqlCommand(procedure, connection);
        command.CommandType = CommandType.StoredProcedure;
        command.CommandTimeout = 300;
        if (parameters != null)
        {
            foreach (DictionaryEntry entry in parameters)
            {
                command.Parameters.AddWithValue(Convert.ToString(entry.Key), entry.Value ?? DBNull.Value);
            }
        }
        connection.Open();
        return command;
    }

    /// <summary>Every result set of a stored procedure.</summary>
    public static DataSet GetDataSet(string procedure, Hashtable parameters)
    {
        DataSet ds = new DataSet();
        using (SqlCommand command = GetDataCommand(procedure, parameters))
        using (SqlConnection connection = command.Connection)
        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
        {
            adapter.Fill(ds);
        }
        return ds;
    }
}
