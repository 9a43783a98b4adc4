-- IxraVik's tables that Notifitication and its writers name, and sptAddSalesTransferJSON.
CREATE TABLE tPaperSetting (PaperSettingID int, HeightPaperCm float, WidthPaperCm float, IDUnit int, StatusActive bit);
CREATE TABLE mUnit (IDUnit int, UnitName nvarchar(20));
CREATE TABLE mOutlet (OutletID int, OutletCode int, OutletPrinterPath nvarchar(260));
CREATE TABLE Print_Scheduler (OutletID int, TimePrint nvarchar(19), StatusActive bit);
CREATE TABLE tCashierQueueEnd (KodeQueue nvarchar(20), OutletID int, ClosingDate datetime, ClosingTime datetime, StatusPrintJson bit, DateUpdate datetime);
CREATE TABLE tTransferCashierJSONMobile (IDTransferJSON int IDENTITY(1,1), OutletID int, KodeQueue nvarchar(20), ClosingTime datetime);
CREATE TABLE Log_Print (PrintType int, StatusActive bit);
CREATE TABLE Print_Log (PrintLogID int IDENTITY(1,1), OutletID int, PrintType nvarchar(20), Username nvarchar(50),
    PrinterName nvarchar(100), FilePath nvarchar(260), StatusPrint int, TimePrinted datetime);
CREATE TABLE tTransferData (IDTransfer int, OutletID int, CreatedTime float, DateCreated datetime, IDStatus nvarchar(1), StatusActive bit);
CREATE TABLE tTransferCashierJSON (IDTransfer int, OutletID int, CreatedTime float, Data nvarchar(4000), StatusActive bit);
CREATE TABLE GALRAVIA_DEVICESTATU (MACHINEID nvarchar(50), FIRMNR smallint, DONEMNR smallint, WHENMOD datetime, ACTION nvarchar(200));
CREATE TABLE TABLE_STREAM_JSON (ID nvarchar(50) NOT NULL, FIRMNR smallint, DONEMNR smallint, ISNUMBER int, JSONSTREAM image, PROCESSED bit, DATEINSERTED datetime);
GO
-- Queues a closed cashier queue for the mobile transfer (flag 1: the cafe sales).
CREATE PROCEDURE sptAddSalesTransferJSON @Flag int, @OutletID int, @KodeQueue nvarchar(20), @ClosingTime datetime
AS
    INSERT INTO tTransferCashierJSONMobile (OutletID, KodeQueue, ClosingTime) SELECT @OutletID, @KodeQueue, @ClosingTime WHERE @Flag = 1;
GO
