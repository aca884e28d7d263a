-- Таблицы продукта. Столбцы *StateID, ActionID, CompleteModeID, ...ModeID, ...TypeID хранят значения перечислений C# (см. комментарии).

-- ===== adm: настройка =====
USE adm;

-- Места (зоны) обслуживания
CREATE TABLE IF NOT EXISTS Place (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  MaxPeople INT NULL,
  "Order" INT NOT NULL DEFAULT 0,
  SecurityRole VARCHAR(200) NULL,
  Color VARCHAR(20) NULL);

-- Участки (секторы) места
CREATE TABLE IF NOT EXISTS Sector (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  FullName VARCHAR(200) NOT NULL,
  FirstName VARCHAR(100) NULL,
  LastName VARCHAR(100) NULL,
  PlaceID INT NOT NULL,
  KEY IX_Sector_Place (PlaceID));

-- Рабочие смены
CREATE TABLE IF NOT EXISTS Session (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  RequireWorkTime TIME NOT NULL DEFAULT '00:00:00',
  TimeDelta TIME NOT NULL DEFAULT '00:00:00');

-- Группы окон; QueueType — WindowGroupQueueType (1 сектор, 2 окно); HoldOverCount — наибольшее число отложений талона
CREATE TABLE IF NOT EXISTS WindowGroup (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  PlaceID INT NOT NULL,
  Type VARCHAR(100) NULL,
  QueueType INT NOT NULL,
  SecurityRole VARCHAR(200) NULL,
  MaxIdleTime INT NOT NULL DEFAULT 0,
  MaxWaitingTime INT NOT NULL DEFAULT 0,
  MaxProcessingTime INT NOT NULL DEFAULT 0,
  HoldOverCount INT NOT NULL DEFAULT 0,
  HoldOverMinutes INT NOT NULL DEFAULT 0,
  SessionID INT NULL,
  VoicePattern VARCHAR(500) NULL,
  IsNewAlg TINYINT(1) NOT NULL DEFAULT 0,
  KEY IX_WindowGroup_Place (PlaceID));

-- Системы табло окон (SystemID модулей IWindowMonitorController)
CREATE TABLE IF NOT EXISTS WindowMonitorSystem (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  Name VARCHAR(200) NOT NULL);

-- Окна операторов; WindowShowModeID — WindowShowMode; рабочее состояние: StateID — WindowState (1 закрыто), текущий оператор и талон
CREATE TABLE IF NOT EXISTS Window (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  WindowGroupID INT NOT NULL,
  Number INT NOT NULL,
  SectorID INT NOT NULL,
  IP VARCHAR(50) NULL,
  Port INT NULL,
  WindowMonitorSystemID CHAR(36) NULL,
  WindowShowModeID INT NOT NULL,
  ServiceGroupID INT NULL,
  StateID INT NOT NULL DEFAULT 1,
  UserID INT NULL,
  LoginDate DATETIME NULL,
  LastActivity DATETIME NULL,
  CurrentTicketID BIGINT NULL,
  KEY IX_Window_Group (WindowGroupID, Number),
  KEY IX_Window_Sector (SectorID));

-- Причины отказа в обслуживании (для всех групп окон, если WindowGroupID пуст)
CREATE TABLE IF NOT EXISTS RefuseReason (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(300) NOT NULL,
  RequireComment TINYINT(1) NOT NULL DEFAULT 0,
  WindowGroupID INT NULL);

-- Очереди номеров талонов (последовательность tic.<QueueName>)
CREATE TABLE IF NOT EXISTS Queue (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  QueueName VARCHAR(100) NOT NULL UNIQUE,
  QueuePrefix VARCHAR(10) NULL,
  StartValue INT NOT NULL DEFAULT 1,
  EndValue INT NOT NULL DEFAULT 999,
  NextResetTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);

-- Действия киосков (SystemID модулей ITicketStallAction); IsSecondary — действие над уже выданным талоном
CREATE TABLE IF NOT EXISTS TicketStallAction (
  SystemID CHAR(36) NOT NULL PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  IsSecondary TINYINT(1) NOT NULL DEFAULT 0);

