-- Процедуры ядра очереди (Ralbedor.Kernel): окна операторов, киоски, табло, маршруты, история, пользователи.
-- Состояния талона (TicketStatus): 1 в очереди, 2 вызван к окну, 3 обслуживается, 4 отложен, 100/101/102 отказ, 200 обслужен.
-- Состояния окна (WindowState): 1 закрыто, 2 открыто, 3 пауза, 4 закрыто системой, 5 возобновлено.
-- Столбцы таблиц всегда указываются с псевдонимом: неуточнённое имя в процедуре означает её параметр.
DELIMITER //

-- ===== Окно оператора =====
CREATE OR REPLACE PROCEDURE tic.WindowData_GetSettings(WindowID INT)
BEGIN
  SELECT w.ID, w.Number, s.FullName AS SectorFullName, w.SectorID, g.Name AS GroupName, g.Type AS TypeName, g.QueueType,
         g.SecurityRole, g.MaxIdleTime, g.MaxWaitingTime, g.MaxProcessingTime, w.LastActivity,
         COALESCE(u.FIO, u.NtLogin) AS CurrentOperator
  FROM adm.Window w JOIN adm.WindowGroup g ON g.ID = w.WindowGroupID JOIN adm.Sector s ON s.ID = w.SectorID
  LEFT JOIN tic."User" u ON u.ID = w.UserID
  WHERE w.ID = WindowID;
  SELECT r.ID, r.Name, r.RequireComment FROM adm.RefuseReason r JOIN adm.Window w ON w.ID = WindowID
  WHERE r.WindowGroupID IS NULL OR r.WindowGroupID = w.WindowGroupID ORDER BY r.Name;
END//

-- Строки списков талонов окна: ID, Number, ServiceName, WindowID, StateID, WindowNumber
CREATE OR REPLACE PROCEDURE tic.WindowData_GetWindowList(WindowID INT)
BEGIN
  SELECT t.ID, t.Number, s.ServiceName, t.WindowID, t.StateID, w.Number AS WindowNumber
  FROM tic.Ticket t JOIN adm.Service s ON s.ID = t.ServiceID JOIN adm.Window w ON w.ID = t.WindowID
  WHERE t.WindowID = WindowID AND t.StateID IN (1, 2, 3) ORDER BY t.OrderDate, t.ID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_GetWindowHoldOverList(WindowID INT)
BEGIN
  SELECT t.ID, t.Number, s.ServiceName, t.WindowID, t.StateID, w.Number AS WindowNumber
  FROM tic.Ticket t JOIN adm.Service s ON s.ID = t.ServiceID JOIN adm.Window w ON w.ID = t.WindowID
  WHERE t.WindowID = WindowID AND t.StateID = 4 ORDER BY t.StateDate, t.ID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_GetSectorList(WindowID INT)
BEGIN
  SELECT t.ID, t.Number, s.ServiceName, t.WindowID, t.StateID, tw.Number AS WindowNumber
  FROM adm.Window w JOIN tic.Ticket t ON t.SectorID = w.SectorID AND t.WindowGroupID = w.WindowGroupID
  JOIN adm.Service s ON s.ID = t.ServiceID LEFT JOIN adm.Window tw ON tw.ID = t.WindowID
  WHERE w.ID = WindowID AND t.StateID IN (1, 2, 3, 4) ORDER BY t.OrderDate, t.ID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_FindTicketByNumber(WindowID INT, TicketNumber VARCHAR(20))
BEGIN
  SELECT t.ID, t.Number, s.ServiceName, t.WindowID, t.StateID, tw.Number AS WindowNumber
  FROM tic.Ticket t JOIN adm.Service s ON s.ID = t.ServiceID LEFT JOIN adm.Window tw ON tw.ID = t.WindowID
  WHERE t.Number = TicketNumber AND t.CreateDate >= CURDATE()
    AND t.PlaceID = (SELECT g.PlaceID FROM adm.Window w JOIN adm.WindowGroup g ON g.ID = w.WindowGroupID WHERE w.ID = WindowID)
  ORDER BY t.ID DESC;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_Login(WindowID INT, UserID INT)
BEGIN
  UPDATE adm.Window w SET w.StateID = 2, w.UserID = UserID, w.LoginDate = NOW(), w.LastActivity = NOW() WHERE w.ID = WindowID;
  IF ROW_COUNT() > 0 THEN
    INSERT INTO tic.WindowHistory (WindowID, UserID, StateID) VALUES (WindowID, UserID, 2);
    INSERT INTO tic.WindowWorkTime (WindowID, UserID) VALUES (WindowID, UserID);
  END IF;
  SELECT w.WindowShowModeID, w.IP, w.Port, w.WindowMonitorSystemID, w.Number FROM adm.Window w WHERE w.ID = WindowID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_Logout(WindowID INT, UserID INT)
BEGIN
  UPDATE adm.Window w SET w.StateID = 1, w.UserID = NULL, w.LastActivity = NOW() WHERE w.ID = WindowID;
  IF ROW_COUNT() > 0 THEN
    INSERT INTO tic.WindowHistory (WindowID, UserID, StateID) VALUES (WindowID, UserID, 1);
  END IF;
  SELECT w.WindowShowModeID, w.IP, w.Port, w.WindowMonitorSystemID, w.Number FROM adm.Window w WHERE w.ID = WindowID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_GetCurrentActiveTicket(WindowID INT)
BEGIN
  SELECT w.WindowMonitorSystemID, w.IP, w.Port, t.ID, t.Number, s.ServiceName, w.ID AS WindowID, t.StateID, w.Number AS WindowNumber
  FROM adm.Window w JOIN tic.Ticket t ON t.ID = w.CurrentTicketID JOIN adm.Service s ON s.ID = t.ServiceID
  WHERE w.ID = WindowID;
