-- Процедуры администрирования (Ralbedor.Kernel.Admin): настройки, журнал изменений, справочники и устройства;
-- просмотр журнала трассировки (trace) и журнала устройств (log).
DELIMITER //

-- ===== Журнал изменений, меню, наличие устройств =====
CREATE OR REPLACE PROCEDURE adm.CommonData_WriteLog(EntityName VARCHAR(100), ActionType INT, EntityId VARCHAR(100), Login VARCHAR(200),
  Comment VARCHAR(1000), EntityState LONGTEXT)
  INSERT INTO adm.AuditLog (EntityName, ActionType, EntityId, Login, Comment, EntityState)
  VALUES (EntityName, ActionType, EntityId, Login, Comment, EntityState)//
CREATE OR REPLACE PROCEDURE adm.CommonData_GetHistoryForPeriod(EntityName VARCHAR(100), Start DATETIME, End DATETIME)
  SELECT a.Id, a.ActionType, a.ActionDate, a.EntityId, a.EntityState, a.Login FROM adm.AuditLog a
  WHERE a.EntityName = EntityName AND a.ActionDate >= Start AND (End IS NULL OR a.ActionDate < DATE(End) + INTERVAL 1 DAY) ORDER BY a.Id DESC//
CREATE OR REPLACE PROCEDURE adm.CommonData_GetHistory(EntityName VARCHAR(100), DayCount INT)
  CALL adm.CommonData_GetHistoryForPeriod(EntityName, NOW() - INTERVAL DayCount DAY, NULL)//
-- Состояние сущности после изменения: сохранённое следующей записью журнала по той же сущности
CREATE OR REPLACE PROCEDURE adm.CommonData_GetNextState(ID INT)
  SELECT n.EntityState FROM adm.AuditLog c JOIN adm.AuditLog n ON n.EntityName = c.EntityName AND n.EntityId = c.EntityId AND n.Id > c.Id
  WHERE c.Id = ID ORDER BY n.Id LIMIT 1//
CREATE OR REPLACE PROCEDURE adm.CommonData_CheckEntitiesPresence()
  SELECT tic.AsBit(EXISTS (SELECT 1 FROM adm.Turnstile)) AS TurnstileExist, tic.AsBit(EXISTS (SELECT 1 FROM adm.Infomat)) AS InfomatExist//
CREATE OR REPLACE PROCEDURE adm.CommonData_GetMenu()
  SELECT Id, ParentId, Url, Name, "Order", Tooltip, Permissions FROM adm.Menu ORDER BY ParentId, "Order"//

-- ===== Общие настройки =====
CREATE OR REPLACE PROCEDURE adm.AdministratorData_GetSettings()
  SELECT "Key", Type, Value, Description FROM adm.Setting ORDER BY "Key"//
CREATE OR REPLACE PROCEDURE adm.AdministratorData_SaveSetting(SettingName VARCHAR(100), SettingValue VARCHAR(2000))
  UPDATE adm.Setting SET Value = SettingValue WHERE "Key" = SettingName//
-- Значение настройки — наибольшее время отсутствия отклика устройства (сек)
CREATE OR REPLACE FUNCTION adm.MaxIdleTime(SettingName VARCHAR(100)) RETURNS INT
  RETURN (SELECT s.Value FROM adm.Setting s WHERE s."Key" = SettingName)//
CREATE OR REPLACE FUNCTION adm.IsIdle(LastActivity DATETIME, SettingName VARCHAR(100)) RETURNS TINYINT(1)
  RETURN LastActivity IS NULL OR TIMESTAMPDIFF(SECOND, LastActivity, NOW()) > adm.MaxIdleTime(SettingName)//

-- ===== Места =====
CREATE OR REPLACE PROCEDURE adm.PlaceData_GetList()
  SELECT ID, Name, MaxPeople, "Order", SecurityRole FROM adm.Place ORDER BY "Order", ID//
CREATE OR REPLACE PROCEDURE adm.PlaceData_Load(ID INT)
  SELECT p.ID, p.Name, p.MaxPeople, p."Order", p.SecurityRole FROM adm.Place p WHERE p.ID = ID//
CREATE OR REPLACE PROCEDURE adm.PlaceData_Save(ID INT, Name VARCHAR(200), MaxPeople INT, SecurityRole VARCHAR(200))
BEGIN
  IF ID > 0 THEN
    UPDATE adm.Place p SET p.Name = Name, p.MaxPeople = MaxPeople, p.SecurityRole = SecurityRole WHERE p.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.Place (Name, MaxPeople, SecurityRole, "Order") SELECT Name, MaxPeople, SecurityRole, COALESCE(MAX("Order"), 0) + 1 FROM adm.Place;
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.PlaceData_ChangeOrder(ID INT, newOrder INT)
  UPDATE adm.Place p SET p."Order" = newOrder WHERE p.ID = ID//