-- Услуги; ServiceRouteTypeID — ServiceRouteType; WindowGroupID — группа окон, куда направляет киоск
CREATE TABLE IF NOT EXISTS Service (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceName VARCHAR(300) NOT NULL,
  TicketStallActionID CHAR(36) NOT NULL,
  ExtTicketStallActionID CHAR(36) NULL,
  WindowGroupID INT NOT NULL,
  PlaceID INT NOT NULL,
  QueueID INT NOT NULL,
  IsRequireScan TINYINT(1) NOT NULL DEFAULT 0,
  IsActive TINYINT(1) NOT NULL DEFAULT 1,
  IsExtended TINYINT(1) NOT NULL DEFAULT 0,
  TravelTime INT NOT NULL DEFAULT 0,
  ServiceRouteTypeID INT NOT NULL,
  ServiceGroupID INT NULL,
  KEY IX_Service_WindowGroup (WindowGroupID));

-- Маршрут услуги по группам окон
CREATE TABLE IF NOT EXISTS ServiceRoute (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceID INT NOT NULL,
  FromWindowGroupID INT NOT NULL,
  ToWindowGroupID INT NOT NULL,
  KEY IX_ServiceRoute_Service (ServiceID));

-- Этапы услуги (новый алгоритм); CompletationTypeID — ServiceStageCompletationType, DestinationTypeID — ServiceDestinationType
CREATE TABLE IF NOT EXISTS ServiceStage (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceID INT NOT NULL,
  Name VARCHAR(200) NOT NULL,
  "Order" INT NOT NULL DEFAULT 0,
  TimeOfHistory INT NOT NULL DEFAULT 0,
  CompletationTypeID INT NOT NULL,
  DestinationTypeID INT NOT NULL,
  MaxWaitingTime INT NOT NULL DEFAULT 0,
  MaxExecutingTime INT NOT NULL DEFAULT 0,
  KEY IX_ServiceStage_Service (ServiceID, "Order"));

-- Участки, обслуживающие этап услуги
CREATE TABLE IF NOT EXISTS ServiceStageSector (
  ServiceStageID INT NOT NULL,
  SectorID INT NOT NULL,
  PRIMARY KEY (ServiceStageID, SectorID));

-- Представления (страницы) киосков
CREATE TABLE IF NOT EXISTS TicketStallView (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL);

-- Типы киосков
CREATE TABLE IF NOT EXISTS TicketStallType (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  WindowCloseTimeout INT NOT NULL DEFAULT 0,
  IdleTimeout INT NOT NULL DEFAULT 0,
  TicketStallViewID INT NOT NULL);

-- Услуги типа киоска
CREATE TABLE IF NOT EXISTS TicketStallTypeService (
  TicketStallTypeID INT NOT NULL,
  ServiceID INT NOT NULL,
  "Order" INT NOT NULL DEFAULT 0,
  PRIMARY KEY (TicketStallTypeID, ServiceID));

-- Киоски (терминалы выдачи талонов)
CREATE TABLE IF NOT EXISTS TicketStall (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  TicketStallTypeID INT NOT NULL,
  Description VARCHAR(500) NULL,
  LastActivity DATETIME NULL,
  KEY IX_TicketStall_Type (TicketStallTypeID));

-- Типы табло; Code — имя представления
CREATE TABLE IF NOT EXISTS MonitorType (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Code VARCHAR(100) NOT NULL,
  Description VARCHAR(300) NULL);

-- Атрибуты типа табло; Type — MonitorTypeAttributeType (1 строка, 2 цвет)
CREATE TABLE IF NOT EXISTS MonitorTypeAttribute (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  MonitorTypeID INT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Type INT NOT NULL,
  UNIQUE KEY UX_MonitorTypeAttribute (MonitorTypeID, Name));