END//

-- Вызов следующего талона: отбор (QueueType 2 — очередь самого окна, иначе очередь группы окон на участке окна),
-- вызов к окну и строка талона: ID, Number, ServiceName, ServiceID
CREATE OR REPLACE PROCEDURE tic.WindowData_NextCall(WindowID INT, TicketID BIGINT)
BEGIN
  IF TicketID IS NOT NULL THEN
    UPDATE tic.Ticket t SET t.StateID = 2, t.WindowID = WindowID, t.StateDate = NOW() WHERE t.ID = TicketID;
    UPDATE adm.Window w SET w.CurrentTicketID = TicketID WHERE w.ID = WindowID;
  END IF;
  SELECT t.ID, t.Number, s.ServiceName, t.ServiceID FROM tic.Ticket t JOIN adm.Service s ON s.ID = t.ServiceID WHERE t.ID = TicketID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_NextServiceGroup(WindowID INT, QueueType INT, ServiceGroupID INT)
BEGIN
  DECLARE v_id BIGINT DEFAULT NULL;
  SELECT t.ID INTO v_id
  FROM adm.Window w JOIN tic.Ticket t ON (QueueType = 2 AND t.WindowID = w.ID)
       OR (QueueType <> 2 AND t.WindowGroupID = w.WindowGroupID AND t.SectorID = w.SectorID AND (t.WindowID IS NULL OR t.WindowID = w.ID))
  JOIN adm.Service s ON s.ID = t.ServiceID
  WHERE w.ID = WindowID AND (ServiceGroupID IS NULL OR s.ServiceGroupID = ServiceGroupID)
    AND (t.StateID = 1 OR (t.StateID = 4 AND t.HoldOverEndDate <= NOW()))
  ORDER BY t.OrderDate, t.ID LIMIT 1 FOR UPDATE;
  CALL tic.WindowData_NextCall(WindowID, v_id);
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_Next(WindowID INT, QueueType INT)
BEGIN
  CALL tic.WindowData_NextServiceGroup(WindowID, QueueType, NULL);
END//

-- Новый алгоритм: талоны этапов услуг, направленные на участок окна (или на само окно)
CREATE OR REPLACE PROCEDURE tic.WindowData_NextExt(WindowID INT)
BEGIN
  DECLARE v_id BIGINT DEFAULT NULL;
  SELECT t.ID INTO v_id
  FROM adm.Window w JOIN tic.Ticket t ON t.SectorID = w.SectorID AND (t.WindowID IS NULL OR t.WindowID = w.ID)
  WHERE w.ID = WindowID AND t.ServiceStageID IS NOT NULL AND (t.StateID = 1 OR (t.StateID = 4 AND t.HoldOverEndDate <= NOW()))
  ORDER BY t.OrderDate, t.ID LIMIT 1 FOR UPDATE;
  CALL tic.WindowData_NextCall(WindowID, v_id);
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_CallTicket(TicketID BIGINT, WindowID INT)
BEGIN
  UPDATE tic.Ticket t SET t.StateID = 2, t.WindowID = WindowID, t.StateDate = NOW() WHERE t.ID = TicketID;
  UPDATE adm.Window w SET w.CurrentTicketID = TicketID WHERE w.ID = WindowID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_TakeHoldOver(WindowID INT, TicketID BIGINT)
BEGIN
  CALL tic.WindowData_CallTicket(TicketID, WindowID);
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_Start(TicketID BIGINT)
BEGIN
  UPDATE tic.Ticket t SET t.StateID = 3, t.StateDate = NOW() WHERE t.ID = TicketID;
END//

-- Талон покидает окно: окно освобождается
CREATE OR REPLACE PROCEDURE tic.WindowData_Release(TicketID BIGINT)
BEGIN
  UPDATE adm.Window w SET w.CurrentTicketID = NULL WHERE w.CurrentTicketID = TicketID;
END//

-- Старый алгоритм: StateID 1 — на следующую группу окон маршрута (участок или окно), 200 — в архив
CREATE OR REPLACE PROCEDURE tic.WindowData_Complete(TicketID BIGINT, StateID INT, WindowGroupID INT, WindowID INT, SectorID INT)
BEGIN
  UPDATE tic.Ticket t LEFT JOIN adm.Window w ON w.ID = WindowID
  SET t.StateID = StateID, t.StateDate = NOW(), t.TimeProcessing = 0,
      t.WindowGroupID = IF(StateID = 1 AND WindowGroupID IS NOT NULL, WindowGroupID, t.WindowGroupID),
      t.SectorID = IF(StateID = 1 AND WindowGroupID IS NOT NULL, COALESCE(SectorID, w.SectorID), t.SectorID),
      t.WindowID = IF(StateID = 1, WindowID, t.WindowID),
      t.OrderDate = IF(StateID = 1, NOW(), t.OrderDate)
  WHERE t.ID = TicketID;
  CALL tic.WindowData_Release(TicketID);
END//

