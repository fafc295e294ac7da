/*
 * Wraps one PostgreSQL connection, built from the cargoexchangedb connection string, and runs SQL
 * text, parameterized statements and stored routines on it. The con, cmd and trans fields are
 * shared by every method. Most methods open con when it isn't open and leave it open afterwards,
 * and many store their command in cmd, replacing the previous one. A transaction runs as
 * Trans_Begin, then queries, then Trans_Commit or Trans_Rollback, and both of those close con. The
 * DataSet-returning procedure methods call a routine whose result row names refcursors, then FETCH
 * those cursors into DataTables.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using Npgsql;

/// <summary>
/// Function For Connection
/// </summary>
public class operation
{
    /// <summary>
    /// The single connection all methods use. It stays null when the string constructor is used,
    /// and becomes null after unset.
    /// </summary>
    NpgsqlConnection con = null;
    /// <summary>
    /// Holds the last command built by a method that assigns it. NoConn disposes it.
    /// </summary>
    NpgsqlCommand cmd = null;

    /// <summary>
    /// Set by Trans_Begin and cleared by Trans_Commit or Trans_Rollback. A null value means no
    /// transaction has been started through this object.
    /// </summary>
    NpgsqlTransaction trans = null;

    /// <summary>
    /// Read from configuration when the object is created, before either constructor body runs. If
    /// the cargoexchangedb entry is missing, construction throws a NullReferenceException.
    /// </summary>
    public string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["cargoexchangedb"].ConnectionString;

    

    public operation()
    {
        con = new NpgsqlConnection(ConnectionString);
        // ClearPool drops the idle pooled connections for this connection string, so the next Open
        // starts a new physical connection. Because con was never opened, the Close that follows
        // changes nothing.
        NpgsqlConnection.ClearPool(con);
        con.Close();
    }

    public operation(string ConnStr)
    {
    }
    /// <summary>
    /// Opens con if needed and stores the new transaction in trans. Trans_Commit or Trans_Rollback
    /// must end it later.
    /// </summary>
    public void Trans_Begin()
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        trans = con.BeginTransaction();
    }
    public void open_con()
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
    }
    /// <summary>
    /// Disposes the last command and closes con without touching trans. It throws a
    /// NullReferenceException if no method has set cmd yet.
    /// </summary>
    public void NoConn()
    {
        cmd.Dispose();
        con.Close();
    }

    public void closecon()
    {
        con.Close();
        con.Dispose();
    }

    /// <summary>
    /// Drops the references without closing anything, so con should be closed first. Afterwards,
    /// every method that uses con throws a NullReferenceException.
    /// </summary>
    public void unset()
    {
        cmd = null;
        con = null;
    }

    /// <summary>
    /// Transaction Commited
    /// </summary>
    public void Trans_Commit()
    {
        // Throws a NullReferenceException if Trans_Begin was not called or the transaction has
        // already ended. The connection is closed after the commit.
        trans.Commit();
        trans = null;
        con.Close();
    }
    /// <summary>
    ///  Transaction Rollback
    /// </summary>
    public void Trans_Rollback()
    {
        // This check allows rollback to be called safely from error paths even when no transaction
        // began, or when it was already committed or rolled back.
        if (trans != null)
        {
            trans.Rollback();
            trans = null;
        }
        con.Close();
    }
    /// <summary>
    /// Data Display in Dataset
    /// </summary>
    public DataSet DTSET(string sqlst)
    {
        DataSet ds = new DataSet();
        // Fill opens con itself when it is closed and closes it again afterwards, but it leaves an
        // already open con open. The result is a single table named Cns.
        NpgsqlDataAdapter ad = new NpgsqlDataAdapter(sqlst, con);
        ad.Fill(ds, "Cns");
        return ds;
    }

    /// <summary>
    /// Rows of a table read before inserted again into the table that sqlst selects from
    /// </summary>
    public void DTINSERT(string sqlst, DataTable dt)
    {
        NpgsqlDataAdapter ad = new NpgsqlDataAdapter(sqlst, con);
        // The command builder derives the INSERT from sqlst, so sqlst must select from a single
        // table whose columns match dt's column names.
        NpgsqlCommandBuilder cb = new NpgsqlCommandBuilder(ad);
        foreach (DataRow dr in dt.Rows)
        {
            // SetAdded works only on rows in the Unchanged state, such as rows just filled or
            // accepted, and throws for other states. Marking the rows Added makes Update insert
            // each one, so 5 filled rows give 5 INSERTs.
            dr.SetAdded();
        }
        ad.Update(dt);
    }

    /// <summary>
    /// Procedure With Return Value
    /// </summary>
    public DataTable ProcGetDataTable(string SqlStr, NpgsqlParameter[] Param)
    {       
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }

        DataTable dt = new DataTable();
        NpgsqlDataAdapter ad = new NpgsqlDataAdapter();

        cmd = new NpgsqlCommand(SqlStr, con);
        cmd.Parameters.Clear();

        // Each caller parameter is copied with only its name, value, type and direction, so size
        // and precision are not carried over. Output values land in the copies, never in Param. A
        // null Param throws here, and an empty one runs the command with no parameters.
        for (int i = 0; i < Param.Length; i++)
        {
            NpgsqlParameter ItemParameter = new NpgsqlParameter();
            ItemParameter.ParameterName = Param[i].ParameterName;
            ItemParameter.Value = Param[i].Value;
            ItemParameter.NpgsqlDbType = Param[i].NpgsqlDbType;
            ItemParameter.Direction = Param[i].Direction;
            cmd.Parameters.Add(ItemParameter);
        }

        ad.SelectCommand = cmd;
        // Because con is already open, Fill leaves it open when it finishes.
        ad.Fill(dt);
        return dt;
    }

    /// <summary>
    /// Simple Select Statement
    /// </summary>
    public NpgsqlDataReader datadisp(string sqlst)
    {       
        if (con.State != ConnectionState.Open) {
            con.Open();
        }
        cmd = new NpgsqlCommand(sqlst, con);
        // The reader is returned still open, with con open too. The caller must close it before
        // any other command runs on con, because one connection serves one reader at a time.
        NpgsqlDataReader dres = cmd.ExecuteReader();
        return dres;
    }
    

    /// <summary>
    /// For Single Value Return
    /// </summary>
    public string ReturnStr(string str)
    {        
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new NpgsqlCommand(str, con);
        // ExecuteScalar gives null when the query returns no rows, and DBNull for a database NULL;
        // both turn into an empty string.
        string val = Convert.ToString(cmd.ExecuteScalar());
        return val;
    }


    /// <summary>
    /// For Insert Operations
    /// </summary>
    public void sqinsert(string sqin)
    {        
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new NpgsqlCommand(sqin, con);
        // Runs the statement and leaves con open. sqedit and sqdelete below follow the same steps.
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// For Edit Operations
    /// </summary>
    public void sqedit(string sqin)
    {        
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new NpgsqlCommand(sqin, con);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// For Edit Operations
    /// </summary>
    public double sqeditNumRow(string sqin)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new NpgsqlCommand(sqin, con);
        // ExecuteNonQuery's count of affected rows is widened to double, so an UPDATE matching 3
        // rows returns 3.0.
        double i = cmd.ExecuteNonQuery();
        return i;
    }

    /// <summary>
    /// For Delete Operation
    /// </summary>
    public void sqdelete(string sqin)
    {        
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new NpgsqlCommand(sqin, con);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Procedure Without Return Value
    /// </summary>
    public void ProcedureExec(string SqlStr, NpgsqlParameter[] Param)
    {
        if (con.State != ConnectionState.Open) {
            con.Open();
        }
        // CommandType stays Text, so SqlStr runs as SQL that refers to the parameters itself.
        // ProcExecNoParam, by contrast, passes a bare routine name.
        cmd = new NpgsqlCommand(SqlStr, con);
        cmd.Parameters.Clear();

        // Copies the parameters the same way as ProcGetDataTable, so output values stay in the
        // copies.
        for (int i = 0; i < Param.Length; i++)
        {
            NpgsqlParameter ItemParameter = new NpgsqlParameter();
            ItemParameter.ParameterName = Param[i].ParameterName;
            ItemParameter.Value = Param[i].Value;
            ItemParameter.NpgsqlDbType = Param[i].NpgsqlDbType;
            ItemParameter.Direction = Param[i].Direction;
            cmd.Parameters.Add(ItemParameter);
        }
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Procedure Without Return Value
    /// </summary>
    public void ProcedureExecArr(string SqlStr, NpgsqlParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        // This body matches ProcedureExec step for step.
        cmd = new NpgsqlCommand(SqlStr, con);
        cmd.Parameters.Clear();

        for (int i = 0; i < Param.Length; i++)
        {
            NpgsqlParameter ItemParameter = new NpgsqlParameter();
            ItemParameter.ParameterName = Param[i].ParameterName;
            ItemParameter.Value = Param[i].Value;
            ItemParameter.NpgsqlDbType = Param[i].NpgsqlDbType;
            ItemParameter.Direction = Param[i].Direction;
            cmd.Parameters.Add(ItemParameter);
        }
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Procedure For Selection
    /// </summary>
    public NpgsqlDataReader ProcGetData(string SqlStr, NpgsqlParameter[] Param)
    {
        if (con.State != ConnectionState.Open) {
            con.Open();
        }
        cmd = new NpgsqlCommand(SqlStr, con);
        cmd.Parameters.Clear();

        for (int i = 0; i < Param.Length; i++)
        {
            NpgsqlParameter ItemParameter = new NpgsqlParameter();
            ItemParameter.ParameterName = Param[i].ParameterName;
            ItemParameter.Value = Param[i].Value;
            ItemParameter.NpgsqlDbType = Param[i].NpgsqlDbType;
            ItemParameter.Direction = Param[i].Direction;
            cmd.Parameters.Add(ItemParameter);
        }
        // Returns an open reader on con, so, as with datadisp, it must be closed before the next
        // command runs on this connection.
        return cmd.ExecuteReader();
    }

    /// <summary>
    /// Procedure For Selection When contains two tables with the same name and structure
    /// </summary>
    public DataSet ProcGetTwoTables(string SqlStr, NpgsqlParameter[] Param)
    {
        NpgsqlTransaction objTransaction = null;
        NpgsqlCommand objCmd = null;
        // RefCursorDataSet receives the routine's own result, a row of cursor names, while
        // OrginalData collects the rows fetched from those cursors.
        DataSet OrginalData = new DataSet();
        DataSet RefCursorDataSet = new DataSet();      

        if (con.State != ConnectionState.Open) {
            con.Open();
        }
        // The transaction is begun here and committed once the cursors have been fetched.
        objTransaction = con.BeginTransaction();
        NpgsqlDataAdapter ad = new NpgsqlDataAdapter(SqlStr, con);
        ad.SelectCommand.Transaction = objTransaction;

        for (int i = 0; i < Param.Length; i++)
        {
            NpgsqlParameter ItemParameter = new NpgsqlParameter();
            ItemParameter.ParameterName = Param[i].ParameterName;
            ItemParameter.Value = Param[i].Value;
            ItemParameter.NpgsqlDbType = Param[i].NpgsqlDbType;
            ItemParameter.Direction = Param[i].Direction;
            ad.SelectCommand.Parameters.Add(ItemParameter);
        }
        ad.Fill(RefCursorDataSet, "Cns");

        if (RefCursorDataSet.Tables[0].Rows.Count > 0)
        {
            DataTable dt1 = new DataTable();
            // The first column of the first row holds the name of a cursor the procedure opened.
            // The FETCH runs on the same connection while the transaction begun above is still
            // open, because the cursor only lives inside that transaction. If row 0 is empty,
            // nothing is fetched and an empty DataSet is returned.
            objCmd = new NpgsqlCommand("FETCH ALL IN \"" + RefCursorDataSet.Tables[0].Rows[0][0].ToString() + "\"", con);
            NpgsqlDataAdapter adp = new NpgsqlDataAdapter(objCmd);
            adp.Fill(dt1);
            OrginalData.Tables.Add(dt1);

            DataTable dt2 = new DataTable();
            // The second column names the second cursor, so the first row must have at least two
            // columns. The fetched tables end up at Tables[0] and Tables[1] in that order.
            objCmd = new NpgsqlCommand("FETCH ALL IN \"" + RefCursorDataSet.Tables[0].Rows[0][1].ToString() + "\"", con);
            adp = new NpgsqlDataAdapter(objCmd);
            adp.Fill(dt2);
            OrginalData.Tables.Add(dt2);
        }
        // The commit ends the transaction and closes its cursors. If any Fill above throws,
        // control leaves before this line and the transaction stays open on con.
        objTransaction.Commit();
        return OrginalData;
    }

    public DataSet ProcGetDataSet(string SqlStr, NpgsqlParameter[] Param)
    {
        NpgsqlTransaction objTransaction = null;
        NpgsqlCommand objCmd = null;
        DataSet OrginalData = new DataSet();
        DataSet RefCursorDataSet = new DataSet();

        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        // The procedure's refcursor has to be fetched inside this same transaction, so it is
        // committed only after the FETCH below.
        objTransaction = con.BeginTransaction();
        NpgsqlDataAdapter ad = new NpgsqlDataAdapter(SqlStr, con);
        // Only the routine call is attached to the transaction explicitly. The FETCH command below
        // runs on the same connection while that transaction is still open.
        ad.SelectCommand.Transaction = objTransaction;

        for (int i = 0; i < Param.Length; i++)
        {
            NpgsqlParameter ItemParameter = new NpgsqlParameter();
            ItemParameter.ParameterName = Param[i].ParameterName;
            ItemParameter.Value = Param[i].Value;
            ItemParameter.NpgsqlDbType = Param[i].NpgsqlDbType;
            ItemParameter.Direction = Param[i].Direction;
            ad.SelectCommand.Parameters.Add(ItemParameter);
        }
        ad.Fill(RefCursorDataSet, "Cns");

        // Only the cursor named in the first column of the first row is fetched, and any further
        // columns or rows are ignored. A result with no rows gives an empty DataSet.
        if (RefCursorDataSet.Tables[0].Rows.Count > 0)
        {
            DataTable dt1 = new DataTable();
            objCmd = new NpgsqlCommand("FETCH ALL IN \"" + RefCursorDataSet.Tables[0].Rows[0][0].ToString() + "\"", con);
            NpgsqlDataAdapter adp = new NpgsqlDataAdapter(objCmd);
            adp.Fill(dt1);
            OrginalData.Tables.Add(dt1); 
        }
        objTransaction.Commit();
        return OrginalData;
    }

    /// <summary>
    /// Follows the same steps as ProcGetDataSet but begins no transaction here. PostgreSQL closes a
    /// cursor when its transaction ends, so the FETCH finds the cursor only if a transaction is
    /// already open on con, for example one started by Trans_Begin.
    /// </summary>
    public DataSet ProcGetDataSetCBS(string SqlStr, NpgsqlParameter[] Param)
    {
        NpgsqlCommand objCmd = null;
        DataSet OrginalData =  new DataSet();
        DataSet RefCursorDataSet = new DataSet();

        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        NpgsqlDataAdapter ad = new NpgsqlDataAdapter(SqlStr, con);
        for (int i = 0; i < Param.Length; i++)
        {
            NpgsqlParameter ItemParameter = new NpgsqlParameter();
            ItemParameter.ParameterName = Param[i].ParameterName;
            ItemParameter.Value = Param[i].Value;
            ItemParameter.NpgsqlDbType = Param[i].NpgsqlDbType;
            ItemParameter.Direction = Param[i].Direction;
            ad.SelectCommand.Parameters.Add(ItemParameter);
        }
        ad.Fill(RefCursorDataSet, "Cns");

        if (RefCursorDataSet.Tables[0].Rows.Count > 0)
        {
            DataTable dt1 = new DataTable();
            objCmd = new NpgsqlCommand("FETCH ALL IN \"" + RefCursorDataSet.Tables[0].Rows[0][0].ToString() + "\"", con);
            NpgsqlDataAdapter adp = new NpgsqlDataAdapter(objCmd);
            adp.Fill(dt1);
            OrginalData.Tables.Add(dt1);            
        }
        return OrginalData;
    }


    public void ProcExecNoParam(string sqin)
    {        
        if (con.State == ConnectionState.Closed) {
            con.Open();
        }
        cmd = new NpgsqlCommand(sqin, con);
        // With StoredProcedure, sqin is taken as the name of a routine and called with no
        // arguments. Con is reopened only when its state is Closed.
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.ExecuteNonQuery();
    }
}
