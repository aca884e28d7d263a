-- Процедуры внешних систем (Ralbedor.ExternalSystems): турникеты, инфоматы, события ДАЛТЕЛИКС (QMS),
-- образование, медицина, дополнительные услуги банка.
-- Значения: TicketStatus (1 ожидает, 200 обслужен, >= 100 завершён), TicketRouteCompleteMode (1 завершён, 2 к прохождению),
-- WindowState (2 открыто, 5 возобновлено), TurnstileStatus (3 штатный режим, 4 не работает), TicketAction (2 начало, 3 конец обслуживания).
DELIMITER //

-- Талон активен: выдан сегодня и не завершён
CREATE OR REPLACE FUNCTION ext.IsActive(CreateDate DATETIME, StateID INT) RETURNS TINYINT(1)
  RETURN CreateDate >= CURDATE() AND StateID < 100//

-- ===== Турникеты =====
CREATE OR REPLACE PROCEDURE ext.TurnstileData_GetSettings(MonitorID VARCHAR(100), TurnstileID VARCHAR(100))
  SELECT g.Name, t.MonitorID FROM adm.Turnstile t JOIN adm.TurnstileGroup g ON g.ID = t.TurnstileGroupID
  WHERE t.ID = TurnstileID OR t.MonitorID = MonitorID LIMIT 1//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_LoadContext(TickeTID BIGINT, TurnstileID VARCHAR(100))
BEGIN
  SELECT g.FromPlaceID, g.ToPlaceID, t.MonitorID, g.WindowGroupID, p.MaxPeople
  FROM adm.Turnstile t JOIN adm.TurnstileGroup g ON g.ID = t.TurnstileGroupID LEFT JOIN adm.Place p ON p.ID = g.ToPlaceID
  WHERE t.ID = TurnstileID;
  SELECT t.PlaceID, t.WindowGroupID, w.Number, t.WindowID, t.StateID, s.FullName AS SectorFullName, t.CreateDate,
    tic.AsBit(COALESCE(a.AnalysisOfrine, 0)) AS AnalysisOfrine, tic.AsInt(COALESCE(a.Daltelix_pmnt, 0)) AS DALTELIX_pmnt,
    tic.AsInt(COALESCE(a.Nzpp_pmnt, 0)) AS NZPP_pmnt, tic.AsInt(COALESCE(a.Dms_pmnt, 0)) AS DMS_pmnt, p.Name AS PlaceName,
    t.LastPlaceID, tic.AsBit(COALESCE(a.TestInterrupted, 0)) AS TestInterrupted, t.ServiceID
  FROM tic.Ticket t LEFT JOIN adm.Window w ON w.ID = t.WindowID LEFT JOIN adm.Sector s ON s.ID = t.SectorID
    LEFT JOIN adm.Place p ON p.ID = t.PlaceID LEFT JOIN ext.TicketAttribute a ON a.TicketID = t.ID
  WHERE t.ID = TickeTID;
  SELECT r.FromWindowGroupID, r.ToWindowGroupID, r.ToSectorID, r.ToWindowID, r.CompleteModeID
  FROM tic.TicketRoute r WHERE r.TicketID = TickeTID ORDER BY r.ID;
END//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_GetPeopleCountInPlace(PlaceID INT)
  SELECT COUNT(*) FROM tic.Ticket t WHERE t.PlaceID = PlaceID AND ext.IsActive(t.CreateDate, t.StateID)//
