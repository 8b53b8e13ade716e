-- Monthly Attendance report (Reports/TA_UI_Report_MonthlyAttendance.aspx): its filter lists,
-- organisation levels, company header, e-mail schedule filter and the vertical, break-hours and
-- horizontal (detail) reports. Rows come from the base tables of 00_Base.sql. Re-runnable.

CREATE TABLE IF NOT EXISTS TA_OrganizationLevel (
    LevelId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    LevelName NVARCHAR(200) NOT NULL,
    ParentLevelId INT NOT NULL DEFAULT 0
);

-- The filters an e-mail schedule of the report keeps (read back by ?Source=Email&ScheduleId=).
CREATE TABLE IF NOT EXISTS TA_EmailSchedulerFilter (
    ScheduleId INT NOT NULL PRIMARY KEY,
    EmployeeName NVARCHAR(200) NOT NULL DEFAULT '',
    EmployeeID VARCHAR(500) NOT NULL DEFAULT '',
    EmployeeCategory INT NOT NULL DEFAULT 0,
    EmployeeType INT NOT NULL DEFAULT 0,
    DesignationID INT NOT NULL DEFAULT 0,
    Gender VARCHAR(5) NOT NULL DEFAULT '0',
    shift INT NOT NULL DEFAULT 0,
    MinWorkHours VARCHAR(20) NOT NULL DEFAULT '',
    ParentID INT NOT NULL DEFAULT 0,
    ReportType VARCHAR(5) NOT NULL DEFAULT '0'
);

DROP FUNCTION IF EXISTS Fn_TA_HHMM;

DELIMITER $$

-- Minutes as HH:MM.
CREATE FUNCTION Fn_TA_HHMM(p_Minutes INT) RETURNS VARCHAR(10) DETERMINISTIC
BEGIN
    RETURN CONCAT(LPAD(FLOOR(IFNULL(p_Minutes, 0) / 60), 2, '0'), ':', LPAD(MOD(IFNULL(p_Minutes, 0), 60), 2, '0'));
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_SelectCategory(IN p_CategoryName NVARCHAR(100))
BEGIN
    SELECT CategoryId, CategoryName FROM TA_EmployeeCategory
    WHERE IFNULL(p_CategoryName, '') = '' OR CategoryName LIKE CONCAT('%', p_CategoryName, '%') ORDER BY CategoryName;
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_SelectType(IN p_TypeName NVARCHAR(100))
BEGIN
    SELECT TypeId, TypeName FROM TA_EmployeeType
    WHERE IFNULL(p_TypeName, '') = '' OR TypeName LIKE CONCAT('%', p_TypeName, '%') ORDER BY TypeName;
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_SelectDesignation()
BEGIN
    SELECT DesignationId AS TitleId, DesignationName AS TitleName FROM TA_Designation ORDER BY DesignationName;
END$$

-- Active shifts; p_ShiftId 0 = all.
CREATE OR REPLACE PROCEDURE Proc_TA_SelectShift(IN p_UserGroupName NVARCHAR(100), IN p_LevelRights VARCHAR(20), IN p_ShiftId INT)
BEGIN
    SELECT ShiftId AS Shift_Id, ShiftName AS Shift_Name FROM TA_Shift
    WHERE IsActive = 1 AND (IFNULL(p_ShiftId, 0) = 0 OR ShiftId = p_ShiftId) ORDER BY ShiftName;
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_SelectOrganizationLevels()
BEGIN
    SELECT LevelId, LevelName FROM TA_OrganizationLevel ORDER BY LevelName;
END$$

-- The level and every level under it, comma separated ('' for no level: all employees).
CREATE OR REPLACE PROCEDURE Proc_TA_GetLevelNodes(IN p_ParentLevelId INT)
BEGIN
    WITH RECURSIVE n AS (
        SELECT LevelId FROM TA_OrganizationLevel WHERE LevelId = IFNULL(p_ParentLevelId, 0)
        UNION ALL SELECT l.LevelId FROM TA_OrganizationLevel l JOIN n ON l.ParentLevelId = n.LevelId)
    SELECT IFNULL(GROUP_CONCAT(LevelId ORDER BY LevelId), '') AS Nodes FROM n;