-- Новый алгоритм: переход на следующий этап услуги (участок или окно места) или в архив
CREATE OR REPLACE PROCEDURE tic.WindowData_CompleteExt(TicketID BIGINT, PlaceID INT, StateID INT, WindowID INT, SectorID INT, ServiceStageID INT)
BEGIN
  UPDATE tic.Ticket t
  SET t.StateID = StateID, t.StateDate = NOW(), t.TimeProcessing = 0, t.PlaceID = PlaceID,
      t.ServiceStageID = COALESCE(ServiceStageID, t.ServiceStageID),
      t.SectorID = IF(StateID = 1, COALESCE(SectorID, t.SectorID), t.SectorID),
      t.WindowID = IF(StateID = 1, WindowID, t.WindowID),
      t.OrderDate = IF(StateID = 1, NOW(), t.OrderDate)
  WHERE t.ID = TicketID;
  CALL tic.WindowData_Release(TicketID);
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_Refuse(TicketID BIGINT)
BEGIN
  UPDATE tic.Ticket t SET t.StateID = 100, t.StateDate = NOW() WHERE t.ID = TicketID;
  CALL tic.WindowData_Release(TicketID);
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_RefuseComplete(TicketHistoryID BIGINT, TicketRefuseReasonID INT, Comment VARCHAR(1000))
BEGIN
  UPDATE tic.TicketHistory h SET h.RefuseReasonID = TicketRefuseReasonID, h.Comment = Comment WHERE h.ID = TicketHistoryID;
END//

-- Отложить: HoldOverCount 0 — в отложенные окна (WindowID), иначе обратно в очередь через Minutes минут
CREATE OR REPLACE PROCEDURE tic.WindowData_HoldOver(TicketID BIGINT, StateID INT, WindowID INT, HoldOverCount BIGINT, Minutes BIGINT, TimeProcessing INT)
BEGIN
  UPDATE tic.Ticket t
  SET t.StateID = StateID, t.StateDate = NOW(), t.WindowID = WindowID,
      t.HoldOverCount = IF(HoldOverCount > 0, HoldOverCount, t.HoldOverCount),
      t.HoldOverEndDate = IF(HoldOverCount > 0, NOW() + INTERVAL Minutes MINUTE, NULL),
      t.TimeProcessing = t.TimeProcessing + TimeProcessing
  WHERE t.ID = TicketID;
  CALL tic.WindowData_Release(TicketID);
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_GetHoldOverInfo(TicketID BIGINT)
BEGIN
  SELECT t.HoldOverCount, COALESCE(g.HoldOverCount, 0) AS MaxHoldOverCount, COALESCE(g.HoldOverMinutes, 0) AS HoldOverMinutes
  FROM tic.Ticket t LEFT JOIN adm.WindowGroup g ON g.ID = t.WindowGroupID WHERE t.ID = TicketID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_GetSpeakingSettings(TicketID BIGINT, WindowID INT)
BEGIN
  SELECT t.Number AS TicketNumber, w.Number AS WindowNumber, g.VoicePattern, t.WindowGroupID AS TicketWindowGroupID,
         w.WindowGroupID AS WindowWindowGroupID, t.StateID, g.IsNewAlg
  FROM tic.Ticket t JOIN adm.Window w ON w.ID = WindowID JOIN adm.WindowGroup g ON g.ID = w.WindowGroupID
  WHERE t.ID = TicketID;
  SELECT m.IP, m.Port FROM adm.Monitor m JOIN adm.Window w ON w.SectorID = m.SectorID
  WHERE w.ID = WindowID AND m.Speak = 1;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_WriteQueueTime(TicketID BIGINT, WindowGroupID INT, WindowID INT, ServiceID INT, serviceStageID INT)
BEGIN
  INSERT INTO tic.TicketQueueTime (TicketID, WindowGroupID, WindowID, ServiceID, ServiceStageID, QueueTime)
  SELECT t.ID, WindowGroupID, WindowID, ServiceID, serviceStageID, tic.AsInt(TIMESTAMPDIFF(SECOND, t.OrderDate, NOW()))
  FROM tic.Ticket t WHERE t.ID = TicketID;
END//

-- Пауза и возобновление: 0 — выполнено, -1 — окно не в том состоянии
CREATE OR REPLACE PROCEDURE tic.WindowData_Pause(WindowID INT)
BEGIN
  UPDATE adm.Window w SET w.StateID = 3, w.LastActivity = NOW() WHERE w.ID = WindowID AND w.StateID IN (2, 5);
  IF ROW_COUNT() > 0 THEN
    INSERT INTO tic.WindowHistory (WindowID, UserID, StateID) SELECT w.ID, w.UserID, 3 FROM adm.Window w WHERE w.ID = WindowID;
    SELECT 0;
  ELSE
    SELECT -1;
  END IF;
END//

CREATE OR REPLACE PROCEDURE tic.WindowData_Resume(WindowID INT)
BEGIN
  UPDATE adm.Window w SET w.StateID = 5, w.LastActivity = NOW() WHERE w.ID = WindowID AND w.StateID = 3;
  IF ROW_COUNT() > 0 THEN
    INSERT INTO tic.WindowHistory (WindowID, UserID, StateID) SELECT w.ID, w.UserID, 5 FROM adm.Window w WHERE w.ID = WindowID;
    SELECT 0;
  ELSE
    SELECT -1;
  END IF;
END//

-- Продлевает отрезок работы окна текущего входа (или начинает новый)
CREATE OR REPLACE PROCEDURE tic.WindowData_WriteWorkTime(WindowID INT)
BEGIN
  DECLARE v_id BIGINT DEFAULT NULL;
  SELECT MAX(wt.ID) INTO v_id FROM tic.WindowWorkTime wt JOIN adm.Window w ON w.ID = wt.WindowID
  WHERE wt.WindowID = WindowID AND wt.StartDate >= COALESCE(w.LoginDate, CURDATE());
  IF v_id IS NULL THEN
    INSERT INTO tic.WindowWorkTime (WindowID, UserID) SELECT w.ID, w.UserID FROM adm.Window w WHERE w.ID = WindowID;
  ELSE
    UPDATE tic.WindowWorkTime wt SET wt.EndDate = NOW() WHERE wt.ID = v_id;
  END IF;
END//

