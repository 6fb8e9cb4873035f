-- MariaDB in place of the page's SQL Server; loaded again at every start, it keeps what is recorded.
CREATE DATABASE IF NOT EXISTS pgdb;
CREATE USER IF NOT EXISTS 'pguser'@'localhost' IDENTIFIED BY 'pgpass';
GRANT ALL ON pgdb.* TO 'pguser'@'localhost';
USE pgdb;

CREATE TABLE IF NOT EXISTS PGUPIHDFCBankResponse (
    UPITxnRefNo VARCHAR(50), TxnRefNo VARCHAR(50) PRIMARY KEY, Amount VARCHAR(20), ResponseTime VARCHAR(30),
    Status VARCHAR(20), StatusDescription VARCHAR(200), ResponseCode VARCHAR(10), ApprovalNumber VARCHAR(50),
    VPABuyer VARCHAR(100), CustRefNo VARCHAR(50), LimitUpdateFlag TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS PGAllBankResponse (
    ID INT AUTO_INCREMENT PRIMARY KEY, BankName VARCHAR(20), TxnRefNo VARCHAR(50), AccountNo VARCHAR(50),
    Amount VARCHAR(20), Status VARCHAR(20), ResponseCode VARCHAR(10), Remarks VARCHAR(200),
    CreatedOn TIMESTAMP DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //
CREATE OR REPLACE PROCEDURE stp_PGUPIStatusInsertBankResponse(pUPITxnRefNo VARCHAR(50), pTxnRefNo VARCHAR(50), pAmount VARCHAR(20),
    pResponseTime VARCHAR(30), pStatus VARCHAR(20), pStatusDescription VARCHAR(200), pResponseCode VARCHAR(10),
    pApprovalNumber VARCHAR(50), pVPABuyer VARCHAR(100), pCustRefNo VARCHAR(50), pLimitUpdateFlag TINYINT)
BEGIN
    INSERT INTO PGUPIHDFCBankResponse VALUES (pUPITxnRefNo, pTxnRefNo, pAmount, pResponseTime, pStatus, pStatusDescription,
        pResponseCode, pApprovalNumber, pVPABuyer, pCustRefNo, pLimitUpdateFlag)
    ON DUPLICATE KEY UPDATE UPITxnRefNo = pUPITxnRefNo, Amount = pAmount, ResponseTime = pResponseTime, Status = pStatus,
        StatusDescription = pStatusDescription, ResponseCode = pResponseCode, ApprovalNumber = pApprovalNumber,
        VPABuyer = pVPABuyer, CustRefNo = pCustRefNo;
END //

CREATE OR REPLACE PROCEDURE stp_GetPGHDFCResponseDetails(pUPITxnRefNo VARCHAR(50), pTxnRefNo VARCHAR(50))
BEGIN
    SELECT UPITxnRefNo, TxnRefNo, Amount, ResponseTime, Status, StatusDescription, ResponseCode, ApprovalNumber,
        VPABuyer, CustRefNo, LimitUpdateFlag
    FROM PGUPIHDFCBankResponse WHERE UPITxnRefNo = pUPITxnRefNo AND TxnRefNo = pTxnRefNo;
END //

CREATE OR REPLACE PROCEDURE stp_PGHDFCUpdateLimitFlag(pTxnRefNo VARCHAR(50))
BEGIN
    UPDATE PGUPIHDFCBankResponse SET LimitUpdateFlag = 1 WHERE TxnRefNo = pTxnRefNo;
END //

CREATE OR REPLACE PROCEDURE stp_PGInsertAllBankResponse(pBankName VARCHAR(20), pTxnRefNo VARCHAR(50), pAccountNo VARCHAR(50),
    pAmount VARCHAR(20), pStatus VARCHAR(20), pResponseCode VARCHAR(10), pRemarks VARCHAR(200))
BEGIN
    INSERT INTO PGAllBankResponse (BankName, TxnRefNo, AccountNo, Amount, Status, ResponseCode, Remarks)
    VALUES (pBankName, pTxnRefNo, pAccountNo, pAmount, pStatus, pResponseCode, pRemarks);
END //
DELIMITER ;
