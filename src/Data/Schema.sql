-- Schema and first rows of the database, in plain SQLite DDL (the code's T-SQL runs on it through
-- SXCL.Data.SqlProvider). Dates are text 'yyyy-MM-dd HH:mm:ss' in local time.
-- @STORAGEPATH@ is replaced before loading by the folder of the default storage (run.sh).
-- The administrator's password 'admin' is stored as SXCL.Security.MD5.Encrypt stores it.

CREATE TABLE TU_USER (
  UserId INTEGER PRIMARY KEY AUTOINCREMENT,
  Username varchar(50) NOT NULL COLLATE NOCASE,
  Password varchar(255),
  Nick varchar(50) COLLATE NOCASE,
  Email varchar(100) COLLATE NOCASE,
  Sex int DEFAULT 1,
  Birthday datetime NULL,
  Header varchar(255) NULL,
  GradeId int NOT NULL DEFAULT 0,
  Popem int NOT NULL DEFAULT 1,
  Capacity bigint DEFAULT 0,
  Used bigint DEFAULT 0,
  State int NOT NULL DEFAULT 0,
  Status int NOT NULL DEFAULT 0,
  Address varchar(50) COLLATE NOCASE,
  First datetime DEFAULT (datetime('now','localtime')),
  Last datetime DEFAULT (datetime('now','localtime'))
);

CREATE TABLE TU_EXTAND (
  UserId int NOT NULL,
  ExtandId int NOT NULL,
  ExtandValue text
);

CREATE TABLE TS_EXTAND (
  ExtandId int PRIMARY KEY,
  Name varchar(50) COLLATE NOCASE,
  Remark varchar(255),
  Type int DEFAULT 0,
  Required int DEFAULT 0,
  [Values] text,
  [Default] text,
  JoinIn int DEFAULT 0,
  Manager int DEFAULT 0
);

CREATE TABLE TS_ATTRIBUTE (
  AttributeId int PRIMARY KEY,
  Name varchar(50) COLLATE NOCASE,
  Remark varchar(255),
  Type int DEFAULT 0,
  Required int DEFAULT 0,
  [Values] text,
  [Default] text,
  [System] int DEFAULT 0,
  Manager int DEFAULT 0
);

CREATE TABLE TR_FILE_ATTRIBUTE (
  FileId int NOT NULL,
  AttributeId int NOT NULL,
  AttributeValue text
);

CREATE TABLE TR_STORAGE (
  StorageId INTEGER PRIMARY KEY AUTOINCREMENT,
  Name varchar(100) COLLATE NOCASE,
  Remark varchar(255),
  Path varchar(255) COLLATE NOCASE,
  PathA varchar(255),
  OwnerId int DEFAULT 0,
  OwnerGradeId int DEFAULT 0,
  Capacity bigint DEFAULT 0,
  Used bigint DEFAULT 0,
  IsDefault int DEFAULT 0,
  State int DEFAULT 0,
  Share int DEFAULT 1,
  First datetime DEFAULT (datetime('now','localtime')),
  Last datetime DEFAULT (datetime('now','localtime'))
);

CREATE TABLE TR_FOLDER (
  FolderId INTEGER PRIMARY KEY AUTOINCREMENT,
  StorageId int NOT NULL,
  ParentId int NOT NULL DEFAULT 0,
  Name varchar(255) COLLATE NOCASE,
  Remark varchar(255),
  OwnerId int DEFAULT 0,
  OwnerGradeId int DEFAULT 0,
  Share int DEFAULT 1,
  Path varchar(255),
  Thumb varchar(255),
  First datetime DEFAULT (datetime('now','localtime')),
  Last datetime DEFAULT (datetime('now','localtime'))
);

CREATE TABLE TR_FILE (
  FileId INTEGER PRIMARY KEY AUTOINCREMENT,
  StorageId int NOT NULL,
  ParentId int NOT NULL DEFAULT 0,
  Name varchar(255) COLLATE NOCASE,
  Remark varchar(255),
  OwnerId int DEFAULT 0,
  OwnerGradeId int DEFAULT 0,
  Path varchar(255),
  FileName varchar(255),
  Extension varchar(20) COLLATE NOCASE,
  Type int,
  Share int DEFAULT 1,
  Treat int DEFAULT 0,
  TreatRemark varchar(50),
  Length bigint DEFAULT 0,
  Thumb varchar(255),
  Preview varchar(255),
  Width int DEFAULT 0,
  Height int DEFAULT 0,
  Duartion varchar(50),
  Company varchar(255),
  Visited int DEFAULT 0,
  Download int DEFAULT 0,
  First datetime DEFAULT (datetime('now','localtime')),
  Last datetime DEFAULT (datetime('now','localtime'))
);

CREATE TABLE TR_FILE_TAG (
  FileId int NOT NULL,
  TagId int NOT NULL,
  TagName varchar(50) COLLATE NOCASE
);

CREATE TABLE TS_TAG (
  TagId INTEGER PRIMARY KEY AUTOINCREMENT,
  Name varchar(50) COLLATE NOCASE,
  Synonym varchar(1000)
);

