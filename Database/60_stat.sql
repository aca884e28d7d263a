-- Статистика и отчёты (stat.*): читают настройку (adm) и журналы работы очереди (tic).
-- Значения перечислений: TicketStatus (ждёт в очереди 1, вызван к окну 2, обслуживается 3, отложен 4, действующий < 100),
-- WindowState (открыто 2, пауза 3, продолжено 5), TicketAction (вызов 1 и 7, начало 2, завершение 3, отложить 4,
-- отказы 6, 10, 14). Смены: день 08:00-19:59:59 (SessionRangeID 1), ночь 20:00-07:59:59 (SessionRangeID 2).
-- Роли менеджера (@Values) приходят JSON-массивом [{"Value": роль}], место видно при совпадении его SecurityRole.

-- Окно с участком и местом
CREATE OR REPLACE VIEW stat.WindowPlace AS
  SELECT w.ID WindowID, w.Number, w.WindowGroupID, w.SectorID, s.PlaceID
  FROM adm.Window w JOIN adm.Sector s ON s.ID = w.SectorID JOIN adm.WindowGroup g ON g.ID = w.WindowGroupID;

-- Действия с талонами в окнах за сегодня
CREATE OR REPLACE VIEW stat.TodayAction AS
  SELECT h.TicketID, h.ActionID, h.ProcessingTime, h.IdleTime, wp.WindowID, wp.SectorID, wp.PlaceID
  FROM tic.TicketHistory h JOIN stat.WindowPlace wp ON wp.WindowID = h.WindowID
  WHERE h.CreateDate >= CURDATE();

-- Время ожидания вызванных сегодня талонов
CREATE OR REPLACE VIEW stat.TodayQueueTime AS
  SELECT q.QueueTime, wp.WindowID, wp.SectorID, wp.PlaceID
  FROM tic.TicketQueueTime q JOIN stat.WindowPlace wp ON wp.WindowID = q.WindowID
  WHERE q.CreateDate >= CURDATE();

-- Действующие талоны
CREATE OR REPLACE VIEW stat.ActiveTicket AS
  SELECT t.ID, t.StateID, t.PlaceID, t.SectorID, t.WindowID FROM tic.Ticket t WHERE t.StateID < 100;

-- Секунды работы окна в промежутке [s, e)
DELIMITER //
CREATE OR REPLACE FUNCTION stat.WorkSeconds(WindowID INT, s DATETIME, e DATETIME) RETURNS INT
  RETURN (SELECT IFNULL(SUM(GREATEST(0, TIMESTAMPDIFF(SECOND, GREATEST(t.StartDate, s), LEAST(t.EndDate, e)))), 0)
          FROM tic.WindowWorkTime t WHERE t.WindowID = WindowID AND t.EndDate > s AND t.StartDate < e)//

-- Окно, в котором прошло действие, относится к группе окон действия
CREATE OR REPLACE VIEW stat.GroupAction AS
  SELECT h.TicketID, h.CreateDate, h.ActionID, h.ProcessingTime, h.IdleTime, h.WindowID, wp.WindowGroupID
  FROM tic.TicketHistory h JOIN stat.WindowPlace wp ON wp.WindowID = h.WindowID//

-- Время ожидания в очереди по группам окон
CREATE OR REPLACE VIEW stat.GroupQueueTime AS
  SELECT q.CreateDate, q.QueueTime, q.WindowGroupID FROM tic.TicketQueueTime q JOIN adm.WindowGroup g ON g.ID = q.WindowGroupID//

-- Смены суток: начало от полуночи (часы), длительность 12 часов
CREATE OR REPLACE VIEW stat.SessionRange AS SELECT tic.AsInt(1) ID, 8 StartHour UNION ALL SELECT tic.AsInt(2), 20//

CREATE OR REPLACE PROCEDURE stat.PlaceData_GetStatisticHeader(PlaceID INT, SectorID INT)
BEGIN
  SELECT p.Name FROM adm.Place p WHERE p.ID = PlaceID;
  SELECT s.FullName FROM adm.Sector s WHERE s.ID = SectorID AND s.PlaceID = PlaceID;
END//