-- Значения атрибутов типа табло по месту
CREATE TABLE IF NOT EXISTS MonitorAttributeValue (
  MonitorTypeID INT NOT NULL,
  PlaceID INT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Value VARCHAR(1000) NULL,
  PRIMARY KEY (MonitorTypeID, PlaceID, Name));

-- Табло очереди; ID — идентификатор устройства; MonitorQueueModeID — WindowGroupMonitorType
CREATE TABLE IF NOT EXISTS Monitor (
  UID INT AUTO_INCREMENT PRIMARY KEY,
  ID VARCHAR(100) NOT NULL UNIQUE,
  MonitorQueueModeID INT NOT NULL,
  SectorID INT NOT NULL,
  MonitorTypeID INT NOT NULL,
  WindowID INT NULL,
  IP VARCHAR(50) NULL,
  Port INT NULL,
  Speak TINYINT(1) NOT NULL DEFAULT 0,
  ShowInFailure TINYINT(1) NOT NULL DEFAULT 1,
  LastActivity DATETIME NULL,
  KEY IX_Monitor_Sector (SectorID));

-- Группы турникетов (проход из места в место)
CREATE TABLE IF NOT EXISTS TurnstileGroup (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  FromPlaceID INT NOT NULL,
  ToPlaceID INT NOT NULL,
  WindowGroupID INT NULL);

-- Турникеты; ID — идентификатор устройства; TurnstileStatusID — TurnstileStatus (3 обычный)
CREATE TABLE IF NOT EXISTS Turnstile (
  UID INT AUTO_INCREMENT PRIMARY KEY,
  ID VARCHAR(100) NOT NULL UNIQUE,
  Name VARCHAR(200) NOT NULL,
  TurnstileGroupID INT NOT NULL,
  MonitorID VARCHAR(100) NULL,
  TurnstileStatusID INT NOT NULL DEFAULT 3,
  LastActivityMonitor DATETIME NULL,
  IP VARCHAR(50) NULL,
  Port INT NULL,
  ShowInFailure TINYINT(1) NOT NULL DEFAULT 1,
  KEY IX_Turnstile_Group (TurnstileGroupID),
  KEY IX_Turnstile_Monitor (MonitorID));

-- Группы инфоматов
CREATE TABLE IF NOT EXISTS InfomatGroup (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  PlaceID INT NOT NULL);

-- Инфоматы (справочные киоски)
CREATE TABLE IF NOT EXISTS Infomat (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  InfomatGroupID INT NOT NULL,
  CoordinateX INT NULL,
  CoordinateY INT NULL,
  Floor INT NULL,
  LastActivity DATETIME NULL,
  KEY IX_Infomat_Group (InfomatGroupID));

-- Общие настройки; Type — SettingType (1 число, 2 строка)
CREATE TABLE IF NOT EXISTS Setting (
  "Key" VARCHAR(100) NOT NULL PRIMARY KEY,
  Type INT NOT NULL,
  Value VARCHAR(2000) NULL,
  Description VARCHAR(500) NULL);

-- Меню администратора
CREATE TABLE IF NOT EXISTS Menu (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  ParentId INT NULL,
  Url VARCHAR(500) NULL,
  Name VARCHAR(200) NOT NULL,
  "Order" INT NOT NULL DEFAULT 0,
  Tooltip VARCHAR(500) NULL,
  Permissions VARCHAR(1000) NULL);

-- Журнал изменений настроек; ActionType — ActionType (1 вход, 2 выход, 3 создание, 4 изменение, 5 удаление)
CREATE TABLE IF NOT EXISTS AuditLog (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  EntityName VARCHAR(100) NOT NULL,
  ActionType INT NOT NULL,
  ActionDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  EntityId VARCHAR(100) NULL,
  Login VARCHAR(200) NULL,
  Comment VARCHAR(1000) NULL,
  EntityState LONGTEXT NULL,
  KEY IX_AuditLog_Entity (EntityName, ActionDate),
  KEY IX_AuditLog_EntityId (EntityName, EntityId, Id));

-- ===== tic: работа очереди =====
USE tic;

