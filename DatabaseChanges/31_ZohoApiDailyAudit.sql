-- Zoho API daily audit (Reports/TA_UI_Report_ZohoApiAudit.aspx): the call log the Zoho link
-- writes (one row per People API call), the daily audit counted from it, and the report.
-- Re-runnable.

CREATE TABLE IF NOT EXISTS TA_ZohoApiCallLog (
    CallId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CallTime DATETIME NOT NULL,
    Api NVARCHAR(100) NOT NULL,          -- e.g. 'Attendance', 'Clock push'
    IsSuccess BIT NOT NULL DEFAULT 1,
    ErrorCode INT NULL,                  -- Zoho error code, 7073 = daily API limit reached
    Records INT NULL,                    -- records moved by the call; NULL when the API moves none
    KEY IX_ZohoApiCallLog_Time (CallTime)
);

-- One row per day with calls; AllocationPerDay is the Zoho_DailyApiLimit setting when counted.
CREATE TABLE IF NOT EXISTS TA_ZohoApiDailyAudit (
    AuditDate DATE NOT NULL PRIMARY KEY,
    AllocationPerDay INT NOT NULL,
    ApiHits INT NOT NULL,
    RecordsCollected INT NOT NULL,
    RecordsPushed INT NOT NULL,
    PushFailed INT NOT NULL,
    FailedHits INT NOT NULL,
    LimitErrors INT NOT NULL,
    LimitReachedAt DATETIME NULL,
    FirstHit DATETIME NULL,
    LastHit DATETIME NULL
);

-- Calls (and records) per day and API, for the "<API> - calls" / "<API> - records" columns.
CREATE TABLE IF NOT EXISTS TA_ZohoApiDailyAuditApi (
    AuditDate DATE NOT NULL,
    Api NVARCHAR(100) NOT NULL,
    Calls INT NOT NULL,
    Records INT NULL,
    PRIMARY KEY (AuditDate, Api)
);

DELIMITER $$

-- Counts the days p_From..p_To again from the call log.
CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiDailyAuditRefresh(IN p_From DATE, IN p_To DATE)
BEGIN
    DECLARE v_Limit INT;
    SELECT IFNULL(MAX(CAST(NULLIF(SettingValue, '') AS INT)), 5000) INTO v_Limit
    FROM TA_ZohoApiSettings WHERE SettingKey = 'Zoho_DailyApiLimit';
    START TRANSACTION;
    DELETE FROM TA_ZohoApiDailyAudit WHERE AuditDate BETWEEN p_From AND p_To;
    DELETE FROM TA_ZohoApiDailyAuditApi WHERE AuditDate BETWEEN p_From AND p_To;
    INSERT INTO TA_ZohoApiDailyAudit
    SELECT DATE(CallTime), v_Limit, COUNT(*),
           IFNULL(SUM(CASE WHEN Api <> 'Clock push' THEN Records END), 0),
           IFNULL(SUM(CASE WHEN Api = 'Clock push' THEN Records END), 0),
           SUM(Api = 'Clock push' AND IsSuccess = 0), SUM(IsSuccess = 0), SUM(IFNULL(ErrorCode = 7073, 0)),
           MIN(CASE WHEN ErrorCode = 7073 THEN CallTime END), MIN(CallTime), MAX(CallTime)
    FROM TA_ZohoApiCallLog
    WHERE CallTime >= p_From AND CallTime < p_To + INTERVAL 1 DAY
    GROUP BY DATE(CallTime);
    INSERT INTO TA_ZohoApiDailyAuditApi
    SELECT DATE(CallTime), Api, COUNT(*), SUM(Records)
    FROM TA_ZohoApiCallLog
    WHERE CallTime >= p_From AND CallTime < p_To + INTERVAL 1 DAY
    GROUP BY DATE(CallTime), Api;
    COMMIT;
END$$

-- The stored days p_From..p_To, newest first, with a "<API> - calls" column per API called in
-- the range and "<API> - records" for the APIs that move records (Clock push's records are
-- "Records pushed (employee-days)"). The API columns are numbered by name (n) so the statement
-- names no value; the dates go in as parameters.
CREATE OR REPLACE PROCEDURE Proc_TA_RptZohoApiDailyAudit(IN p_From DATE, IN p_To DATE)
BEGIN
    DECLARE v_Cols LONGTEXT;
    SELECT GROUP_CONCAT(CONCAT(', IFNULL(MAX(CASE WHEN a.n = ', n, ' THEN a.Calls END), 0) AS `',
               REPLACE(Api, '`', '``'), ' - calls`',
               IF(HasRecords AND Api <> 'Clock push', CONCAT(', IFNULL(MAX(CASE WHEN a.n = ', n,
                   ' THEN a.Records END), 0) AS `', REPLACE(Api, '`', '``'), ' - records`'), ''))
               ORDER BY n SEPARATOR '') INTO v_Cols
    FROM (SELECT Api, MAX(Records IS NOT NULL) AS HasRecords, ROW_NUMBER() OVER (ORDER BY Api) AS n
          FROM TA_ZohoApiDailyAuditApi WHERE AuditDate BETWEEN p_From AND p_To GROUP BY Api) x;
    SET @za_sql = CONCAT('SELECT d.AuditDate AS `Date`, d.AllocationPerDay AS `Allocation per day`,
        d.ApiHits AS `API hits`, d.AllocationPerDay - d.ApiHits AS `Remaining`,
        CASE WHEN d.AllocationPerDay > 0 THEN ROUND(d.ApiHits * 100 / d.AllocationPerDay, 2) END AS `Used %`,
        d.RecordsCollected AS `Records collected`, d.RecordsPushed AS `Records pushed (employee-days)`,
        d.PushFailed AS `Push failed`, d.FailedHits AS `Failed hits`, d.LimitErrors AS `Daily limit errors (7073)`,
        d.LimitReachedAt AS `Daily limit reached at`, d.FirstHit AS `First hit`, d.LastHit AS `Last hit`',
        IFNULL(v_Cols, ''), '
        FROM TA_ZohoApiDailyAudit d
        LEFT JOIN (SELECT AuditDate, Calls, Records, DENSE_RANK() OVER (ORDER BY Api) AS n
                   FROM TA_ZohoApiDailyAuditApi WHERE AuditDate BETWEEN ? AND ?) a ON a.AuditDate = d.AuditDate
        WHERE d.AuditDate BETWEEN ? AND ?
        GROUP BY d.AuditDate ORDER BY d.AuditDate DESC');
    PREPARE za_stmt FROM @za_sql;
    EXECUTE za_stmt USING p_From, p_To, p_From, p_To;
    DEALLOCATE PREPARE za_stmt;
END$$

DELIMITER ;
