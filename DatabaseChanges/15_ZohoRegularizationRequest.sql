-- Zoho People regularization and WFH requests as the collector stores them (one row per employee and day),
-- listed by the Zoho Regularization and Zoho WFH views of the Manual Time Entry page. Re-runnable.

CREATE TABLE IF NOT EXISTS TA_ZohoRegularizationRequest (
    RequestId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmpAutoID INT NOT NULL,
    RequestDate DATE NOT NULL,
    CheckIn DATETIME NULL,
    CheckOut DATETIME NULL,
    Reason NVARCHAR(500) NULL,
    ApprovalStatus VARCHAR(20) NOT NULL DEFAULT 'Pending',
    KEY (EmpAutoID, RequestDate)
);

CREATE TABLE IF NOT EXISTS TA_ZohoWfhRequest (
    RequestId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmpAutoID INT NOT NULL,
    WfhDate DATE NOT NULL,
    Reason NVARCHAR(500) NULL,
    ApprovalStatus VARCHAR(20) NOT NULL DEFAULT 'Pending',
    KEY (EmpAutoID, WfhDate)
);

DELIMITER $$

-- Both lists give the Manual Time Entry grid's columns. p_EmpAutoId 0 = all employees.
CREATE OR REPLACE PROCEDURE Proc_TA_GetZohoRegularizationList(IN p_FromDate DATETIME, IN p_ToDate DATETIME,
    IN p_EmpName NVARCHAR(200), IN p_EmpCodeId VARCHAR(50), IN p_EmpAutoId INT)
BEGIN
    SELECT 0 AS ManualTimeEntry_Id, e.EmployeeCode, e.EmployeeName,
           'In' AS ManualTimeEntry_InPunchType, r.RequestDate AS ManualTimeEntry_InDate, r.CheckIn AS ManualTimeEntry_InTime,
           'Out' AS ManualTimeEntry_OutPunchType, DATE(r.CheckOut) AS ManualTimeEntry_OutDate, r.CheckOut AS ManualTimeEntry_OutTime,
           r.Reason AS ManualTimeEntry_Reason, r.ApprovalStatus AS ManualTimeEntry_Status, 'REG' AS EntryType,
           IF(pa.EmpAutoID IS NULL, '', 'P') AS ProcessStatus
    FROM TA_ZohoRegularizationRequest r
    JOIN TA_Employee e ON e.EmpAutoID = r.EmpAutoID
    LEFT JOIN TA_ProcessedAttendance pa ON pa.EmpAutoID = r.EmpAutoID AND pa.AttendanceDate = r.RequestDate
    WHERE r.RequestDate BETWEEN DATE(p_FromDate) AND DATE(p_ToDate)
      AND (IFNULL(p_EmpAutoId, 0) = 0 OR r.EmpAutoID = p_EmpAutoId)
      AND (IFNULL(p_EmpName, '') = '' OR e.EmployeeName LIKE CONCAT('%', p_EmpName, '%'))
      AND (IFNULL(p_EmpCodeId, '') = '' OR e.EmployeeCode LIKE CONCAT('%', p_EmpCodeId, '%'))
    ORDER BY r.RequestDate DESC, e.EmployeeCode;
END$$

-- A WFH day posted to Manual Time Entry (reason "WFH - Zoho ...") shows that entry's times and status.
CREATE OR REPLACE PROCEDURE Proc_TA_GetZohoWfhList(IN p_FromDate DATETIME, IN p_ToDate DATETIME,
    IN p_EmpName NVARCHAR(200), IN p_EmpCodeId VARCHAR(50), IN p_EmpAutoId INT)
BEGIN
    SELECT IFNULL(m.ManualTimeEntry_Id, 0) AS ManualTimeEntry_Id, e.EmployeeCode, e.EmployeeName,
           m.InPunchType AS ManualTimeEntry_InPunchType, w.WfhDate AS ManualTimeEntry_InDate, m.InTime AS ManualTimeEntry_InTime,
           m.OutPunchType AS ManualTimeEntry_OutPunchType, DATE(m.OutTime) AS ManualTimeEntry_OutDate, m.OutTime AS ManualTimeEntry_OutTime,
           IFNULL(m.Reason, w.Reason) AS ManualTimeEntry_Reason, IFNULL(m.Status, w.ApprovalStatus) AS ManualTimeEntry_Status,
           'WFH' AS EntryType, IF(pa.EmpAutoID IS NULL, '', 'P') AS ProcessStatus
    FROM TA_ZohoWfhRequest w
    JOIN TA_Employee e ON e.EmpAutoID = w.EmpAutoID
    LEFT JOIN TA_ManualTimeEntry m ON m.ManualTimeEntry_Id = (SELECT MIN(x.ManualTimeEntry_Id) FROM TA_ManualTimeEntry x
         WHERE x.EmpAutoID = w.EmpAutoID AND x.IsDeleted = 0 AND x.Reason LIKE 'WFH - Zoho%' AND DATE(IFNULL(x.InTime, x.OutTime)) = w.WfhDate)
    LEFT JOIN TA_ProcessedAttendance pa ON pa.EmpAutoID = w.EmpAutoID AND pa.AttendanceDate = w.WfhDate
    WHERE w.WfhDate BETWEEN DATE(p_FromDate) AND DATE(p_ToDate)
      AND (IFNULL(p_EmpAutoId, 0) = 0 OR w.EmpAutoID = p_EmpAutoId)
      AND (IFNULL(p_EmpName, '') = '' OR e.EmployeeName LIKE CONCAT('%', p_EmpName, '%'))
      AND (IFNULL(p_EmpCodeId, '') = '' OR e.EmployeeCode LIKE CONCAT('%', p_EmpCodeId, '%'))
    ORDER BY w.WfhDate DESC, e.EmployeeCode;
END$$

DELIMITER ;