END$$

-- The report header: the name of the top level (the company) above the given level.
CREATE OR REPLACE PROCEDURE Proc_TA_GetCompanyHeader(IN p_ParentLevelId INT)
BEGIN
    WITH RECURSIVE u AS (
        SELECT LevelId, LevelName, ParentLevelId FROM TA_OrganizationLevel WHERE LevelId = p_ParentLevelId
        UNION ALL SELECT l.LevelId, l.LevelName, l.ParentLevelId FROM TA_OrganizationLevel l JOIN u ON l.LevelId = u.ParentLevelId)
    SELECT LevelName AS CompanyName FROM u WHERE ParentLevelId = 0;
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_GetEmailSchedulerFilterDetails(IN p_ScheduleId INT)
BEGIN
    SELECT EmployeeName, EmployeeCategory, DesignationID, EmployeeID, shift, Gender, EmployeeType, MinWorkHours, ParentID
    FROM TA_EmailSchedulerFilter WHERE ScheduleId = p_ScheduleId;
    SELECT ReportType FROM TA_EmailSchedulerFilter WHERE ScheduleId = p_ScheduleId;
END$$

-- The employees the report's employee filters pick, into tmp_MAEmp. Level: the level ids from
-- Proc_TA_GetLevelNodes; EmployeeId: one code or a comma separated list; Gender '0' = both.
CREATE OR REPLACE PROCEDURE Proc_TA_RptMonthlyAttendanceEmployees(IN p_EmployeeName NVARCHAR(200), IN p_LevelID TEXT,
    IN p_EmployeeId TEXT, IN p_employeeCategory INT, IN p_employeeType INT, IN p_EmpSwipeCard VARCHAR(50),
    IN p_DesignationID INT, IN p_Gender VARCHAR(5))
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmp_MAEmp;
    CREATE TEMPORARY TABLE tmp_MAEmp (EmpAutoID INT PRIMARY KEY);
    INSERT INTO tmp_MAEmp
    SELECT EmpAutoID FROM TA_Employee
    WHERE IsActive = 1
      AND (IFNULL(p_EmployeeName, '') = '' OR EmployeeName LIKE CONCAT('%', p_EmployeeName, '%'))
      AND (IFNULL(p_LevelID, '') = '' OR FIND_IN_SET(ParentLevelId, p_LevelID) > 0)
      AND (IFNULL(p_EmployeeId, '') = '' OR FIND_IN_SET(EmployeeCode, REPLACE(p_EmployeeId, ' ', '')) > 0)
      AND (IFNULL(p_employeeCategory, 0) = 0 OR CategoryId = p_employeeCategory)
      AND (IFNULL(p_employeeType, 0) = 0 OR TypeId = p_employeeType)
      AND (IFNULL(p_EmpSwipeCard, '') = '' OR SwipeCardNo = p_EmpSwipeCard)
      AND (IFNULL(p_DesignationID, 0) = 0 OR DesignationId = p_DesignationID)
      AND (IFNULL(p_Gender, '0') IN ('0', '') OR Gender = p_Gender);
END$$

-- The processed days of the picked employees in the period, into tmp_MADay, with the day
-- filters: shift (0 = all), data loading (0 all, 1 days with punches, 2 days without) and the
-- minimum work hours (days worked at least that long; hours as 8, 8.5 or 08:30).
CREATE OR REPLACE PROCEDURE Proc_TA_RptMonthlyAttendanceDays(IN p_fromDat DATE, IN p_ToDat DATE, IN p_shift INT,
    IN p_DataLoading INT, IN p_MinWorkHours VARCHAR(20))