-- Талоны, которым уже назначен сектор зоны медосмотра или тестирования, но которые туда ещё не вошли
CREATE OR REPLACE PROCEDURE ext.TurnstileData_GetRouteLoaded(MedicalWindowGroupID INT, TestWindowGroupID INT)
  SELECT r.ToWindowGroupID, tic.AsInt(COUNT(*)) AS Cnt FROM tic.TicketRoute r JOIN tic.Ticket t ON t.ID = r.TicketID
  WHERE r.ToWindowGroupID IN (MedicalWindowGroupID, TestWindowGroupID) AND r.ToSectorID IS NOT NULL AND r.CompleteModeID = 2
    AND COALESCE(t.WindowGroupID, 0) <> r.ToWindowGroupID AND ext.IsActive(t.CreateDate, t.StateID)
  GROUP BY r.ToWindowGroupID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetWindowGroup(TickeTID BIGINT, WindowGroupID INT, PlaceID INT, SectorID INT)
  UPDATE tic.Ticket t SET t.WindowGroupID = WindowGroupID, t.PlaceID = PlaceID, t.SectorID = SectorID, t.WindowID = NULL,
    t.StateID = 1, t.StateDate = NOW(), t.OrderDate = NOW() WHERE t.ID = TickeTID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetWindow(TicketID BIGINT, WindowGroupID INT, WindowID INT, PlaceID INT, SectorID INT)
  UPDATE tic.Ticket t SET t.WindowGroupID = WindowGroupID, t.WindowID = WindowID, t.PlaceID = PlaceID,
    t.SectorID = COALESCE(SectorID, (SELECT w.SectorID FROM adm.Window w WHERE w.ID = WindowID)),
    t.StateID = 1, t.StateDate = NOW(), t.OrderDate = NOW() WHERE t.ID = TicketID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetPlace(TickeTID BIGINT, PlaceID INT, StateID INT)
  UPDATE tic.Ticket t SET t.PlaceID = PlaceID, t.StateID = StateID, t.StateDate = NOW(),
    t.WindowGroupID = NULL, t.SectorID = NULL, t.WindowID = NULL WHERE t.ID = TickeTID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetSectorAndPlace(TickeTID BIGINT, SectorID INT, PlaceID INT)
  UPDATE tic.Ticket t SET t.SectorID = SectorID, t.PlaceID = PlaceID WHERE t.ID = TickeTID//
-- Варианты *Ext (режим AutoPassage): место меняется в начале прохода, прежнее запоминается до его завершения
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetWindowGroupExt(TicketID BIGINT, OldPlaceID INT, PlaceID INT, WindowGroupID INT, SectorID INT)
BEGIN
  CALL ext.TurnstileData_SetWindowGroup(TicketID, WindowGroupID, PlaceID, SectorID);
  UPDATE tic.Ticket t SET t.LastPlaceID = OldPlaceID WHERE t.ID = TicketID;
END//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetWindowExt(TicketID BIGINT, OldPlaceID INT, PlaceID INT, WindowGroupID INT, WindowID INT)
BEGIN
  CALL ext.TurnstileData_SetWindow(TicketID, WindowGroupID, WindowID, PlaceID, NULL);
  UPDATE tic.Ticket t SET t.LastPlaceID = OldPlaceID WHERE t.ID = TicketID;
END//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetPlaceExt(TickeTID BIGINT, OldPlaceID INT, PlaceID INT, StateID INT)
BEGIN
  CALL ext.TurnstileData_SetPlace(TickeTID, PlaceID, StateID);
  UPDATE tic.Ticket t SET t.LastPlaceID = OldPlaceID WHERE t.ID = TickeTID;
END//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_SetSectorAndPlaceExt(TickeTID BIGINT, SectorID INT, OldPlaceID INT, PlaceID INT)
  UPDATE tic.Ticket t SET t.SectorID = SectorID, t.PlaceID = PlaceID, t.LastPlaceID = OldPlaceID WHERE t.ID = TickeTID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_ClearLastPlace(TickeTID BIGINT)
  UPDATE tic.Ticket t SET t.LastPlaceID = NULL WHERE t.ID = TickeTID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_ToExludeRoute(TickeTID BIGINT, ToWindowGroupID INT)
  UPDATE tic.TicketRoute r SET r.CompleteModeID = 5 WHERE r.TicketID = TickeTID AND r.ToWindowGroupID = ToWindowGroupID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_UpdateRouteCompleteMode(TicketID BIGINT, FromWindowGroupID INT, ToWindowGroupID INT,
  "Mode" INT, ClearRouteAttributes TINYINT(1))
  UPDATE tic.TicketRoute r SET r.CompleteModeID = "Mode",
    r.ToSectorID = IF(ClearRouteAttributes, NULL, r.ToSectorID), r.ToWindowID = IF(ClearRouteAttributes, NULL, r.ToWindowID)
  WHERE r.TicketID = TicketID AND r.FromWindowGroupID = FromWindowGroupID AND r.ToWindowGroupID = ToWindowGroupID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_RemoveFromBankQueue(TicketID BIGINT)
  UPDATE tic.Ticket t SET t.WindowGroupID = NULL, t.SectorID = NULL, t.WindowID = NULL WHERE t.ID = TicketID AND t.WindowGroupID = 3//
