-- Zoho API use per day and API (the "Per day and API" grid and sheet of
-- Reports/TA_UI_Report_ZohoApiAudit.aspx), counted from TA_ZohoApiCallLog (31_ZohoApiDailyAudit.sql).
-- Re-runnable.

CREATE TABLE IF NOT EXISTS TA_ZohoApiDailyApiSummary (
    AuditDate DATE NOT NULL,
    Api NVARCHAR(100) NOT NULL,
    Calls INT NOT NULL,
    FailedCalls INT NOT NULL,
    LimitErrors INT NOT NULL,
    Records INT NULL,
    FirstCall DATETIME NOT NULL,
    LastCall DATETIME NOT NULL,
    PRIMARY KEY (AuditDate, Api)
);

DELIMITER $$

CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiDailyApiSummaryRefresh(IN p_From DATE, IN p_To DATE)
BEGIN
    START TRANSACTION;
    DELETE FROM TA_ZohoApiDailyApiSummary WHERE AuditDate BETWEEN p_From AND p_To;
    INSERT INTO TA_ZohoApiDailyApiSummary
    SELECT DATE(CallTime), Api, COUNT(*), SUM(IsSuccess = 0), SUM(IFNULL(ErrorCode = 7073, 0)),
           SUM(Records), MIN(CallTime), MAX(CallTime)
    FROM TA_ZohoApiCallLog
    WHERE CallTime >= p_From AND CallTime < p_To + INTERVAL 1 DAY
    GROUP BY DATE(CallTime), Api;
    COMMIT;
END$$

-- A row per day and API, then the day's "99. All APIs" total row; newest day first.
CREATE OR REPLACE PROCEDURE Proc_TA_RptZohoApiDailyApiSummary(IN p_From DATE, IN p_To DATE)
BEGIN
    SELECT AuditDate AS `Date`, Api AS `API`, Calls, FailedCalls AS `Failed calls`,
           LimitErrors AS `Daily limit errors (7073)`, Records, FirstCall AS `First call`, LastCall AS `Last call`
    FROM TA_ZohoApiDailyApiSummary WHERE AuditDate BETWEEN p_From AND p_To
    UNION ALL
    SELECT AuditDate, '99. All APIs', CAST(SUM(Calls) AS INT), CAST(SUM(FailedCalls) AS INT),
           CAST(SUM(LimitErrors) AS INT), CAST(SUM(Records) AS INT), MIN(FirstCall), MAX(LastCall)
    FROM TA_ZohoApiDailyApiSummary WHERE AuditDate BETWEEN p_From AND p_To
    GROUP BY AuditDate
    ORDER BY `Date` DESC, `API` LIKE '99.%', `API`;
END$$

DELIMITER ;
