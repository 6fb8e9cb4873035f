/*
 * Stores one bank's payment response as a row through a stored procedure on the payment-gateway
 * database, then logs the result. Callers get the response's Status back only when the insert
 * reported success.
 */
using System;
using System.Collections.Specialized;
using GenericDBManipulation;
using FT.GenericBL;

namespace FT.iNetNet
{
    public class CommonMethods
    {
        // The common step for every bank's response: one row of PGAllBankResponse; returns the status recorded, empty on failure.
        public static string ProcessBankResponse(string strPage, string strBankName, NameValueCollection NVCResponse, string strRemarks)
        {
            string strStatus = string.Empty;
            int iStatus = 0;
            string strErrorMessage = string.Empty;
            // Each call opens its own connection, and the finally block closes it whether or not
            // the insert throws.
            DataFetcher objDataFetcher = new DataFetcher(GenericConfigManager.PG_CONN_STRING);
            try
            {
                // Values are bound by position in this order, so they must match the procedure's
                // parameter list. A key missing from NVCResponse yields null here.
                objDataFetcher.ExecuteQuery("stp_PGInsertAllBankResponse", new object[] { strBankName, NVCResponse["TxnRefNo"], NVCResponse["AccountNo"],
                    NVCResponse["Amount"], NVCResponse["Status"], NVCResponse["ResponseCode"], strRemarks }, ref iStatus, ref strErrorMessage);
                // ExecuteQuery reports database failures through iStatus = -1 and strErrorMessage
                // instead of throwing. On that path strStatus stays empty.
                if (iStatus == 0)
                {
                    strStatus = NVCResponse["Status"];
                }
                // Logged on both outcomes. On failure the logged Status is empty and the database
                // error text follows it.
                LogWriter.WriteLog(strPage, "ProcessBankResponse", strBankName + " TxnRefNo :" + NVCResponse["TxnRefNo"] + ", Status :" + strStatus + " " + strErrorMessage, "PG");
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(strPage, "ProcessBankResponse", ex.Message, "PG");
            }
            finally
            {
                objDataFetcher.CloseConnection();
            }
            return strStatus;
        }
    }
}
