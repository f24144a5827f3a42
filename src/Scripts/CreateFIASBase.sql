-- Creates the FIAS database DaldeNiaFIAS: the tables FiasDAO reads, their indexes and the
-- procedures that drop and put back the indexes around a bulk load. FiasDAO.CreateFiasDataBase
-- runs the batches that name the procedure spDropIndexesFias in brackets in DaldeNiaFIAS and the
-- others in the main database, so the table batch switches to DaldeNiaFIAS itself. The script
-- can run again on an existing database: what is there stays.
IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = N'DaldeNiaFIAS')
    CREATE DATABASE [DaldeNiaFIAS]
GO
USE [DaldeNiaFIAS]
IF OBJECT_ID(N'FiasAddressObjectSet') IS NULL
BEGIN
    CREATE TABLE [dbo].[FiasAddressObjectSet] (
        [AOId] nvarchar(36) NOT NULL PRIMARY KEY,
        [AOGUID] nvarchar(36) NOT NULL,
        [AOLevel] int NULL,
        [RegionCode] nvarchar(2) NULL,
        [Code] nvarchar(17) NULL,
        [FormalName] nvarchar(120) NULL,
        [ShortName] nvarchar(10) NULL,
        [ParentGUID] nvarchar(36) NULL,
        [PostalCode] nvarchar(6) NULL,
        [ActStatus] int NOT NULL)
    CREATE TABLE [dbo].[HouseFiasSet] (
        [HouseId] nvarchar(36) NOT NULL PRIMARY KEY,
        [HouseGUID] nvarchar(36) NOT NULL,
        [AOGUID] nvarchar(36) NOT NULL,
        [HouseNum] nvarchar(20) NULL,
        [BuildNum] nvarchar(10) NULL,
        [StrucNum] nvarchar(10) NULL,
        [EstStatus] int NULL,
        [StrStatus] int NULL,
        [PostalCode] nvarchar(6) NULL,
        [Counter] int NULL)
    CREATE TABLE [dbo].[RoomFiasSet] (
        [RoomGUID] nvarchar(36) NOT NULL,
        [HouseGUID] nvarchar(36) NOT NULL,
        [RegionCode] nvarchar(2) NULL,
        [FlatNumber] nvarchar(50) NULL,
        [FlatType] int NULL,
        [RoomType] int NULL,
        [LiveStatus] int NULL,
        [PostalCode] nvarchar(6) NULL)
    CREATE TABLE [dbo].[EstateStatusSet] ([EststatId] int NOT NULL PRIMARY KEY, [Name] nvarchar(60) NULL)
    CREATE TABLE [dbo].[StructureStatusSet] ([StrStatId] int NOT NULL PRIMARY KEY, [ShortName] nvarchar(20) NULL)
    CREATE TABLE [dbo].[FlatTypeSet] ([FlTypeId] int NOT NULL PRIMARY KEY, [ShortName] nvarchar(20) NULL)
    CREATE TABLE [dbo].[RoomTypeSet] ([RmTypeId] int NOT NULL PRIMARY KEY, [ShortName] nvarchar(20) NULL)
END
GO
CREATE OR ALTER PROCEDURE [dbo].[spDropIndexesFias] @tableName nvarchar(128)
AS
BEGIN
    IF @tableName = N'FiasAddressObjectSet'
    BEGIN
        DROP INDEX IF EXISTS [IX_FiasAddressObjectSet_AOGUID] ON [dbo].[FiasAddressObjectSet]
        DROP INDEX IF EXISTS [IX_FiasAddressObjectSet_ParentGUID] ON [dbo].[FiasAddressObjectSet]
    END
    IF @tableName = N'HouseFiasSet'
    BEGIN
        DROP INDEX IF EXISTS [IX_HouseFiasSet_AOGUID] ON [dbo].[HouseFiasSet]
        DROP INDEX IF EXISTS [IX_HouseFiasSet_HouseGUID] ON [dbo].[HouseFiasSet]
    END
    IF @tableName = N'RoomFiasSet'
    BEGIN
        DROP INDEX IF EXISTS [IX_RoomFiasSet_HouseGUID] ON [dbo].[RoomFiasSet]
        DROP INDEX IF EXISTS [IX_RoomFiasSet_RoomGUID] ON [dbo].[RoomFiasSet]
    END
END
GO
-- Puts back the indexes of FiasAddressObjectSet that [spDropIndexesFias] drops.
CREATE OR ALTER PROCEDURE [dbo].[spCreateFiasAddressObjectSetIndexesTemp]
AS
BEGIN
    CREATE NONCLUSTERED INDEX [IX_FiasAddressObjectSet_AOGUID] ON [dbo].[FiasAddressObjectSet] ([AOGUID])
    CREATE NONCLUSTERED INDEX [IX_FiasAddressObjectSet_ParentGUID] ON [dbo].[FiasAddressObjectSet] ([ParentGUID])
END
GO
-- Puts back the indexes of HouseFiasSet that [spDropIndexesFias] drops.
CREATE OR ALTER PROCEDURE [dbo].[spCreateHouseFiasSetIndexesTemp]
AS
BEGIN
    CREATE NONCLUSTERED INDEX [IX_HouseFiasSet_AOGUID] ON [dbo].[HouseFiasSet] ([AOGUID])
    CREATE NONCLUSTERED INDEX [IX_HouseFiasSet_HouseGUID] ON [dbo].[HouseFiasSet] ([HouseGUID])
END
GO
-- Puts back the indexes of RoomFiasSet that [spDropIndexesFias] drops.
CREATE OR ALTER PROCEDURE [dbo].[spCreateRoomFiasSetIndexesTemp]
AS
BEGIN
    CREATE NONCLUSTERED INDEX [IX_RoomFiasSet_HouseGUID] ON [dbo].[RoomFiasSet] ([HouseGUID])
    CREATE NONCLUSTERED INDEX [IX_RoomFiasSet_RoomGUID] ON [dbo].[RoomFiasSet] ([RoomGUID])
END
GO
EXEC [dbo].[spDropIndexesFias] N'FiasAddressObjectSet'
EXEC [dbo].[spCreateFiasAddressObjectSetIndexesTemp]
EXEC [dbo].[spDropIndexesFias] N'HouseFiasSet'
EXEC [dbo].[spCreateHouseFiasSetIndexesTemp]
EXEC [dbo].[spDropIndexesFias] N'RoomFiasSet'
EXEC [dbo].[spCreateRoomFiasSetIndexesTemp]
GO
