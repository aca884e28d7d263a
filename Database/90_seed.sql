-- Наименьшая конфигурация, на которой после первого запуска работают киоск, окна операторов и табло:
-- место с участком, группа из двух окон, услуга с этапом и очередью номеров, киоск своего типа, табло участка (127.0.0.1),
-- оператор (вход operator / operator) и менеджер (manager / manager) зоны Reception.
INSERT IGNORE INTO adm.Place (ID, Name, SecurityRole) VALUES (1, 'Центр обслуживания', 'Reception');
INSERT IGNORE INTO adm.Sector (ID, FullName, FirstName, LastName, PlaceID) VALUES (1, 'Зал приёма', 'Зал', 'приёма', 1);
INSERT IGNORE INTO adm.WindowGroup (ID, Name, PlaceID, Type, QueueType, SecurityRole, MaxIdleTime, MaxWaitingTime, MaxProcessingTime,
  HoldOverCount, HoldOverMinutes, VoicePattern)
  VALUES (1, 'Приём документов', 1, 'окно', 1, 'Reception', 300, 120, 900, 2, 5, 'Талон {0}, пройдите к окну {1}');
INSERT IGNORE INTO adm.Window (ID, WindowGroupID, Number, SectorID, WindowShowModeID) VALUES (1, 1, 1, 1, 1), (2, 1, 2, 1, 1);
INSERT IGNORE INTO adm.RefuseReason (ID, Name, RequireComment) VALUES (1, 'Неполный комплект документов', 0), (2, 'Иная причина', 1);

INSERT IGNORE INTO adm.Queue (ID, QueueName, QueuePrefix, StartValue, EndValue) VALUES (1, 'QueueA', 'А', 1, 999);
CREATE SEQUENCE IF NOT EXISTS tic.QueueA START WITH 1 INCREMENT BY 1 MINVALUE 1 MAXVALUE 999 CYCLE;

INSERT IGNORE INTO adm.TicketStallAction (SystemID, Name) VALUES
  ('57c40cc7-7ed6-4bbf-8bfb-f87103ff5348', 'Назначение на сектор группы окон'),
  ('1b912f28-c04a-44ec-93f1-21471f0b18a7', 'Назначение на окно группы окон'),
  ('2060e4b7-08aa-4fb9-8689-032f4af84d4c', 'Назначение по маршруту групп окон'),
  ('25f96199-7eb6-4fd9-bdc3-65a2d267cc35', 'Назначение на сектор этапа услуги');
INSERT IGNORE INTO adm.Service (ID, ServiceName, TicketStallActionID, WindowGroupID, PlaceID, QueueID, ServiceRouteTypeID)
  VALUES (1, 'Приём документов', '57c40cc7-7ed6-4bbf-8bfb-f87103ff5348', 1, 1, 1, 2);
INSERT IGNORE INTO adm.ServiceStage (ID, ServiceID, Name, "Order", CompletationTypeID, DestinationTypeID, MaxWaitingTime, MaxExecutingTime)
  VALUES (1, 1, 'Приём', 1, 3, 1, 120, 900);
INSERT IGNORE INTO adm.ServiceStageSector (ServiceStageID, SectorID) VALUES (1, 1);

INSERT IGNORE INTO adm.TicketStallView (ID, Name) VALUES (1, 'Kiosk');
INSERT IGNORE INTO adm.TicketStallType (ID, Name, WindowCloseTimeout, IdleTimeout, TicketStallViewID) VALUES (1, 'Киоск зала приёма', 10, 60, 1);
INSERT IGNORE INTO adm.TicketStallTypeService (TicketStallTypeID, ServiceID, "Order") VALUES (1, 1, 1);
INSERT IGNORE INTO adm.TicketStall (ID, TicketStallTypeID, Description) VALUES (1, 1, 'Киоск у входа');

INSERT IGNORE INTO adm.MonitorType (ID, Code, Description) VALUES (1, 'Index', 'Табло очереди участка');
-- Цвет участка и наибольшее время в зоне (-1 — без ограничения) табло этого типа на месте 1, как их берёт табло без атрибутов
INSERT IGNORE INTO adm.MonitorTypeAttribute (MonitorTypeID, Name, Type) VALUES (1, 'SectorColor', 2), (1, 'MaxZoneTime', 1);
INSERT IGNORE INTO adm.MonitorAttributeValue (MonitorTypeID, PlaceID, Name, Value) VALUES (1, 1, 'SectorColor', '#000000'), (1, 1, 'MaxZoneTime', '-1');
INSERT IGNORE INTO adm.Monitor (UID, ID, MonitorQueueModeID, SectorID, MonitorTypeID, IP, Port, Speak)
  VALUES (1, 'monitor-1', 4, 1, 1, '127.0.0.1', 5000, 1);

INSERT IGNORE INTO adm.Setting ("Key", Type, Value, Description)
  VALUES ('BusyAlghoritm', 1, '0', 'Выбор участка и окна только среди открытых окон (1) или среди всех окон (0)');
