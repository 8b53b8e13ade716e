-- Zoho API Configuration (Organization / Settings, page 51): the settings read by the page, the
-- collector service and the reports, and the collection modules with their scopes and token state.
-- Client secret and refresh tokens are stored protected (ZohoApiConfigEventData.Protect). Re-runnable.

CREATE TABLE IF NOT EXISTS TA_ZohoApiSettings (
    SettingKey VARCHAR(100) NOT NULL PRIMARY KEY,
    SettingValue TEXT NULL,
    ModifiedBy VARCHAR(50) NULL,
    ModifiedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS TA_ZohoApiModule (
    ModuleCode VARCHAR(30) NOT NULL PRIMARY KEY,
    ModuleName NVARCHAR(100) NOT NULL,
    RequiredScope VARCHAR(200) NOT NULL,
    SortOrder INT NOT NULL DEFAULT 0,
    IsEnabled BIT NOT NULL DEFAULT 0,
    RefreshToken TEXT NULL,
    GrantedScope VARCHAR(1000) NULL,
    TokenStatus NVARCHAR(1000) NULL,
    ModifiedBy VARCHAR(50) NULL,
    ModifiedOn DATETIME NULL
);

INSERT IGNORE INTO TA_ZohoApiModule (ModuleCode, ModuleName, RequiredScope, SortOrder, IsEnabled) VALUES
('ATTENDANCE', 'Attendance (check-in / check-out entries)', 'ZOHOPEOPLE.attendance.READ', 1, 1),
('WFH_FORM', 'WFH - Custom Form', 'ZOHOPEOPLE.forms.READ', 2, 0),
('WFH_ONDUTY', 'WFH - Request API / On Duty', 'ZOHOPEOPLE.attendance.READ', 3, 1),
('FORMS', 'Forms and employee view', 'ZOHOPEOPLE.forms.READ', 4, 1),
('ATTENDANCE_PUSH', 'Clock IN / OUT push', 'ZOHOPEOPLE.attendance.ALL', 5, 0),
('LEAVE', 'Leave', 'ZOHOPEOPLE.leave.READ', 6, 0);

DELIMITER $$

-- Every stored setting: key, value (the consolidated attendance report reads the first two columns).
CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiConfigLoad()
BEGIN
    SELECT SettingKey, IFNULL(SettingValue, '') AS SettingValue FROM TA_ZohoApiSettings ORDER BY SettingKey;
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiConfigSave(IN p_SettingKey VARCHAR(100), IN p_SettingValue TEXT, IN p_User VARCHAR(50))
BEGIN
    INSERT INTO TA_ZohoApiSettings (SettingKey, SettingValue, ModifiedBy, ModifiedOn)
    VALUES (p_SettingKey, IFNULL(p_SettingValue, ''), p_User, NOW())
    ON DUPLICATE KEY UPDATE SettingValue = IFNULL(p_SettingValue, ''), ModifiedBy = p_User, ModifiedOn = NOW();
END$$

CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiModuleList()
BEGIN
    SELECT ModuleCode, ModuleName, RequiredScope, IsEnabled, RefreshToken, GrantedScope, TokenStatus
    FROM TA_ZohoApiModule ORDER BY SortOrder, ModuleCode;
END$$

-- A NULL scope / status / token keeps the stored one (a blank token box keeps the saved token).
CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiModuleSave(IN p_ModuleCode VARCHAR(30), IN p_IsEnabled INT,
    IN p_GrantedScope VARCHAR(1000), IN p_TokenStatus NVARCHAR(1000), IN p_RefreshToken TEXT, IN p_User VARCHAR(50))
BEGIN
    UPDATE TA_ZohoApiModule
    SET IsEnabled = IFNULL(p_IsEnabled, IsEnabled),
        GrantedScope = IFNULL(p_GrantedScope, GrantedScope),
        TokenStatus = IFNULL(p_TokenStatus, TokenStatus),
        RefreshToken = IFNULL(NULLIF(p_RefreshToken, ''), RefreshToken),
        ModifiedBy = p_User, ModifiedOn = NOW()
    WHERE ModuleCode = p_ModuleCode;
END$$

-- Result of a module test: the scope found (NULL = none known) and the stamped status.
CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiModuleTokenResult(IN p_ModuleCode VARCHAR(30), IN p_GrantedScope VARCHAR(1000),
    IN p_TokenStatus NVARCHAR(1000))
BEGIN
    UPDATE TA_ZohoApiModule SET GrantedScope = p_GrantedScope, TokenStatus = p_TokenStatus, ModifiedOn = NOW()
    WHERE ModuleCode = p_ModuleCode;
END$$

-- The module's own refresh token is removed, so it uses the shared one again.
CREATE OR REPLACE PROCEDURE Proc_TA_ZohoApiModuleClearCredentials(IN p_ModuleCode VARCHAR(30), IN p_User VARCHAR(50))
BEGIN
    UPDATE TA_ZohoApiModule SET RefreshToken = NULL, GrantedScope = NULL, TokenStatus = NULL,
        ModifiedBy = p_User, ModifiedOn = NOW()
    WHERE ModuleCode = p_ModuleCode;
END$$

DELIMITER ;