CREATE OR REPLACE PROCEDURE stat.PlaceData_GetList("Values" LONGTEXT)
BEGIN
  DROP TEMPORARY TABLE IF EXISTS stat_Place;
  CREATE TEMPORARY TABLE stat_Place AS
    SELECT p.ID, p.Name, p."Order" FROM adm.Place p WHERE JSON_CONTAINS("Values", JSON_OBJECT('Value', p.SecurityRole));
  SELECT p.ID, p.Name FROM stat_Place p ORDER BY p."Order", p.Name;
  SELECT s.PlaceID, tic.AsInt(COUNT(*)) SectorCount FROM adm.Sector s JOIN stat_Place p ON p.ID = s.PlaceID GROUP BY s.PlaceID;
  SELECT w.PlaceID, tic.AsInt(COUNT(*)) WindowCount FROM stat.WindowPlace w JOIN stat_Place p ON p.ID = w.PlaceID GROUP BY w.PlaceID;
  SELECT w.PlaceID, tic.AsInt(COUNT(*)) WindowCount FROM stat.WindowPlace w JOIN stat_Place p ON p.ID = w.PlaceID
    JOIN adm.Window x ON x.ID = w.WindowID WHERE x.StateID IN (2, 5) GROUP BY w.PlaceID;
  SELECT w.PlaceID, tic.AsInt(COUNT(*)) WindowCount FROM stat.WindowPlace w JOIN stat_Place p ON p.ID = w.PlaceID
    JOIN adm.Window x ON x.ID = w.WindowID WHERE x.StateID = 3 GROUP BY w.PlaceID;
  SELECT a.PlaceID, tic.AsInt(COUNT(*)) Completed, tic.AsInt(IFNULL(AVG(a.ProcessingTime), 0)) ProcessingTimeAverage
    FROM stat.TodayAction a JOIN stat_Place p ON p.ID = a.PlaceID WHERE a.ActionID = 3 GROUP BY a.PlaceID;
  SELECT a.PlaceID, tic.AsInt(COUNT(*)) Refused FROM stat.TodayAction a JOIN stat_Place p ON p.ID = a.PlaceID
    WHERE a.ActionID IN (6, 10, 14) GROUP BY a.PlaceID;
  SELECT t.PlaceID, tic.AsInt(COUNT(*)) Waiting FROM stat.ActiveTicket t JOIN stat_Place p ON p.ID = t.PlaceID WHERE t.StateID = 1 GROUP BY t.PlaceID;
  SELECT t.PlaceID, tic.AsInt(COUNT(*)) Processing FROM stat.ActiveTicket t JOIN stat_Place p ON p.ID = t.PlaceID WHERE t.StateID IN (2, 3) GROUP BY t.PlaceID;
  SELECT t.PlaceID, tic.AsInt(COUNT(*)) Passived FROM stat.ActiveTicket t JOIN stat_Place p ON p.ID = t.PlaceID WHERE t.StateID = 4 GROUP BY t.PlaceID;
  SELECT q.PlaceID, tic.AsInt(AVG(q.QueueTime)) WaitingTimeAverage FROM stat.TodayQueueTime q JOIN stat_Place p ON p.ID = q.PlaceID GROUP BY q.PlaceID;
  DROP TEMPORARY TABLE stat_Place;
END//

