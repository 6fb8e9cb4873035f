/*
 * Wraps one ODBC connection for running stored procedures. Callers pass either an "Exec"-style
 * string, which is rewritten to the ODBC call escape, or a procedure name with values bound as
 * positional ? parameters. Every path goes through Run, which opens the connection when needed and
 * reports the outcome via iStatus (0 or -1) and strErrorMessage instead of throwing. Run also logs
 * failures. The connection stays open across calls until CloseConnection.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text.RegularExpressions;
using FT;

namespace GenericDBManipulation
{
    public class DataFetcher
    {
        /// <summary>
        /// Shared by every call on this instance; Run reopens it if it is not open, and the caller
        /// is responsible for closing it.
        /// </summary>
        private readonly OdbcConnection objConnection;

        public DataFetcher(string strConnectionString)
        {
            objConnection = new OdbcConnection(strConnectionString);
        }

        public void ExecuteQuery(string strQuery, ref int iStatus, ref string strErrorMessage)
        {
            Run(ToCallEscape(strQuery), new object[0], false, ref iStatus, ref strErrorMessage);
        }

        public void ExecuteQuery(string strProcedure, object[] arrValues, ref int iStatus, ref string strErrorMessage)
        {
            // Builds one ? per value. For example, procedure P with three values gives "{call P(?,
            // ?, ?)}", and an empty array gives "{call P()}".
            string strCall = "{call " + strProcedure + "(" + string.Join(", ", arrValues.Select(objValue => "?")) + ")}";
            Run(strCall, arrValues, false, ref iStatus, ref strErrorMessage);
        }

        public DataSet ExecuteDataSet(string strQuery, ref int iStatus, ref string strErrorMessage)
        {
            return Run(ToCallEscape(strQuery), new object[0], true, ref iStatus, ref strErrorMessage);
        }

        public void CloseConnection()
        {
            objConnection.Close();
        }

        // "Exec stp_X 'a', 0" (T-SQL) becomes the ODBC call escape "{call stp_X('a', 0)}", which the driver runs as its own database's call.
        private static string ToCallEscape(string strQuery)
        {
            // Without a leading Exec, the first token is taken as the procedure name. The text
            // after it is inserted unchanged, so its quoting must already suit the driver.
            return Regex.Replace(strQuery.Trim(), @"^(?:Exec\s+)?(\S+)\s*(.*)$", "{call $1($2)}", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private DataSet Run(string strSql, object[] arrValues, bool bFill, ref int iStatus, ref string strErrorMessage)
        {
            try
            {
                if (objConnection.State != ConnectionState.Open)
                {
                    objConnection.Open();
                }
                using (OdbcCommand objCommand = new OdbcCommand(strSql, objConnection))
                {
                    foreach (object objValue in arrValues)
                    {
                        // ODBC binds parameters by position, so the order of arrValues decides
                        // which parameter each value fills.
                        objCommand.Parameters.AddWithValue("?", objValue);
                    }
                    DataSet dsResult = new DataSet();
                    if (bFill)
                    {
                        new OdbcDataAdapter(objCommand).Fill(dsResult);
                    }
                    else
                    {
                        objCommand.ExecuteNonQuery();
                    }
                    // Reached only when execution did not throw. On the non-fill path the returned
                    // DataSet is empty. strErrorMessage is left as the caller passed it.
                    iStatus = 0;
                    return dsResult;
                }
            }
            catch (Exception ex)
            {
                // On failure the method returns null, so ExecuteDataSet callers must check iStatus
                // or the result before using it.
                iStatus = -1;
                strErrorMessage = ex.Message;
                LogWriter.WriteLog("DataFetcher", "Run", strSql + " : " + ex.Message, "PG");
                return null;
            }
        }
    }
}