CREATE OR REPLACE PROCEDURE adm.PlaceData_Delete(ID INT)
  DELETE FROM adm.Place WHERE adm.Place.ID = ID//

-- ===== Секторы =====
CREATE OR REPLACE PROCEDURE adm.SectorData_Select(ID INT, PlaceID INT)
  SELECT s.ID, s.FullName, s.FirstName, s.LastName, s.PlaceID, p.Name AS PlaceName FROM adm.Sector s JOIN adm.Place p ON p.ID = s.PlaceID
  WHERE (ID IS NULL OR s.ID = ID) AND (PlaceID IS NULL OR s.PlaceID = PlaceID) ORDER BY p."Order", s.FullName//
CREATE OR REPLACE PROCEDURE adm.SectorData_GetList()
  CALL adm.SectorData_Select(NULL, NULL)//
CREATE OR REPLACE PROCEDURE adm.SectorData_GetPlaceSectors(PlaceID INT)
  CALL adm.SectorData_Select(NULL, PlaceID)//
CREATE OR REPLACE PROCEDURE adm.SectorData_Load(ID INT)
  CALL adm.SectorData_Select(ID, NULL)//
CREATE OR REPLACE PROCEDURE adm.SectorData_Save(ID INT, FullName VARCHAR(200), FirstName VARCHAR(100), LastName VARCHAR(100), PlaceID INT)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.Sector s SET s.FullName = FullName, s.FirstName = FirstName, s.LastName = LastName, s.PlaceID = PlaceID WHERE s.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.Sector (FullName, FirstName, LastName, PlaceID) VALUES (FullName, FirstName, LastName, PlaceID);
    SELECT LAST_INSERT_ID();
  END IF;
END//

-- ===== Очереди (последовательность номеров tic.<QueueName> создаёт QueueController) =====
CREATE OR REPLACE PROCEDURE adm.QueueData_GetList()
  SELECT q.ID, q.NextResetTime, q.QueueName, q.QueuePrefix, q.StartValue, q.EndValue,
    (SELECT MIN(s.ID) FROM adm.Service s WHERE s.QueueID = q.ID) AS NoRemove
  FROM adm.Queue q ORDER BY q.QueueName//
CREATE OR REPLACE PROCEDURE adm.QueueData_Load(ID INT)
  SELECT q.ID, q.NextResetTime, q.QueueName, q.QueuePrefix, q.StartValue, q.EndValue FROM adm.Queue q WHERE q.ID = ID//
CREATE OR REPLACE PROCEDURE adm.QueueData_Save(ID INT, QueueName VARCHAR(100), QueuePrefix VARCHAR(10), StartValue INT, EndValue INT, NextResetTime DATETIME)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.Queue q SET q.QueueName = QueueName, q.QueuePrefix = QueuePrefix, q.StartValue = StartValue, q.EndValue = EndValue,
      q.NextResetTime = NextResetTime WHERE q.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.Queue (QueueName, QueuePrefix, StartValue, EndValue, NextResetTime) VALUES (QueueName, QueuePrefix, StartValue, EndValue, NextResetTime);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.QueueData_Delete(ID INT)
  DELETE FROM adm.Queue WHERE adm.Queue.ID = ID//

-- ===== Рабочие смены, группы окон, окна =====
CREATE OR REPLACE PROCEDURE adm.SessionData_GetList()
  SELECT ID, Name, RequireWorkTime, TimeDelta FROM adm.Session ORDER BY Name//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_Select(ID INT)
  SELECT g.ID, g.Name, g.PlaceID, p.Name AS PlaceName, g.Type, g.SecurityRole, g.QueueType, g.MaxIdleTime, g.MaxWaitingTime,
    g.MaxProcessingTime, g.HoldOverCount, g.HoldOverMinutes, g.SessionID, s.Name AS SessionName, g.VoicePattern
  FROM adm.WindowGroup g JOIN adm.Place p ON p.ID = g.PlaceID LEFT JOIN adm.Session s ON s.ID = g.SessionID
  WHERE ID IS NULL OR g.ID = ID ORDER BY g.Name//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_GetList()
  CALL adm.WindowGroupData_Select(NULL)//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_Load(ID INT)
  CALL adm.WindowGroupData_Select(ID)//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_Save(ID INT, Name VARCHAR(200), PlaceID INT, Type VARCHAR(100), QueueType INT, SecurityRole VARCHAR(200),
  MaxIdleTime INT, MaxWaitingTime INT, MaxProcessingTime INT, HoldOverCount INT, HoldOverMinutes INT, SessionID INT, VoicePattern VARCHAR(500))