CREATE OR REPLACE PROCEDURE stat.PlaceData_GetSectorList("Values" LONGTEXT, PlaceID INT)
BEGIN
  DROP TEMPORARY TABLE IF EXISTS stat_Sector;
  CREATE TEMPORARY TABLE stat_Sector AS
    SELECT s.ID, s.FullName FROM adm.Sector s JOIN adm.Place p ON p.ID = s.PlaceID
    WHERE s.PlaceID = PlaceID AND JSON_CONTAINS("Values", JSON_OBJECT('Value', p.SecurityRole));
  SELECT s.ID, s.FullName Name FROM stat_Sector s ORDER BY s.FullName;
  SELECT w.SectorID, tic.AsInt(COUNT(*)) WindowCount FROM adm.Window w JOIN stat_Sector s ON s.ID = w.SectorID GROUP BY w.SectorID;
  SELECT w.SectorID, tic.AsInt(COUNT(*)) WindowCount FROM adm.Window w JOIN stat_Sector s ON s.ID = w.SectorID WHERE w.StateID IN (2, 5) GROUP BY w.SectorID;
  SELECT w.SectorID, tic.AsInt(COUNT(*)) WindowCount FROM adm.Window w JOIN stat_Sector s ON s.ID = w.SectorID WHERE w.StateID = 3 GROUP BY w.SectorID;
  SELECT a.SectorID, tic.AsInt(COUNT(*)) Completed, tic.AsInt(IFNULL(AVG(a.ProcessingTime), 0)) ProcessingTimeAverage
    FROM stat.TodayAction a JOIN stat_Sector s ON s.ID = a.SectorID WHERE a.ActionID = 3 GROUP BY a.SectorID;
  SELECT a.SectorID, tic.AsInt(COUNT(*)) Refused FROM stat.TodayAction a JOIN stat_Sector s ON s.ID = a.SectorID
    WHERE a.ActionID IN (6, 10, 14) GROUP BY a.SectorID;
  SELECT t.SectorID, tic.AsInt(COUNT(*)) Waiting FROM stat.ActiveTicket t JOIN stat_Sector s ON s.ID = t.SectorID WHERE t.StateID = 1 GROUP BY t.SectorID;
  SELECT t.SectorID, tic.AsInt(COUNT(*)) Processing FROM stat.ActiveTicket t JOIN stat_Sector s ON s.ID = t.SectorID WHERE t.StateID IN (2, 3) GROUP BY t.SectorID;
  SELECT t.SectorID, tic.AsInt(COUNT(*)) AllInSector FROM stat.ActiveTicket t JOIN stat_Sector s ON s.ID = t.SectorID GROUP BY t.SectorID;
  SELECT q.SectorID, tic.AsInt(AVG(q.QueueTime)) WaitingTimeAverage FROM stat.TodayQueueTime q JOIN stat_Sector s ON s.ID = q.SectorID GROUP BY q.SectorID;
  DROP TEMPORARY TABLE stat_Sector;
END//

CREATE OR REPLACE PROCEDURE stat.PlaceData_GetSectorWindowList("Values" LONGTEXT, SectorID INT)
BEGIN
  DROP TEMPORARY TABLE IF EXISTS stat_Window;
  CREATE TEMPORARY TABLE stat_Window AS
    SELECT w.ID FROM adm.Window w JOIN adm.Sector s ON s.ID = w.SectorID JOIN adm.Place p ON p.ID = s.PlaceID
    WHERE w.SectorID = SectorID AND JSON_CONTAINS("Values", JSON_OBJECT('Value', p.SecurityRole));
  SELECT w.ID, w.Number Name, u.NtLogin Login, t.Number TicketNumber,
         stat.WorkSeconds(w.ID, CURDATE(), NOW()) WorkTime, sv.ServiceName TicketService,
         tic.AsInt(IFNULL(TIMESTAMPDIFF(SECOND, w.LastActivity, NOW()), 0)) LastActivity,
         w.StateID WindowStateID, t.StateID TicketStateID, g.MaxIdleTime, g.MaxWaitingTime, g.MaxProcessingTime
    FROM adm.Window w JOIN stat_Window x ON x.ID = w.ID JOIN adm.WindowGroup g ON g.ID = w.WindowGroupID
    LEFT JOIN tic."User" u ON u.ID = w.UserID LEFT JOIN tic.Ticket t ON t.ID = w.CurrentTicketID
    LEFT JOIN adm.Service sv ON sv.ID = t.ServiceID
    ORDER BY w.Number;
  SELECT a.WindowID, tic.AsInt(COUNT(*)) Completed, tic.AsInt(IFNULL(AVG(a.ProcessingTime), 0)) ProcessingTimeAverage
    FROM stat.TodayAction a JOIN stat_Window x ON x.ID = a.WindowID WHERE a.ActionID = 3 GROUP BY a.WindowID;
  SELECT a.WindowID, tic.AsInt(COUNT(*)) Refused FROM stat.TodayAction a JOIN stat_Window x ON x.ID = a.WindowID
    WHERE a.ActionID IN (6, 10, 14) GROUP BY a.WindowID;
  SELECT t.WindowID, tic.AsInt(COUNT(*)) Waiting FROM stat.ActiveTicket t JOIN stat_Window x ON x.ID = t.WindowID WHERE t.StateID = 1 GROUP BY t.WindowID;
  SELECT a.WindowID, tic.AsInt(COUNT(*)) HoldOvered FROM stat.TodayAction a JOIN stat_Window x ON x.ID = a.WindowID
    WHERE a.ActionID = 4 GROUP BY a.WindowID;
  SELECT t.WindowID, tic.AsInt(COUNT(*)) Processing FROM stat.ActiveTicket t JOIN stat_Window x ON x.ID = t.WindowID WHERE t.StateID IN (2, 3) GROUP BY t.WindowID;
  SELECT q.WindowID, tic.AsInt(AVG(q.QueueTime)) WaitingTimeAverage FROM stat.TodayQueueTime q JOIN stat_Window x ON x.ID = q.WindowID GROUP BY q.WindowID;
  DROP TEMPORARY TABLE stat_Window;