CREATE TABLE TR_POPEM (
  PopemId INTEGER PRIMARY KEY AUTOINCREMENT,
  OwnerId int NOT NULL,
  OwnerType int NOT NULL,
  OwnerName varchar(100),
  ResourceId int NOT NULL,
  ResourceType int NOT NULL,
  ResourcePath varchar(255),
  [Create] int DEFAULT 0,
  Upload int DEFAULT 0,
  Manage int DEFAULT 0,
  Download int DEFAULT 0,
  Password varchar(100)
);

CREATE TABLE TR_LOG (
  LogId INTEGER PRIMARY KEY AUTOINCREMENT,
  ResourceId int,
  ResourceType int,
  OwnerId int,
  UserId int,
  ActionId int,
  Text text,
  First datetime DEFAULT (datetime('now','localtime'))
);

CREATE TABLE TS_LOG (
  LogId INTEGER PRIMARY KEY AUTOINCREMENT,
  UserId int,
  Text text,
  First datetime DEFAULT (datetime('now','localtime'))
);

CREATE TABLE TS_GRADE (
  GradeId int PRIMARY KEY,
  Name varchar(50) COLLATE NOCASE,
  Basic int NOT NULL,
  Capacity bigint DEFAULT 0,
  Childs int DEFAULT 0,
  IsDefault int DEFAULT 0
);

CREATE TABLE TS_DICTIONARY (
  Prefix varchar(50) NOT NULL,
  Id int NOT NULL,
  Value varchar(100),
  PRIMARY KEY (Prefix, Id)
);

CREATE TABLE TS_EXTENSION (
  ExtensionId INTEGER PRIMARY KEY AUTOINCREMENT,
  Extension varchar(20) COLLATE NOCASE,
  Name varchar(100),
  Type int,
  Icon varchar(255),
  Thumb varchar(255),
  State int DEFAULT 1
);

CREATE TABLE TS_ARREST_IP (
  IPArea varchar(20),
  Min int,
  Max int
);

CREATE TABLE TS_ARREST_URL (
  Url varchar(255) COLLATE NOCASE,
  State int DEFAULT 2
);

-- First rows ------------------------------------------------------------------------------------

-- The default grade, a top-level id (k x 1000000); new users copy its GradeId and Capacity (1 GB).
INSERT INTO TS_GRADE (GradeId, Name, Basic, Capacity, Childs, IsDefault) VALUES (1000000, '注册用户', 1000000, 1073741824, 0, 1);

-- The default storage (10 GB), owned by the administrator.
INSERT INTO TR_STORAGE (StorageId, Name, Remark, Path, PathA, OwnerId, OwnerGradeId, Capacity, Used, IsDefault, State, Share)
VALUES (1, '默认网络硬盘', '系统默认的网络硬盘', '@STORAGEPATH@', '@STORAGEPATH@', 1, 1000000, 10737418240, 0, 1, 0, 1);

-- The super administrator; its Capacity equals the sum of all storages, as Storage.Capacity keeps it.
INSERT INTO TU_USER (UserId, Username, Password, Nick, Email, Sex, GradeId, Popem, Capacity, Used, State, Status)
VALUES (1, 'admin', 'pgknV2O3eL2bPQelmeuizg', '管理员', 'admin@localhost', 1, 1000000, 4, 10737418240, 0, 0, 0);

-- As registration does: the administrator's private folder in the default storage.
INSERT INTO TR_FOLDER (FolderId, StorageId, ParentId, Name, Remark, OwnerId, OwnerGradeId, Share, Path)
VALUES (1, 1, 0, 'admin的资源', 'admin的私人存储空间', 1, 1000000, 2, '1>');

-- As Storage.SetDefault does: a grant for all registered users (owner 0, type 1) with no rights.
INSERT INTO TR_POPEM (OwnerId, OwnerType, OwnerName, ResourceId, ResourceType, ResourcePath, [Create], Upload, Manage, Download, Password)
VALUES (0, 1, '所有注册用户', 1, 1, '', 0, 0, 0, 0, NULL);

-- Dictionary: sharing state of a resource.
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileShare', 1, '共享');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileShare', 2, '私有');

-- Dictionary: file types (File.Upload's classes).
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileType', 1, '图像');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileType', 2, '音频');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileType', 3, '视频');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileType', 4, '文档');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileType', 5, '程序');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('FileType', 6, '其它');

-- Dictionary: input types of the user extension fields.
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ExtandType', 1, '单行文本');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ExtandType', 2, '多行文本');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ExtandType', 3, '下拉列表');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ExtandType', 4, '单选按钮');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ExtandType', 5, '复选框');

-- Dictionary: input types of the file extension attributes.
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('AttributeType', 1, '单行文本');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('AttributeType', 2, '多行文本');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('AttributeType', 3, '下拉列表');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('AttributeType', 4, '单选按钮');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('AttributeType', 5, '复选框');

-- Dictionary: resource actions written to TR_LOG (4 and 7 are not used).
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 1, '新建文件夹');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 2, '上传');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 3, '编辑');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 5, '修改');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 6, '移动');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 8, '共享');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 9, '下载');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 10, '删除');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('ActionType', 11, '预览');

-- Dictionary: user roles (TU_USER.Popem), read by User.Detail as PopemName.
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('Popem', 1, '普通用户');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('Popem', 2, '用户组管理员');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('Popem', 3, '管理员');
INSERT INTO TS_DICTIONARY (Prefix, Id, Value) VALUES ('Popem', 4, '超级管理员');