BEGIN
  IF ID > 0 THEN
    UPDATE adm.WindowGroup g SET g.Name = Name, g.PlaceID = PlaceID, g.Type = Type, g.QueueType = QueueType, g.SecurityRole = SecurityRole,
      g.MaxIdleTime = MaxIdleTime, g.MaxWaitingTime = MaxWaitingTime, g.MaxProcessingTime = MaxProcessingTime, g.HoldOverCount = HoldOverCount,
      g.HoldOverMinutes = HoldOverMinutes, g.SessionID = SessionID, g.VoicePattern = VoicePattern WHERE g.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.WindowGroup (Name, PlaceID, Type, QueueType, SecurityRole, MaxIdleTime, MaxWaitingTime, MaxProcessingTime, HoldOverCount,
      HoldOverMinutes, SessionID, VoicePattern)
    VALUES (Name, PlaceID, Type, QueueType, SecurityRole, MaxIdleTime, MaxWaitingTime, MaxProcessingTime, HoldOverCount, HoldOverMinutes, SessionID, VoicePattern);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_GetWindowShowModeList()
  SELECT ID, Name FROM tic.WindowShowMode ORDER BY ID//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_GetWindowMonitorSystemList()
  SELECT ID, Name FROM adm.WindowMonitorSystem ORDER BY Name//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_SelectWindow(WindowGroupID INT, WindowID INT)
  SELECT w.ID, w.WindowGroupID, w.Number, w.SectorID, s.FullName AS SectorFullName, w.IP, w.Port, w.WindowMonitorSystemID,
    ms.Name AS WindowMonitorSystemName, w.WindowShowModeID, sm.Name AS WindowShowModeName
  FROM adm.Window w JOIN adm.Sector s ON s.ID = w.SectorID LEFT JOIN adm.WindowMonitorSystem ms ON ms.ID = w.WindowMonitorSystemID
    LEFT JOIN tic.WindowShowMode sm ON sm.ID = w.WindowShowModeID
  WHERE (WindowGroupID IS NULL OR w.WindowGroupID = WindowGroupID) AND (WindowID IS NULL OR w.ID = WindowID) ORDER BY w.Number//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_GetWindowList(WindowGroupID INT)
  CALL adm.WindowGroupData_SelectWindow(WindowGroupID, NULL)//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_LoadWindow(WindowID INT)
  CALL adm.WindowGroupData_SelectWindow(NULL, WindowID)//
CREATE OR REPLACE PROCEDURE adm.WindowGroupData_SaveWindow(ID INT, WindowGroupID INT, Number INT, SectorID INT, IP VARCHAR(50), Port INT,
  WindowMonitorSystemID CHAR(36), WindowShowModeID INT)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.Window w SET w.WindowGroupID = WindowGroupID, w.Number = Number, w.SectorID = SectorID, w.IP = IP, w.Port = Port,
      w.WindowMonitorSystemID = WindowMonitorSystemID, w.WindowShowModeID = WindowShowModeID WHERE w.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.Window (WindowGroupID, Number, SectorID, IP, Port, WindowMonitorSystemID, WindowShowModeID)
    VALUES (WindowGroupID, Number, SectorID, IP, Port, WindowMonitorSystemID, WindowShowModeID);
    SELECT LAST_INSERT_ID();
  END IF;
END//

-- ===== Услуги и их маршруты =====
CREATE OR REPLACE PROCEDURE adm.ServiceData_Select(ID INT)
  SELECT s.ID, s.TicketStallActionID, a.Name AS TicketStallActionName, s.ExtTicketStallActionID, ea.Name AS ExtTicketStallActionName,
    s.WindowGroupID, g.Name AS WindowGroupName, s.PlaceID, p.Name AS PlaceName, s.IsRequireScan, s.ServiceName, s.QueueID, q.QueueName,
    s.IsActive, s.TravelTime, s.ServiceRouteTypeID,
    (SELECT t.Name FROM tic.ServiceRouteType t WHERE t.ID = s.ServiceRouteTypeID) AS ServiceRouteTypeName
  FROM adm.Service s
    LEFT JOIN adm.TicketStallAction a ON a.SystemID = s.TicketStallActionID LEFT JOIN adm.TicketStallAction ea ON ea.SystemID = s.ExtTicketStallActionID
    LEFT JOIN adm.WindowGroup g ON g.ID = s.WindowGroupID LEFT JOIN adm.Place p ON p.ID = s.PlaceID LEFT JOIN adm.Queue q ON q.ID = s.QueueID
  WHERE ID IS NULL OR s.ID = ID ORDER BY s.ServiceName//
CREATE OR REPLACE PROCEDURE adm.ServiceData_GetList()
  CALL adm.ServiceData_Select(NULL)//
CREATE OR REPLACE PROCEDURE adm.ServiceData_Load(ID INT)
BEGIN
  CALL adm.ServiceData_Select(ID);
  SELECT r.FromWindowGroupID, f.Name AS FromWindowGroupName, r.ToWindowGroupID, t.Name AS ToWindowGroupName
  FROM adm.ServiceRoute r LEFT JOIN adm.WindowGroup f ON f.ID = r.FromWindowGroupID LEFT JOIN adm.WindowGroup t ON t.ID = r.ToWindowGroupID
  WHERE r.ServiceID = ID ORDER BY r.ID;
