/*
 * Receives a UPI payment callback, decrypts it with the merchant key, and records it through
 * stored procedures. Page_Load takes the encrypted text from the first posted form field or from
 * the meRes query value and passes the decrypted text to InsertUPIHDFCBankResponse. That method
 * splits it on '|', inserts the fields, reads back the stored response row and, only while that
 * row's LimitUpdateFlag is false, updates the flag and forwards the row through
 * setTransactionResponseParams to CommonMethods.ProcessBankResponse. Every step writes to the same
 * log file and folder.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using FT;
using FT.iNetNet;
using GenericDBManipulation;
using UPIKit;
using FT.GenericBL;

public partial class PaymentGateway_ResponseUPIHDFC : System.Web.UI.Page
{
    /// <summary>
    /// Log tag and folder name passed to most of this page's LogWriter calls.
    /// </summary>
    private const string strLogFile = "ResponseUPIHDFC.aspx";
    private const string strLogFolder = "PG";

    #region Private Class

    /// <summary>
    /// Holds one decrypted response; each property takes the pipe-separated field at its
    /// declaration position, from 0 for UPITxnRefNo to 9 for CustRefNo.
    /// </summary>
    private class UPIHDFCBankResponse
    {
        public string UPITxnRefNo { get; set; }
        public string TransactionRefNo { get; set; }
        public string Amount { get; set; }
        public string DateTime { get; set; }
        public string Status { get; set; }
        public string StatusDescription { get; set; }
        public string ResponseCode { get; set; }
        public string ApprovalNumber { get; set; }
        public string VPABuyer { get; set; }
        public string CustRefNo { get; set; }
    }
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        string strGetUPIResponse = string.Empty;
        string strResponse = string.Empty;
        String key = PGConfigManager.PG_UPIHDFC_MERCHANT_KEY;
        // The callback is handled only on the first request, not on postbacks.
        if (!IsPostBack)
        {
            try
            {

                // A posted form takes priority: its first field's value is used whatever its name,
                // so a body such as "x=ABC" yields "ABC".
                if (Request.Form.Count != 0)
                {
                    FT.LogWriter.WriteLog(strLogFile, "Page_Load", Request.Form.ToString(), strLogFolder);
                    strGetUPIResponse = Request.Form.Get(0);
                    FT.LogWriter.WriteLog(strLogFile, "Page_Load", "strGetUPIResponse:" + strGetUPIResponse, strLogFolder);
                }
                else
                {
                    strGetUPIResponse = Request.QueryString["meRes"];
                    FT.LogWriter.WriteLog(strLogFile, "Page_Load", "strGetUPIResponse:" + strGetUPIResponse, strLogFolder);
                }

                // With no input, strResponse stays empty and is still passed on, so the insert
                // step runs on an empty string.
                if (!string.IsNullOrEmpty(strGetUPIResponse))
                    {
                        strResponse = UPISecurity.Decrypt(strGetUPIResponse, key);
                    }

                if (InsertUPIHDFCBankResponse(strResponse))
                {
                    FT.LogWriter.WriteLog(strLogFile, "Page_Load", "UPIHDFC bank response inserted successful into database", strLogFolder);
                }
                else
                {
                    FT.LogWriter.WriteLog(strLogFile, "Page_Load", "UPIHDFC bank response inserted failed into database", strLogFolder);
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog(strLogFile, "Page_Load", ex.Message, strLogFolder);
            }
        }
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil becomes
    /// O''Neil; null stays null, and string concatenation turns it into an empty literal ''.
    /// </summary>
    private static string EscapeSqlValue(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Returns true only when the insert's status is 0; the later read-back and forwarding steps do
    /// not change the result. Any exception, including one from parsing, is logged and gives false.
    /// </summary>
    private bool InsertUPIHDFCBankResponse(string strUPIResponse)
    {
        UPIHDFCBankResponse objUPIHDFCBankResponse = new UPIHDFCBankResponse();
        int iReturnStatus = 0;
        int iDataSetStatus = 0;
        string strErrorMessage = string.Empty;

        GenericDBManipulation.DataFetcher objDataFetcher = new GenericDBManipulation.DataFetcher(FT.GenericBL.GenericConfigManager.PG_CONN_STRING);
        try
        {
            // An empty string splits into one empty field, so the length check below passes and
            // the indexing that follows throws.
            string[] strUPITransparam = strUPIResponse.Split('|');

            // A response with fewer than ten fields throws at the first missing index, which the
            // catch turns into false before any database call.
            if ((strUPITransparam != null) && (strUPITransparam.Length > 0))
            {
                objUPIHDFCBankResponse.UPITxnRefNo = strUPITransparam[0];
                objUPIHDFCBankResponse.TransactionRefNo = strUPITransparam[1];
                objUPIHDFCBankResponse.Amount = strUPITransparam[2];
                objUPIHDFCBankResponse.DateTime = strUPITransparam[3];
                objUPIHDFCBankResponse.Status = strUPITransparam[4];
                objUPIHDFCBankResponse.StatusDescription = strUPITransparam[5];
                objUPIHDFCBankResponse.ResponseCode = strUPITransparam[6];
                objUPIHDFCBankResponse.ApprovalNumber = strUPITransparam[7];
                objUPIHDFCBankResponse.VPABuyer = strUPITransparam[8];
                objUPIHDFCBankResponse.CustRefNo = strUPITransparam[9];

                FT.LogWriter.WriteLog(strLogFile, "InsertUPIHDFCBankResponse", "UPI Trans No :" + objUPIHDFCBankResponse.UPITxnRefNo + " ," +
                    "Trans RefNo :" + objUPIHDFCBankResponse.TransactionRefNo + ", Status :" + objUPIHDFCBankResponse.Status + ", Response Code :" +
                    objUPIHDFCBankResponse.ResponseCode + ", Status Desc :" + objUPIHDFCBankResponse.StatusDescription, strLogFolder);

                // The ten fields go to the procedure as quoted text, in the same order they were
                // split, followed by a literal 0.
                string strupiresquery = "Exec stp_PGUPIStatusInsertBankResponse '" + EscapeSqlValue(objUPIHDFCBankResponse.UPITxnRefNo) + "', '" +
                    EscapeSqlValue(objUPIHDFCBankResponse.TransactionRefNo) + "', " + "'" + EscapeSqlValue(objUPIHDFCBankResponse.Amount) + "', '" +
                    EscapeSqlValue(objUPIHDFCBankResponse.DateTime) + "', '" + EscapeSqlValue(objUPIHDFCBankResponse.Status) + "', " + "'" +
                    EscapeSqlValue(objUPIHDFCBankResponse.StatusDescription) + "', '" + EscapeSqlValue(objUPIHDFCBankResponse.ResponseCode) + "', '" +
                    EscapeSqlValue(objUPIHDFCBankResponse.ApprovalNumber) + "', " + "'" + EscapeSqlValue(objUPIHDFCBankResponse.VPABuyer) + "', '" +
                    EscapeSqlValue(objUPIHDFCBankResponse.CustRefNo) + "', 0";

                // iReturnStatus from this call alone decides the method's return value.
                objDataFetcher.ExecuteQuery(strupiresquery, ref iReturnStatus, ref strErrorMessage);


                // Reads back the stored response by both reference numbers; the first row's column
                // order becomes the positional array used by setTransactionResponseParams.
                string strGetUPIResData = "Exec stp_GetPGHDFCResponseDetails '" + EscapeSqlValue(objUPIHDFCBankResponse.UPITxnRefNo) + "','" + EscapeSqlValue(objUPIHDFCBankResponse.TransactionRefNo) + "'";
                DataSet dsBankResponse = objDataFetcher.ExecuteDataSet(strGetUPIResData, ref iDataSetStatus, ref strErrorMessage);
                if (dsBankResponse != null && dsBankResponse.Tables.Count > 0 && dsBankResponse.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = dsBankResponse.Tables[0].Rows[0];

                    // Forwarding is gated on this flag: only a row whose LimitUpdateFlag is false
                    // is updated and passed on.
                    if (!Convert.ToBoolean(dr["LimitUpdateFlag"]))
                    {
                        int iStatus = 0;
                        objDataFetcher.ExecuteQuery("stp_PGHDFCUpdateLimitFlag '" + EscapeSqlValue(objUPIHDFCBankResponse.TransactionRefNo) + "'", ref iStatus, ref strErrorMessage);

                        FT.LogWriter.WriteLog("ReponseUPIHDFC.cs", "InsertUPIHDFCBankResponse", "Return Value: " + iStatus + "LIMIT Update Flag set to 1: " + objUPIHDFCBankResponse.TransactionRefNo + " ", strLogFolder);

                        // Every column becomes a string, with DBNull converted to an empty string,
                        // so positional access below works on text.
                        string[] arrparamtemp = dr.ItemArray.Select(objItem => Convert.ToString(objItem)).ToArray();
                        string strprocessstatus = setTransactionResponseParams(arrparamtemp);
                        FT.LogWriter.WriteLog(strLogFile, "InserUPIDFCBankReponse", "Response from AllBankResponse Received: " + strprocessstatus + " processed into ProcessBankResponse ", strLogFolder);
                    }
                }

                // The connection is closed only on the normal path; an exception skips this call.
                objDataFetcher.CloseConnection();
            }

            if (iReturnStatus != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            FT.LogWriter.WriteLog(strLogFile, "Page_Load : InsertUPIHDFCBankResponse", ex.ToString(), strLogFolder);
            return false;
        }
    }

    /// <summary>
    /// Maps positions of the read-back row to named values for ProcessBankResponse; position 7 is
    /// skipped and position 9 is not used. Returns that call's output, or an empty string if any
    /// step throws.
    /// </summary>
    public string setTransactionResponseParams(string[] paramsArray)
    {
        string strOutput = string.Empty;
        try
        {
            NameValueCollection NVCResponse = new NameValueCollection();

            NVCResponse.Add("UPITxnRefNo", paramsArray[0].Trim());
            NVCResponse.Add("TxnRefNo", paramsArray[1].Trim());
            NVCResponse.Add("Amount", paramsArray[2].Trim());
            NVCResponse.Add("ResponseTime", paramsArray[3].Trim());
            NVCResponse.Add("Status", paramsArray[4].Trim());
            NVCResponse.Add("StatusDescription", paramsArray[5].Trim());
            NVCResponse.Add("ResponseCode", paramsArray[6].Trim());
            NVCResponse.Add("VPABuyer", paramsArray[8].Trim());
            // AccountNo comes from the session, not the row; a missing session value becomes an
            // empty string.
            NVCResponse.Add("AccountNo", Convert.ToString(Session["AccountNo"]));

            string strResponseTime = paramsArray[3];
            string strResponsecode = paramsArray[6].Trim();
            // Picks the log message: the init-status line when field 3 is exactly "FAILED" or
            // "SUCCESS", otherwise the transaction-status line with the response code and status.
            if (strResponseTime == "FAILED" || strResponseTime == "SUCCESS")
            {
                FT.LogWriter.WriteLog(strLogFile, "Collect Request Initialization Status :", strResponseTime + "UPITxnRefNo" + paramsArray[0].Trim(), strLogFolder);
            }
            else
            {
                FT.LogWriter.WriteLog(strLogFile, "Transaction Status :", "UPITxnRefNo" + paramsArray[0].Trim() + " Response code :" + strResponsecode + " Response Status :" + paramsArray[4].Trim(), strLogFolder);
            }

            strOutput = CommonMethods.ProcessBankResponse("ResultUPIHDFC.aspx", "UPIHDFC", NVCResponse, "");
        }
        catch (Exception ex)
        {
            FT.LogWriter.WriteLog(strLogFile, "setTransactionResponseParams", ex.Message, strLogFolder);
        }

        return strOutput;
    }

    protected override void OnInit(EventArgs e)
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {

    }
}
