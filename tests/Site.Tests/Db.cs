/*
 * Test helpers that reach the site's TimeAttendance database directly, so each test can seed and
 * check its own rows. Every call opens and disposes its own connection, binds parameters through
 * Command, and runs a single statement. AddUser chains these calls to create a group, give it
 * rights on one page and put a sign-in user in it.
 */
using MySqlConnector;

namespace Site.Tests;

/// <summary>Direct access to the site's MariaDB database, for each test's own rows.</summary>
public static class Db
{
    public const string ConnectionString = "Server=127.0.0.1;Port=3306;User ID=root;Database=TimeAttendance;AllowUserVariables=true";

    static MySqlCommand Command(MySqlConnection connection, string sql, (string, object)[] parameters)
    {
        var command = new MySqlCommand(sql, connection);
        // A null value is bound as DBNull.Value so the column gets SQL NULL; AddUser relies on
        // this when empAutoId is null.
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    /// <summary>
    /// Returns the number of affected rows. Each call opens a new connection, so no session state
    /// such as user variables carries over to the next call.
    /// </summary>
    public static int Exec(string sql, params (string, object)[] parameters)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        return Command(connection, sql, parameters).ExecuteNonQuery();
    }

    /// <summary>
    /// Returns the first column of the first row, or null when there are no rows; callers convert
    /// the result with Convert.
    /// </summary>
    public static object Scalar(string sql, params (string, object)[] parameters)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        return Command(connection, sql, parameters).ExecuteScalar();
    }

    /// <summary>Adds a user group with the given rights on one page and a user in it; returns the user name (password "pass123").</summary>
    public static string AddUser(string name, int pageId, bool view, bool add = false, bool modify = false, bool delete = false, bool individual = false, int? empAutoId = null)
    {
        // INSERT IGNORE skips the row when it would break a unique key, and the SELECT below finds
        // the group's id by name either way.
        Exec("INSERT IGNORE INTO TA_UserGroup (UserGroupName, IsIndividual) VALUES (@g, @i)", ("@g", name), ("@i", individual));
        var group = Convert.ToInt32(Scalar("SELECT UserGroupId FROM TA_UserGroup WHERE UserGroupName = @g", ("@g", name)));
        // Positional VALUES: this relies on TA_UserRights having its columns in the order group,
        // page, view, add, modify, delete.
        Exec("REPLACE INTO TA_UserRights VALUES (@g, @p, @v, @a, @m, @d)", ("@g", group), ("@p", pageId), ("@v", view), ("@a", add), ("@m", modify), ("@d", delete));
        Exec("REPLACE INTO TA_User (UserName, PasswordHash, UserGroupId, EmpAutoID) VALUES (@u, SHA2('pass123', 256), @g, @e)", ("@u", name), ("@g", group), ("@e", empAutoId));
        return name;
    }
}