END//
-- Маршрут услуги пересохраняется целиком: прежние шаги удаляются, новые добавляет ServiceData_AddRouteItem
CREATE OR REPLACE PROCEDURE adm.ServiceData_Save(ID INT, TicketStallActionID CHAR(36), SubTicketStallActionID CHAR(36), WindowGroupID INT, PlaceID INT,
  IsRequireScan TINYINT(1), QueueID INT, ServiceName VARCHAR(300), IsActive TINYINT(1), TravelTime INT, ServiceRouteTypeID INT)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.Service s SET s.TicketStallActionID = TicketStallActionID, s.ExtTicketStallActionID = SubTicketStallActionID,
      s.WindowGroupID = WindowGroupID, s.PlaceID = PlaceID, s.IsRequireScan = IsRequireScan, s.QueueID = QueueID, s.ServiceName = ServiceName,
      s.IsActive = IsActive, s.TravelTime = TravelTime, s.ServiceRouteTypeID = ServiceRouteTypeID WHERE s.ID = ID;
    DELETE FROM adm.ServiceRoute WHERE adm.ServiceRoute.ServiceID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.Service (TicketStallActionID, ExtTicketStallActionID, WindowGroupID, PlaceID, IsRequireScan, QueueID, ServiceName, IsActive,
      TravelTime, ServiceRouteTypeID)
    VALUES (TicketStallActionID, SubTicketStallActionID, WindowGroupID, PlaceID, IsRequireScan, QueueID, ServiceName, IsActive, TravelTime, ServiceRouteTypeID);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.ServiceData_AddRouteItem(ServiceID INT, FromWindowGroupID INT, ToWindowGroupID INT)
  INSERT INTO adm.ServiceRoute (ServiceID, FromWindowGroupID, ToWindowGroupID) VALUES (ServiceID, FromWindowGroupID, ToWindowGroupID)//
CREATE OR REPLACE PROCEDURE adm.ServiceData_GetRouteTypes(ID INT)
  SELECT t.ID, t.Name FROM tic.ServiceRouteType t ORDER BY t.ID//
CREATE OR REPLACE PROCEDURE adm.TicketStallActionData_GetList()
  SELECT SystemID, Name FROM adm.TicketStallAction ORDER BY Name//

-- ===== Типы табло и их атрибуты по местам =====
CREATE OR REPLACE PROCEDURE adm.MonitorTypeData_GetViews()
  SELECT ID, Code, Description FROM adm.MonitorType ORDER BY Code//
CREATE OR REPLACE PROCEDURE adm.MonitorTypeData_GetAttributes(MonitorTypeID INT, PlaceID INT)
  SELECT a.Name, v.Value, a.Type FROM adm.MonitorTypeAttribute a
    LEFT JOIN adm.MonitorAttributeValue v ON v.MonitorTypeID = a.MonitorTypeID AND v.PlaceID = PlaceID AND v.Name = a.Name
  WHERE a.MonitorTypeID = MonitorTypeID ORDER BY a.ID//
CREATE OR REPLACE PROCEDURE adm.MonitorTypeData_ClearAttributes(MonitorTypeID INT, PlaceID INT)
  DELETE FROM adm.MonitorAttributeValue WHERE adm.MonitorAttributeValue.MonitorTypeID = MonitorTypeID AND adm.MonitorAttributeValue.PlaceID = PlaceID//
CREATE OR REPLACE PROCEDURE adm.MonitorTypeData_SaveAttribute(MonitorTypeID INT, PlaceID INT, Name VARCHAR(100), Value VARCHAR(1000))
  INSERT INTO adm.MonitorAttributeValue (MonitorTypeID, PlaceID, Name, Value) VALUES (MonitorTypeID, PlaceID, Name, Value)//

-- ===== Табло =====
CREATE OR REPLACE PROCEDURE adm.MonitorData_Select(UID INT, PlaceID INT, FailureOnly TINYINT(1))
  SELECT m.ID, m.UID, m.SectorID, s.FullName AS SectorFullName, m.MonitorTypeID, COALESCE(t.Description, t.Code) AS MonitorTypeName, m.IP, m.Port,
    m.Speak, m.MonitorQueueModeID, (SELECT q.Description FROM adm.MonitorQueueModeList q WHERE q.ID = m.MonitorQueueModeID) AS MonitorQueueModeName,
    m.WindowID, w.Number AS WindowNumber, m.LastActivity, m.ShowInFailure, p.Name AS PlaceName
  FROM adm.Monitor m JOIN adm.Sector s ON s.ID = m.SectorID JOIN adm.Place p ON p.ID = s.PlaceID
    LEFT JOIN adm.MonitorType t ON t.ID = m.MonitorTypeID LEFT JOIN adm.Window w ON w.ID = m.WindowID
  WHERE (UID IS NULL OR m.UID = UID) AND (PlaceID IS NULL OR s.PlaceID = PlaceID)
    AND (FailureOnly = 0 OR m.ShowInFailure = 1 AND adm.IsIdle(m.LastActivity, 'MonitorMaxIdleTime'))
  ORDER BY m.ID//