-- Проход из места в место: прежняя запись закрывается, открывается новая
CREATE OR REPLACE PROCEDURE ext.TurnstileData_InsertPlaceLog(CreateDate DATETIME, TicketID BIGINT, PlaceID INT, FromPlaceID INT)
BEGIN
  UPDATE ext.PlaceLog l SET l.ExitDate = NOW() WHERE l.TicketID = TicketID AND l.ExitDate IS NULL;
  INSERT INTO ext.PlaceLog (TicketID, PlaceID, FromPlaceID) VALUES (TicketID, PlaceID, FromPlaceID);
END//
-- Признаки ДАЛТЕЛИКС заводятся у талона при первом событии
CREATE OR REPLACE PROCEDURE ext.TurnstileData_CreateTicket(TicketID BIGINT)
  INSERT IGNORE INTO ext.TicketAttribute (TicketID) VALUES (TicketID)//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_WriteToTicketHistoryStartingTesting(TicketID BIGINT, WindowGroupID INT, WindowID BIGINT)
BEGIN
  UPDATE tic.Ticket t SET t.StateID = 3, t.StateDate = NOW() WHERE t.ID = TicketID;
  INSERT INTO tic.TicketHistory (TicketID, ActionID, StateID, ServiceID, PlaceID, WindowGroupID, SectorID, WindowID)
  SELECT t.ID, 2, t.StateID, t.ServiceID, t.PlaceID, WindowGroupID, t.SectorID, WindowID FROM tic.Ticket t WHERE t.ID = TicketID;
END//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_TurnstileLifeless(TurnstileID VARCHAR(100))
  UPDATE adm.Turnstile t SET t.TurnstileStatusID = 4 WHERE t.ID = TurnstileID AND t.TurnstileStatusID = 3//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_TunrstileWorking(TurnstileID VARCHAR(100))
  UPDATE adm.Turnstile t SET t.TurnstileStatusID = 3 WHERE t.ID = TurnstileID AND t.TurnstileStatusID = 4//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_RefreshTurnstileMonitorActivity(TurnstileMonitorID VARCHAR(100))
  UPDATE adm.Turnstile t SET t.LastActivityMonitor = NOW() WHERE t.MonitorID = TurnstileMonitorID//
CREATE OR REPLACE PROCEDURE ext.TurnstileData_WriteLog(TurnstileActivityType INT, TurnstileID VARCHAR(100), TicketID BIGINT,
  CaseKind VARCHAR(50), CaseMessage VARCHAR(2000), IsSuccessful TINYINT(1))
  INSERT INTO ext.TurnstileLog (TurnstileActivityType, TurnstileID, TicketID, CaseKind, CaseMessage, IsSuccessful)
  VALUES (TurnstileActivityType, TurnstileID, TicketID, CaseKind, CaseMessage, IsSuccessful)//

-- ===== Инфоматы =====
CREATE OR REPLACE PROCEDURE ext.InfomatData_GetSettings(InfomatID INT)
BEGIN
  SELECT i.InfomatGroupID, i.CoordinateX, i.CoordinateY, i.Floor, g.PlaceID
  FROM adm.Infomat i JOIN adm.InfomatGroup g ON g.ID = i.InfomatGroupID WHERE i.ID = InfomatID;
  SELECT p.Name FROM adm.Infomat i JOIN adm.InfomatGroup g ON g.ID = i.InfomatGroupID JOIN adm.Place p ON p.ID = g.PlaceID
  WHERE i.ID = InfomatID;
END//
CREATE OR REPLACE PROCEDURE ext.InfomatData_UpdateLastActivity(InfomatID INT)
BEGIN
  UPDATE adm.Infomat i SET i.LastActivity = NOW() WHERE i.ID = InfomatID;
  SELECT 'Active' AS Status FROM adm.Infomat i WHERE i.ID = InfomatID;