-- Пользователи по учётной записи Windows
CREATE TABLE IF NOT EXISTS "User" (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  NtLogin VARCHAR(200) NOT NULL UNIQUE,
  FIO VARCHAR(300) NULL,
  LastUpdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);

-- Талоны; StateID — TicketStatus; OriginalServiceID — услуга при выдаче, ServiceID — текущая; OrderDate — место в очереди
CREATE TABLE IF NOT EXISTS Ticket (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Number VARCHAR(20) NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  OriginalServiceID INT NOT NULL,
  ServiceID INT NOT NULL,
  ServiceStageID INT NULL,
  PlaceID INT NOT NULL,
  LastPlaceID INT NULL,
  WindowGroupID INT NULL,
  SectorID INT NULL,
  WindowID INT NULL,
  StateID INT NOT NULL,
  StateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  OrderDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  HoldOverCount INT NOT NULL DEFAULT 0,
  HoldOverEndDate DATETIME NULL,
  TimeProcessing INT NOT NULL DEFAULT 0,
  KEY IX_Ticket_WindowGroup (WindowGroupID, StateID),
  KEY IX_Ticket_Sector (SectorID, StateID),
  KEY IX_Ticket_Window (WindowID, StateID),
  KEY IX_Ticket_Place (PlaceID, StateID),
  KEY IX_Ticket_Number (Number, CreateDate),
  KEY IX_Ticket_CreateDate (CreateDate));

-- Маршрут талона по группам окон; CompleteModeID — TicketRouteCompleteMode
CREATE TABLE IF NOT EXISTS TicketRoute (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  TicketID BIGINT NOT NULL,
  FromWindowGroupID INT NOT NULL,
  ToWindowGroupID INT NOT NULL,
  ToSectorID INT NULL,
  ToWindowID INT NULL,
  CompleteModeID INT NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  UNIQUE KEY UX_TicketRoute (TicketID, FromWindowGroupID, ToWindowGroupID),
  KEY IX_TicketRoute_To (ToWindowGroupID, CompleteModeID));

-- История талона; ActionID — TicketAction, StateID — TicketStatus после действия; времена в секундах
CREATE TABLE IF NOT EXISTS TicketHistory (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  TicketID BIGINT NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  ActionID INT NOT NULL,
  StateID INT NULL,
  ServiceID INT NULL,
  ServiceStageID INT NULL,
  PlaceID INT NULL,
  WindowGroupID INT NULL,
  SectorID INT NULL,
  WindowID INT NULL,
  UserID INT NULL,
  CurrentWindowTicketID BIGINT NULL,
  ProcessingTime INT NULL,
  IdleTime INT NULL,
  RefuseReasonID INT NULL,
  Comment VARCHAR(1000) NULL,
  KEY IX_TicketHistory_Ticket (TicketID, ID),
  KEY IX_TicketHistory_Window (WindowID, CreateDate),
  KEY IX_TicketHistory_Date (CreateDate, ActionID));

-- Время ожидания талона в очереди до вызова (секунды)
CREATE TABLE IF NOT EXISTS TicketQueueTime (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  TicketID BIGINT NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  WindowGroupID INT NULL,
  WindowID INT NULL,
  ServiceID INT NULL,
  ServiceStageID INT NULL,
  QueueTime INT NOT NULL,
  KEY IX_TicketQueueTime_Date (CreateDate),
  KEY IX_TicketQueueTime_Ticket (TicketID));

-- Смена состояний окна (вход, выход, пауза); StateID — WindowState
CREATE TABLE IF NOT EXISTS WindowHistory (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  WindowID INT NOT NULL,
  UserID INT NULL,
  StateID INT NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  IdleTime INT NULL,
  KEY IX_WindowHistory_Window (WindowID, CreateDate));

-- Отрезки работы окна (продлевает WindowData_WriteWorkTime)
CREATE TABLE IF NOT EXISTS WindowWorkTime (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  WindowID INT NOT NULL,
  UserID INT NULL,
  StartDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  EndDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY IX_WindowWorkTime_Window (WindowID, EndDate),
  KEY IX_WindowWorkTime_Date (StartDate));