END//

CREATE OR REPLACE PROCEDURE stat.PlaceData_GetWindowHistory(WindowID INT, "Date" DATETIME)
BEGIN
  SELECT tic.AsInt(1) HistoryType, h.CreateDate, u.NtLogin NTLogin, CAST(NULL AS VARCHAR(20)) TicketNumber, h.IdleTime,
         CAST(NULL AS VARCHAR(300)) ActionRefuseReason, CAST(NULL AS VARCHAR(1000)) ActionComment, h.StateID WindowAction
    FROM tic.WindowHistory h LEFT JOIN tic."User" u ON u.ID = h.UserID
    WHERE h.WindowID = WindowID AND h.CreateDate >= DATE("Date") AND h.CreateDate < DATE("Date") + INTERVAL 1 DAY
  UNION ALL
  SELECT tic.AsInt(2), h.CreateDate, u.NtLogin, t.Number, h.IdleTime, r.Name, h.Comment, h.ActionID
    FROM tic.TicketHistory h JOIN tic.Ticket t ON t.ID = h.TicketID LEFT JOIN tic."User" u ON u.ID = h.UserID
    LEFT JOIN adm.RefuseReason r ON r.ID = h.RefuseReasonID
    WHERE h.WindowID = WindowID AND h.CreateDate >= DATE("Date") AND h.CreateDate < DATE("Date") + INTERVAL 1 DAY
  ORDER BY CreateDate;
END//

CREATE OR REPLACE PROCEDURE stat.PlaceData_GetWindowDetails(WindowID INT)
BEGIN
  SELECT w.Number, g.Type WindowType, s.FullName SectorFullName, u.FIO OperatorName, p.Name PlaceName,
         cs.ServiceName TicketCurrentServiceName, os.ServiceName TicketOriginalServiceName,
         tic.AsInt(IFNULL(TIMESTAMPDIFF(SECOND, w.LastActivity, NOW()), 0)) LastActivity,
         t.Number TicketNumber, t.ID TicketID, w.StateID WindowStateID, t.StateID TicketStateID,
         g.MaxIdleTime, g.MaxWaitingTime, g.MaxProcessingTime
    FROM adm.Window w JOIN adm.WindowGroup g ON g.ID = w.WindowGroupID JOIN adm.Sector s ON s.ID = w.SectorID
    JOIN adm.Place p ON p.ID = s.PlaceID LEFT JOIN tic."User" u ON u.ID = w.UserID
    LEFT JOIN tic.Ticket t ON t.ID = w.CurrentTicketID LEFT JOIN adm.Service cs ON cs.ID = t.ServiceID
    LEFT JOIN adm.Service os ON os.ID = t.OriginalServiceID
    WHERE w.ID = WindowID;
  SELECT sv.ServiceName FROM adm.Service sv JOIN adm.Window w ON w.WindowGroupID = sv.WindowGroupID
    WHERE w.ID = WindowID AND sv.IsActive = 1 ORDER BY sv.ServiceName;
  SELECT stat.WorkSeconds(WindowID, CURDATE(), NOW()) WorkTime;
  SELECT tic.AsInt(COUNT(*)) Completed, tic.AsInt(IFNULL(AVG(a.ProcessingTime), 0)) ProcessingTimeAverage
    FROM stat.TodayAction a WHERE a.WindowID = WindowID AND a.ActionID = 3;
  SELECT tic.AsInt(COUNT(*)) Refused FROM stat.TodayAction a WHERE a.WindowID = WindowID AND a.ActionID IN (6, 10, 14);
  SELECT tic.AsInt(COUNT(*)) Waiting FROM stat.ActiveTicket t WHERE t.WindowID = WindowID AND t.StateID = 1;
  SELECT tic.AsInt(COUNT(*)) HoldOvered FROM stat.TodayAction a WHERE a.WindowID = WindowID AND a.ActionID = 4;
  SELECT tic.AsInt(COUNT(*)) Processing FROM stat.ActiveTicket t WHERE t.WindowID = WindowID AND t.StateID IN (2, 3);
  SELECT tic.AsInt(IFNULL(AVG(q.QueueTime), 0)) WaitingTimeAverage FROM stat.TodayQueueTime q WHERE q.WindowID = WindowID;
