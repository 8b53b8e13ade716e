-- Manual time entries (one IN and/or OUT punch per row) for Transactions/TA_UI_Transactions_ManualTimeEntry.aspx:
-- the list ObjectDataSource1 shows and its delete. Zoho posts regularization (EntryType REG) and WFH days
-- (reason "WFH - Zoho ...") here too. Re-runnable.

CREATE TABLE IF NOT EXISTS TA_ManualTimeEntry (
    ManualTimeEntry_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmpAutoID INT NOT NULL,
    InPunchType VARCHAR(20) NULL,
    InTime DATETIME NULL,
    OutPunchType VARCHAR(20) NULL,
    OutTime DATETIME NULL,
    Reason NVARCHAR(500) NULL,
    Status VARCHAR(20) NOT NULL DEFAULT 'Pending',
    EntryType VARCHAR(10) NOT NULL DEFAULT 'MAN',
    IsDeleted BIT NOT NULL DEFAULT 0,
    DeletedBy INT NULL,
    KEY (EmpAutoID, InTime)
);

DELIMITER $$

-- The list: empty filters match all; p_EntryType MAN / REG / WFH (WFH = reason "WFH - Zoho ...");
-- dates filter the entry's day; p_EmpAutoId > 0 (or -1) limits it to one employee.
CREATE OR REPLACE PROCEDURE Proc_TA_GetManualTimeEntryList(IN p_EmpName NVARCHAR(200), IN p_EmpCodeId VARCHAR(50),
    IN p_SwipeCardNo VARCHAR(50), IN p_EntryType VARCHAR(10), IN p_FromDate DATE, IN p_ToDate DATE, IN p_EmpAutoId INT)
BEGIN
    SELECT m.ManualTimeEntry_Id, e.EmployeeCode, e.EmployeeName,
           m.InPunchType AS ManualTimeEntry_InPunchType, DATE(m.InTime) AS ManualTimeEntry_InDate, m.InTime AS ManualTimeEntry_InTime,
           m.OutPunchType AS ManualTimeEntry_OutPunchType, DATE(m.OutTime) AS ManualTimeEntry_OutDate, m.OutTime AS ManualTimeEntry_OutTime,
           m.Reason AS ManualTimeEntry_Reason, m.Status AS ManualTimeEntry_Status, m.EntryType,
           IF(pa.EmpAutoID IS NULL, '', 'P') AS ProcessStatus
    FROM TA_ManualTimeEntry m
    JOIN TA_Employee e ON e.EmpAutoID = m.EmpAutoID
    LEFT JOIN TA_ProcessedAttendance pa ON pa.EmpAutoID = m.EmpAutoID AND pa.AttendanceDate = DATE(IFNULL(m.InTime, m.OutTime))
    WHERE m.IsDeleted = 0
      AND (IFNULL(p_EmpAutoId, 0) = 0 OR m.EmpAutoID = p_EmpAutoId)
      AND (IFNULL(p_EmpName, '') = '' OR e.EmployeeName LIKE CONCAT('%', p_EmpName, '%'))
      AND (IFNULL(p_EmpCodeId, '') = '' OR e.EmployeeCode LIKE CONCAT('%', p_EmpCodeId, '%'))
      AND (IFNULL(p_SwipeCardNo, '') = '' OR e.SwipeCardNo LIKE CONCAT('%', p_SwipeCardNo, '%'))
      AND (IFNULL(p_EntryType, '') = ''
           OR (p_EntryType = 'WFH' AND m.Reason LIKE 'WFH - Zoho%')
           OR (p_EntryType <> 'WFH' AND m.EntryType = p_EntryType AND IFNULL(m.Reason, '') NOT LIKE 'WFH - Zoho%'))
      AND (p_FromDate IS NULL OR DATE(IFNULL(m.InTime, m.OutTime)) >= p_FromDate)
      AND (p_ToDate IS NULL OR DATE(IFNULL(m.InTime, m.OutTime)) <= p_ToDate)
    ORDER BY IFNULL(m.InTime, m.OutTime) DESC, m.ManualTimeEntry_Id DESC;
END$$

-- Delete keeps the row (IsDeleted) with who deleted it.
CREATE OR REPLACE PROCEDURE Proc_TA_DeleteManualTimeEntry(IN p_ManualTimeEntryId INT, IN p_EmpAutoId INT)
BEGIN
    UPDATE TA_ManualTimeEntry SET IsDeleted = 1, DeletedBy = p_EmpAutoId
    WHERE ManualTimeEntry_Id = p_ManualTimeEntryId;
END$$

DELIMITER ;