END//
CREATE OR REPLACE PROCEDURE ext.InfomatData_LoadContext(TicketID BIGINT, InfomatID INT)
BEGIN
  SELECT w.Number AS WindowNumber, t.WindowGroupID, t.StateID, ts.Name AS TicketStatusName, t.PlaceID, p.Name AS PlaceName,
    s.FullName AS SectorFullName, sv.ServiceName, t.Number AS TicketNumber, a.ID AS ExtTicketID,
    a.Test_pmnt, a.Medicine_pmnt, a.Nzpp_pmnt, a.Daltelix_pmnt, a.Dms_pmnt, a.Dactylography_pass, a.Test_pass, a.Medicine_pass,
    a.Bank_pmnt, a.Dactylography_pmnt, a.AnalysisOfrine, a.ClassPlace
  FROM tic.Ticket t LEFT JOIN adm.Window w ON w.ID = t.WindowID LEFT JOIN tic.TicketState ts ON ts.ID = t.StateID
    LEFT JOIN adm.Place p ON p.ID = t.PlaceID LEFT JOIN adm.Sector s ON s.ID = t.SectorID
    LEFT JOIN adm.Service sv ON sv.ID = t.ServiceID LEFT JOIN ext.TicketAttribute a ON a.TicketID = t.ID
  WHERE t.ID = TicketID;
  SELECT r.ToWindowGroupID FROM tic.TicketRoute r WHERE r.TicketID = TicketID AND r.ToSectorID IS NOT NULL AND r.CompleteModeID = 2;
  SELECT g.PlaceID FROM adm.Infomat i JOIN adm.InfomatGroup g ON g.ID = i.InfomatGroupID WHERE i.ID = InfomatID;
END//
CREATE OR REPLACE PROCEDURE ext.InfomatData_GetHistory(TicketId BIGINT)
BEGIN
  SELECT sv.ServiceName, t.Number, ts.Name AS StateName, st.Name AS Stage, p.Name AS Place, t.PlaceID, p.Color AS PlaceColor,
    s.FullName AS Sector, a.ID AS TicketExtID, w.Number AS WindowNumber
  FROM tic.Ticket t LEFT JOIN adm.Service sv ON sv.ID = t.ServiceID LEFT JOIN tic.TicketState ts ON ts.ID = t.StateID
    LEFT JOIN adm.ServiceStage st ON st.ID = t.ServiceStageID LEFT JOIN adm.Place p ON p.ID = t.PlaceID
    LEFT JOIN adm.Sector s ON s.ID = t.SectorID LEFT JOIN ext.TicketAttribute a ON a.TicketID = t.ID
    LEFT JOIN adm.Window w ON w.ID = t.WindowID
  WHERE t.ID = TicketId;
  SELECT p.Name AS Place, p.Color AS PlaceColor, s.FullName AS Sector, ts.Name AS StateName, h.CreateDate, sv.ServiceName,
    u.FIO, w.Number AS WindowNumber
  FROM tic.TicketHistory h LEFT JOIN adm.Place p ON p.ID = h.PlaceID LEFT JOIN adm.Sector s ON s.ID = h.SectorID
    LEFT JOIN tic.TicketState ts ON ts.ID = h.StateID LEFT JOIN adm.Service sv ON sv.ID = h.ServiceID
    LEFT JOIN tic."User" u ON u.ID = h.UserID LEFT JOIN adm.Window w ON w.ID = h.WindowID
  WHERE h.TicketID = TicketId ORDER BY h.ID;
  SELECT tic.AsInt(ext.IsActive(t.CreateDate, t.StateID)) AS IsActive FROM tic.Ticket t WHERE t.ID = TicketId;
END//
CREATE OR REPLACE PROCEDURE ext.InfomatData_GetTicketInfomat(TicketId BIGINT)
  SELECT i.ID, i.Name FROM tic.Ticket t JOIN adm.InfomatGroup g ON g.PlaceID = t.PlaceID JOIN adm.Infomat i ON i.InfomatGroupID = g.ID
  WHERE t.ID = TicketId//

-- ===== Медицина и образование =====
CREATE OR REPLACE PROCEDURE ext.MedicineData_SetSuccessOfAnalysis(TicketID BIGINT)
  INSERT INTO ext.TicketAttribute (TicketID, AnalysisOfrine) VALUES (TicketID, 1) ON DUPLICATE KEY UPDATE AnalysisOfrine = 1//
