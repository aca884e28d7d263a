-- Наименьшая конфигурация, на которой после первого запуска работают киоск, окна операторов и табло:
-- место с участком, группа из двух окон, услуга с этапом и очередью номеров, киоск своего типа, табло участка (127.0.0.1).
INSERT IGNORE INTO adm.Place (ID, Name) VALUES (1, 'Центр обслуживания');
INSERT IGNORE INTO adm.Sector (ID, FullName, FirstName, LastName, PlaceID) VALUES (1, 'Зал приёма', 'Зал', 'приёма', 1);
INSERT IGNORE INTO adm.WindowGroup (ID, Name, PlaceID, Type, QueueType, MaxIdleTime, MaxWaitingTime, MaxProcessingTime,
  HoldOverCount, HoldOverMinutes, VoicePattern)
  VALUES (1, 'Приём документов', 1, 'окно', 1, 300, 120, 900, 2, 5, 'Талон {0}, пройдите к окну {1}');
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
INSERT IGNORE INTO adm.Monitor (UID, ID, MonitorQueueModeID, SectorID, MonitorTypeID, IP, Port, Speak)
  VALUES (1, 'monitor-1', 4, 1, 1, '127.0.0.1', 5000, 1);

INSERT IGNORE INTO adm.Setting ("Key", Type, Value, Description)
  VALUES ('BusyAlghoritm', 1, '0', 'Выбор участка и окна только среди открытых окон (1) или среди всех окон (0)');
INSERT IGNORE INTO tic."User" (ID, NtLogin, FIO) VALUES (1, 'operator', 'Оператор'), (2, 'manager', 'Менеджер');