BEGIN
    DECLARE v_Min DECIMAL(6,2) DEFAULT 0;
    IF IFNULL(p_MinWorkHours, '') LIKE '%:%' THEN
        SET v_Min = TIME_TO_SEC(p_MinWorkHours) / 3600;
    ELSEIF IFNULL(p_MinWorkHours, '') <> '' THEN
        SET v_Min = CAST(p_MinWorkHours AS DECIMAL(6,2));
    END IF;
    DROP TEMPORARY TABLE IF EXISTS tmp_MADay;
    CREATE TEMPORARY TABLE tmp_MADay AS
    SELECT pa.*, DATEDIFF(pa.AttendanceDate, p_fromDat) + 1 AS DayNo,
           (SELECT COUNT(*) FROM TA_DevicePunch b WHERE b.EmpAutoID = pa.EmpAutoID AND DATE(b.PunchTime) = pa.AttendanceDate
              AND b.PunchType = 'OUT' AND b.PunchTime < pa.LastOut) AS BreakCount,
           IFNULL((SELECT SUM(TIMESTAMPDIFF(MINUTE, o.PunchTime,
                     (SELECT MIN(i.PunchTime) FROM TA_DevicePunch i WHERE i.EmpAutoID = o.EmpAutoID AND i.PunchType = 'IN'
                        AND i.PunchTime > o.PunchTime AND DATE(i.PunchTime) = pa.AttendanceDate)))
              FROM TA_DevicePunch o WHERE o.EmpAutoID = pa.EmpAutoID AND DATE(o.PunchTime) = pa.AttendanceDate
                AND o.PunchType = 'OUT' AND o.PunchTime < pa.LastOut), 0) AS BreakMinutes
    FROM TA_ProcessedAttendance pa JOIN tmp_MAEmp t ON t.EmpAutoID = pa.EmpAutoID
    WHERE pa.AttendanceDate BETWEEN p_fromDat AND p_ToDat
      AND (IFNULL(p_shift, 0) = 0 OR pa.ShiftId = p_shift)
      AND (IFNULL(p_DataLoading, 0) = 0 OR (p_DataLoading = 1) = (pa.FirstIn IS NOT NULL))
      AND IFNULL(pa.WorkHours, 0) >= v_Min;
END$$

-- Vertical report: one row per employee and processed day.
CREATE OR REPLACE PROCEDURE Proc_TA_RptMonthlyAttendance(IN p_MinWorkHours VARCHAR(20), IN p_fromDat DATE, IN p_ToDat DATE,
    IN p_EmployeeName NVARCHAR(200), IN p_LevelID TEXT, IN p_EmployeeId TEXT, IN p_employeeCategory INT, IN p_employeeType INT,
    IN p_UserGroupName NVARCHAR(100), IN p_GradeLevel VARCHAR(20), IN p_EmpSwipeCard VARCHAR(50), IN p_ParentId INT,
    IN p_DesignationID INT, IN p_Gender VARCHAR(5), IN p_shift INT, IN p_DataLoading INT, IN p_EmpAutoId BIGINT, IN p_Export INT)