-- Контекст действия окна: окно (и талон, если он указан)
CREATE OR REPLACE PROCEDURE tic.WindowExecutionContext_Load(TicketID BIGINT, WindowID INT, WindowActionID INT)
BEGIN
  SELECT w.UserID, CAST(NULL AS CHAR(36)) AS WindowSubActionID, g.QueueType, w.WindowMonitorSystemID, w.IP, w.Port,
         w.WindowShowModeID, w.CurrentTicketID, g.MaxIdleTime, g.MaxWaitingTime, g.MaxProcessingTime,
         NOW() AS CurrentServerDate, COALESCE(w.LastActivity, NOW()) AS LastActivity, w.WindowGroupID, w.SectorID,
         g.IsNewAlg, w.ServiceGroupID, w.Number
  FROM adm.Window w JOIN adm.WindowGroup g ON g.ID = w.WindowGroupID WHERE w.ID = WindowID;
  IF TicketID IS NOT NULL THEN
    SELECT t.Number, t.WindowID, t.WindowGroupID, t.StateID, s.ServiceName,
           (SELECT r.ToWindowGroupID FROM tic.TicketRoute r WHERE r.TicketID = t.ID AND r.FromWindowGroupID = t.WindowGroupID
              AND r.CompleteModeID <> 5 ORDER BY r.ID LIMIT 1) AS ToWindowGroupID,
           (SELECT r.ToSectorID FROM tic.TicketRoute r WHERE r.TicketID = t.ID AND r.FromWindowGroupID = t.WindowGroupID
              AND r.CompleteModeID <> 5 ORDER BY r.ID LIMIT 1) AS ToSectorID,
           s.ServiceRouteTypeID, t.TimeProcessing, t.SectorID, t.ServiceID, t.PlaceID,
           st.ID AS ServiceStageID, st.Name AS ServiceStageName, st.CompletationTypeID AS ServiceStageCompletationTypeID,
           st.MaxWaitingTime, st.MaxExecutingTime
    FROM tic.Ticket t JOIN adm.Service s ON s.ID = t.ServiceID LEFT JOIN adm.ServiceStage st ON st.ID = t.ServiceStageID
    WHERE t.ID = TicketID;
  END IF;
END//

-- ===== История талона =====
CREATE OR REPLACE PROCEDURE tic.TicketHistoryData_WriteSystemAction(ServiceID INT, ServiceStageID INT, TicketID BIGINT, ActionID INT, WindowGroupID INT)
BEGIN
  INSERT INTO tic.TicketHistory (TicketID, ActionID, StateID, ServiceID, ServiceStageID, PlaceID, WindowGroupID, SectorID, WindowID)
  SELECT t.ID, ActionID, t.StateID, ServiceID, ServiceStageID, t.PlaceID, WindowGroupID, t.SectorID, t.WindowID
  FROM tic.Ticket t WHERE t.ID = TicketID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketHistoryData_WriteWindowAction(ServiceID INT, ServiceStageID INT, TicketID BIGINT, WindowActionID INT,
  WindowID INT, ProcessingTime INT, IdleTime INT, UserID INT)
BEGIN
  INSERT INTO tic.TicketHistory (TicketID, ActionID, StateID, ServiceID, ServiceStageID, PlaceID, WindowGroupID, SectorID, WindowID, UserID,
    CurrentWindowTicketID, ProcessingTime, IdleTime)
  SELECT t.ID, WindowActionID, t.StateID, ServiceID, ServiceStageID, t.PlaceID, w.WindowGroupID, w.SectorID, w.ID, UserID,
    w.CurrentTicketID, ProcessingTime, IdleTime
  FROM tic.Ticket t JOIN adm.Window w ON w.ID = WindowID WHERE t.ID = TicketID;
  SELECT LAST_INSERT_ID();
  UPDATE adm.Window w SET w.LastActivity = NOW() WHERE w.ID = WindowID;
END//

-- Действие менеджера: новое состояние талона; IsClearTicketAttr — снять привязку к окну (возврат в очередь).
-- Возвращает 1, если талон был в работе
CREATE OR REPLACE PROCEDURE tic.TicketHistoryData_WriteManagerAction(TicketId BIGINT, UserID INT, TicketActionID INT, TicketStatusID INT, IsClearTicketAttr TINYINT(1))
BEGIN
  UPDATE tic.Ticket t
  SET t.StateID = TicketStatusID, t.StateDate = NOW(), t.WindowID = IF(IsClearTicketAttr, NULL, t.WindowID),
      t.HoldOverEndDate = IF(IsClearTicketAttr, NULL, t.HoldOverEndDate)
  WHERE t.ID = TicketId AND t.StateID IN (1, 2, 3, 4);
  IF ROW_COUNT() > 0 THEN
    CALL tic.WindowData_Release(TicketId);
    INSERT INTO tic.TicketHistory (TicketID, ActionID, StateID, ServiceID, ServiceStageID, PlaceID, WindowGroupID, SectorID, UserID)
    SELECT t.ID, TicketActionID, t.StateID, t.ServiceID, t.ServiceStageID, t.PlaceID, t.WindowGroupID, t.SectorID, UserID
    FROM tic.Ticket t WHERE t.ID = TicketId;
    SELECT 1;
  ELSE
    SELECT 0;
  END IF;
END//

-- ===== Киоск =====
CREATE OR REPLACE PROCEDURE tic.TicketStallData_GetSettings(TicketStallID INT)
BEGIN
  SELECT tt.Name, tt.WindowCloseTimeout, tt.IdleTimeout, v.Name AS ViewName
  FROM adm.TicketStall ts JOIN adm.TicketStallType tt ON tt.ID = ts.TicketStallTypeID
  JOIN adm.TicketStallView v ON v.ID = tt.TicketStallViewID WHERE ts.ID = TicketStallID;
  SELECT s.ID, s.ServiceName, s.IsRequireScan, a.IsSecondary
  FROM adm.TicketStall ts JOIN adm.TicketStallTypeService tts ON tts.TicketStallTypeID = ts.TicketStallTypeID
  JOIN adm.Service s ON s.ID = tts.ServiceID JOIN adm.TicketStallAction a ON a.SystemID = s.TicketStallActionID
  WHERE ts.ID = TicketStallID AND s.IsActive = 1 ORDER BY tts."Order", s.ID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketStallData_UpdateLastActivity(TicketStallID INT)
