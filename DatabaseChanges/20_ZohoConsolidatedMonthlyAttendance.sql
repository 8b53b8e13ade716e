-- Zoho Consolidated Attendance report (Reports/TA_UI_Report_ZohoConsolidatedAttendance.aspx, opened
-- from Monthly Attendance): one row per employee and day of the period, from the processed day where
-- there is one, else from the raw device and Zoho punches of the shift day; WFH and regularization
-- requests from 15_ZohoRegularizationRequest.sql. Re-runnable.

DROP FUNCTION IF EXISTS Fn_TA_ZohoShiftWorkMode;

DELIMITER $$

-- Work mode of an employee's shift day (p_Date, its punches from p_WinStart for 24 hours): WFH when
-- the processed day is marked WFH, an approved Zoho WFH request covers the day or a Zoho punch of the
-- shift day was made in WFH mode; WFO otherwise.
CREATE FUNCTION Fn_TA_ZohoShiftWorkMode(p_EmpAutoID INT, p_Date DATE, p_WinStart DATETIME) RETURNS VARCHAR(3)
READS SQL DATA
BEGIN
    IF EXISTS (SELECT 1 FROM TA_ProcessedAttendance WHERE EmpAutoID = p_EmpAutoID AND AttendanceDate = p_Date AND IsWfh = 1)
       OR EXISTS (SELECT 1 FROM TA_ZohoPunch WHERE EmpAutoID = p_EmpAutoID AND PunchTime >= p_WinStart
                  AND PunchTime < p_WinStart + INTERVAL 1 DAY AND WorkMode = 'WFH')
       OR EXISTS (SELECT 1 FROM TA_ZohoWfhRequest WHERE EmpAutoID = p_EmpAutoID AND WfhDate = p_Date AND ApprovalStatus = 'Approved') THEN
        RETURN 'WFH';
    END IF;
    RETURN 'WFO';
END$$

-- @EmployeeCode: one employee; else @EmployeeCodes: comma separated codes; both empty: every active
-- employee. Punches of a shift day are those from 4 hours before the shift start to 24 hours later
-- (a whole calendar day without a shift), so an out punch may fall on the next day.
CREATE OR REPLACE PROCEDURE Proc_TA_RptZohoConsolidatedAttendance(IN p_FromDate DATE, IN p_ToDate DATE,
    IN p_EmployeeCode VARCHAR(50), IN p_EmployeeCodes TEXT)