-- ===== ext: внешние системы =====
USE ext;

-- Дополнительные признаки талона (ДАЛТЕЛИКС, медицина, тестирование); *_pmnt — DaltelixPmnt, *_pass — DaltelixPass
CREATE TABLE IF NOT EXISTS TicketAttribute (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  TicketID BIGINT NOT NULL UNIQUE,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  Test_pmnt INT NOT NULL DEFAULT 0,
  Medicine_pmnt INT NOT NULL DEFAULT 0,
  Nzpp_pmnt INT NOT NULL DEFAULT 0,
  Daltelix_pmnt INT NOT NULL DEFAULT 0,
  Dms_pmnt INT NOT NULL DEFAULT 0,
  Dactylography_pmnt INT NOT NULL DEFAULT 0,
  Bank_pmnt INT NOT NULL DEFAULT 0,
  Dactylography_pass INT NOT NULL DEFAULT 0,
  Test_pass INT NOT NULL DEFAULT 0,
  Medicine_pass INT NOT NULL DEFAULT 0,
  AnalysisOfrine TINYINT(1) NOT NULL DEFAULT 0,
  TestInterrupted TINYINT(1) NOT NULL DEFAULT 0,
  ClassPlace INT NULL,
  SentDate DATETIME NULL,
  SentCode VARCHAR(100) NULL);

-- Подписки талонов на события QMS ('CLOSE', 'HOLD', 'UNHOLD')
CREATE TABLE IF NOT EXISTS TicketSubscription (
  TicketID BIGINT NOT NULL,
  EventType VARCHAR(20) NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (TicketID, EventType));

-- События ДАЛТЕЛИКС по талону; EventType — DALTELIXEventType
CREATE TABLE IF NOT EXISTS DaltelixEvent (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  TicketID BIGINT NOT NULL,
  EventType INT NOT NULL,
  Message VARCHAR(2000) NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY IX_DaltelixEvent_Ticket (TicketID));

-- Отслеживаемые талоны QMS
CREATE TABLE IF NOT EXISTS TrackTicket (
  TicketID BIGINT NOT NULL PRIMARY KEY,
  Number VARCHAR(20) NULL,
  Flags VARCHAR(1000) NULL,
  PlaceID INT NULL,
  UpdateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);

-- Проходы талона между местами (через турникеты)
CREATE TABLE IF NOT EXISTS PlaceLog (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  TicketID BIGINT NOT NULL,
  PlaceID INT NOT NULL,
  FromPlaceID INT NULL,
  EnterDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  ExitDate DATETIME NULL,
  KEY IX_PlaceLog_Ticket (TicketID, EnterDate),
  KEY IX_PlaceLog_Place (PlaceID, EnterDate));

-- Журнал турникетов; TurnstileActivityType — 4 начало прохода, 3 конец
CREATE TABLE IF NOT EXISTS TurnstileLog (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  TurnstileActivityType INT NOT NULL,
  TurnstileID VARCHAR(100) NULL,
  TicketID BIGINT NULL,
  CaseKind VARCHAR(50) NULL,
  CaseMessage VARCHAR(2000) NULL,
  IsSuccessful TINYINT(1) NOT NULL DEFAULT 0,
  KEY IX_TurnstileLog_Ticket (TicketID));

-- ===== log: журнал устройств =====
USE log;

-- Регистрация устройств (табло, киоски) по адресу
CREATE TABLE IF NOT EXISTS DeviceLog (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  DeviceID VARCHAR(100) NULL,
  IP VARCHAR(50) NULL,
  Port INT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);

-- Талоны, не переданные во внешнюю систему (повтор); FailedType — вид сбоя, например 'EDUCATION REGISTER'
CREATE TABLE IF NOT EXISTS FailedTicket (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  TicketID BIGINT NOT NULL,
  FailedType VARCHAR(100) NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  UNIQUE KEY UX_FailedTicket (FailedType, TicketID));