BEGIN
  UPDATE adm.TicketStall ts SET ts.LastActivity = NOW() WHERE ts.ID = TicketStallID;
  SELECT IF(EXISTS(SELECT 1 FROM adm.TicketStall ts WHERE ts.ID = TicketStallID), 'Working', 'NotWorking') AS Status;
END//

-- Строка созданного талона: ID, CreateDate, SectorFullName, PlaceName, WindowNumber
CREATE OR REPLACE PROCEDURE tic.TicketStallData_CreatedTicket(TicketID BIGINT)
BEGIN
  SELECT t.ID, t.CreateDate, sc.FullName AS SectorFullName, p.Name AS PlaceName, w.Number AS WindowNumber
  FROM tic.Ticket t JOIN adm.Place p ON p.ID = t.PlaceID LEFT JOIN adm.Sector sc ON sc.ID = t.SectorID
  LEFT JOIN adm.Window w ON w.ID = t.WindowID WHERE t.ID = TicketID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketStallData_CreateTicket(Number VARCHAR(20), WindowGroupID INT, WindowID INT, PlaceID INT, SectorID INT, ServiceID INT)
BEGIN
  INSERT INTO tic.Ticket (Number, OriginalServiceID, ServiceID, PlaceID, WindowGroupID, SectorID, WindowID, StateID)
  VALUES (Number, ServiceID, ServiceID, PlaceID, WindowGroupID, SectorID, WindowID, 1);
  CALL tic.TicketStallData_CreatedTicket(LAST_INSERT_ID());
END//

CREATE OR REPLACE PROCEDURE tic.TicketStallData_CreateTicketExt(TicketNumber VARCHAR(20), PlaceID INT, ServiceID INT, ServiceStageID INT, SectorID INT, WindowID INT)
BEGIN
  INSERT INTO tic.Ticket (Number, OriginalServiceID, ServiceID, ServiceStageID, PlaceID, SectorID, WindowID, StateID)
  VALUES (TicketNumber, ServiceID, ServiceID, ServiceStageID, PlaceID, SectorID, WindowID, 1);
  CALL tic.TicketStallData_CreatedTicket(LAST_INSERT_ID());
END//

CREATE OR REPLACE PROCEDURE tic.TicketStallData_GetRoutes(ServiceID INT)
BEGIN
  SELECT r.ToWindowGroupID, p.Name AS PlaceName, p.ID AS PlaceID, r.FromWindowGroupID
  FROM adm.ServiceRoute r JOIN adm.WindowGroup g ON g.ID = r.ToWindowGroupID JOIN adm.Place p ON p.ID = g.PlaceID
  WHERE r.ServiceID = ServiceID ORDER BY r.ID;
  SELECT DISTINCT r.ToWindowGroupID, sc.ID AS SectorID, sc.FullName AS SectorFullName
  FROM adm.ServiceRoute r JOIN adm.Window w ON w.WindowGroupID = r.ToWindowGroupID JOIN adm.Sector sc ON sc.ID = w.SectorID
  WHERE r.ServiceID = ServiceID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketStallData_WriteRoute(TicketID BIGINT, FromWindowGroupID INT, ToWindowGroupID INT, ToSectorID INT)
BEGIN
  CALL tic.TicketRouteData_WriteRoute(TicketID, FromWindowGroupID, ToWindowGroupID, ToSectorID, NULL, 2);
END//

CREATE OR REPLACE PROCEDURE tic.TicketStallExecutionContext_Load(TicketStallID INT, ServiceID INT)
BEGIN
  SELECT tt.Name FROM adm.TicketStall ts JOIN adm.TicketStallType tt ON tt.ID = ts.TicketStallTypeID
  JOIN adm.TicketStallTypeService tts ON tts.TicketStallTypeID = tt.ID AND tts.ServiceID = ServiceID
  WHERE ts.ID = TicketStallID;
  SELECT s.TicketStallActionID, s.ExtTicketStallActionID, s.WindowGroupID, g.Name AS WindowGroupName, g.Type AS WindowGroupType,
         s.IsExtended, s.ServiceName, s.PlaceID, q.NextResetTime, NOW() AS CurrentTime, q.ID AS QueueID, q.QueueName,
         q.QueuePrefix, q.StartValue, q.EndValue, s.ServiceRouteTypeID
  FROM adm.Service s JOIN adm.WindowGroup g ON g.ID = s.WindowGroupID JOIN adm.Queue q ON q.ID = s.QueueID
  WHERE s.ID = ServiceID AND s.IsActive = 1;
END//

CREATE OR REPLACE PROCEDURE tic.TicketStallExecutionContextExt_Load(ServiceID INT)
BEGIN
  SELECT s.ServiceName, NOW() AS CurrentServerTime, q.StartValue, q.EndValue, q.ID AS QueueID, q.NextResetTime, q.QueuePrefix, q.QueueName
  FROM adm.Service s JOIN adm.Queue q ON q.ID = s.QueueID WHERE s.ID = ServiceID;
  SELECT st.ID, st.Name, st.DestinationTypeID FROM adm.ServiceStage st WHERE st.ServiceID = ServiceID ORDER BY st."Order", st.ID LIMIT 1;
END//

