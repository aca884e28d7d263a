-- Начальные данные страниц администрирования: меню и настройки, которые читает код.
INSERT IGNORE INTO adm.Setting ("Key", Type, Value, Description) VALUES
  ('MonitorMaxIdleTime', 1, '300', 'Максимальное время отсутствия отклика от центрального табло (сек)'),
  ('TicketStallMaxIdleTime', 1, '300', 'Максимальное время отсутствия отклика от киоска (сек)'),
  ('TurnstileMonitorMaxIdleTime', 1, '300', 'Максимальное время отсутствия отклика от табло турникета (сек)'),
  ('InfomatMaxIdleTime', 1, '300', 'Максимальное время отсутствия отклика от инфомата (сек)');

-- Адреса пунктов — относительно корня приложения администрирования; Permissions — полномочия "Объект:Действие"
INSERT IGNORE INTO adm.Menu (Id, ParentId, Url, Name, "Order", Tooltip, Permissions) VALUES
  (1, NULL, NULL, 'Устройства', 1, NULL, NULL),
  (2, NULL, NULL, 'Справочники', 2, NULL, 'Settings:Edit'),
  (3, NULL, NULL, 'Система', 3, NULL, NULL),
  (10, 1, 'Admin/FailureDevices', 'Неисправные устройства', 1, 'Устройства, не отвечающие дольше допустимого', 'ProblemList:View'),
  (11, 1, 'Monitor/MonitorGroup', 'Табло', 2, NULL, 'Settings:Edit'),
  (12, 1, 'TicketStallType/Index', 'Киоски', 3, NULL, 'Settings:Edit'),
  (13, 1, 'TurnstileGroup/Index', 'Турникеты', 4, NULL, 'Settings:Edit'),
  (14, 1, 'InfomatGroup/Index', 'Инфоматы', 5, NULL, 'Settings:Edit'),
  (20, 2, 'Place/Index', 'Местоположения', 1, NULL, 'Settings:Edit'),
  (21, 2, 'Sector/Index', 'Секторы', 2, NULL, 'Settings:Edit'),
  (22, 2, 'Queue/Index', 'Очереди', 3, NULL, 'Settings:Edit'),
  (23, 2, 'Service/Index', 'Услуги', 4, NULL, 'Settings:Edit'),
  (24, 2, 'MonitorType/Index', 'Типы табло', 5, NULL, 'Settings:Edit'),
  (25, 2, 'TicketStallType/Index', 'Типы киосков', 6, NULL, 'Settings:Edit'),
  (26, 2, 'TurnstileGroup/Index', 'Группы турникетов', 7, NULL, 'Settings:Edit'),
  (27, 2, 'InfomatGroup/Index', 'Группы инфоматов', 8, NULL, 'Settings:Edit'),
  (30, 3, 'Admin/CommonSettings', 'Общие настройки', 1, NULL, 'Settings:Edit'),
  (31, 3, 'History/Index', 'История изменений', 2, NULL, 'Settings:Edit'),
  (32, 3, 'Security/Users', 'Пользователи', 3, NULL, 'SystemTools:Open'),
  (33, 3, 'Security/Modules', 'Модули и полномочия', 4, NULL, 'SystemTools:Open'),
  (34, 3, 'Trace/Index', 'Журнал трассировки', 5, NULL, 'SystemTools:Open'),
  (35, 3, 'DeviceLog/Index', 'Журнал регистрации устройств', 6, NULL, 'SystemTools:Open'),
  (36, 3, 'TurnstileTest/Index', 'Проверка турникетов', 7, NULL, 'SystemTools:Open')
  ON DUPLICATE KEY UPDATE Url = VALUES(Url);