INSERT IGNORE INTO tic."User" (ID, NtLogin, FIO) VALUES (1, 'operator', 'Оператор'), (2, 'manager', 'Менеджер');

-- Полномочия "Объект:Действие" ролей оператора и менеджера и их пользователи (строки ищутся по кодам и логинам)
DELIMITER //
CREATE OR REPLACE PROCEDURE sec.Seed_Grant(ModuleCode VARCHAR(100), RoleCode VARCHAR(100), RoleName VARCHAR(200),
  ItemCode VARCHAR(100), ItemName VARCHAR(200), ActionCode VARCHAR(100), ActionName VARCHAR(200))
BEGIN
  DECLARE moduleId, roleId, itemId, actionId INT;
  INSERT INTO sec.Module (Code, Name) SELECT ModuleCode, RoleName FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM sec.Module m WHERE m.Code = ModuleCode);
  SELECT MIN(m.Id) INTO moduleId FROM sec.Module m WHERE m.Code = ModuleCode;
  INSERT INTO sec.Role (ModuleId, Code, Name) SELECT moduleId, RoleCode, RoleName FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM sec.Role r WHERE r.ModuleId = moduleId AND r.Code = RoleCode);
  SELECT MIN(r.Id) INTO roleId FROM sec.Role r WHERE r.ModuleId = moduleId AND r.Code = RoleCode;
  INSERT INTO sec.SecurityItem (ModuleId, Code, Name) SELECT moduleId, ItemCode, ItemName FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM sec.SecurityItem i WHERE i.ModuleId = moduleId AND i.Code = ItemCode);
  SELECT MIN(i.Id) INTO itemId FROM sec.SecurityItem i WHERE i.ModuleId = moduleId AND i.Code = ItemCode;
  INSERT INTO sec."Action" (SecurityItemId, Code, Name) SELECT itemId, ActionCode, ActionName FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM sec."Action" a WHERE a.SecurityItemId = itemId AND a.Code = ActionCode);
  SELECT MIN(a.Id) INTO actionId FROM sec."Action" a WHERE a.SecurityItemId = itemId AND a.Code = ActionCode;
  INSERT IGNORE INTO sec.ActionRole (ActionId, RoleId) VALUES (actionId, roleId);
END//
DELIMITER ;
CALL sec.Seed_Grant('Operator', 'Operator', 'Оператор', 'Zone', 'Зона обслуживания', 'Reception', 'Зал приёма');
CALL sec.Seed_Grant('Operator', 'Operator', 'Оператор', 'Ticket', 'Талоны', 'CallAnyTicket', 'Вызов любого талона');
CALL sec.Seed_Grant('Operator', 'Operator', 'Оператор', 'Ticket', 'Талоны', 'SuspendAssignTickets', 'Отложенные талоны окна');
CALL sec.Seed_Grant('Manager', 'Manager', 'Менеджер', 'Zone', 'Зона обслуживания', 'Reception', 'Зал приёма');
CALL sec.Seed_Grant('Manager', 'Manager', 'Менеджер', 'Manager', 'Управление', 'View', 'Просмотр');
CALL sec.Seed_Grant('Manager', 'Manager', 'Менеджер', 'Manager', 'Управление', 'TicketManagement', 'Управление талонами');
CALL sec.Seed_Grant('Manager', 'Manager', 'Менеджер', 'Manager', 'Управление', 'ReportManagement', 'Отчёты');
CALL sec.Seed_Grant('Manager', 'Manager', 'Менеджер', 'Manager', 'Управление', 'DeactivateWindow', 'Закрытие окон');
DROP PROCEDURE sec.Seed_Grant;
INSERT IGNORE INTO sec."User" (Login, FirstName, LastName, Password) VALUES
  ('operator', 'Оператор', 'Зала', 'AH/kuP8Jzl94OxERKlZXMc1tgUGSq/w/DQlPjBQ8lRv2CR5A6rMBzPLuX57285jWHA=='),
  ('manager', 'Менеджер', 'Зала', 'ACeMj3UHh/XN+R4ep1OpQo+suiqoLbNu08vv9aMzefW3DYnfWOZyeI74DBrS7a6LoA==');
INSERT IGNORE INTO sec.UserRole (UserId, RoleId) SELECT u.Id, (SELECT MIN(r.Id) FROM sec.Role r WHERE r.Code = 'Operator' AND r.ModuleId = (SELECT MIN(m.Id) FROM sec.Module m WHERE m.Code = 'Operator')) FROM sec."User" u WHERE u.Login = 'operator';
INSERT IGNORE INTO sec.UserRole (UserId, RoleId) SELECT u.Id, (SELECT MIN(r.Id) FROM sec.Role r WHERE r.Code = 'Manager' AND r.ModuleId = (SELECT MIN(m.Id) FROM sec.Module m WHERE m.Code = 'Manager')) FROM sec."User" u WHERE u.Login = 'manager';