-- Переносит дату обнуления счётчика очереди на следующие сутки; Result не пуст у того, кто перенёс
CREATE OR REPLACE PROCEDURE tic.TicketStall_UpdateDate(QueueID INT, NextResetTime DATETIME)
BEGIN
  UPDATE adm.Queue q SET q.NextResetTime = CAST(CURDATE() + INTERVAL 1 DAY AS DATETIME) WHERE q.ID = QueueID AND q.NextResetTime = NextResetTime;
  SELECT IF(ROW_COUNT() > 0, tic.AsInt(1), NULL) AS Result;
END//

-- ===== Табло и загрузка =====
CREATE OR REPLACE PROCEDURE tic.WindowQueueData_GetMonitorSettings(MonitorID VARCHAR(100))
BEGIN
  -- каждый запрос табло — его активность (панель неисправностей, MonitorMaxIdleTime)
  UPDATE adm.Monitor m SET m.LastActivity = NOW() WHERE m.ID = MonitorID;
  SELECT m.ID, m.SectorID, sc.FullName AS SectorFullName, sc.FirstName AS SectorFirstName, sc.LastName AS SectorLastName,
         p.Name AS PlaceName, m.WindowID, m.MonitorQueueModeID, w.Number AS WindowNumber, mt.Code, m.MonitorTypeID, p.ID AS PlaceID
  FROM adm.Monitor m JOIN adm.Sector sc ON sc.ID = m.SectorID JOIN adm.Place p ON p.ID = sc.PlaceID
  JOIN adm.MonitorType mt ON mt.ID = m.MonitorTypeID LEFT JOIN adm.Window w ON w.ID = m.WindowID
  WHERE m.ID = MonitorID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowQueueData_GetAttributes(MonitorTypeID INT, PlaceID INT)
BEGIN
  SELECT v.Name, v.Value FROM adm.MonitorAttributeValue v WHERE v.MonitorTypeID = MonitorTypeID AND v.PlaceID = PlaceID;
END//

CREATE OR REPLACE PROCEDURE tic.WindowQueueData_WindowGetList(WindowID INT)
BEGIN
  SELECT t.Number, t.StateID FROM tic.Ticket t WHERE t.WindowID = WindowID AND t.StateID IN (1, 2, 3) ORDER BY t.StateID DESC, t.OrderDate, t.ID;
END//

-- Талоны группы окон и участка окна, а также идущие к ним по маршруту; ExtNumber — номер окна, где талон сейчас
CREATE OR REPLACE PROCEDURE tic.WindowQueueData_WindowGetListFromRoute(WindowID INT, SectorID INT)
BEGIN
  SELECT NOW() AS ServerDate;
  SELECT t.Number, COALESCE(tw.Number, 0) AS ExtNumber, t.StateID, t.OrderDate
  FROM adm.Window w JOIN tic.Ticket t ON t.StateID IN (1, 2, 3, 4) LEFT JOIN adm.Window tw ON tw.ID = t.WindowID
  WHERE w.ID = WindowID AND ((t.WindowGroupID = w.WindowGroupID AND t.SectorID = SectorID)
     OR EXISTS (SELECT 1 FROM tic.TicketRoute r WHERE r.TicketID = t.ID AND r.ToWindowGroupID = w.WindowGroupID
                AND (r.ToSectorID IS NULL OR r.ToSectorID = SectorID) AND r.CompleteModeID <> 5))
  ORDER BY t.OrderDate, t.ID;
END//

-- Талоны участка: сначала вызванные и обслуживаемые у окон, затем ожидающие
CREATE OR REPLACE PROCEDURE tic.WindowQueueData_SectorGetList(SectorID INT)
BEGIN
  SELECT NOW() AS ServerDate;
  SELECT w.Number AS WindowNumber, t.Number, t.StateID, t.OrderDate
  FROM tic.Ticket t JOIN adm.Window w ON w.ID = t.WindowID WHERE t.SectorID = SectorID AND t.StateID IN (2, 3) ORDER BY t.StateDate DESC;
  SELECT w.Number AS WindowNumber, t.Number, t.StateID, t.OrderDate
  FROM tic.Ticket t LEFT JOIN adm.Window w ON w.ID = t.WindowID WHERE t.SectorID = SectorID AND t.StateID = 1 ORDER BY t.OrderDate, t.ID;
END//

-- Окна группы (открытые, если WithOpenWindows) с числом обслуженных за сутки и числом ожидающих у окна талонов
CREATE OR REPLACE PROCEDURE tic.WindowQueueData_GetWindowsInfo(WindowGroupID INT, WithOpenWindows TINYINT(1))
BEGIN
  SELECT w.ID, tic.AsInt((SELECT COUNT(*) FROM tic.TicketHistory h WHERE h.WindowID = w.ID AND h.ActionID = 3 AND h.CreateDate >= CURDATE())) AS PeopleCompleted
  FROM adm.Window w WHERE w.WindowGroupID = WindowGroupID AND (NOT WithOpenWindows OR w.StateID IN (2, 5)) ORDER BY w.Number;
  SELECT t.WindowID, tic.AsInt(COUNT(*)) AS PeopleCount FROM tic.Ticket t
  WHERE t.WindowGroupID = WindowGroupID AND t.WindowID IS NOT NULL AND t.StateID = 1 GROUP BY t.WindowID;
END//