END//

CREATE OR REPLACE PROCEDURE stat.CommonData_GetWindowGroups()
BEGIN
  SELECT g.ID, g.Name FROM adm.WindowGroup g ORDER BY g.Name;
END//

CREATE OR REPLACE PROCEDURE stat.CommonData_GetWindowGroupSectors()
BEGIN
  SELECT DISTINCT w.WindowGroupID, w.SectorID, s.FullName FROM stat.WindowPlace w JOIN adm.Sector s ON s.ID = w.SectorID;
END//

-- Отчёт по услугам за смену (SessionRangeID) или за период (SessionRangeID пуст)
CREATE OR REPLACE PROCEDURE stat.ServiceData_GetSessionReport(StartDate DATETIME, EndDate DATETIME, SessionRangeID INT)
BEGIN
  SELECT tic.AsInt(t.ID) ID, sv.WindowGroupID FROM tic.Ticket t JOIN adm.Service sv ON sv.ID = t.OriginalServiceID
    WHERE t.CreateDate BETWEEN StartDate AND EndDate;
  SELECT g.ID, g.Name FROM adm.WindowGroup g ORDER BY g.Name;
  SELECT a.WindowGroupID, tic.AsInt(COUNT(*)) Completed, tic.AsInt(IFNULL(AVG(a.ProcessingTime), 0)) ProcessingTime
    FROM stat.GroupAction a WHERE a.CreateDate BETWEEN StartDate AND EndDate AND a.ActionID = 3 GROUP BY a.WindowGroupID;
  SELECT q.WindowGroupID, tic.AsInt(AVG(q.QueueTime)) WaitTime FROM stat.GroupQueueTime q
    WHERE q.CreateDate BETWEEN StartDate AND EndDate GROUP BY q.WindowGroupID;
  SELECT a.WindowGroupID, tic.AsInt(COUNT(*)) Refused FROM stat.GroupAction a
    WHERE a.CreateDate BETWEEN StartDate AND EndDate AND a.ActionID IN (6, 10, 14) GROUP BY a.WindowGroupID;
  SELECT a.WindowGroupID, tic.AsInt(COUNT(DISTINCT a.TicketID)) Present FROM stat.GroupAction a
    WHERE a.CreateDate BETWEEN StartDate AND EndDate AND a.ActionID = 2 GROUP BY a.WindowGroupID;
  SELECT sv.WindowGroupID, tic.AsInt(COUNT(*)) IssuedTickets FROM tic.Ticket t JOIN adm.Service sv ON sv.ID = t.OriginalServiceID
    JOIN adm.WindowGroup g ON g.ID = sv.WindowGroupID WHERE t.CreateDate BETWEEN StartDate AND EndDate GROUP BY sv.WindowGroupID;
END//

