-- Base schema: the tables and procedures that no script name of the code covers
-- (users, groups, rights, company settings, employees and their masters, shifts, punches,
-- processed attendance). Loaded first by scripts/start.sh; re-runnable.

CREATE TABLE IF NOT EXISTS TA_CompanySettings (
    CompanyId INT NOT NULL PRIMARY KEY,
    CompanyName NVARCHAR(200) NOT NULL,
    IDateFormat VARCHAR(20) NOT NULL DEFAULT 'DD/MM/YYYY',
    MDateFormat VARCHAR(20) NOT NULL DEFAULT 'dd/MM/yyyy',
    ITimeFormat VARCHAR(20) NOT NULL DEFAULT 'HH:mm',
    ActiveLanguage VARCHAR(50) NOT NULL DEFAULT 'Resources.English',
    SiteMapProvider VARCHAR(50) NOT NULL DEFAULT 'OrgSiteMap',
    GridCSS VARCHAR(200) NOT NULL DEFAULT '',
    PackageId INT NOT NULL DEFAULT 1,
    ReportsBasedOn VARCHAR(20) NOT NULL DEFAULT 'Employee'
);

CREATE TABLE IF NOT EXISTS TA_UserGroup (
    UserGroupId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserGroupName NVARCHAR(100) NOT NULL UNIQUE,
    IsIndividual BIT NOT NULL DEFAULT 0,
    HasSpecialRights BIT NOT NULL DEFAULT 0,
    LevelRights VARCHAR(20) NOT NULL DEFAULT 'All'
);

CREATE TABLE IF NOT EXISTS TA_UserRights (
    UserGroupId INT NOT NULL,
    PageId INT NOT NULL,
    viewPrv BIT NULL,
    addPrv BIT NULL,
    modifyPrv BIT NULL,
    deletePrv BIT NULL,
    PRIMARY KEY (UserGroupId, PageId)
);