BEGIN
    CALL Proc_TA_RptMonthlyAttendanceEmployees(p_EmployeeName, p_LevelID, p_EmployeeId, p_employeeCategory, p_employeeType,
        p_EmpSwipeCard, p_DesignationID, p_Gender);
    CALL Proc_TA_RptMonthlyAttendanceDays(p_fromDat, p_ToDat, p_shift, p_DataLoading, p_MinWorkHours);
    SELECT DATE_FORMAT(d.AttendanceDate, '%M %Y') AS `Month`, e.EmployeeCode AS EMPLOYEE_ID, e.EmployeeName AS EMPNAME,
           d.AttendanceDate AS `DATE`, IFNULL(s.ShiftCode, '') AS SHIFT_SHORTNAME, IFNULL(s.ShiftName, '') AS SHIFTNAME,
           IFNULL(dp.DepartmentName, '') AS BRANCHNAME, IFNULL(dg.DesignationName, '') AS DESIGNATION,
           IFNULL(c.CategoryName, '') AS CATEGORY, IFNULL(t.TypeName, '') AS EMPTYPE,
           IFNULL(TIME_FORMAT(s.StartTime, '%H:%i'), '') AS SHIFTSTART, IFNULL(TIME_FORMAT(s.EndTime, '%H:%i'), '') AS SHIFTEND,
           Fn_TA_HHMM(IF(d.FirstIn IS NULL, 0, s.LunchMinutes)) AS LUNCHHOURS, Fn_TA_HHMM(d.LateInMinutes) AS LATEIN, Fn_TA_HHMM(d.EarlyOutMinutes) AS EARLYOUT,
           Fn_TA_HHMM(d.BreakMinutes) AS BREAKHOURS, IFNULL(TIME_FORMAT(d.FirstIn, '%H:%i'), '') AS INTIME,
           Fn_TA_HHMM(d.OverTimeMinutes) AS OVERTIME, IFNULL(TIME_FORMAT(d.LastOut, '%H:%i'), '') AS OUTTIME,
           Fn_TA_HHMM(ROUND(IFNULL(d.WorkHours, 0) * 60)) AS WORKHOURS, d.AttendanceStatus AS STATUS,
           IFNULL(d.LeaveType, '') AS LEAVETYPE, IFNULL(d.Remarks, '') AS REMARKS,
           CASE WHEN d.LeaveType IS NOT NULL THEN d.LeaveType WHEN d.AttendanceStatus IN ('P', 'HD', 'WFH') AND d.FirstIn IS NOT NULL THEN 'Present'
                WHEN d.AttendanceStatus = 'WO' THEN 'Week Off' WHEN d.AttendanceStatus = 'H' THEN 'Holiday' ELSE 'Absent' END AS FIRSTSESSION,
           CASE WHEN d.LeaveType IS NOT NULL THEN d.LeaveType WHEN d.AttendanceStatus IN ('P', 'WFH') AND d.FirstIn IS NOT NULL THEN 'Present'
                WHEN d.AttendanceStatus = 'WO' THEN 'Week Off' WHEN d.AttendanceStatus = 'H' THEN 'Holiday' ELSE 'Absent' END AS SECONDSESSION,
           DATE_FORMAT(d.AttendanceDate, '%Y-%m-01') AS processMonth, MONTH(d.AttendanceDate) AS MonthNo
    FROM tmp_MADay d
    JOIN TA_Employee e ON e.EmpAutoID = d.EmpAutoID
    LEFT JOIN TA_Shift s ON s.ShiftId = d.ShiftId
    LEFT JOIN TA_Department dp ON dp.DepartmentId = e.DepartmentId
    LEFT JOIN TA_Designation dg ON dg.DesignationId = e.DesignationId
    LEFT JOIN TA_EmployeeCategory c ON c.CategoryId = e.CategoryId
    LEFT JOIN TA_EmployeeType t ON t.TypeId = e.TypeId
    ORDER BY processMonth, e.EmployeeCode, d.AttendanceDate;
END$$

-- Break hours report: the breaks (an OUT punch to the next IN) of each processed day.
CREATE OR REPLACE PROCEDURE Proc_TA_RptMonthlyAttendanceBreakHours(IN p_MinWorkHours VARCHAR(20), IN p_fromDat DATE, IN p_ToDat DATE,
    IN p_EmployeeName NVARCHAR(200), IN p_LevelID TEXT, IN p_EmployeeId TEXT, IN p_employeeCategory INT, IN p_employeeType INT,
    IN p_UserGroupName NVARCHAR(100), IN p_GradeLevel VARCHAR(20), IN p_EmpSwipeCard VARCHAR(50), IN p_ParentId INT,
    IN p_DesignationID INT, IN p_Gender VARCHAR(5), IN p_shift INT, IN p_DataLoading INT, IN p_EmpAutoId BIGINT, IN p_Export INT)
BEGIN
    CALL Proc_TA_RptMonthlyAttendanceEmployees(p_EmployeeName, p_LevelID, p_EmployeeId, p_employeeCategory, p_employeeType,
        p_EmpSwipeCard, p_DesignationID, p_Gender);
    CALL Proc_TA_RptMonthlyAttendanceDays(p_fromDat, p_ToDat, p_shift, p_DataLoading, p_MinWorkHours);
    SELECT e.EmployeeCode AS EMPLOYEE_ID, e.EmployeeName AS EMPNAME, d.AttendanceDate AS `DATE`, IFNULL(s.ShiftCode, '') AS SHIFT_SHORTNAME,
           IFNULL(TIME_FORMAT(d.FirstIn, '%H:%i'), '') AS INTIME, IFNULL(TIME_FORMAT(d.LastOut, '%H:%i'), '') AS OUTTIME,
           Fn_TA_HHMM(ROUND(IFNULL(d.WorkHours, 0) * 60)) AS WORKHOURS, d.BreakCount AS BREAKCOUNT,
           Fn_TA_HHMM(d.BreakMinutes) AS BREAKHOURS, d.AttendanceStatus AS STATUS
    FROM tmp_MADay d JOIN TA_Employee e ON e.EmpAutoID = d.EmpAutoID LEFT JOIN TA_Shift s ON s.ShiftId = d.ShiftId
    ORDER BY e.EmployeeCode, d.AttendanceDate;