-- Окно (класс) с номером WindowNumber в группе окон и группа окон талона
CREATE OR REPLACE PROCEDURE ext.EducationData_GetInfo(WindowGroupID INT, WindowNumber INT, TicketID BIGINT)
BEGIN
  SELECT w.ID FROM adm.Window w WHERE w.WindowGroupID = WindowGroupID AND w.Number = WindowNumber LIMIT 1;
  SELECT t.WindowGroupID FROM tic.Ticket t WHERE t.ID = TicketID;
END//
CREATE OR REPLACE PROCEDURE ext.EducationData_SetWindowAndPlace(WindowGroupID INT, TicketID BIGINT, WindowID INT, PlaceNumber INT)
BEGIN
  UPDATE tic.Ticket t SET t.WindowID = WindowID WHERE t.ID = TicketID AND t.WindowGroupID = WindowGroupID;
  INSERT INTO ext.TicketAttribute (TicketID, ClassPlace) VALUES (TicketID, PlaceNumber) ON DUPLICATE KEY UPDATE ClassPlace = PlaceNumber;
END//

-- ===== Дополнительные услуги банка =====
CREATE OR REPLACE PROCEDURE ext.BankServiceData_GetBusyExtendedSector(WindowGroupID INT, ServiceID INT, WithOpenWindows TINYINT(1))
  SELECT w.SectorID, tic.AsInt((SELECT COUNT(*) FROM tic.Ticket t WHERE t.SectorID = w.SectorID AND t.WindowGroupID = WindowGroupID
    AND t.StateID IN (1, 2) AND ext.IsActive(t.CreateDate, t.StateID))) AS Cnt
  FROM adm.Window w
  WHERE w.WindowGroupID = WindowGroupID AND w.StateID IN (2, 5)
    AND (w.ServiceGroupID IS NULL OR w.ServiceGroupID = (SELECT sv.ServiceGroupID FROM adm.Service sv WHERE sv.ID = ServiceID))
    AND (WithOpenWindows = 0 OR w.LoginDate <= NOW() - INTERVAL 10 MINUTE)
  GROUP BY w.SectorID//
-- Талон встаёт в очередь сектора группы окон; возвращается сектор и место талона
CREATE OR REPLACE PROCEDURE ext.BankServiceData_ReturnToQueue(TicketID BIGINT, WindowGroupID INT, SectorID INT)
BEGIN
  UPDATE tic.Ticket t SET t.WindowGroupID = WindowGroupID, t.SectorID = SectorID, t.WindowID = NULL, t.StateID = 1,
    t.StateDate = NOW(), t.OrderDate = NOW() WHERE t.ID = TicketID;
  SELECT s.FullName, t.PlaceID FROM tic.Ticket t JOIN adm.Sector s ON s.ID = t.SectorID WHERE t.ID = TicketID;
END//
CREATE OR REPLACE PROCEDURE ext.BankServiceData_SetService(TickeTID BIGINT, ServiceID INT, WindowGroupID INT, SectorID INT)
BEGIN
  UPDATE tic.Ticket t SET t.ServiceID = ServiceID WHERE t.ID = TickeTID;
  CALL ext.BankServiceData_ReturnToQueue(TickeTID, WindowGroupID, SectorID);
END//

-- ===== QMS (события ДАЛТЕЛИКС) =====
CREATE OR REPLACE PROCEDURE ext.QMSData_GetPlaceLoaded()
  SELECT p.ID, p.MaxPeople, tic.AsInt((SELECT COUNT(*) FROM tic.Ticket t WHERE t.PlaceID = p.ID AND ext.IsActive(t.CreateDate, t.StateID))) AS Cnt
  FROM adm.Place p ORDER BY p.ID//
CREATE OR REPLACE PROCEDURE ext.QMSData_SubscribeTicket(TickeTID BIGINT, EventType VARCHAR(20))
  INSERT IGNORE INTO ext.TicketSubscription (TicketID, EventType) VALUES (TickeTID, EventType)//
CREATE OR REPLACE PROCEDURE ext.QMSData_UnSubscribeTicket(TickeTID BIGINT, EventType VARCHAR(20))
  DELETE FROM ext.TicketSubscription WHERE ext.TicketSubscription.TicketID = TickeTID AND ext.TicketSubscription.EventType = EventType//
