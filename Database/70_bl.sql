-- Бизнес-логика (Ralbedor.Kernel.BusinessLogic): системы табло окон, которые она подключает (SystemID модулей
-- IWindowMonitorController), и запись о расширенном состоянии талона.
INSERT IGNORE INTO adm.WindowMonitorSystem (ID, Name) VALUES
  ('95933e7e-e84b-4ffb-8b48-4c257c2228c9', 'Табло окна (тип 1)'),
  ('b0a16f95-3723-477f-9a59-f0f1b0779262', 'Табло окна Зенон'),
  ('9f143681-cfda-4d25-9835-2fda81f141e4', 'Табло окна Зенон со стрелкой');

CREATE OR REPLACE PROCEDURE act.TicketStallData_CreateExtAttribute(TicketID BIGINT)
  INSERT IGNORE INTO ext.TicketAttribute (TicketID) VALUES (TicketID);