CREATE OR REPLACE PROCEDURE adm.MonitorData_GetList(PlaceID INT)
BEGIN
  SELECT NOW() AS CurrentTime;
  SELECT Value FROM adm.Setting WHERE "Key" = 'MonitorMaxIdleTime';
  CALL adm.MonitorData_Select(NULL, PlaceID, 0);
END//
CREATE OR REPLACE PROCEDURE adm.MonitorData_GetFailureList()
BEGIN
  SELECT NOW() AS CurrentTime, adm.MaxIdleTime('MonitorMaxIdleTime') AS MaxIdleTime;
  CALL adm.MonitorData_Select(NULL, NULL, 1);
END//
CREATE OR REPLACE PROCEDURE adm.MonitorData_GetMonitorQueueModeList()
  SELECT ID, SystemName, Description FROM adm.MonitorQueueModeList ORDER BY ID//
CREATE OR REPLACE PROCEDURE adm.MonitorData_Load(UID INT)
  CALL adm.MonitorData_Select(UID, NULL, 0)//
CREATE OR REPLACE PROCEDURE adm.MonitorData_Save(UID INT, ID VARCHAR(100), MonitorQueueModeID INT, SectorID INT, MonitorTypeID INT, IP VARCHAR(50),
  Port INT, Speak TINYINT(1), WindowID INT, ShowInFailure TINYINT(1))
BEGIN
  IF UID > 0 THEN
    UPDATE adm.Monitor m SET m.ID = ID, m.MonitorQueueModeID = MonitorQueueModeID, m.SectorID = SectorID, m.MonitorTypeID = MonitorTypeID,
      m.IP = IP, m.Port = Port, m.Speak = Speak, m.WindowID = WindowID, m.ShowInFailure = ShowInFailure WHERE m.UID = UID;
  ELSE
    INSERT INTO adm.Monitor (ID, MonitorQueueModeID, SectorID, MonitorTypeID, IP, Port, Speak, WindowID, ShowInFailure)
    VALUES (ID, MonitorQueueModeID, SectorID, MonitorTypeID, IP, Port, Speak, WindowID, ShowInFailure);
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.MonitorData_Delete(UID INT)
  DELETE FROM adm.Monitor WHERE adm.Monitor.UID = UID//

-- ===== Типы киосков и киоски =====
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_GetList()
  SELECT t.ID, t.Name, t.WindowCloseTimeout AS WindowCloseTimeOut, t.TicketStallViewID, v.Name AS TicketStallViewName
  FROM adm.TicketStallType t LEFT JOIN adm.TicketStallView v ON v.ID = t.TicketStallViewID ORDER BY t.Name//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_Load(ID INT)
BEGIN
  SELECT t.ID, t.Name, t.WindowCloseTimeout, t.TicketStallViewID, v.Name AS TicketStallViewName, t.IdleTimeout
  FROM adm.TicketStallType t LEFT JOIN adm.TicketStallView v ON v.ID = t.TicketStallViewID WHERE t.ID = ID;
  SELECT ts.ServiceID, s.ServiceName, ts."Order" FROM adm.TicketStallTypeService ts JOIN adm.Service s ON s.ID = ts.ServiceID
  WHERE ts.TicketStallTypeID = ID ORDER BY ts."Order";
END//
-- Услуги типа пересохраняются целиком: прежние удаляются, новые добавляет TicketStallTypeData_AddService
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_Save(ID INT, Name VARCHAR(200), WindowCloseTimeout INT, TicketStallViewID INT, IdleTimeout INT)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.TicketStallType t SET t.Name = Name, t.WindowCloseTimeout = WindowCloseTimeout, t.TicketStallViewID = TicketStallViewID,
      t.IdleTimeout = IdleTimeout WHERE t.ID = ID;
    DELETE FROM adm.TicketStallTypeService WHERE adm.TicketStallTypeService.TicketStallTypeID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.TicketStallType (Name, WindowCloseTimeout, TicketStallViewID, IdleTimeout) VALUES (Name, WindowCloseTimeout, TicketStallViewID, IdleTimeout);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_AddService(TicketStallTypeID INT, ServiceID INT, "Order" INT)
  INSERT INTO adm.TicketStallTypeService (TicketStallTypeID, ServiceID, "Order") VALUES (TicketStallTypeID, ServiceID, "Order")//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_Delete(ID INT)
BEGIN
  DELETE FROM adm.TicketStallTypeService WHERE adm.TicketStallTypeService.TicketStallTypeID = ID;
  DELETE FROM adm.TicketStallType WHERE adm.TicketStallType.ID = ID;
