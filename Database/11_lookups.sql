-- Справочники значений перечислений ядра: идентификаторы совпадают со значениями перечислений C#
-- (Ralbedor.Kernel.Common.Ticket.TicketStatus, TicketRouteCompleteMode, Ralbedor.Kernel.Common.ServiceRouteType,
-- Ralbedor.Kernel.Common.Window.WindowState, Ralbedor.Kernel.Model.TicketAction, WindowShowMode).
CREATE TABLE IF NOT EXISTS tic.TicketState (ID INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
INSERT IGNORE INTO tic.TicketState (ID, Name) VALUES
  (0, 'Не задан'), (1, 'Ожидает в очереди'), (2, 'Вызван к окну'), (3, 'Обслуживается'), (4, 'Отложен'),
  (100, 'Отказ в обслуживании'), (101, 'Отказ системы'), (102, 'Отказ из отложенных'), (200, 'Обслужен');

CREATE TABLE IF NOT EXISTS tic.TicketRouteCompleteMode (ID INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
INSERT IGNORE INTO tic.TicketRouteCompleteMode (ID, Name) VALUES
  (0, 'Маршрут отсутствует'), (1, 'Завершить в архив'), (2, 'Перейти к следующей группе окон'),
  (3, 'Перейти на заданную группу окон'), (4, 'Ждать события'), (5, 'Исключить из маршрутизации');

CREATE TABLE IF NOT EXISTS tic.ServiceRouteType (ID INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
INSERT IGNORE INTO tic.ServiceRouteType (ID, Name) VALUES
  (1, 'Без маршрута'), (2, 'Без маршрута с завершением в архив'), (3, 'Маршрут по общим секторам'),
  (4, 'Маршрут по наименее занятым секторам'), (5, 'Маршрут по занятым секторам второй группы и общим секторам');

CREATE TABLE IF NOT EXISTS tic.WindowState (ID INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
INSERT IGNORE INTO tic.WindowState (ID, Name) VALUES
  (1, 'Закрыто'), (2, 'Открыто'), (3, 'Пауза'), (4, 'Закрыто системой'), (5, 'Возобновлено после паузы');

CREATE TABLE IF NOT EXISTS tic.WindowShowMode (ID INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
INSERT IGNORE INTO tic.WindowShowMode (ID, Name) VALUES
  (1, 'Только во время обслуживания'), (2, 'Всегда показывать номер окна');

CREATE TABLE IF NOT EXISTS tic.TicketAction (ID INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
INSERT IGNORE INTO tic.TicketAction (ID, Name) VALUES
  (1, 'Вызвать следующий'), (2, 'Начать обслуживание'), (3, 'Закончить обслуживание'), (4, 'Отложить'),
  (5, 'Выбрать из отложенных'), (6, 'Отказ'), (7, 'Вызвать талон'), (8, 'Вернуть в очередь'),
  (9, 'Вернуть в очередь (менеджер)'), (10, 'Отказ (менеджер)'), (11, 'Группа окон из киоска'),
  (12, 'Группа окон из маршрута'), (13, 'Отмена обслуживания'), (14, 'Отказ из отложенных'), (15, 'Переход в сектор');