CREATE OR REPLACE PROCEDURE stat.TicketStallData_GetSummaryReport(StartDate DATETIME, EndDate DATETIME)
BEGIN
  SELECT sv.ID, sv.ServiceName, tic.AsInt(COUNT(*)) IssuedTickets FROM tic.Ticket t JOIN adm.Service sv ON sv.ID = t.OriginalServiceID
    WHERE t.CreateDate BETWEEN StartDate AND EndDate GROUP BY sv.ID, sv.ServiceName;
  SELECT sv.ID ServiceID, sv.ServiceName, tic.AsInt(COUNT(DISTINCT t.ID)) CompletedTickets
    FROM tic.TicketHistory h JOIN tic.Ticket t ON t.ID = h.TicketID JOIN adm.Service sv ON sv.ID = t.OriginalServiceID
    WHERE h.CreateDate BETWEEN StartDate AND EndDate AND h.ActionID = 3 GROUP BY sv.ID, sv.ServiceName;
  SELECT sv.ID ServiceID, sv.ServiceName, tic.AsInt(COUNT(DISTINCT t.ID)) RefusedTickets
    FROM tic.TicketHistory h JOIN tic.Ticket t ON t.ID = h.TicketID JOIN adm.Service sv ON sv.ID = t.OriginalServiceID
    WHERE h.CreateDate BETWEEN StartDate AND EndDate AND h.ActionID IN (6, 10, 14) GROUP BY sv.ID, sv.ServiceName;
END//

-- Отчёт по окнам: простои, ожидание и обслуживание за период
CREATE OR REPLACE PROCEDURE stat.WindowData_GetWindows(StartDate DATETIME, EndDate DATETIME, WindowGroupID INT, SectorID INT)
BEGIN
  DROP TEMPORARY TABLE IF EXISTS stat_ReportWindow;
  CREATE TEMPORARY TABLE stat_ReportWindow AS
    SELECT w.WindowID ID, w.Number, w.SectorID, w.WindowGroupID FROM stat.WindowPlace w
    WHERE (WindowGroupID IS NULL OR w.WindowGroupID = WindowGroupID) AND (SectorID IS NULL OR w.SectorID = SectorID);
  SELECT w.ID, w.Number, w.SectorID, w.WindowGroupID FROM stat_ReportWindow w;
  SELECT a.WindowID, tic.AsInt(IFNULL(SUM(a.IdleTime), 0)) SummaryIdleTime FROM stat.GroupAction a JOIN stat_ReportWindow w ON w.ID = a.WindowID
    WHERE a.CreateDate BETWEEN StartDate AND EndDate AND a.ActionID IN (1, 5, 7) GROUP BY a.WindowID;
  SELECT w.ID WindowID, tic.AsInt(IFNULL((SELECT AVG(q.QueueTime) FROM tic.TicketQueueTime q
           WHERE q.WindowID = w.ID AND q.CreateDate BETWEEN StartDate AND EndDate), 0)) AvgWaitingTime,
         tic.AsInt(IFNULL((SELECT SUM(a.IdleTime) FROM tic.TicketHistory a
           WHERE a.WindowID = w.ID AND a.ActionID = 2 AND a.CreateDate BETWEEN StartDate AND EndDate), 0)) SummaryIdleTime
    FROM stat_ReportWindow w;
  SELECT a.WindowID, tic.AsInt(IFNULL(AVG(a.ProcessingTime), 0)) AvgProcessingTime, tic.AsInt(IFNULL(SUM(a.IdleTime), 0)) SummaryIdleTime,
         tic.AsInt(COUNT(*)) Completed
    FROM stat.GroupAction a JOIN stat_ReportWindow w ON w.ID = a.WindowID
    WHERE a.CreateDate BETWEEN StartDate AND EndDate AND a.ActionID = 3 GROUP BY a.WindowID;
  SELECT w.ID WindowID, tic.AsInt(GREATEST(0, stat.WorkSeconds(w.ID, StartDate, EndDate) - IFNULL((SELECT SUM(a.ProcessingTime)
           FROM tic.TicketHistory a WHERE a.WindowID = w.ID AND a.ActionID = 3 AND a.CreateDate BETWEEN StartDate AND EndDate), 0))) FactIdleTime
    FROM stat_ReportWindow w;
  DROP TEMPORARY TABLE stat_ReportWindow;