END//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_GetViews()
  SELECT ID, Name FROM adm.TicketStallView ORDER BY Name//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_SelectTicketStall(ID INT, TicketStallTypeID INT, FailureOnly TINYINT(1))
  SELECT ts.ID, ts.TicketStallTypeID, t.Name AS TicketStallTypeName, ts.Description, ts.LastActivity
  FROM adm.TicketStall ts JOIN adm.TicketStallType t ON t.ID = ts.TicketStallTypeID
  WHERE (ID IS NULL OR ts.ID = ID) AND (TicketStallTypeID IS NULL OR ts.TicketStallTypeID = TicketStallTypeID)
    AND (FailureOnly = 0 OR adm.IsIdle(ts.LastActivity, 'TicketStallMaxIdleTime'))
  ORDER BY ts.ID//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_GetTicketStallList(TicketStallTypeID INT)
BEGIN
  SELECT NOW() AS CurrentTime;
  SELECT Value FROM adm.Setting WHERE "Key" = 'TicketStallMaxIdleTime';
  CALL adm.TicketStallTypeData_SelectTicketStall(NULL, TicketStallTypeID, 0);
END//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_GetFailureTicketStallList()
BEGIN
  SELECT NOW() AS CurrentTime, adm.MaxIdleTime('TicketStallMaxIdleTime') AS MaxIdleTime;
  CALL adm.TicketStallTypeData_SelectTicketStall(NULL, NULL, 1);
END//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_LoadTicketStall(ID INT)
  CALL adm.TicketStallTypeData_SelectTicketStall(ID, NULL, 0)//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_SaveTicketStall(ID INT, TicketStallTypeID INT, Description VARCHAR(500))
BEGIN
  IF ID > 0 THEN
    UPDATE adm.TicketStall ts SET ts.TicketStallTypeID = TicketStallTypeID, ts.Description = Description WHERE ts.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.TicketStall (TicketStallTypeID, Description) VALUES (TicketStallTypeID, Description);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.TicketStallTypeData_DeleteTicketStall(TicketStallID INT)
  DELETE FROM adm.TicketStall WHERE adm.TicketStall.ID = TicketStallID//

-- ===== Группы турникетов и турникеты =====
CREATE OR REPLACE PROCEDURE adm.TurnstileGroupData_Select(ID INT)
  SELECT g.ID, g.Name, g.FromPlaceID, f.Name AS FromPlaceName, g.ToPlaceID, t.Name AS ToPlaceName, g.WindowGroupID, w.Name AS WindowGroupName
  FROM adm.TurnstileGroup g LEFT JOIN adm.Place f ON f.ID = g.FromPlaceID LEFT JOIN adm.Place t ON t.ID = g.ToPlaceID
    LEFT JOIN adm.WindowGroup w ON w.ID = g.WindowGroupID
  WHERE ID IS NULL OR g.ID = ID ORDER BY g.Name//
CREATE OR REPLACE PROCEDURE adm.TurnstileGroupData_GetList()
  CALL adm.TurnstileGroupData_Select(NULL)//
CREATE OR REPLACE PROCEDURE adm.TurnstileGroupData_Load(ID INT)
  CALL adm.TurnstileGroupData_Select(ID)//
CREATE OR REPLACE PROCEDURE adm.TurnstileGroupData_Save(ID INT, Name VARCHAR(200), FromPlaceID INT, ToPlaceID INT, WindowGroupID INT)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.TurnstileGroup g SET g.Name = Name, g.FromPlaceID = FromPlaceID, g.ToPlaceID = ToPlaceID, g.WindowGroupID = WindowGroupID WHERE g.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.TurnstileGroup (Name, FromPlaceID, ToPlaceID, WindowGroupID) VALUES (Name, FromPlaceID, ToPlaceID, WindowGroupID);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.TurnstileGroupData_Delete(ID INT)
  DELETE FROM adm.TurnstileGroup WHERE adm.TurnstileGroup.ID = ID//
CREATE OR REPLACE PROCEDURE adm.TurnstileData_Select(UID INT, TurnstileGroupID INT, FailureOnly TINYINT(1))
  SELECT t.ID, t.UID, t.Name, t.TurnstileGroupID, g.Name AS TurnstileGroupName, t.MonitorID, t.TurnstileStatusID,
    CASE t.TurnstileStatusID WHEN 1 THEN 'Всегда открыт' WHEN 2 THEN 'Всегда закрыт' WHEN 3 THEN 'Работает в штатном режиме' WHEN 4 THEN 'Не работает' END AS TurnstileStatusName,
    t.LastActivityMonitor, t.IP, t.Port, t.ShowInFailure
  FROM adm.Turnstile t JOIN adm.TurnstileGroup g ON g.ID = t.TurnstileGroupID
  WHERE (UID IS NULL OR t.UID = UID) AND (TurnstileGroupID IS NULL OR t.TurnstileGroupID = TurnstileGroupID)
    AND (FailureOnly = 0 OR t.ShowInFailure = 1 AND adm.IsIdle(t.LastActivityMonitor, 'TurnstileMonitorMaxIdleTime'))
  ORDER BY t.Name//