END$$

-- Horizontal report: one row per employee, the days of the period (day 1 = the From date) in
-- Attn_DayN, Shift_DayN, In_DayN, Out_DayN, TWH_DayN and LateIn_DayN for N = 1..31.
CREATE OR REPLACE PROCEDURE Proc_TA_RptMonthlyAttendanceDetail(IN p_MinWorkHours VARCHAR(20), IN p_fromDat DATE, IN p_ToDat DATE,
    IN p_EmployeeName NVARCHAR(200), IN p_LevelID TEXT, IN p_EmployeeId TEXT, IN p_employeeCategory INT, IN p_employeeType INT,
    IN p_UserGroupName NVARCHAR(100), IN p_GradeLevel VARCHAR(20), IN p_EmpSwipeCard VARCHAR(50), IN p_ParentId INT,
    IN p_DesignationID INT, IN p_Gender VARCHAR(5), IN p_shift INT, IN p_DataLoading INT, IN p_EmpAutoId BIGINT)
BEGIN
    DECLARE n INT DEFAULT 1;
    DECLARE v_Cols TEXT DEFAULT '';
    CALL Proc_TA_RptMonthlyAttendanceEmployees(p_EmployeeName, p_LevelID, p_EmployeeId, p_employeeCategory, p_employeeType,
        p_EmpSwipeCard, p_DesignationID, p_Gender);
    CALL Proc_TA_RptMonthlyAttendanceDays(p_fromDat, p_ToDat, p_shift, p_DataLoading, p_MinWorkHours);
    WHILE n <= 31 DO
        SET v_Cols = CONCAT(v_Cols,
            ', IFNULL(MAX(CASE WHEN d.DayNo = ', n, ' THEN d.AttendanceStatus END), '''') AS Attn_Day', n,
            ', IFNULL(MAX(CASE WHEN d.DayNo = ', n, ' THEN s.ShiftCode END), '''') AS Shift_Day', n,
            ', IFNULL(MAX(CASE WHEN d.DayNo = ', n, ' THEN TIME_FORMAT(d.FirstIn, ''%H:%i'') END), ''00:00'') AS In_Day', n,
            ', IFNULL(MAX(CASE WHEN d.DayNo = ', n, ' THEN TIME_FORMAT(d.LastOut, ''%H:%i'') END), ''00:00'') AS Out_Day', n,
            ', IFNULL(MAX(CASE WHEN d.DayNo = ', n, ' THEN Fn_TA_HHMM(ROUND(IFNULL(d.WorkHours, 0) * 60)) END), '''') AS TWH_Day', n,
            ', IFNULL(MAX(CASE WHEN d.DayNo = ', n, ' THEN Fn_TA_HHMM(d.LateInMinutes) END), '''') AS LateIn_Day', n);
        SET n = n + 1;
    END WHILE;
    SET @ma_sql = CONCAT('SELECT e.EmployeeCode AS EMPLOYEEID, e.EmployeeName AS EMPLOYEEName, IFNULL(dg.DesignationName, '''') AS Designation',
        v_Cols, ' FROM tmp_MADay d JOIN TA_Employee e ON e.EmpAutoID = d.EmpAutoID LEFT JOIN TA_Shift s ON s.ShiftId = d.ShiftId',
        ' LEFT JOIN TA_Designation dg ON dg.DesignationId = e.DesignationId',
        ' GROUP BY e.EmpAutoID, e.EmployeeCode, e.EmployeeName, dg.DesignationName ORDER BY e.EmployeeCode');
    PREPARE ma_stmt FROM @ma_sql;
    EXECUTE ma_stmt;
    DEALLOCATE PREPARE ma_stmt;
END$$

DELIMITER ;
