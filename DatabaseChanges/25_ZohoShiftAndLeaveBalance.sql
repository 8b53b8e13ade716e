-- The processed status of each employee and day, for the Monthly Attendance report's daily
-- status view: punch types, first IN and last OUT, attendance and bypassed rule status, every
-- punch (device and Zoho), leave, WFH (processed, or an approved Zoho WFH request), the latest Zoho
-- regularization request of the day (tables of 15_ZohoRegularizationRequest.sql) and the day's shift
-- ('OFF' on a week off or without one). Re-runnable.

DELIMITER $$

CREATE OR REPLACE PROCEDURE Proc_TA_RptMonthlyAttendanceDailyProcessed(IN p_FromDate DATE, IN p_ToDate DATE)
BEGIN
    SELECT e.EmployeeCode, pa.AttendanceDate,
           IF(pa.IsWfh = 1 OR w.WfhDate IS NOT NULL, 'WFH', pa.AttendanceStatus) AS Status,
           IF(w.WfhDate IS NOT NULL, 'Zoho WFH request', IF(pa.IsWfh = 1, 'Attendance', '')) AS WfhSource,
           IF(pa.Bypassed = 1, IFNULL(p.AllPunches, ''), '') AS BypassedPunches,
           IF(r.RequestId IS NULL, '', 'Yes') AS Regularized,
           IF(r.RequestId IS NULL, '', CONCAT(r.ApprovalStatus, ': ', IFNULL(TIME_FORMAT(r.CheckIn, '%H:%i'), '--'), ' - ',
               IFNULL(TIME_FORMAT(r.CheckOut, '%H:%i'), '--'))) AS RegularizationDetails,
           IFNULL(dp.DepartmentName, '') AS Department,
           IFNULL(pa.InPunchType, '') AS InPunchType, IFNULL(pa.OutPunchType, '') AS OutPunchType,
           CONCAT(pa.AttendanceStatus, IF(pa.Bypassed = 1, ' (Bypassed)', '')) AS AttendanceStatus,
           CONCAT(IF(pa.Bypassed = 1, 'Bypassed: ', ''), IFNULL(pa.RuleStatus, '')) AS BypassRuleStatus,
           pa.FirstIn AS InPunchTime, pa.LastOut AS OutPunchTime,
           Fn_TA_HHMM(ROUND(IFNULL(pa.WorkHours, 0) * 60)) AS TotalWorkHours,
           IFNULL(p.AllPunches, '') AS AllPunches,
           IFNULL(pa.LeaveType, '') AS ZohoLeaveType,
           IF(pa.LeaveType IS NULL, '', CONCAT(pa.LeaveType, IF(pa.AttendanceStatus = 'HD', ' (half day)', ' (full day)'))) AS LeaveDetails,
           IF(pa.LeaveType IS NULL, '', IFNULL(pa.Remarks, '')) AS LeaveApplication,
           IFNULL(r.ApprovalStatus, '') AS RegStatus, r.CheckIn AS RegIn, r.CheckOut AS RegOut,
           IF(r.CheckIn IS NULL OR r.CheckOut IS NULL, '', Fn_TA_HHMM(TIMESTAMPDIFF(MINUTE, r.CheckIn, r.CheckOut))) AS RegHours,
           IFNULL(r.Reason, '') AS RegReason,
           IF(pa.AttendanceStatus = 'WO' OR s.ShiftId IS NULL, 'OFF', s.ShiftCode) AS Shift
    FROM TA_ProcessedAttendance pa
    JOIN TA_Employee e ON e.EmpAutoID = pa.EmpAutoID
    LEFT JOIN TA_Department dp ON dp.DepartmentId = e.DepartmentId
    LEFT JOIN TA_Shift s ON s.ShiftId = pa.ShiftId
    LEFT JOIN TA_ZohoRegularizationRequest r ON r.RequestId = (SELECT MAX(x.RequestId) FROM TA_ZohoRegularizationRequest x
         WHERE x.EmpAutoID = pa.EmpAutoID AND x.RequestDate = pa.AttendanceDate)
    LEFT JOIN (SELECT DISTINCT EmpAutoID, WfhDate FROM TA_ZohoWfhRequest WHERE ApprovalStatus = 'Approved'
               AND WfhDate BETWEEN p_FromDate AND p_ToDate) w ON w.EmpAutoID = pa.EmpAutoID AND w.WfhDate = pa.AttendanceDate
    LEFT JOIN (SELECT x.EmpAutoID, DATE(x.PunchTime) AS Day,
                      GROUP_CONCAT(CONCAT(TIME_FORMAT(x.PunchTime, '%H:%i'), ' ', x.PunchType, ' (', x.Src, ')') ORDER BY x.PunchTime SEPARATOR ', ') AS AllPunches
               FROM (SELECT EmpAutoID, PunchTime, PunchType, 'Device' AS Src FROM TA_DevicePunch
                     WHERE PunchTime >= p_FromDate AND PunchTime < p_ToDate + INTERVAL 1 DAY
                     UNION ALL SELECT EmpAutoID, PunchTime, PunchType, 'Zoho' FROM TA_ZohoPunch
                     WHERE PunchTime >= p_FromDate AND PunchTime < p_ToDate + INTERVAL 1 DAY) x
               GROUP BY x.EmpAutoID, DATE(x.PunchTime)) p ON p.EmpAutoID = pa.EmpAutoID AND p.Day = pa.AttendanceDate
    WHERE pa.AttendanceDate BETWEEN p_FromDate AND p_ToDate
    ORDER BY e.EmployeeCode, pa.AttendanceDate;
END$$

DELIMITER ;