BEGIN
    SET p_EmployeeCode = IFNULL(TRIM(p_EmployeeCode), ''), p_EmployeeCodes = IFNULL(p_EmployeeCodes, '');
    WITH RECURSIVE days AS (
        SELECT p_FromDate AS Dt UNION ALL SELECT Dt + INTERVAL 1 DAY FROM days WHERE Dt < p_ToDate
    ), ed AS (
        SELECT e.EmpAutoID, e.EmployeeCode, e.EmployeeName, dp.DepartmentName, days.Dt, pa.EmpAutoID IS NOT NULL AS Processed,
               pa.FirstIn, pa.LastOut, pa.InPunchType, pa.OutPunchType, pa.WorkHours, pa.AttendanceStatus,
               pa.RuleStatus, pa.Bypassed, pa.LeaveType, s.ShiftCode,
               IFNULL(TIMESTAMP(days.Dt, s.StartTime) - INTERVAL 4 HOUR, TIMESTAMP(days.Dt)) AS WinStart
        FROM TA_Employee e
        JOIN days
        LEFT JOIN TA_Department dp ON dp.DepartmentId = e.DepartmentId
        LEFT JOIN TA_ProcessedAttendance pa ON pa.EmpAutoID = e.EmpAutoID AND pa.AttendanceDate = days.Dt
        LEFT JOIN TA_Shift s ON s.ShiftId = IFNULL(pa.ShiftId, (SELECT sa.ShiftId FROM TA_ShiftAllocation sa
            WHERE sa.EmpAutoID = e.EmpAutoID AND sa.FromDate <= days.Dt AND (sa.ToDate IS NULL OR sa.ToDate >= days.Dt)
            ORDER BY sa.FromDate DESC LIMIT 1))
        WHERE IF(p_EmployeeCode <> '', e.EmployeeCode = p_EmployeeCode,
                 IF(p_EmployeeCodes <> '', FIND_IN_SET(e.EmployeeCode, p_EmployeeCodes) > 0, e.IsActive = 1))
    ), raw AS (
        SELECT ed.EmpAutoID, ed.Dt, MIN(p.PunchTime) AS FirstP, MAX(p.PunchTime) AS LastP, COUNT(*) AS N,
               SUBSTRING(MIN(CONCAT(p.PunchTime, p.Src)), 20) AS FirstSrc, SUBSTRING(MAX(CONCAT(p.PunchTime, p.Src)), 20) AS LastSrc
        FROM ed
        JOIN (SELECT EmpAutoID, PunchTime, 'Device' AS Src FROM TA_DevicePunch
              UNION ALL SELECT EmpAutoID, PunchTime, 'Zoho' FROM TA_ZohoPunch) p
          ON p.EmpAutoID = ed.EmpAutoID AND p.PunchTime >= ed.WinStart AND p.PunchTime < ed.WinStart + INTERVAL 1 DAY
        WHERE NOT ed.Processed
        GROUP BY ed.EmpAutoID, ed.Dt
    ), x AS (
        SELECT ed.*, r.FirstP, r.LastP, r.N, r.FirstSrc, r.LastSrc, Fn_TA_ZohoShiftWorkMode(ed.EmpAutoID, ed.Dt, ed.WinStart) AS WorkMode,
               IF(ed.Processed, IF(ed.AttendanceStatus = 'HD', 'P/L', ed.AttendanceStatus), IF(r.N IS NULL, 'A', 'P')) AS St,
               rr.ApprovalStatus AS RegStatus,
               CONCAT(rr.ApprovalStatus, ': ', IFNULL(TIME_FORMAT(rr.CheckIn, '%H:%i'), '--'), ' - ',
                      IFNULL(TIME_FORMAT(rr.CheckOut, '%H:%i'), '--'), IFNULL(CONCAT(' (', NULLIF(rr.Reason, ''), ')'), '')) AS RegDetails
        FROM ed LEFT JOIN raw r ON r.EmpAutoID = ed.EmpAutoID AND r.Dt = ed.Dt
        LEFT JOIN TA_ZohoRegularizationRequest rr ON rr.RequestId = (SELECT MAX(q.RequestId) FROM TA_ZohoRegularizationRequest q
             WHERE q.EmpAutoID = ed.EmpAutoID AND q.RequestDate = ed.Dt)
    ), y AS (
        SELECT x.*, IF(x.Processed, x.FirstIn, x.FirstP) AS InTime,
               IF(x.Processed, x.LastOut, IF(x.N > 1, x.LastP, NULL)) AS OutTime,
               IF(x.Processed AND x.WorkHours IS NOT NULL, ROUND(x.WorkHours * 60),
                  TIMESTAMPDIFF(MINUTE, IF(x.Processed, x.FirstIn, x.FirstP), IF(x.Processed, x.LastOut, IF(x.N > 1, x.LastP, NULL)))) AS Mins,
               IF(IFNULL(x.LeaveType, '') <> '', 1, 0) AS OnLeave
        FROM x
    )
    SELECT y.EmployeeCode, y.EmployeeName AS Employee, y.Dt AS AttendanceDate, y.DepartmentName AS Department,
           y.ShiftCode AS Shift, IF(y.Processed, y.InPunchType, y.FirstSrc) AS InPunchType, y.InTime AS InPunchTime,
           IF(y.Processed, y.OutPunchType, IF(y.N > 1, y.LastSrc, NULL)) AS OutPunchType, y.OutTime AS OutPunchTime,
           IFNULL(CONCAT(LPAD(y.Mins DIV 60, 2, '0'), ':', LPAD(y.Mins MOD 60, 2, '0')), '') AS TotalWorkHours,
           CONCAT(CASE
               WHEN y.St IN ('P', 'WFH') THEN IF(y.WorkMode = 'WFH', 'Present (WFH)', 'Present')
               WHEN y.St = 'A' THEN 'Absent'
               WHEN y.St IN ('OFF', 'WO') THEN 'Weekly Off'
               WHEN y.St = 'H' THEN 'Holiday'
               WHEN y.St = 'L' AND y.OnLeave = 1 THEN y.LeaveType
               ELSE y.St END, IF(y.Bypassed = 1, ' (Bypassed)', '')) AS AttendanceStatus,
           IF(y.Bypassed = 1, CONCAT(IFNULL(CONCAT('Shift-', y.ShiftCode, ': '), ''), 'Bypassed (', y.WorkMode, ' rule)',
                  IF(IFNULL(y.RuleStatus, '') <> '', CONCAT('\nDeviated Details: ', y.RuleStatus), '')),
              IFNULL(y.RuleStatus, '')) AS BypassRuleStatus,
           IFNULL(y.RegDetails, '') AS RegularizationDetails,
           y.WorkMode,
           CASE WHEN y.St IN ('P', 'WFH', 'OFF/P', 'H/P', 'OFF/WFH', 'H/WFH') THEN 1.0 WHEN y.St LIKE '%/%' THEN 0.5 ELSE 0.0 END AS DayCount,
           IF(y.OnLeave = 1, 'Approved', '') AS LeaveStatus,
           IF(y.OnLeave = 1, IF(y.St LIKE '%/%', 0.5, 1.0), 0.0) AS LeaveDays,
           IFNULL(y.RegStatus, '') AS RegularizationStatus
    FROM y
    ORDER BY y.EmployeeCode, y.Dt;
END$$

DELIMITER ;