CREATE OR REPLACE PROCEDURE adm.TurnstileData_GetList(TurnstileGroupID INT)
BEGIN
  SELECT NOW() AS CurrentTime;
  SELECT Value FROM adm.Setting WHERE "Key" = 'TurnstileMonitorMaxIdleTime';
  CALL adm.TurnstileData_Select(NULL, TurnstileGroupID, 0);
END//
CREATE OR REPLACE PROCEDURE adm.TurnstileData_GetFailureList()
BEGIN
  SELECT NOW() AS CurrentTime, adm.MaxIdleTime('TurnstileMonitorMaxIdleTime') AS MaxIdleTime;
  CALL adm.TurnstileData_Select(NULL, NULL, 1);
END//
CREATE OR REPLACE PROCEDURE adm.TurnstileData_Load(UID INT)
  CALL adm.TurnstileData_Select(UID, NULL, 0)//
CREATE OR REPLACE PROCEDURE adm.TurnstileData_Save(ID VARCHAR(100), UID INT, Name VARCHAR(200), TurnstileGroupID INT, MonitorID VARCHAR(100),
  IP VARCHAR(50), Port INT, ShowInFailure TINYINT(1))
BEGIN
  IF UID > 0 THEN
    UPDATE adm.Turnstile t SET t.ID = ID, t.Name = Name, t.TurnstileGroupID = TurnstileGroupID, t.MonitorID = MonitorID, t.IP = IP, t.Port = Port,
      t.ShowInFailure = ShowInFailure WHERE t.UID = UID;
    SELECT UID;
  ELSE
    INSERT INTO adm.Turnstile (ID, Name, TurnstileGroupID, MonitorID, IP, Port, ShowInFailure)
    VALUES (ID, COALESCE(Name, ''), TurnstileGroupID, MonitorID, IP, Port, ShowInFailure);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.TurnstileData_CheckID(ID VARCHAR(100), UID INT)
  SELECT EXISTS (SELECT 1 FROM adm.Turnstile t WHERE t.ID = ID AND t.UID <> COALESCE(UID, 0))//
CREATE OR REPLACE PROCEDURE adm.TurnstileData_Delete(UID INT)
  DELETE FROM adm.Turnstile WHERE adm.Turnstile.UID = UID//

-- ===== Инструмент проверки турникетов =====
CREATE OR REPLACE PROCEDURE adm.TurnstileTestData_GetActiveTickets()
  SELECT t.ID, t.Number FROM tic.Ticket t WHERE t.CreateDate >= CURDATE() AND t.StateID < 100 ORDER BY t.ID DESC//
-- Сбрасывает данные внешних систем по талону
CREATE OR REPLACE PROCEDURE adm.TurnstileTestData_ClearExtSchema(TicketID BIGINT)
BEGIN
  DELETE FROM ext.TicketAttribute WHERE ext.TicketAttribute.TicketID = TicketID;
  DELETE FROM ext.TicketSubscription WHERE ext.TicketSubscription.TicketID = TicketID;
  DELETE FROM ext.DaltelixEvent WHERE ext.DaltelixEvent.TicketID = TicketID;
  DELETE FROM ext.TrackTicket WHERE ext.TrackTicket.TicketID = TicketID;
  DELETE FROM ext.PlaceLog WHERE ext.PlaceLog.TicketID = TicketID;
  DELETE FROM ext.TurnstileLog WHERE ext.TurnstileLog.TicketID = TicketID;
END//

-- ===== Группы инфоматов и инфоматы =====
CREATE OR REPLACE PROCEDURE adm.InfomatGroupData_Select(ID INT)
  SELECT g.ID, g.Name, g.PlaceID, p.Name AS PlaceName FROM adm.InfomatGroup g LEFT JOIN adm.Place p ON p.ID = g.PlaceID
  WHERE ID IS NULL OR g.ID = ID ORDER BY g.Name//
CREATE OR REPLACE PROCEDURE adm.InfomatGroupData_GetList()
  CALL adm.InfomatGroupData_Select(NULL)//
CREATE OR REPLACE PROCEDURE adm.InfomatGroupData_Load(ID INT)
  CALL adm.InfomatGroupData_Select(ID)//
CREATE OR REPLACE PROCEDURE adm.InfomatGroupData_Save(ID INT, Name VARCHAR(200), PlaceID INT)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.InfomatGroup g SET g.Name = Name, g.PlaceID = PlaceID WHERE g.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.InfomatGroup (Name, PlaceID) VALUES (Name, PlaceID);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.InfomatGroupData_Delete(ID INT)
  DELETE FROM adm.InfomatGroup WHERE adm.InfomatGroup.ID = ID//