CREATE OR REPLACE PROCEDURE ext.QMSData_GetTicketPlace(TickeTID BIGINT)
  SELECT t.PlaceID FROM tic.Ticket t WHERE t.ID = TickeTID//
CREATE OR REPLACE PROCEDURE ext.QMSData_SetInterruptedFlag(TickeTID BIGINT)
  UPDATE ext.TicketAttribute a SET a.TestInterrupted = 1 WHERE a.TicketID = TickeTID//
CREATE OR REPLACE PROCEDURE ext.QMSData_SetWalkingIfArchiveStatus(TickeTID BIGINT)
  UPDATE tic.Ticket t SET t.StateID = 1, t.StateDate = NOW() WHERE t.ID = TickeTID AND t.StateID = 200//
CREATE OR REPLACE PROCEDURE ext.QMSData_WriteTicketHistoryTestCompleted(TickeTID BIGINT, WindowGroupID INT, WindowID INT)
  INSERT INTO tic.TicketHistory (TicketID, ActionID, StateID, ServiceID, PlaceID, WindowGroupID, SectorID, WindowID)
  SELECT t.ID, 3, t.StateID, t.ServiceID, t.PlaceID, WindowGroupID, t.SectorID, WindowID FROM tic.Ticket t WHERE t.ID = TickeTID//
CREATE OR REPLACE PROCEDURE ext.QMSData_GetTicketInfo(TicketID BIGINT)
  SELECT t.ServiceID, t.WindowGroupID, t.WindowID, t.StateID, a.ID AS ExtTicketID, a.Test_pmnt, a.Medicine_pmnt, a.Nzpp_pmnt,
    a.Daltelix_pmnt, a.Dms_pmnt, a.Dactylography_pmnt, a.Bank_pmnt, a.Dactylography_pass, a.Test_pass, a.Medicine_pass
  FROM tic.Ticket t LEFT JOIN ext.TicketAttribute a ON a.TicketID = t.ID WHERE t.ID = TicketID//
CREATE OR REPLACE PROCEDURE ext.QMSData_GetTicketInfoForRoute(TicketID BIGINT)
BEGIN
  SELECT t.PlaceID FROM tic.Ticket t WHERE t.ID = TicketID;
  SELECT r.ToWindowGroupID, r.CompleteModeID FROM tic.TicketRoute r WHERE r.TicketID = TicketID ORDER BY r.ID;
END//
CREATE OR REPLACE PROCEDURE ext.QMSData_WriteDaltelixEvents(TicketID BIGINT, Message VARCHAR(2000), EventType INT)
  INSERT INTO ext.DaltelixEvent (TicketID, EventType, Message) VALUES (TicketID, EventType, Message)//
-- Пребывание талона в местах: вход, выход, начало и конец обслуживания за это время
CREATE OR REPLACE PROCEDURE ext.QMSData_GetPlaceHistory(TicketID BIGINT)
  SELECT l.EnterDate, l.ExitDate,
    (SELECT MIN(h.CreateDate) FROM tic.TicketHistory h WHERE h.TicketID = l.TicketID AND h.ActionID = 2
      AND h.CreateDate >= l.EnterDate AND (l.ExitDate IS NULL OR h.CreateDate <= l.ExitDate)) AS ServiceStart,
    (SELECT MAX(h.CreateDate) FROM tic.TicketHistory h WHERE h.TicketID = l.TicketID AND h.ActionID = 3
      AND h.CreateDate >= l.EnterDate AND (l.ExitDate IS NULL OR h.CreateDate <= l.ExitDate)) AS ServiceComplete,
    l.PlaceID
  FROM ext.PlaceLog l WHERE l.TicketID = TicketID ORDER BY l.ID//
CREATE OR REPLACE PROCEDURE ext.QMSData_UpdateDaltelixPmnt(TicketID BIGINT, AttributeState INT)
  UPDATE ext.TicketAttribute a SET a.Daltelix_pmnt = AttributeState WHERE a.TicketID = TicketID//
CREATE OR REPLACE PROCEDURE ext.QMSData_UpdateDmsPmnt(TicketID BIGINT, AttributeState INT)
  UPDATE ext.TicketAttribute a SET a.Dms_pmnt = AttributeState WHERE a.TicketID = TicketID//