CREATE TABLE IF NOT EXISTS TA_EmployeeCategory (CategoryId INT NOT NULL AUTO_INCREMENT PRIMARY KEY, CategoryName NVARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS TA_EmployeeType (TypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY, TypeName NVARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS TA_Designation (DesignationId INT NOT NULL AUTO_INCREMENT PRIMARY KEY, DesignationName NVARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS TA_Department (DepartmentId INT NOT NULL AUTO_INCREMENT PRIMARY KEY, DepartmentName NVARCHAR(100) NOT NULL);

CREATE TABLE IF NOT EXISTS TA_Employee (
    EmpAutoID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeCode VARCHAR(50) NOT NULL UNIQUE,
    EmployeeName NVARCHAR(200) NOT NULL,
    SwipeCardNo VARCHAR(50) NULL,
    CategoryId INT NULL,
    TypeId INT NULL,
    DesignationId INT NULL,
    DepartmentId INT NULL,
    Gender CHAR(1) NULL,
    ZohoId VARCHAR(50) NULL,
    ParentLevelId INT NOT NULL DEFAULT 0,
    GradeLevel INT NOT NULL DEFAULT 0,
    IsActive BIT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS TA_User (
    UserId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserName NVARCHAR(100) NOT NULL UNIQUE,
    PasswordHash CHAR(64) NOT NULL,
    UserGroupId INT NOT NULL,
    EmpAutoID INT NULL,
    IsActive BIT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS TA_Shift (
    ShiftId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ShiftCode VARCHAR(20) NOT NULL,
    ShiftName NVARCHAR(100) NOT NULL,
    StartTime TIME NOT NULL,
    EndTime TIME NOT NULL,
    LunchMinutes INT NOT NULL DEFAULT 0,
    IsActive BIT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS TA_ShiftAllocation (
    AllocationId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmpAutoID INT NOT NULL,
    ShiftId INT NOT NULL,
    FromDate DATE NOT NULL,
    ToDate DATE NULL
);

-- Raw punches from the devices, and the ones collected from Zoho People.
CREATE TABLE IF NOT EXISTS TA_DevicePunch (
    PunchId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmpAutoID INT NOT NULL,
    PunchTime DATETIME NOT NULL,
    PunchType VARCHAR(20) NOT NULL DEFAULT 'IN',
    DeviceId VARCHAR(50) NULL,
    KEY (EmpAutoID, PunchTime)
);

CREATE TABLE IF NOT EXISTS TA_ZohoPunch (
    ZohoPunchId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmpAutoID INT NOT NULL,
    ZohoId VARCHAR(50) NULL,
    PunchTime DATETIME NOT NULL,
    PunchType VARCHAR(20) NOT NULL DEFAULT 'IN',
    WorkMode VARCHAR(20) NULL,
    KEY (EmpAutoID, PunchTime)
);

-- Processed attendance: one row per employee and day.
CREATE TABLE IF NOT EXISTS TA_ProcessedAttendance (
    EmpAutoID INT NOT NULL,
    AttendanceDate DATE NOT NULL,
    ShiftId INT NULL,
    FirstIn DATETIME NULL,
    LastOut DATETIME NULL,
    InPunchType VARCHAR(20) NULL,
    OutPunchType VARCHAR(20) NULL,
    WorkHours DECIMAL(6,2) NULL,
    LateInMinutes INT NOT NULL DEFAULT 0,
    EarlyOutMinutes INT NOT NULL DEFAULT 0,
    OverTimeMinutes INT NOT NULL DEFAULT 0,
    AttendanceStatus VARCHAR(20) NOT NULL DEFAULT 'A',
    RuleStatus NVARCHAR(100) NULL,
    Bypassed BIT NOT NULL DEFAULT 0,
    LeaveType NVARCHAR(50) NULL,
    IsWfh BIT NOT NULL DEFAULT 0,
    Remarks NVARCHAR(200) NULL,
    PRIMARY KEY (EmpAutoID, AttendanceDate)
);

DELIMITER $$

CREATE OR REPLACE PROCEDURE Proc_TA_UserLogin(IN p_UserName NVARCHAR(100), IN p_Password NVARCHAR(200))
BEGIN
    SELECT u.UserGroupId AS userGroup_Id, g.UserGroupName, g.IsIndividual,
           g.HasSpecialRights, g.LevelRights, IFNULL(u.EmpAutoID, 0) AS EmpAutoID,
           IFNULL(e.EmployeeCode, '') AS EmployeeCode, IFNULL(e.GradeLevel, 0) AS GradeLevel,
           IFNULL(e.ParentLevelId, 0) AS ParentLevelId,
           c.IDateFormat, c.MDateFormat, c.ITimeFormat, c.ActiveLanguage, c.SiteMapProvider, c.GridCSS,
           c.PackageId, c.ReportsBasedOn
    FROM TA_User u
    JOIN TA_UserGroup g ON g.UserGroupId = u.UserGroupId
    LEFT JOIN TA_Employee e ON e.EmpAutoID = u.EmpAutoID
    JOIN TA_CompanySettings c ON c.CompanyId = 1
    WHERE u.UserName = p_UserName AND u.PasswordHash = SHA2(p_Password, 256) AND u.IsActive = 1;
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_CheckUserRights(IN p_PageId INT, IN p_UserGroupId INT)
BEGIN
    SELECT viewPrv, addPrv, modifyPrv, deletePrv
    FROM TA_UserRights WHERE PageId = p_PageId AND UserGroupId = p_UserGroupId;
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_CheckIndividualUser(IN p_UserGroupName NVARCHAR(100))
BEGIN
    SELECT IFNULL(MAX(IsIndividual), 0) AS IsIndividual FROM TA_UserGroup WHERE UserGroupName = p_UserGroupName;
END$$

-- Employee details with the shift allocated today, for the shift requisition page.
CREATE OR REPLACE PROCEDURE Proc_TA_SelectEmployeeDetails(IN p_EmpAutoID INT)
BEGIN
    SELECT e.EmpAutoID, e.EmployeeCode, e.EmployeeName, e.SwipeCardNo, d.DesignationName,
           dp.DepartmentName, s.ShiftCode, s.ShiftName
    FROM TA_Employee e
    LEFT JOIN TA_Designation d ON d.DesignationId = e.DesignationId
    LEFT JOIN TA_Department dp ON dp.DepartmentId = e.DepartmentId
    LEFT JOIN TA_ShiftAllocation sa ON sa.EmpAutoID = e.EmpAutoID AND sa.FromDate <= CURDATE()
         AND (sa.ToDate IS NULL OR sa.ToDate >= CURDATE())
    LEFT JOIN TA_Shift s ON s.ShiftId = sa.ShiftId
    WHERE e.EmpAutoID = p_EmpAutoID;
END$$

-- The employee search boxes' completion list: up to p_Count active employees' card numbers (Card),
-- employee IDs (Id) that start with p_Prefix, or names (Name) that hold it, as the list search matches.
CREATE OR REPLACE PROCEDURE Proc_TA_EmployeeAutoComplete(IN p_Field VARCHAR(10), IN p_Prefix NVARCHAR(200), IN p_Count INT)
BEGIN
    SELECT DISTINCT v AS Value
    FROM (SELECT CASE p_Field WHEN 'Card' THEN SwipeCardNo WHEN 'Name' THEN EmployeeName ELSE EmployeeCode END AS v
          FROM TA_Employee WHERE IsActive = 1) e
    WHERE v LIKE CONCAT(IF(p_Field = 'Name', '%', ''), p_Prefix, '%')
    ORDER BY v LIMIT p_Count;
END$$

DELIMITER ;

-- Seed: the company, the SuperAdmin group with its rights on pages 26, 40 and 51, and its first user.
INSERT IGNORE INTO TA_CompanySettings (CompanyId, CompanyName) VALUES (1, 'Company');
INSERT IGNORE INTO TA_UserGroup (UserGroupId, UserGroupName, HasSpecialRights) VALUES (1, 'SuperAdmin', 1);
INSERT IGNORE INTO TA_UserRights (UserGroupId, PageId, viewPrv, addPrv, modifyPrv, deletePrv)
VALUES (1, 26, 1, 1, 1, 1), (1, 40, 1, 1, 1, 1), (1, 51, 1, 1, 1, 1);
INSERT IGNORE INTO TA_Department (DepartmentId, DepartmentName) VALUES (1, 'Administration');
INSERT IGNORE INTO TA_Designation (DesignationId, DesignationName) VALUES (1, 'Administrator');
INSERT IGNORE INTO TA_EmployeeCategory (CategoryId, CategoryName) VALUES (1, 'Staff');
INSERT IGNORE INTO TA_EmployeeType (TypeId, TypeName) VALUES (1, 'Permanent');
INSERT IGNORE INTO TA_Shift (ShiftId, ShiftCode, ShiftName, StartTime, EndTime) VALUES (1, 'GEN', 'General', '09:00', '18:00');
INSERT IGNORE INTO TA_Employee (EmpAutoID, EmployeeCode, EmployeeName, CategoryId, TypeId, DesignationId, DepartmentId, Gender)
VALUES (1, 'E001', 'Administrator', 1, 1, 1, 1, 'M');
INSERT IGNORE INTO TA_ShiftAllocation (AllocationId, EmpAutoID, ShiftId, FromDate) VALUES (1, 1, 1, '2000-01-01');
INSERT IGNORE INTO TA_User (UserId, UserName, PasswordHash, UserGroupId, EmpAutoID)
VALUES (1, 'admin', SHA2('admin123', 256), 1, 1);

-- Pages in the licensed package of this installation (none unless a licence grants them).
CREATE TABLE IF NOT EXISTS TA_PackagePages (
    PackageId INT NOT NULL,
    PageId INT NOT NULL,
    PRIMARY KEY (PackageId, PageId)
);

DELIMITER $$
CREATE OR REPLACE PROCEDURE Proc_TA_CheckPageExistsInLicense(IN p_PackageId INT, IN p_PageId INT)
BEGIN
    SELECT PageId FROM TA_PackagePages WHERE PackageId = p_PackageId AND PageId = p_PageId;
END$$
DELIMITER ;