CREATE OR REPLACE PROCEDURE adm.InfomatData_Select(ID INT, InfomatGroupID INT, FailureOnly TINYINT(1))
  SELECT i.ID, i.Name, i.InfomatGroupID, g.Name AS InfomatGroupName, i.CoordinateX, i.CoordinateY, i.Floor, i.LastActivity
  FROM adm.Infomat i JOIN adm.InfomatGroup g ON g.ID = i.InfomatGroupID
  WHERE (ID IS NULL OR i.ID = ID) AND (InfomatGroupID IS NULL OR i.InfomatGroupID = InfomatGroupID)
    AND (FailureOnly = 0 OR adm.IsIdle(i.LastActivity, 'InfomatMaxIdleTime'))
  ORDER BY i.Name//
CREATE OR REPLACE PROCEDURE adm.InfomatData_GetList(InfomatGroupID INT)
BEGIN
  SELECT NOW() AS CurrentTime;
  SELECT Value FROM adm.Setting WHERE "Key" = 'InfomatMaxIdleTime';
  CALL adm.InfomatData_Select(NULL, InfomatGroupID, 0);
END//
CREATE OR REPLACE PROCEDURE adm.InfomatData_GetFailureList()
BEGIN
  SELECT NOW() AS CurrentTime, adm.MaxIdleTime('InfomatMaxIdleTime') AS MaxIdleTime;
  CALL adm.InfomatData_Select(NULL, NULL, 1);
END//
CREATE OR REPLACE PROCEDURE adm.InfomatData_Load(ID INT)
  CALL adm.InfomatData_Select(ID, NULL, 0)//
CREATE OR REPLACE PROCEDURE adm.InfomatData_Save(ID INT, Name VARCHAR(200), InfomatGroupID INT, CoordinateX INT, CoordinateY INT, Floor INT)
BEGIN
  IF ID > 0 THEN
    UPDATE adm.Infomat i SET i.Name = Name, i.InfomatGroupID = InfomatGroupID, i.CoordinateX = CoordinateX, i.CoordinateY = CoordinateY,
      i.Floor = Floor WHERE i.ID = ID;
    SELECT ID;
  ELSE
    INSERT INTO adm.Infomat (Name, InfomatGroupID, CoordinateX, CoordinateY, Floor) VALUES (COALESCE(Name, ''), InfomatGroupID, CoordinateX, CoordinateY, Floor);
    SELECT LAST_INSERT_ID();
  END IF;
END//
CREATE OR REPLACE PROCEDURE adm.InfomatData_Delete(ID INT)
  DELETE FROM adm.Infomat WHERE adm.Infomat.ID = ID//

-- ===== Журнал регистрации устройств (база журналов) =====
CREATE OR REPLACE PROCEDURE log.DeviceLogData_GetList()
  SELECT DeviceID, IP, Port, CreateDate FROM log.DeviceLog ORDER BY ID DESC//
CREATE OR REPLACE PROCEDURE log.DeviceLogData_Clear()
  DELETE FROM log.DeviceLog//

-- ===== Просмотр журнала трассировки: страницы от новых записей к старым (ID < StartID, ID > EndID) =====
CREATE OR REPLACE PROCEDURE trace.TraceData_GetCategoryList()
  SELECT ID, CategoryName FROM trace.Category ORDER BY CategoryName//
CREATE OR REPLACE PROCEDURE trace.TraceData_GetList(CategoryID INT, StartID INT, EndID INT, StringPattern VARCHAR(1000), Count INT)
  SELECT m.ID, s.SourceName, c.CategoryName, mt.MethodName, m.CreateDate, m.ThreadID, m.Message
  FROM trace.Message m JOIN trace.Source s ON s.ID = m.SourceID JOIN trace.Category c ON c.ID = m.CategoryID JOIN trace.Method mt ON mt.ID = m.MethodID
  WHERE (CategoryID = 0 OR m.CategoryID = CategoryID) AND m.ID < StartID AND (EndID IS NULL OR m.ID > EndID)
    AND (StringPattern IS NULL OR StringPattern = '' OR m.Message LIKE CONCAT('%', StringPattern, '%'))
  ORDER BY m.ID DESC LIMIT Count//
CREATE OR REPLACE PROCEDURE trace.TraceData_Clear()
  DELETE FROM trace.Message//
DELIMITER ;

-- Режимы выборки данных табло (Ralbedor.Kernel.Model.WindowGroupMonitorType)
CREATE OR REPLACE VIEW adm.MonitorQueueModeList AS
  SELECT 0 AS ID, 'NoData' AS SystemName, 'Нет данных' AS Description UNION ALL SELECT 1, 'WindowRoute', 'Маршрут'
  UNION ALL SELECT 2, 'Window', 'Окно' UNION ALL SELECT 4, 'Sector', 'Подразделение';