END//

-- Смены суток Date: 1 — день 08:00-20:00, 2 — ночь 20:00-08:00
CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetSessionWorkWindows("Date" DATETIME)
BEGIN
  SELECT x.WindowID, x.SessionRangeID, x.WorkTime, x.WindowGroupID FROM
    (SELECT w.WindowID, r.ID SessionRangeID, w.WindowGroupID,
            stat.WorkSeconds(w.WindowID, DATE("Date") + INTERVAL r.StartHour HOUR, DATE("Date") + INTERVAL r.StartHour + 12 HOUR) WorkTime
       FROM stat.WindowPlace w CROSS JOIN stat.SessionRange r) x
    WHERE x.WorkTime > 0;
END//

CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetSessionTotalWindows("Date" DATETIME)
BEGIN
  SELECT w.WindowGroupID, tic.AsInt(COUNT(*)) WindowCount, r.ID SessionRangeID
    FROM stat.WindowPlace w CROSS JOIN stat.SessionRange r
    WHERE stat.WorkSeconds(w.WindowID, DATE("Date") + INTERVAL r.StartHour HOUR, DATE("Date") + INTERVAL r.StartHour + 12 HOUR) > 0
    GROUP BY w.WindowGroupID, r.ID;
  SELECT w.WindowGroupID, tic.AsInt(COUNT(*)) WindowCount FROM stat.WindowPlace w GROUP BY w.WindowGroupID;
END//

CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetWindowGroups()
BEGIN
  SELECT g.ID, g.Name, tic.AsInt(COUNT(w.ID)) Cnt FROM adm.WindowGroup g LEFT JOIN adm.Window w ON w.WindowGroupID = g.ID
    GROUP BY g.ID, g.Name;
END//

-- Время работы окна за смену (минуты), больше которого окно считается работавшим
CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetTimeOfWorkWindow()
BEGIN
  SELECT IFNULL((SELECT CAST(s.Value AS INT) FROM adm.Setting s WHERE s."Key" = 'TimeOfWorkWindow'), 0);
END//

CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetPresentTickets(StartDate DATETIME, EndDate DATETIME)
BEGIN
  SELECT a.WindowGroupID, tic.AsInt(COUNT(DISTINCT a.TicketID)) PresentTickets FROM stat.GroupAction a
    WHERE a.CreateDate BETWEEN StartDate AND EndDate AND a.ActionID = 2 GROUP BY a.WindowGroupID;
END//

CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetPrintedTickets(StartDate DATETIME, EndDate DATETIME)
BEGIN
  SELECT sv.WindowGroupID, tic.AsInt(COUNT(*)) IssuedTickets FROM tic.Ticket t JOIN adm.Service sv ON sv.ID = t.OriginalServiceID
    WHERE t.CreateDate BETWEEN StartDate AND EndDate GROUP BY sv.WindowGroupID;
END//

CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetSessionAvgQueueTime(StartDate DATETIME, EndDate DATETIME)
BEGIN
  SELECT q.WindowGroupID, tic.AsInt(AVG(q.QueueTime)) AvgWaiteTime FROM stat.GroupQueueTime q
    WHERE q.CreateDate BETWEEN StartDate AND EndDate GROUP BY q.WindowGroupID;
END//

CREATE OR REPLACE PROCEDURE stat.SingleKPIData_GetSessionAvgPorcessingTime(StartDate DATETIME, EndDate DATETIME)
BEGIN
  SELECT a.WindowGroupID, tic.AsInt(IFNULL(AVG(a.ProcessingTime), 0)) ProcessingTime FROM stat.GroupAction a
    WHERE a.CreateDate BETWEEN StartDate AND EndDate AND a.ActionID = 3 GROUP BY a.WindowGroupID;
END//
DELIMITER ;

INSERT IGNORE INTO adm.Setting ("Key", Type, Value, Description)
  VALUES ('TimeOfWorkWindow', 1, '60', 'Окно считается работавшим в смену, если проработало больше этого числа минут');
