-- Schema of ShareManage.db (project management, EF6 ProjectManageDataContext; EF's pluralised table names).
CREATE TABLE UserEntities (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserName TEXT, UserRole TEXT, GroupName TEXT, CameraSn TEXT, DroneSn TEXT, JoinTime DATETIME NOT NULL, CreatedTime DATETIME NOT NULL, UpdatedTime DATETIME);
CREATE TABLE ProjectEntities (Id INTEGER PRIMARY KEY AUTOINCREMENT, ProjectName TEXT, ProjectType TEXT, ProjectAddress TEXT, Description TEXT, CreatedTime DATETIME NOT NULL, UpdatedTime DATETIME);
CREATE TABLE DeviceEntities (Id INTEGER PRIMARY KEY AUTOINCREMENT, CameraModel TEXT, CameraSn TEXT, DroneModel TEXT, UserId INTEGER NOT NULL);
CREATE TABLE ProjectUserEntities (Id INTEGER PRIMARY KEY AUTOINCREMENT);