-- Участки группы окон: число окон, ожидающих талонов и талонов, вернущихся в очередь из отложенных
CREATE OR REPLACE PROCEDURE tic.WindowQueueData_GetSectorInfo(WindowGroupID INT, WithOpenWindows TINYINT(1))
BEGIN
  SELECT w.SectorID, tic.AsInt(COUNT(*)) AS WindowCount FROM adm.Window w
  WHERE w.WindowGroupID = WindowGroupID AND (NOT WithOpenWindows OR w.StateID IN (2, 5)) GROUP BY w.SectorID ORDER BY w.SectorID;
  SELECT t.SectorID, tic.AsInt(COUNT(*)) AS SectorTickets FROM tic.Ticket t
  WHERE t.WindowGroupID = WindowGroupID AND t.StateID = 1 GROUP BY t.SectorID;
  SELECT t.SectorID, tic.AsInt(COUNT(*)) AS SectorTickets FROM tic.Ticket t
  WHERE t.WindowGroupID = WindowGroupID AND t.StateID = 4 AND t.HoldOverEndDate IS NOT NULL GROUP BY t.SectorID;
END//

-- ===== Этапы услуги (новый алгоритм) =====
CREATE OR REPLACE PROCEDURE tic.ServiceStageData_GetNextStage(ServiceID INT, ServiceStageID INT)
BEGIN
  SELECT st.ID, st.Name, st.TimeOfHistory, st.CompletationTypeID, st.DestinationTypeID, st.MaxWaitingTime, st.MaxExecutingTime
  FROM adm.ServiceStage cur JOIN adm.ServiceStage st ON st.ServiceID = cur.ServiceID
   AND (st."Order" > cur."Order" OR (st."Order" = cur."Order" AND st.ID > cur.ID))
  WHERE cur.ID = ServiceStageID AND cur.ServiceID = ServiceID ORDER BY st."Order", st.ID LIMIT 1;
END//

-- Участки этапа по возрастанию числа ожидающих на открытое окно
CREATE OR REPLACE PROCEDURE tic.ServiceStageData_GetSectors(ServiceID INT, ServiceStageID INT)
BEGIN
  SELECT sc.ID, sc.FullName, p.ID AS PlaceID, p.Name AS PlaceName,
         tic.AsInt((SELECT COUNT(*) FROM adm.Window w WHERE w.SectorID = sc.ID)) AS WindowCount,
         tic.AsInt((SELECT COUNT(*) FROM adm.Window w WHERE w.SectorID = sc.ID AND w.StateID IN (2, 5))) AS OpenWindowCount
  FROM adm.ServiceStageSector ss JOIN adm.ServiceStage st ON st.ID = ss.ServiceStageID AND st.ServiceID = ServiceID
  JOIN adm.Sector sc ON sc.ID = ss.SectorID JOIN adm.Place p ON p.ID = sc.PlaceID
  WHERE ss.ServiceStageID = ServiceStageID
  ORDER BY (SELECT COUNT(*) FROM tic.Ticket t WHERE t.SectorID = sc.ID AND t.StateID = 1)
         / GREATEST(1, (SELECT COUNT(*) FROM adm.Window w WHERE w.SectorID = sc.ID AND w.StateID IN (2, 5))), sc.ID;
END//

CREATE OR REPLACE PROCEDURE tic.ServiceStageData_GetWindows(ServiceID INT, ServiceStageID INT)
BEGIN
  SELECT w.ID, w.Number, sc.ID AS SectorID, sc.FullName AS SectorFullName, p.ID AS PlaceID, p.Name AS PlaceName, w.StateID AS State,
         tic.AsInt((SELECT COUNT(*) FROM tic.Ticket t WHERE t.WindowID = w.ID AND t.StateID = 1)) AS PeopleCount
  FROM adm.ServiceStageSector ss JOIN adm.ServiceStage st ON st.ID = ss.ServiceStageID AND st.ServiceID = ServiceID
  JOIN adm.Window w ON w.SectorID = ss.SectorID JOIN adm.Sector sc ON sc.ID = w.SectorID JOIN adm.Place p ON p.ID = sc.PlaceID
  WHERE ss.ServiceStageID = ServiceStageID ORDER BY w.Number;
END//

-- ===== Маршрут талона =====
CREATE OR REPLACE PROCEDURE tic.TicketRouteData_SetRouteSector(TicketID BIGINT, FromWindowGroupID INT, ToWindowGroupID INT, ToSectorID INT)
BEGIN
  UPDATE tic.TicketRoute r SET r.ToSectorID = ToSectorID
  WHERE r.TicketID = TicketID AND r.FromWindowGroupID = FromWindowGroupID AND r.ToWindowGroupID = ToWindowGroupID;
  SELECT sc.FullName FROM adm.Sector sc WHERE sc.ID = ToSectorID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketRouteData_SetRouteWindow(TicketID BIGINT, FromWindowGroupID INT, ToWindowGroupID INT, ToWindowID INT)
BEGIN
  UPDATE tic.TicketRoute r SET r.ToWindowID = ToWindowID
  WHERE r.TicketID = TicketID AND r.FromWindowGroupID = FromWindowGroupID AND r.ToWindowGroupID = ToWindowGroupID;
  SELECT w.Number FROM adm.Window w WHERE w.ID = ToWindowID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketRouteData_ClearWindowAndSector(TicketID BIGINT, FromWindowGroupID INT, ToWindowGroupID INT)
BEGIN
  UPDATE tic.TicketRoute r SET r.ToSectorID = NULL, r.ToWindowID = NULL
  WHERE r.TicketID = TicketID AND r.FromWindowGroupID = FromWindowGroupID AND r.ToWindowGroupID = ToWindowGroupID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketRouteData_UpdateRouteCompleteMode(TicketID BIGINT, ToWindowGroupID INT, CompleteModeID INT)
BEGIN
  UPDATE tic.TicketRoute r SET r.CompleteModeID = CompleteModeID WHERE r.TicketID = TicketID AND r.ToWindowGroupID = ToWindowGroupID;
END//