CREATE OR REPLACE PROCEDURE ext.QMSData_UpdateNzppPmnt(TicketID BIGINT, AttributeState INT)
  UPDATE ext.TicketAttribute a SET a.Nzpp_pmnt = AttributeState WHERE a.TicketID = TicketID//
-- Среднее время пребывания в месте за сегодня (сек)
CREATE OR REPLACE PROCEDURE ext.QMSData_GetServiceAVG()
  SELECT l.PlaceID, tic.AsInt(ROUND(AVG(TIMESTAMPDIFF(SECOND, l.EnterDate, l.ExitDate)))) AS AvgSeconds
  FROM ext.PlaceLog l WHERE l.ExitDate IS NOT NULL AND l.EnterDate >= CURDATE() GROUP BY l.PlaceID//
CREATE OR REPLACE PROCEDURE ext.QMSData_TerminateTicket(TicketID BIGINT)
  UPDATE tic.Ticket t SET t.StateID = 200, t.StateDate = NOW() WHERE t.ID = TicketID//
-- Завершённые талоны ДАЛТЕЛИКС, о которых ещё не сообщено
CREATE OR REPLACE PROCEDURE ext.QMSData_GetCompletedTickets(StartDate DATETIME)
  SELECT t.ID, t.StateID FROM tic.Ticket t JOIN ext.TicketAttribute a ON a.TicketID = t.ID
  WHERE t.StateID >= 100 AND a.SentDate IS NULL AND (StartDate IS NULL OR t.StateDate >= StartDate) ORDER BY t.ID//
CREATE OR REPLACE PROCEDURE ext.QMSData_UpdateSentDate(TicketID BIGINT, SentCode VARCHAR(100))
  UPDATE ext.TicketAttribute a SET a.SentDate = NOW(), a.SentCode = SentCode WHERE a.TicketID = TicketID//
CREATE OR REPLACE PROCEDURE ext.QMSData_GetTrackTicketInfo(TicketID BIGINT)
  SELECT tt.Number, tt.Flags FROM ext.TrackTicket tt WHERE tt.TicketID = TicketID//
CREATE OR REPLACE PROCEDURE ext.QMSData_MoveTicket(TicketID BIGINT, Number VARCHAR(20), PlaceID INT)
  UPDATE ext.TrackTicket tt SET tt.Number = Number, tt.PlaceID = PlaceID, tt.UpdateDate = NOW() WHERE tt.TicketID = TicketID//
-- Tickets: JSON-массив строк [{"TicketID": .., "Number": .., "Flags": ..}]
CREATE OR REPLACE PROCEDURE ext.QMSService_SaveTrackTickets(Tickets LONGTEXT)
  INSERT INTO ext.TrackTicket (TicketID, Number, Flags)
  SELECT j.TicketID, j.Number, j.Flags FROM JSON_TABLE(Tickets, '$[*]' COLUMNS (TicketID BIGINT PATH '$.TicketID',
    Number VARCHAR(20) PATH '$.Number', Flags VARCHAR(1000) PATH '$.Flags')) j
  ON DUPLICATE KEY UPDATE Number = VALUES(Number), Flags = VALUES(Flags), UpdateDate = NOW()//
CREATE OR REPLACE PROCEDURE ext.QMSService_UpdateDaltelixAttributes(TicketID BIGINT, TestPmnt INT, MedicinePmnt INT, NzppPmnt INT,
  DaltelixPmnt INT, DmsPmnt INT, DactylographyPmnt INT, BankPmnt INT, DactylographyPass INT, TestPass INT, MedicinePass INT)
  UPDATE ext.TicketAttribute a SET a.Test_pmnt = TestPmnt, a.Medicine_pmnt = MedicinePmnt, a.Nzpp_pmnt = NzppPmnt,
    a.Daltelix_pmnt = DaltelixPmnt, a.Dms_pmnt = DmsPmnt, a.Dactylography_pmnt = DactylographyPmnt, a.Bank_pmnt = BankPmnt,
    a.Dactylography_pass = DactylographyPass, a.Test_pass = TestPass, a.Medicine_pass = MedicinePass
  WHERE a.TicketID = TicketID//

DELIMITER ;
