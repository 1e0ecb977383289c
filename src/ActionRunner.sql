-- Creates the ActionRunner database, its three tables and the rows the program needs to start:
--   sqlcmd -S "(LocalDB)\MSSQLLocalDB" -E -i ActionRunner.sql
CREATE DATABASE ActionRunner;
GO
USE ActionRunner;
GO
CREATE TABLE dbo.Tabs (
    TabID int NOT NULL PRIMARY KEY,
    Name nvarchar(260) NULL,
    IsActive bit NOT NULL,
    [Order] int NOT NULL,
    IsLocked bit NOT NULL
);
CREATE TABLE dbo.Buttons (
    ButtonID int NOT NULL PRIMARY KEY,
    TabID int NOT NULL,
    [Order] int NOT NULL,
    Action nvarchar(260) NULL,
    ActionSet nvarchar(260) NULL,
    IsStopStep bit NOT NULL,
    IsAutoOpen bit NOT NULL
);
CREATE TABLE dbo.Queues (
    QueueID int NOT NULL PRIMARY KEY,
    ButtonID numeric(18, 0) NOT NULL,
    ImageName nvarchar(260) NULL,
    OriginalPath nvarchar(260) NULL,
    IsPSD bit NOT NULL,
    IsCopy bit NOT NULL,
    IsDirectory bit NOT NULL
);
GO
-- The main window always lays out three active tabs.
INSERT INTO dbo.Tabs (TabID, Name, IsActive, [Order], IsLocked) VALUES
    (1, N'Tab 1', 1, 1, 0),
    (2, N'Tab 2', 1, 2, 0),
    (3, N'Tab 3', 1, 3, 0);
-- Button 0 is the Auto Opener's: it is on no tab and opens each queued image in the editor.
INSERT INTO dbo.Buttons (ButtonID, TabID, [Order], Action, ActionSet, IsStopStep, IsAutoOpen) VALUES
    (0, 0, 0, N'AutoOpener', N'@AUTOOPENER', 0, 1);
GO
