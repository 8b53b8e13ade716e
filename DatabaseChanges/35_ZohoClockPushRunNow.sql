-- Clock push "Push now" (Zoho API Configuration, Push Attendance tab): the employee-days whose
-- device IN / OUT still have to be sent to Zoho, and the re-send of given-up days. Re-runnable.

-- Push state of each employee-day, written by the collector service when it sends a day:
-- the first IN and last OUT it sent, and its failed attempts (3 or more = given up).
CREATE TABLE IF NOT EXISTS TA_ZohoClockPushState (
    EmpAutoID INT NOT NULL,
    PunchDate DATE NOT NULL,
    CheckInSent DATETIME NULL,
    CheckOutSent DATETIME NULL,
    FailedAttempts INT NOT NULL DEFAULT 0,
    LastError NVARCHAR(1000) NULL,
    PRIMARY KEY (EmpAutoID, PunchDate)
);

DELIMITER $$

-- Result 1: the summary; result 2: at most p_MaxRows employee-days (given-up days included, GivenUp = 1).
-- A day is pending when its first device punch (check-in) or last one (check-out, with two or more
-- punches) differs from what was sent. Zoho device ids and the excluded devices are left out, and
-- only the listed employees count when 'Push only these employees' is set.
CREATE OR REPLACE PROCEDURE Proc_TA_ZohoClockPushPendingList(IN p_From DATE, IN p_To DATE, IN p_MaxRows INT)
BEGIN
    DECLARE v_Max INT DEFAULT IFNULL(p_MaxRows, 500);
    DECLARE v_Exclude TEXT;
    DECLARE v_Employees TEXT;
    SELECT REPLACE(CONCAT_WS(',', 'ZOHO', 'ZOHO_REG',
               NULLIF(MAX(IF(SettingKey = 'Zoho_InDeviceId', SettingValue, NULL)), ''),
               NULLIF(MAX(IF(SettingKey = 'Zoho_OutDeviceId', SettingValue, NULL)), ''),
               NULLIF(MAX(IF(SettingKey = 'Zoho_RegDeviceId', SettingValue, NULL)), ''),
               NULLIF(MAX(IF(SettingKey = 'Zoho_ClockPushExcludeDevices', SettingValue, NULL)), '')), ' ', ''),
           REPLACE(IFNULL(MAX(IF(SettingKey = 'Zoho_ClockPushEmployees', SettingValue, NULL)), ''), ' ', '')
    INTO v_Exclude, v_Employees
    FROM TA_ZohoApiSettings;

    DROP TEMPORARY TABLE IF EXISTS tmp_ZohoPushDay;
    CREATE TEMPORARY TABLE tmp_ZohoPushDay AS
    SELECT d.EmpAutoID, d.PunchDate, d.FirstPunch, d.LastPunch,
           (s.CheckInSent IS NULL OR s.CheckInSent <> d.FirstPunch) AS SendIn,
           (d.LastPunch IS NOT NULL AND (s.CheckOutSent IS NULL OR s.CheckOutSent <> d.LastPunch)) AS SendOut,
           IFNULL(s.FailedAttempts, 0) AS FailedAttempts, IFNULL(s.LastError, '') AS LastError,
           IFNULL(s.FailedAttempts, 0) >= 3 AS GivenUp
    FROM (SELECT p.EmpAutoID, DATE(p.PunchTime) AS PunchDate, MIN(p.PunchTime) AS FirstPunch,
                 IF(COUNT(*) > 1, MAX(p.PunchTime), NULL) AS LastPunch
          FROM TA_DevicePunch p
          JOIN TA_Employee e ON e.EmpAutoID = p.EmpAutoID
          WHERE p.PunchTime >= p_From AND p.PunchTime < p_To + INTERVAL 1 DAY
            AND FIND_IN_SET(IFNULL(p.DeviceId, ''), v_Exclude) = 0
            AND (v_Employees = '' OR FIND_IN_SET(e.EmployeeCode, v_Employees) > 0
                 OR FIND_IN_SET(e.ZohoId, v_Employees) > 0 OR FIND_IN_SET(e.SwipeCardNo, v_Employees) > 0)
          GROUP BY p.EmpAutoID, DATE(p.PunchTime)) d
    LEFT JOIN TA_ZohoClockPushState s ON s.EmpAutoID = d.EmpAutoID AND s.PunchDate = d.PunchDate;
    DELETE FROM tmp_ZohoPushDay WHERE NOT SendIn AND NOT SendOut;

    SELECT IFNULL(SUM(NOT GivenUp), 0) AS DaysToSend, IFNULL(SUM(GivenUp), 0) AS GivenUpDays,
           COUNT(DISTINCT IF(GivenUp, NULL, EmpAutoID)) AS Employees,
           IFNULL(SUM(SendIn AND NOT GivenUp), 0) AS CheckInsToSend,
           IFNULL(SUM(SendOut AND NOT GivenUp), 0) AS CheckOutsToSend, 3 AS MaxAttempts
    FROM tmp_ZohoPushDay;

    SELECT t.PunchDate AS `Date`, CONCAT(e.EmployeeCode, ' - ', e.EmployeeName) AS Employee, IFNULL(e.ZohoId, '') AS `Zoho ID`,
           DATE_FORMAT(t.FirstPunch, '%H:%i') AS `First punch`, IFNULL(DATE_FORMAT(t.LastPunch, '%H:%i'), '') AS `Last punch`,
           IFNULL((SELECT TIME_FORMAT(sh.EndTime, '%H:%i') FROM TA_ShiftAllocation sa JOIN TA_Shift sh ON sh.ShiftId = sa.ShiftId
                   WHERE sa.EmpAutoID = t.EmpAutoID AND sa.FromDate <= t.PunchDate AND (sa.ToDate IS NULL OR sa.ToDate >= t.PunchDate)
                   ORDER BY sa.FromDate DESC LIMIT 1), '') AS `Shift end`,
           CASE WHEN t.SendIn AND t.SendOut THEN 'IN + OUT' WHEN t.SendIn THEN 'IN' ELSE 'OUT' END AS `To send`,
           t.FailedAttempts AS `Failed attempts`, t.LastError AS `Last error`, t.GivenUp
    FROM tmp_ZohoPushDay t
    JOIN TA_Employee e ON e.EmpAutoID = t.EmpAutoID
    ORDER BY t.PunchDate, e.EmployeeCode
    LIMIT v_Max;

    DROP TEMPORARY TABLE tmp_ZohoPushDay;
END$$

-- Given-up days of the range get their attempts reset, so the next push sends them again.
-- Returns the number of days reset.
CREATE OR REPLACE PROCEDURE Proc_TA_ZohoClockPushRetryFailed(IN p_From DATE, IN p_To DATE)
BEGIN
    UPDATE TA_ZohoClockPushState SET FailedAttempts = 0
    WHERE PunchDate BETWEEN p_From AND p_To AND FailedAttempts >= 3;
    SELECT ROW_COUNT() AS RetriedDays;
END$$

DELIMITER ;
