-- Журнал трассировки: пишет слушатель Ralbedor.Kernel.Common.Trace.TraceController, читает администратор (trace.TraceData_*).
USE trace;
CREATE TABLE IF NOT EXISTS Source (ID INT AUTO_INCREMENT PRIMARY KEY, SourceName VARCHAR(400) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS Category (ID INT AUTO_INCREMENT PRIMARY KEY, CategoryName VARCHAR(400) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS Method (ID INT AUTO_INCREMENT PRIMARY KEY, MethodName VARCHAR(700) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS Message (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  SourceID INT NOT NULL, CategoryID INT NOT NULL, MethodID INT NOT NULL, ThreadID INT NOT NULL,
  Message TEXT NULL,
  KEY IX_Message_Category (CategoryID, ID));

DELIMITER //
CREATE OR REPLACE PROCEDURE trace.Load()
BEGIN
  SELECT CategoryName, ID FROM trace.Category;
  SELECT MethodName, ID FROM trace.Method;
END//
CREATE OR REPLACE PROCEDURE trace.Write(SourceID INT, CategoryID INT, MethodID INT, ThreadID INT, Message TEXT)
BEGIN
  INSERT INTO trace.Message (SourceID, CategoryID, MethodID, ThreadID, Message) VALUES (SourceID, CategoryID, MethodID, ThreadID, Message);
END//
CREATE OR REPLACE PROCEDURE trace.AddMethod(MethodName VARCHAR(700))
BEGIN
  INSERT IGNORE INTO trace.Method (MethodName) VALUES (MethodName);
  SELECT m.ID FROM trace.Method m WHERE m.MethodName = MethodName;
END//
CREATE OR REPLACE PROCEDURE trace.AddSource(SourceName VARCHAR(400))
BEGIN
  INSERT IGNORE INTO trace.Source (SourceName) VALUES (SourceName);
  SELECT s.ID FROM trace.Source s WHERE s.SourceName = SourceName;
END//
CREATE OR REPLACE PROCEDURE trace.AddCategory(CategoryName VARCHAR(400))
BEGIN
  INSERT IGNORE INTO trace.Category (CategoryName) VALUES (CategoryName);
  SELECT c.ID FROM trace.Category c WHERE c.CategoryName = CategoryName;
END//
DELIMITER ;