CREATE OR REPLACE PROCEDURE tic.TicketRouteData_WriteRoute(TicketID BIGINT, FromWindowGroupID INT, ToWindowGroupID INT, ToSectorID INT, ToWindowID INT, CompleteModeID INT)
BEGIN
  INSERT INTO tic.TicketRoute (TicketID, FromWindowGroupID, ToWindowGroupID, ToSectorID, ToWindowID, CompleteModeID)
  VALUES (TicketID, FromWindowGroupID, ToWindowGroupID, ToSectorID, ToWindowID, CompleteModeID)
  ON DUPLICATE KEY UPDATE TicketRoute.ToSectorID = ToSectorID, TicketRoute.ToWindowID = ToWindowID, TicketRoute.CompleteModeID = CompleteModeID;
END//

-- ===== Пользователи =====
CREATE OR REPLACE PROCEDURE tic.UserData_UpdateRegistration(NtLogin VARCHAR(200), FIO VARCHAR(300))
BEGIN
  INSERT INTO tic."User" (NtLogin, FIO) VALUES (NtLogin, FIO)
  ON DUPLICATE KEY UPDATE "User".FIO = COALESCE(FIO, "User".FIO), "User".LastUpdate = NOW();
  SELECT u.ID FROM tic."User" u WHERE u.NtLogin = NtLogin;
END//

CREATE OR REPLACE PROCEDURE tic.UserData_GetUserID(NtLogin VARCHAR(200))
BEGIN
  SELECT u.ID FROM tic."User" u WHERE u.NtLogin = NtLogin;
END//

-- ===== Настройки =====
CREATE OR REPLACE PROCEDURE tic.SettingData_GetList()
BEGIN
  SELECT s."Key", s.Value FROM adm.Setting s;
END//

-- ===== Устройства =====
CREATE OR REPLACE PROCEDURE tic.RegisterDeviceData_FindMonitor(DeviceID VARCHAR(100), IP VARCHAR(50), Port INT)
BEGIN
  SELECT CONCAT('/QueueTable/Index/', m.ID) AS RedirectUrl FROM adm.Monitor m WHERE m.ID = DeviceID;
END//

CREATE OR REPLACE PROCEDURE log.RegisterDeviceData_Register(DeviceID VARCHAR(100), IP VARCHAR(50), Port INT)
BEGIN
  INSERT INTO log.DeviceLog (DeviceID, IP, Port) VALUES (DeviceID, IP, Port);
END//

CREATE OR REPLACE PROCEDURE log.FailedTicketData_RegisterTicket(TicketID BIGINT, FailedType VARCHAR(100))
BEGIN
  INSERT IGNORE INTO log.FailedTicket (TicketID, FailedType) VALUES (TicketID, FailedType);
END//

-- ===== Менеджер =====
CREATE OR REPLACE PROCEDURE mgm.ManagerData_GetTicketsList(StartDate DATETIME, TicketNumber VARCHAR(20), TicketID BIGINT)
BEGIN
  SELECT t.ID, t.Number, t.CreateDate AS PrintDate, s.ServiceName,
         COALESCE(CONCAT('Окно ', w.Number), sc.FullName, p.Name) AS Location, ts.Name AS StateName
  FROM tic.Ticket t JOIN adm.Service s ON s.ID = t.ServiceID JOIN adm.Place p ON p.ID = t.PlaceID
  LEFT JOIN adm.Sector sc ON sc.ID = t.SectorID LEFT JOIN adm.Window w ON w.ID = t.WindowID
  LEFT JOIN tic.TicketState ts ON ts.ID = t.StateID
  WHERE t.CreateDate >= StartDate AND (t.Number = TicketNumber OR t.ID = TicketID) ORDER BY t.ID DESC;
END//

CREATE OR REPLACE PROCEDURE mgm.ManagerData_GetHistory(TicketID BIGINT)
BEGIN
  SELECT t.ID, t.CreateDate, os.ServiceName AS OriginalServiceName, s.ServiceName AS CurrentServiceName, t.Number AS TicketNumber,
         ts.Name AS StatusName, tic.AsBit(t.StateID IN (1, 2, 3, 4)) AS IsActive, p.Name AS PlaceName, sc.FullName AS SectorFullName,
         w.Number AS WindowNumber
  FROM tic.Ticket t JOIN adm.Service s ON s.ID = t.ServiceID JOIN adm.Service os ON os.ID = t.OriginalServiceID
  JOIN adm.Place p ON p.ID = t.PlaceID LEFT JOIN adm.Sector sc ON sc.ID = t.SectorID LEFT JOIN adm.Window w ON w.ID = t.WindowID
  LEFT JOIN tic.TicketState ts ON ts.ID = t.StateID
  WHERE t.ID = TicketID;
  SELECT h.CreateDate AS ActionDate, a.Name AS ActionName, p.Name AS PlaceName, sc.FullName AS SectorFullName, w.Number AS WindowNumber,
         g.Type AS WindowType, IF(h.WindowID IS NOT NULL AND h.UserID IS NOT NULL, 'Окно', 'Система') AS Source,
         s.ServiceName, rr.Name AS RefuseReason, h.Comment AS ActionComment
  FROM tic.TicketHistory h LEFT JOIN tic.TicketAction a ON a.ID = h.ActionID LEFT JOIN adm.Place p ON p.ID = h.PlaceID
  LEFT JOIN adm.Sector sc ON sc.ID = h.SectorID LEFT JOIN adm.Window w ON w.ID = h.WindowID
  LEFT JOIN adm.WindowGroup g ON g.ID = h.WindowGroupID LEFT JOIN adm.Service s ON s.ID = h.ServiceID
  LEFT JOIN adm.RefuseReason rr ON rr.ID = h.RefuseReasonID
  WHERE h.TicketID = TicketID ORDER BY h.ID;
END//

DELIMITER ;
