-- Безопасность: модули, роли, объекты безопасности, действия и их разрешения ролям, пользователи (Ralbedor.Kernel.Security).
USE sec;
CREATE TABLE IF NOT EXISTS Module (Id INT AUTO_INCREMENT PRIMARY KEY, Code VARCHAR(100) NOT NULL, Name VARCHAR(200) NOT NULL);
CREATE TABLE IF NOT EXISTS Role (
  Id INT AUTO_INCREMENT PRIMARY KEY, ModuleId INT NOT NULL, Code VARCHAR(100) NOT NULL, Name VARCHAR(200) NOT NULL,
  FOREIGN KEY (ModuleId) REFERENCES Module (Id) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS SecurityItem (
  Id INT AUTO_INCREMENT PRIMARY KEY, ModuleId INT NOT NULL, Code VARCHAR(100) NOT NULL, Name VARCHAR(200) NOT NULL,
  FOREIGN KEY (ModuleId) REFERENCES Module (Id) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS "Action" (
  Id INT AUTO_INCREMENT PRIMARY KEY, SecurityItemId INT NOT NULL, Code VARCHAR(100) NOT NULL, Name VARCHAR(200) NOT NULL,
  FOREIGN KEY (SecurityItemId) REFERENCES SecurityItem (Id) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS ActionRole (
  ActionId INT NOT NULL, RoleId INT NOT NULL, PRIMARY KEY (ActionId, RoleId),
  FOREIGN KEY (ActionId) REFERENCES "Action" (Id) ON DELETE CASCADE,
  FOREIGN KEY (RoleId) REFERENCES Role (Id) ON DELETE CASCADE);
-- Password — хэш Crypto.HashPassword
CREATE TABLE IF NOT EXISTS "User" (
  Id INT AUTO_INCREMENT PRIMARY KEY, Login VARCHAR(200) NOT NULL UNIQUE,
  FirstName VARCHAR(100) NULL, LastName VARCHAR(100) NULL, MiddleName VARCHAR(100) NULL,
  Password VARCHAR(200) NOT NULL DEFAULT '', PasswordLastChanged DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PasswordPeriod INT NULL, PasswordNeedReset TINYINT(1) NOT NULL DEFAULT 0, IsActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS UserRole (
  UserId INT NOT NULL, RoleId INT NOT NULL, PRIMARY KEY (UserId, RoleId),
  FOREIGN KEY (UserId) REFERENCES "User" (Id) ON DELETE CASCADE,
  FOREIGN KEY (RoleId) REFERENCES Role (Id) ON DELETE CASCADE);

DELIMITER //
CREATE OR REPLACE PROCEDURE sec.ModuleData_GetList()
  SELECT Id, Name, Code FROM sec.Module ORDER BY Name//
CREATE OR REPLACE PROCEDURE sec.ModuleData_Load(Id INT)
BEGIN
  SELECT m.Id, m.Name, m.Code FROM sec.Module m WHERE m.Id = Id;
  SELECT r.Id, r.Name, r.Code FROM sec.Role r WHERE r.ModuleId = Id ORDER BY r.Name;
  SELECT s.Id, s.Name, s.Code FROM sec.SecurityItem s WHERE s.ModuleId = Id ORDER BY s.Name;
  SELECT a.Id, a.Name, a.Code, a.SecurityItemId, s.Name AS SecurityItemName
    FROM sec."Action" a JOIN sec.SecurityItem s ON s.Id = a.SecurityItemId WHERE s.ModuleId = Id ORDER BY s.Name, a.Name;
  SELECT ar.ActionId, ar.RoleId FROM sec.ActionRole ar JOIN sec.Role r ON r.Id = ar.RoleId WHERE r.ModuleId = Id;
END//
CREATE OR REPLACE PROCEDURE sec.ModuleData_Delete(Id INT)
  DELETE FROM sec.Module WHERE sec.Module.Id = Id//
CREATE OR REPLACE PROCEDURE sec.ModuleData_Save(Id INT, Code VARCHAR(100), Name VARCHAR(200))
BEGIN
  IF Id > 0 THEN
    UPDATE sec.Module m SET m.Code = Code, m.Name = Name WHERE m.Id = Id;
    SELECT Id;
  ELSE
    INSERT INTO sec.Module (Code, Name) VALUES (Code, Name);
    SELECT LAST_INSERT_ID();
  END IF;
END//

CREATE OR REPLACE PROCEDURE sec.ActionData_GetSecurityItemList(SecurityItemId INT)
  SELECT a.Id, a.Name, a.Code, a.SecurityItemId FROM sec."Action" a WHERE a.SecurityItemId = SecurityItemId ORDER BY a.Name//
CREATE OR REPLACE PROCEDURE sec.ActionData_GetFullList()
  SELECT a.Id, a.Name, a.Code, a.SecurityItemId, s.Name AS SecurityItemName
    FROM sec."Action" a JOIN sec.SecurityItem s ON s.Id = a.SecurityItemId ORDER BY s.Name, a.Name//
CREATE OR REPLACE PROCEDURE sec.ActionData_Load(Id INT)
  SELECT a.Id, a.Name, a.Code, a.SecurityItemId FROM sec."Action" a WHERE a.Id = Id//
CREATE OR REPLACE PROCEDURE sec.ActionData_Delete(Id INT)
  DELETE FROM sec."Action" WHERE sec."Action".Id = Id//
CREATE OR REPLACE PROCEDURE sec.ActionData_Save(Id INT, SecurityItemId INT, Code VARCHAR(100), Name VARCHAR(200))
BEGIN
  IF Id > 0 THEN
    UPDATE sec."Action" a SET a.SecurityItemId = SecurityItemId, a.Code = Code, a.Name = Name WHERE a.Id = Id;
    SELECT Id;
  ELSE
    INSERT INTO sec."Action" (SecurityItemId, Code, Name) VALUES (SecurityItemId, Code, Name);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE sec.ActionData_AddRole(ActionId INT, RoleId INT)
  INSERT IGNORE INTO sec.ActionRole (ActionId, RoleId) VALUES (ActionId, RoleId)//
CREATE OR REPLACE PROCEDURE sec.ActionData_ClearRoles(ActionId INT)
  DELETE FROM sec.ActionRole WHERE sec.ActionRole.ActionId = ActionId//

CREATE OR REPLACE PROCEDURE sec.RoleData_GetList()
  SELECT r.Id, r.Name, r.Code, r.ModuleId, m.Name AS ModuleName FROM sec.Role r JOIN sec.Module m ON m.Id = r.ModuleId ORDER BY m.Name, r.Name//
CREATE OR REPLACE PROCEDURE sec.RoleData_GetListWithActions()
BEGIN
  CALL sec.RoleData_GetList();
  SELECT ar.RoleId, s.Name AS SecurityItemName, a.Code AS ActionCode, a.Name AS ActionName
    FROM sec.ActionRole ar JOIN sec."Action" a ON a.Id = ar.ActionId JOIN sec.SecurityItem s ON s.Id = a.SecurityItemId;
END//
CREATE OR REPLACE PROCEDURE sec.RoleData_Delete(Id INT)
  DELETE FROM sec.Role WHERE sec.Role.Id = Id//
CREATE OR REPLACE PROCEDURE sec.RoleData_Save(Id INT, ModuleId INT, Code VARCHAR(100), Name VARCHAR(200))
BEGIN
  IF Id > 0 THEN
    UPDATE sec.Role r SET r.ModuleId = ModuleId, r.Code = Code, r.Name = Name WHERE r.Id = Id;
    SELECT Id;
  ELSE
    INSERT INTO sec.Role (ModuleId, Code, Name) VALUES (ModuleId, Code, Name);
    SELECT LAST_INSERT_ID();
  END IF;
END//

CREATE OR REPLACE PROCEDURE sec.SecurityItemData_Delete(Id INT)
  DELETE FROM sec.SecurityItem WHERE sec.SecurityItem.Id = Id//
CREATE OR REPLACE PROCEDURE sec.SecurityItemData_Save(Id INT, ModuleId INT, Code VARCHAR(100), Name VARCHAR(200))
BEGIN
  IF Id > 0 THEN
    UPDATE sec.SecurityItem s SET s.ModuleId = ModuleId, s.Code = Code, s.Name = Name WHERE s.Id = Id;
    SELECT Id;
  ELSE
    INSERT INTO sec.SecurityItem (ModuleId, Code, Name) VALUES (ModuleId, Code, Name);
    SELECT LAST_INSERT_ID();
  END IF;
END//

CREATE OR REPLACE PROCEDURE sec.UserData_GetList()
  SELECT Id, Login, FirstName, LastName, MiddleName, PasswordLastChanged, PasswordPeriod, PasswordNeedReset, IsActive
    FROM sec."User" ORDER BY Login//
-- Роли пользователя с модулями
CREATE OR REPLACE PROCEDURE sec.UserData_GetRoles(UserId INT)
  SELECT r.Id AS RoleId, r.Name AS RoleName, r.Code AS RoleCode, r.ModuleId, m.Name AS ModuleName
    FROM sec.UserRole ur JOIN sec.Role r ON r.Id = ur.RoleId JOIN sec.Module m ON m.Id = r.ModuleId WHERE ur.UserId = UserId//
CREATE OR REPLACE PROCEDURE sec.UserData_Load(Id INT)
BEGIN
  SELECT u.Id, u.Login, u.FirstName, u.LastName, u.MiddleName, u.PasswordLastChanged, u.PasswordPeriod, u.PasswordNeedReset, u.IsActive
    FROM sec."User" u WHERE u.Id = Id;
  CALL sec.UserData_GetRoles(Id);
  SELECT ar.RoleId, s.Name AS SecurityItemName, a.Code AS ActionCode, a.Name AS ActionName
    FROM sec.UserRole ur JOIN sec.ActionRole ar ON ar.RoleId = ur.RoleId
    JOIN sec."Action" a ON a.Id = ar.ActionId JOIN sec.SecurityItem s ON s.Id = a.SecurityItemId WHERE ur.UserId = Id;
END//
CREATE OR REPLACE PROCEDURE sec.UserData_LoadByLogin(Login VARCHAR(200))
BEGIN
  DECLARE userId INT;
  SELECT u.Id INTO userId FROM sec."User" u WHERE u.Login = Login;
  SELECT u.Id, u.Login, u.FirstName, u.LastName, u.MiddleName, u.PasswordLastChanged, u.PasswordPeriod, u.PasswordNeedReset, u.IsActive, u.Password
    FROM sec."User" u WHERE u.Id = userId;
  CALL sec.UserData_GetRoles(userId);
END//
CREATE OR REPLACE PROCEDURE sec.UserData_Delete(Id INT)
  DELETE FROM sec."User" WHERE sec."User".Id = Id//
CREATE OR REPLACE PROCEDURE sec.UserData_Save(Id INT, Login VARCHAR(200), FirstName VARCHAR(100), LastName VARCHAR(100), MiddleName VARCHAR(100),
  Password VARCHAR(200), PasswordPeriod INT, PasswordNeedReset TINYINT(1))
BEGIN
  IF Id > 0 THEN
    UPDATE sec."User" u SET u.Login = Login, u.FirstName = FirstName, u.LastName = LastName, u.MiddleName = MiddleName,
      u.PasswordPeriod = PasswordPeriod, u.PasswordNeedReset = PasswordNeedReset,
      u.PasswordLastChanged = IF(Password IS NULL, u.PasswordLastChanged, NOW()), u.Password = COALESCE(Password, u.Password)
      WHERE u.Id = Id;
    SELECT Id;
  ELSE
    INSERT INTO sec."User" (Login, FirstName, LastName, MiddleName, Password, PasswordPeriod, PasswordNeedReset)
      VALUES (Login, FirstName, LastName, MiddleName, COALESCE(Password, ''), PasswordPeriod, PasswordNeedReset);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE sec.UserData_ClearRoles(UserId INT)
  DELETE FROM sec.UserRole WHERE sec.UserRole.UserId = UserId//
CREATE OR REPLACE PROCEDURE sec.UserData_AddRole(UserId INT, RoleId INT)
  INSERT IGNORE INTO sec.UserRole (UserId, RoleId) VALUES (UserId, RoleId)//
-- Пароль, заданный не самим пользователем, он должен сменить при следующем входе
CREATE OR REPLACE PROCEDURE sec.UserData_ChangePassword(UserId INT, Password VARCHAR(200), IsUserChange TINYINT(1))
  UPDATE sec."User" u SET u.Password = Password, u.PasswordLastChanged = NOW(), u.PasswordNeedReset = NOT IsUserChange WHERE u.Id = UserId//
CREATE OR REPLACE PROCEDURE sec.UserData_SetActive(UserId INT, IsActive TINYINT(1))
  UPDATE sec."User" u SET u.IsActive = IsActive WHERE u.Id = UserId//
DELIMITER ;

-- Администратор (вход admin / admin) со всеми полномочиями администрирования
INSERT IGNORE INTO sec.Module (Id, Code, Name) VALUES (1, 'Administrator', 'Администрирование');
INSERT IGNORE INTO sec.Role (Id, ModuleId, Code, Name) VALUES (1, 1, 'Administrator', 'Администратор');
INSERT IGNORE INTO sec.SecurityItem (Id, ModuleId, Code, Name) VALUES
  (1, 1, 'Settings', 'Настройки'), (2, 1, 'SystemTools', 'Системные инструменты'), (3, 1, 'ProblemList', 'Список неисправностей');
INSERT IGNORE INTO sec."Action" (Id, SecurityItemId, Code, Name) VALUES (1, 1, 'Edit', 'Изменение'), (2, 2, 'Open', 'Открытие'), (3, 3, 'View', 'Просмотр');
INSERT IGNORE INTO sec.ActionRole (ActionId, RoleId) VALUES (1, 1), (2, 1), (3, 1);
INSERT IGNORE INTO sec."User" (Id, Login, FirstName, LastName, Password) VALUES
  (1, 'admin', 'Администратор', 'Системный', 'AHsM0/LZEHnoUYZWVeKVbpT2CaHuzd4xTWlT5QV3WUlNe1H2f0oeeHQF4S2M4KE1Fg==');
INSERT IGNORE INTO sec.UserRole (UserId, RoleId) VALUES (1, 1);
