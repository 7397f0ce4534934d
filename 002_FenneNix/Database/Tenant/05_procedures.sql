-- Stored procedures the FenneNix services and the web application call (as text batches: EXEC name arg, arg ...).
-- Each computes its result from the tenant tables. Plain T-SQL for SQL Server and the stand-in under stubs/SqlServer.

-- ===== Stock availability =====
-- tblItemLot holds every quantity a document line puts into or takes out of a bin (signed: + in, - out);
-- tblItemLotNumbers splits those rows by lot or serial number for items with HasLotSer = 1.
-- tblItemAvailable is the availability the pages read (per item, bin and lot):
--   SumQty = net of all rows, Committed/Allocated = what open sales orders and work orders hold back,
--   InTransit = transfers shipped and not yet received, RMA = customer returns not yet returned,
--   WIP = work-order output not yet finished, Unavail = 0 (bins and locations flag their own availability).
CREATE PROCEDURE [dbo].[sp_RecalcAvailWithParam]
    @ItemIDs nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @List nvarchar(max);
    SET @List = ',' + REPLACE(ISNULL(@ItemIDs, ''), ' ', '') + ',';
    BEGIN TRAN;   -- saves start this from their own threads: one recalculation at a time, or the rows come twice

    -- the fills of a deleted adjustment, receiver or vendor return go with it (their services delete the document and
    -- its lines, then recalculate its items); a transfer's with its line of the item (Transfer.DeleteLine, TransferService.Delete)
    DELETE FROM [tblItemLotNumbers]
    WHERE (@ItemIDs IS NULL OR @List LIKE '%,' + CAST([ILNoItemID] AS nvarchar(20)) + ',%')
      AND (([ILNoTxnTypeID] = 1 AND NOT EXISTS (SELECT 1 FROM [tblAdj] A WHERE A.[AdjID] = [tblItemLotNumbers].[ILNoSourceID] AND A.[AdjTranID] = 1))
        OR ([ILNoTxnTypeID] IN (2, 8) AND NOT EXISTS (SELECT 1 FROM [tblBill] B WHERE B.[BillID] = [tblItemLotNumbers].[ILNoSourceID] AND B.[BillTranID] = [tblItemLotNumbers].[ILNoTxnTypeID]))
        OR ([ILNoTxnTypeID] = 5 AND NOT EXISTS (SELECT 1 FROM [tblTransferItem] T INNER JOIN [tblTransfer] H ON H.[TfrID] = T.[TfrItemTfrID] WHERE T.[TfrItemTfrID] = [tblItemLotNumbers].[ILNoSourceID] AND T.[TfrItemItemID] = [tblItemLotNumbers].[ILNoItemID])));
    DELETE FROM [tblItemLot]
    WHERE (@ItemIDs IS NULL OR @List LIKE '%,' + CAST([ItemLotItemID] AS nvarchar(20)) + ',%')
      AND (([ItemLotTxnTypeID] = 1 AND NOT EXISTS (SELECT 1 FROM [tblAdj] A WHERE A.[AdjID] = [tblItemLot].[ItemLotSourceID] AND A.[AdjTranID] = 1))
        OR ([ItemLotTxnTypeID] IN (2, 8) AND NOT EXISTS (SELECT 1 FROM [tblBill] B WHERE B.[BillID] = [tblItemLot].[ItemLotSourceID] AND B.[BillTranID] = [tblItemLot].[ItemLotTxnTypeID]))
        OR ([ItemLotTxnTypeID] = 5 AND NOT EXISTS (SELECT 1 FROM [tblTransferItem] T INNER JOIN [tblTransfer] H ON H.[TfrID] = T.[TfrItemTfrID] WHERE T.[TfrItemTfrID] = [tblItemLot].[ItemLotSourceID] AND T.[TfrItemItemID] = [tblItemLot].[ItemLotItemID])));

    DELETE FROM [tblItemAvailable]
    WHERE @ItemIDs IS NULL OR @List LIKE '%,' + CAST([ItemID] AS nvarchar(20)) + ',%';

    -- items without lot / serial tracking: one row per item and bin
    INSERT INTO [tblItemAvailable] ([ItemID], [BinID], [LocID], [LotSer], [ItemLotSerId], [NCUnitOfMeasureID],
        [SumQty], [Committed], [Allocated], [InTransit], [RMA], [WIP], [Unavail], [DateTimeModified])
    SELECT L.[ItemLotItemID], L.[ItemLotBinID], B.[LocID], NULL, NULL, I.[NCUnitOfMeasureID],
        SUM(L.[ItemLotQty]),
        -SUM(CASE WHEN L.[ItemLotTxnTypeID] IN (7, 640) THEN L.[ItemLotQty] ELSE 0 END),
        -SUM(CASE WHEN L.[ItemLotTxnTypeID] IN (3, 9) AND L.[ItemLotQty] < 0 AND ISNULL(WS.[StatusTypeId], 0) NOT IN (7, 8, 600) THEN L.[ItemLotQty] ELSE 0 END),
        SUM(CASE WHEN L.[ItemLotTxnTypeID] = 5 AND L.[ItemLotQty] > 0 AND TS.[StatusTypeId] = 490 THEN L.[ItemLotQty] ELSE 0 END),
        SUM(CASE WHEN L.[ItemLotTxnTypeID] = 10 AND RS.[StatusTypeId] IN (450, 460) THEN L.[ItemLotQty] ELSE 0 END),
        SUM(CASE WHEN L.[ItemLotTxnTypeID] IN (3, 9) AND L.[ItemLotQty] > 0 AND ISNULL(WS.[StatusTypeId], 0) IN (5, 6) THEN L.[ItemLotQty] ELSE 0 END),
        0, GETDATE()
    FROM [tblItemLot] L
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = L.[ItemLotItemID]
    LEFT JOIN [tblBin] B ON B.[BinID] = L.[ItemLotBinID]
    LEFT JOIN [tblTransfer] T ON L.[ItemLotTxnTypeID] = 5 AND T.[TfrID] = L.[ItemLotSourceID]
    LEFT JOIN [tblRMAStatus] TS ON TS.[ID] = T.[DocStatusId]
    LEFT JOIN [tblShipDoc] R ON L.[ItemLotTxnTypeID] = 10 AND R.[SDID] = L.[ItemLotSourceID] AND R.[SDTranType] = 10
    LEFT JOIN [tblRMAStatus] RS ON RS.[ID] = R.[DocStatusId]
    LEFT JOIN [tblWorkOrder] W ON L.[ItemLotTxnTypeID] IN (3, 9) AND W.[WODocNo] = L.[ItemLotSourceID] AND W.[WOTranType] = L.[ItemLotTxnTypeID]
    LEFT JOIN [tblRMAStatus] WS ON WS.[ID] = W.[DocStatusId]
    WHERE ISNULL(I.[HasLotSer], 0) = 0
      AND (@ItemIDs IS NULL OR @List LIKE '%,' + CAST(L.[ItemLotItemID] AS nvarchar(20)) + ',%')
    GROUP BY L.[ItemLotItemID], L.[ItemLotBinID], B.[LocID], I.[NCUnitOfMeasureID];

    -- lot / serial tracked items: one row per item, bin and lot or serial number
    INSERT INTO [tblItemAvailable] ([ItemID], [BinID], [LocID], [LotSer], [ItemLotSerId], [NCUnitOfMeasureID],
        [SumQty], [Committed], [Allocated], [InTransit], [RMA], [WIP], [Unavail], [DateTimeModified])
    SELECT N.[ILNoItemID], N.[ILNoBinID], B.[LocID], N.[ILNoNumber], MAX(S.[TableID]), I.[NCUnitOfMeasureID],
        SUM(N.[ILNoQuantity]),
        -SUM(CASE WHEN N.[ILNoTxnTypeID] IN (7, 640) THEN N.[ILNoQuantity] ELSE 0 END),
        -SUM(CASE WHEN N.[ILNoTxnTypeID] IN (3, 9) AND N.[ILNoQuantity] < 0 THEN N.[ILNoQuantity] ELSE 0 END),
        SUM(CASE WHEN N.[ILNoTxnTypeID] = 5 AND N.[ILNoQuantity] > 0 AND TS.[StatusTypeId] = 490 THEN N.[ILNoQuantity] ELSE 0 END),
        SUM(CASE WHEN N.[ILNoTxnTypeID] = 10 AND RS.[StatusTypeId] IN (450, 460) THEN N.[ILNoQuantity] ELSE 0 END),
        0, 0, GETDATE()
    FROM [tblItemLotNumbers] N
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = N.[ILNoItemID]
    LEFT JOIN [tblBin] B ON B.[BinID] = N.[ILNoBinID]
    LEFT JOIN [tblItem_LotSer] S ON S.[ItemID] = N.[ILNoItemID] AND S.[LotSer] = N.[ILNoNumber]
    LEFT JOIN [tblTransfer] T ON N.[ILNoTxnTypeID] = 5 AND T.[TfrID] = N.[ILNoSourceID]
    LEFT JOIN [tblRMAStatus] TS ON TS.[ID] = T.[DocStatusId]
    LEFT JOIN [tblShipDoc] R ON N.[ILNoTxnTypeID] = 10 AND R.[SDID] = N.[ILNoSourceID] AND R.[SDTranType] = 10
    LEFT JOIN [tblRMAStatus] RS ON RS.[ID] = R.[DocStatusId]
    WHERE I.[HasLotSer] = 1
      AND (@ItemIDs IS NULL OR @List LIKE '%,' + CAST(N.[ILNoItemID] AS nvarchar(20)) + ',%')
    GROUP BY N.[ILNoItemID], N.[ILNoBinID], B.[LocID], N.[ILNoNumber], I.[NCUnitOfMeasureID];

    -- the item's own on-hand total
    UPDATE [ItemInventory]
    SET [Quantity] = ISNULL((SELECT SUM(A.[SumQty] + A.[Committed] + A.[Allocated] - A.[RMA] - A.[InTransit])
                             FROM [tblItemAvailable] A WHERE A.[ItemID] = [ItemInventory].[NCItemInventoryID]), 0)
    WHERE @ItemIDs IS NULL OR @List LIKE '%,' + CAST([NCItemInventoryID] AS nvarchar(20)) + ',%';
    COMMIT TRAN;
    EXEC [dbo].[sp_RecalcValuationWithParam_ELVODEX] @ItemIDs;
END
GO

CREATE PROCEDURE [dbo].[sp_RecalcAvail]
AS
BEGIN
    SET NOCOUNT ON;
    EXEC [dbo].[sp_RecalcAvailWithParam] NULL;
END
GO

-- the on-premises inventory ledger (with IsSaaS on, InventoryLedgerService writes it as the documents post their fills):
-- a tblItemLotValuation row for every fill (lot / serial fills of tracked items), sources (quantity in) valued at their
-- line's cost (receiver, adjustment; else the item's cost), and each use (quantity out) linked first in, first out to
-- the sources it takes from (tblItemLotValutionSourceUse, negative quantity and amount), as value adjustments read them
-- (sp_RecalcAvailWithParam runs it for the items it recalculated, once their availability is saved)
CREATE PROCEDURE [dbo].[sp_RecalcValuationWithParam_ELVODEX]
    @ItemIDs nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @List nvarchar(max);
    SET @List = ',' + REPLACE(ISNULL(@ItemIDs, ''), ' ', '') + ',';
    BEGIN TRAN;
    DELETE FROM [tblItemLotValutionSourceUse] WHERE [SourceId] IN (SELECT V.[Id] FROM [tblItemLotValuation] V
            WHERE (V.[RecordType] = 1120 AND NOT EXISTS (SELECT 1 FROM [tblItemLot] L WHERE L.[ItemLotID] = V.[TableId]))
               OR (V.[RecordType] = 1130 AND NOT EXISTS (SELECT 1 FROM [tblItemLotNumbers] N WHERE N.[ILNoID] = V.[TableId])))
        OR [UseId] IN (SELECT V.[Id] FROM [tblItemLotValuation] V
            WHERE (V.[RecordType] = 1120 AND NOT EXISTS (SELECT 1 FROM [tblItemLot] L WHERE L.[ItemLotID] = V.[TableId]))
               OR (V.[RecordType] = 1130 AND NOT EXISTS (SELECT 1 FROM [tblItemLotNumbers] N WHERE N.[ILNoID] = V.[TableId])));
    DELETE FROM [tblItemLotValuation]
    WHERE ([RecordType] = 1120 AND NOT EXISTS (SELECT 1 FROM [tblItemLot] L WHERE L.[ItemLotID] = [tblItemLotValuation].[TableId]))
       OR ([RecordType] = 1130 AND NOT EXISTS (SELECT 1 FROM [tblItemLotNumbers] N WHERE N.[ILNoID] = [tblItemLotValuation].[TableId]));

    INSERT INTO [tblItemLotValuation] ([RecordType], [TableId], [Quantity], [ValueAmount], [MovementStartDate], [IsSource], [IsConsumed], [IsCosted], [IsValueAdj], [IsBinOrLocMove])
    SELECT 1120, L.[ItemLotID], L.[ItemLotQty], 0, L.[ItemLotCreateDate], 0, 0, 0, 0, 0
    FROM [tblItemLot] L
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = L.[ItemLotItemID]
    WHERE ISNULL(I.[HasLotSer], 0) = 0 AND L.[ItemLotTxnTypeID] <> 21 AND L.[ItemLotQty] <> 0
      AND (@ItemIDs IS NULL OR @List LIKE '%,' + CAST(L.[ItemLotItemID] AS nvarchar(20)) + ',%')
      AND NOT EXISTS (SELECT 1 FROM [tblItemLotValuation] V WHERE V.[RecordType] = 1120 AND V.[TableId] = L.[ItemLotID]);
    INSERT INTO [tblItemLotValuation] ([RecordType], [TableId], [Quantity], [ValueAmount], [MovementStartDate], [IsSource], [IsConsumed], [IsCosted], [IsValueAdj], [IsBinOrLocMove])
    SELECT 1130, N.[ILNoID], N.[ILNoQuantity], 0, N.[ILNoCreateDate], 0, 0, 0, 0, 0
    FROM [tblItemLotNumbers] N
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = N.[ILNoItemID]
    WHERE I.[HasLotSer] = 1 AND N.[ILNoTxnTypeID] <> 21 AND N.[ILNoQuantity] <> 0
      AND (@ItemIDs IS NULL OR @List LIKE '%,' + CAST(N.[ILNoItemID] AS nvarchar(20)) + ',%')
      AND NOT EXISTS (SELECT 1 FROM [tblItemLotValuation] V WHERE V.[RecordType] = 1130 AND V.[TableId] = N.[ILNoID]);

    CREATE TABLE #Ledger ([Id] int, [ItemID] int, [Lot] nvarchar(255), [Qty] decimal(18,4), [Dt] datetime, [Cost] decimal(18,5), [Upto] decimal(18,4), [Unit] decimal(18,5));
    INSERT INTO #Ledger ([Id], [ItemID], [Lot], [Qty], [Dt], [Cost])
    SELECT V.[Id], L.[ItemLotItemID], '', L.[ItemLotQty], L.[ItemLotCreateDate],
           COALESCE((SELECT TOP 1 B.[BItemCostPer] FROM [tblBillItem] B WHERE L.[ItemLotTxnTypeID] = 2 AND B.[BItemBillTranID] = 2
                       AND B.[BItemBillID] = L.[ItemLotSourceID] AND B.[BitemItemID] = L.[ItemLotItemID] AND B.[BItemSeqNo] = L.[ItemLotRefNo3]),
                    (SELECT TOP 1 A.[AdjItemCostPer] FROM [tblAdjItem] A WHERE L.[ItemLotTxnTypeID] = 1 AND A.[AdjItemAdjTranID] = 1
                       AND A.[AdjItemAdjID] = L.[ItemLotSourceID] AND A.[AdjItemItemID] = L.[ItemLotItemID]),
                    I.[AvgCost], I.[StdCost], 0)
    FROM [tblItemLotValuation] V
    INNER JOIN [tblItemLot] L ON V.[RecordType] = 1120 AND L.[ItemLotID] = V.[TableId]
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = L.[ItemLotItemID]
    WHERE ISNULL(V.[IsValueAdj], 0) = 0 AND ISNULL(I.[HasLotSer], 0) = 0
      AND (@ItemIDs IS NULL OR @List LIKE '%,' + CAST(L.[ItemLotItemID] AS nvarchar(20)) + ',%');
    INSERT INTO #Ledger ([Id], [ItemID], [Lot], [Qty], [Dt], [Cost])
    SELECT V.[Id], N.[ILNoItemID], N.[ILNoNumber], N.[ILNoQuantity], N.[ILNoCreateDate],
           COALESCE((SELECT TOP 1 B.[BItemCostPer] FROM [tblBillItem] B WHERE N.[ILNoTxnTypeID] = 2 AND B.[BItemBillTranID] = 2
                       AND B.[BItemBillID] = N.[ILNoSourceID] AND B.[BitemItemID] = N.[ILNoItemID] AND B.[BItemSeqNo] = N.[ILNoRefNo3]),
                    (SELECT TOP 1 A.[AdjItemCostPer] FROM [tblAdjItem] A WHERE N.[ILNoTxnTypeID] = 1 AND A.[AdjItemAdjTranID] = 1
                       AND A.[AdjItemAdjID] = N.[ILNoSourceID] AND A.[AdjItemItemID] = N.[ILNoItemID]),
                    I.[AvgCost], I.[StdCost], 0)
    FROM [tblItemLotValuation] V
    INNER JOIN [tblItemLotNumbers] N ON V.[RecordType] = 1130 AND N.[ILNoID] = V.[TableId]
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = N.[ILNoItemID]
    WHERE ISNULL(V.[IsValueAdj], 0) = 0 AND I.[HasLotSer] = 1
      AND (@ItemIDs IS NULL OR @List LIKE '%,' + CAST(N.[ILNoItemID] AS nvarchar(20)) + ',%');

    UPDATE V SET [Quantity] = T.[Qty], [IsSource] = CASE WHEN T.[Qty] > 0 THEN 1 ELSE 0 END,
                 [ValueAmount] = CASE WHEN T.[Qty] > 0 THEN ROUND(T.[Qty] * T.[Cost], 5) ELSE V.[ValueAmount] END
    FROM [tblItemLotValuation] V INNER JOIN #Ledger T ON T.[Id] = V.[Id];
    DELETE FROM [tblItemLotValutionSourceUse] WHERE [Quantity] <> 0 AND ([SourceId] IN (SELECT [Id] FROM #Ledger) OR [UseId] IN (SELECT [Id] FROM #Ledger));

    -- first in, first out: each source and use covers a stretch of its item's (and lot's) quantity in and out, oldest first;
    -- a use takes from a source the stretch they share, at the source's unit cost then: its cost, and each value adjustment
    -- made before the use (its own row's date, then id) over the quantity left of the source when it was made
    UPDATE T SET [Upto] = (SELECT SUM(ABS(T2.[Qty])) FROM #Ledger T2 WHERE T2.[ItemID] = T.[ItemID] AND T2.[Lot] = T.[Lot]
                             AND ((T2.[Qty] > 0 AND T.[Qty] > 0) OR (T2.[Qty] < 0 AND T.[Qty] < 0))
                             AND (T2.[Dt] < T.[Dt] OR (T2.[Dt] = T.[Dt] AND T2.[Id] <= T.[Id]))),
                 [Unit] = CASE WHEN T.[Qty] > 0 THEN ROUND(T.[Qty] * T.[Cost], 5) / T.[Qty] ELSE 0 END
    FROM #Ledger T;
    INSERT INTO [tblItemLotValutionSourceUse] ([SourceId], [UseId], [Quantity], [Amount])
    SELECT P.[SourceId], P.[UseId], -P.[Take], 0
    FROM (SELECT S.[Id] AS [SourceId], U.[Id] AS [UseId],
                 CASE WHEN S.[Upto] < U.[Upto] THEN S.[Upto] ELSE U.[Upto] END
                 - CASE WHEN S.[Upto] - S.[Qty] > U.[Upto] + U.[Qty] THEN S.[Upto] - S.[Qty] ELSE U.[Upto] + U.[Qty] END AS [Take]
          FROM #Ledger S INNER JOIN #Ledger U ON U.[ItemID] = S.[ItemID] AND U.[Lot] = S.[Lot] AND U.[Qty] < 0
          WHERE S.[Qty] > 0) P
    WHERE P.[Take] > 0;
    CREATE TABLE #Adj ([SourceId] int, [AdjId] int, [Dt] datetime, [Amount] decimal(18,5), [QtyLeft] decimal(18,4));
    INSERT INTO #Adj ([SourceId], [AdjId], [Dt], [Amount], [QtyLeft])
    SELECT S.[Id], V.[Id], V.[MovementStartDate], A.[Amount],
           S.[Qty] + ISNULL((SELECT SUM(B.[Quantity]) FROM [tblItemLotValutionSourceUse] B INNER JOIN #Ledger BU ON BU.[Id] = B.[UseId]
                             WHERE B.[SourceId] = S.[Id] AND B.[Quantity] < 0
                               AND (BU.[Dt] < V.[MovementStartDate] OR (BU.[Dt] = V.[MovementStartDate] AND BU.[Id] < V.[Id]))), 0)
    FROM [tblItemLotValutionSourceUse] A INNER JOIN #Ledger S ON S.[Id] = A.[UseId] INNER JOIN [tblItemLotValuation] V ON V.[Id] = A.[SourceId]
    WHERE A.[Quantity] = 0 AND S.[Qty] > 0;
    UPDATE X SET [Amount] = -ROUND(-X.[Quantity] * (S.[Unit] + ISNULL((SELECT SUM(J.[Amount] / J.[QtyLeft]) FROM #Adj J WHERE J.[SourceId] = S.[Id] AND J.[QtyLeft] > 0
                                                                     AND (J.[Dt] < U.[Dt] OR (J.[Dt] = U.[Dt] AND J.[AdjId] < U.[Id]))), 0)), 5)
    FROM [tblItemLotValutionSourceUse] X INNER JOIN #Ledger S ON S.[Id] = X.[SourceId] INNER JOIN #Ledger U ON U.[Id] = X.[UseId]
    WHERE X.[Quantity] < 0;
    DROP TABLE #Adj;
    UPDATE V SET [ValueAmount] = ISNULL((SELECT SUM(A.[Amount]) FROM [tblItemLotValutionSourceUse] A WHERE A.[UseId] = V.[Id] AND A.[Quantity] <> 0), 0),
                 [IsCosted] = CASE WHEN ISNULL((SELECT SUM(A.[Quantity]) FROM [tblItemLotValutionSourceUse] A WHERE A.[UseId] = V.[Id] AND A.[Quantity] <> 0), 0) = V.[Quantity] THEN 1 ELSE 0 END
    FROM [tblItemLotValuation] V INNER JOIN #Ledger T ON T.[Id] = V.[Id]
    WHERE T.[Qty] < 0;
    UPDATE V SET [IsCosted] = 1 FROM [tblItemLotValuation] V INNER JOIN #Ledger T ON T.[Id] = V.[Id] WHERE T.[Qty] > 0;
    DROP TABLE #Ledger;
    COMMIT TRAN;
END
GO

-- on-premises ledger: one tblNCTransactions row per document (and work-order step) and one tblNCLedger row per bin / lot movement
CREATE PROCEDURE [dbo].[sp_RecordTransaction]
    @DocNo int,
    @TranType int,
    @ProcessID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @TxnID int;
    DECLARE @TxnDate datetime;
    SET @TxnDate = GETDATE();

    DELETE FROM [tblNCLedger] WHERE [TxnID] IN
        (SELECT [NCTxnID] FROM [tblNCTransactions] WHERE [DocNo] = @DocNo AND [TranType] = @TranType
           AND ISNULL([ProcessID], 0) = ISNULL(@ProcessID, 0));
    DELETE FROM [tblNCTransactions] WHERE [DocNo] = @DocNo AND [TranType] = @TranType AND ISNULL([ProcessID], 0) = ISNULL(@ProcessID, 0);

    INSERT INTO [tblNCTransactions] ([DocNo], [TranType], [ProcessID], [TxnDate], [DateTimeCreated])
    VALUES (@DocNo, @TranType, @ProcessID, @TxnDate, @TxnDate);
    SET @TxnID = @@IDENTITY;

    INSERT INTO [tblNCLedger] ([TxnID], [ItemID], [LocID], [BinID], [LotSer], [Quantity], [ValueAmount], [TxnDate])
    SELECT @TxnID, L.[ItemLotItemID], B.[LocID], L.[ItemLotBinID], NULL, L.[ItemLotQty],
           ISNULL((SELECT SUM(V.[ValueAmount]) FROM [tblItemLotValuation] V WHERE V.[TableId] = L.[ItemLotID] AND V.[RecordType] = 1120), 0),
           @TxnDate
    FROM [tblItemLot] L
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = L.[ItemLotItemID]
    LEFT JOIN [tblBin] B ON B.[BinID] = L.[ItemLotBinID]
    WHERE L.[ItemLotSourceID] = @DocNo AND L.[ItemLotTxnTypeID] = @TranType AND ISNULL(I.[HasLotSer], 0) = 0
      AND (@ProcessID IS NULL OR L.[ItemLotRefNo1] = @ProcessID);

    INSERT INTO [tblNCLedger] ([TxnID], [ItemID], [LocID], [BinID], [LotSer], [Quantity], [ValueAmount], [TxnDate])
    SELECT @TxnID, N.[ILNoItemID], B.[LocID], N.[ILNoBinID], N.[ILNoNumber], N.[ILNoQuantity],
           ISNULL((SELECT SUM(V.[ValueAmount]) FROM [tblItemLotValuation] V WHERE V.[TableId] = N.[ILNoID] AND V.[RecordType] = 1130), 0),
           @TxnDate
    FROM [tblItemLotNumbers] N
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = N.[ILNoItemID]
    LEFT JOIN [tblBin] B ON B.[BinID] = N.[ILNoBinID]
    WHERE N.[ILNoSourceID] = @DocNo AND N.[ILNoTxnTypeID] = @TranType AND I.[HasLotSer] = 1
      AND (@ProcessID IS NULL OR N.[ILNoRefNo1] = @ProcessID);
END
GO

-- the bin an item is put into / taken from at a location: the item's default bin when it is at that location,
-- else the bin already holding the item there, else the location's default bin
CREATE PROCEDURE [dbo].[sp_GetDefaultBin]
    @ItemID int,
    @LocationID int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @BinID int;
    SELECT TOP 1 @BinID = B.[BinID] FROM [ItemInventory] I INNER JOIN [tblBin] B ON B.[BinID] = I.[DefaultBinId]
    WHERE I.[NCItemInventoryID] = @ItemID AND B.[LocID] = @LocationID AND B.[IsActive] = 1;
    IF @BinID IS NULL
        SELECT TOP 1 @BinID = A.[BinID] FROM [tblItemAvailable] A INNER JOIN [tblBin] B ON B.[BinID] = A.[BinID]
        WHERE A.[ItemID] = @ItemID AND B.[LocID] = @LocationID AND B.[IsActive] = 1
        ORDER BY A.[SumQty] DESC;
    IF @BinID IS NULL
        SELECT TOP 1 @BinID = [BinID] FROM [tblBin] WHERE [LocID] = @LocationID AND [IsActive] = 1 ORDER BY [IsDefault] DESC, [BinID];
    SELECT ISNULL(@BinID, 0) AS [BinID];
END
GO

-- quantities in the system per item, bin and lot at a location on a date (count sheets)
CREATE PROCEDURE [dbo].[sp_GetItemCount]
    @LocationID int,
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT L.[ItemLotItemID] AS [ItemID], I.[FullName] AS [fullname], I.[SalesDesc], L.[ItemLotBinID] AS [BinID], B.[BinName] AS [binname],
           CAST(NULL AS nvarchar(255)) AS [LotSer], I.[HasLotSer], I.[NCUnitOfMeasureID], U.[UOMShort], SUM(L.[ItemLotQty]) AS [Quantity]
    FROM [tblItemLot] L
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = L.[ItemLotItemID]
    INNER JOIN [tblBin] B ON B.[BinID] = L.[ItemLotBinID]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = I.[NCUnitOfMeasureID]
    WHERE B.[LocID] = @LocationID AND ISNULL(I.[HasLotSer], 0) = 0 AND [dbo].[fn_DayNumber_ELVODEX](L.[ItemLotCreateDate]) <= [dbo].[fn_DayNumber_ELVODEX](@Date)
      AND L.[ItemLotTxnTypeID] NOT IN (7, 13, 640)
    GROUP BY L.[ItemLotItemID], I.[FullName], I.[SalesDesc], L.[ItemLotBinID], B.[BinName], I.[HasLotSer], I.[NCUnitOfMeasureID], U.[UOMShort]
    UNION ALL
    SELECT N.[ILNoItemID], I.[FullName], I.[SalesDesc], N.[ILNoBinID], B.[BinName], N.[ILNoNumber], I.[HasLotSer], I.[NCUnitOfMeasureID], U.[UOMShort],
           SUM(N.[ILNoQuantity])
    FROM [tblItemLotNumbers] N
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = N.[ILNoItemID]
    INNER JOIN [tblBin] B ON B.[BinID] = N.[ILNoBinID]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = I.[NCUnitOfMeasureID]
    WHERE B.[LocID] = @LocationID AND I.[HasLotSer] = 1 AND [dbo].[fn_DayNumber_ELVODEX](N.[ILNoCreateDate]) <= [dbo].[fn_DayNumber_ELVODEX](@Date)
      AND N.[ILNoTxnTypeID] NOT IN (7, 13, 640)
    GROUP BY N.[ILNoItemID], I.[FullName], I.[SalesDesc], N.[ILNoBinID], B.[BinName], N.[ILNoNumber], I.[HasLotSer], I.[NCUnitOfMeasureID], U.[UOMShort]
    ORDER BY 2, 5;
END
GO
-- ===== Sales orders, quotes and purchase orders =====
-- Order lines: tblSalesOrderItem (SO/quote, SOISOID + SOISOTranTypeID) and tblPOItem (POIPOID + POITranID);
-- their promise dates: tblSalesOrderShipDate (SOID*), their ship-to splits: tblSalesOrderItemLoc (SOIL*), both shared by SOs and POs.
-- Shipping documents (tblShipDocItem, SDISOIL* = the order line) fill SO lines; receivers (tblBillItem, BItemPO* = the PO line) fill PO lines.

CREATE PROCEDURE [dbo].[sp_UpdateSOShipped]
    @DocNos nvarchar(max),
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @List nvarchar(max);
    SET @List = ',' + REPLACE(ISNULL(@DocNos, ''), ' ', '') + ',';

    UPDATE [tblSalesOrderItemLoc]
    SET [SOILShipped] = ISNULL((SELECT SUM(ABS(D.[SDIQuantity]) * CASE WHEN D.[SDISDTranTypeID] = 10 THEN -1 ELSE 1 END)
                                FROM [tblShipDocItem] D
                                WHERE D.[SDISOILSOID] = [tblSalesOrderItemLoc].[SOILSOID]
                                  AND D.[SDISOILSOTranTypeID] = [tblSalesOrderItemLoc].[SOILSOTranTypeID]
                                  AND D.[SDISOILDisplayOrder] = [tblSalesOrderItemLoc].[SOILSOIDisplayOrder]
                                  AND (D.[SDISOILShipDate] IS NULL OR D.[SDISOILShipDate] = [tblSalesOrderItemLoc].[SOILSOIDShipDate])
                                  AND (D.[SDIAddSeqNo] IS NULL OR D.[SDIAddSeqNo] = [tblSalesOrderItemLoc].[SOILAddSeqNo])), 0)
    WHERE [SOILSOTranTypeID] = @TranType AND @List LIKE '%,' + CAST([SOILSOID] AS nvarchar(20)) + ',%';

    UPDATE [tblSalesOrderItem]
    SET [SOIQtyShipped] = ISNULL((SELECT SUM(ABS(D.[SDIQuantity]) * CASE WHEN D.[SDISDTranTypeID] = 10 THEN -1 ELSE 1 END)
                                  FROM [tblShipDocItem] D
                                  WHERE D.[SDISOILSOID] = [tblSalesOrderItem].[SOISOID]
                                    AND D.[SDISOILSOTranTypeID] = [tblSalesOrderItem].[SOISOTranTypeID]
                                    AND D.[SDISOILDisplayOrder] = [tblSalesOrderItem].[SOIDisplayOrder]), 0)
    WHERE [SOISOTranTypeID] = @TranType AND @List LIKE '%,' + CAST([SOISOID] AS nvarchar(20)) + ',%';

    UPDATE [tblSalesOrderItem]
    SET [SOIIsCleared] = CASE WHEN ISNULL([SOIIsManuallyCleared], 0) = 1 OR ([SOIQuantity] <> 0 AND ABS([SOIQtyShipped]) >= ABS([SOIQuantity])) THEN 1 ELSE 0 END
    WHERE [SOISOTranTypeID] = @TranType AND @List LIKE '%,' + CAST([SOISOID] AS nvarchar(20)) + ',%';

    UPDATE [tblSalesOrder]
    SET [SOLastShipDate] = (SELECT MAX(S.[SDDate]) FROM [tblShipDoc] S INNER JOIN [tblShipDocItem] D ON D.[SDISDID] = S.[SDID] AND D.[SDISDTranTypeID] = S.[SDTranType]
                            WHERE D.[SDISOILSOID] = [tblSalesOrder].[SOID] AND D.[SDISOILSOTranTypeID] = [tblSalesOrder].[SOTranTypeID])
    WHERE [SOTranTypeID] = @TranType AND @List LIKE '%,' + CAST([SOID] AS nvarchar(20)) + ',%';
END
GO

CREATE PROCEDURE [dbo].[sp_UpdatePOShipped]
    @DocNos nvarchar(max),
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @List nvarchar(max);
    SET @List = ',' + REPLACE(ISNULL(@DocNos, ''), ' ', '') + ',';

    UPDATE [tblPOItem]
    SET [POIQtyShipped] = ISNULL((SELECT SUM(ABS(B.[BItemQuantity]) * CASE WHEN B.[BItemBillTranID] = 8 THEN -1 ELSE 1 END)
                                  FROM [tblBillItem] B
                                  WHERE B.[BItemPOID] = [tblPOItem].[POIPOID] AND B.[BItemPOTranID] = [tblPOItem].[POITranID]
                                    AND B.[BItemPOSeqNo] = [tblPOItem].[POISeqNo]), 0)
    WHERE [POITranID] = @TranType AND @List LIKE '%,' + CAST([POIPOID] AS nvarchar(20)) + ',%';

    UPDATE [tblSalesOrderItemLoc]
    SET [SOILShipped] = ISNULL((SELECT SUM(ABS(B.[BItemQuantity]) * CASE WHEN B.[BItemBillTranID] = 8 THEN -1 ELSE 1 END)
                                FROM [tblBillItem] B
                                WHERE B.[BItemPOID] = [tblSalesOrderItemLoc].[SOILSOID] AND B.[BItemPOTranID] = [tblSalesOrderItemLoc].[SOILSOTranTypeID]
                                  AND B.[BItemPOSeqNo] = [tblSalesOrderItemLoc].[SOILSOIDisplayOrder]
                                  AND (B.[BItemShipDate] IS NULL OR B.[BItemShipDate] = [tblSalesOrderItemLoc].[SOILSOIDShipDate])), 0)
    WHERE [SOILSOTranTypeID] = @TranType AND @List LIKE '%,' + CAST([SOILSOID] AS nvarchar(20)) + ',%';

    UPDATE [tblPOItem]
    SET [POIIsCleared] = CASE WHEN ISNULL([POIIsManuallyCleared], 0) = 1 OR ([POIQuantity] <> 0 AND ABS([POIQtyShipped]) >= ABS([POIQuantity])) THEN 1 ELSE 0 END
    WHERE [POITranID] = @TranType AND @List LIKE '%,' + CAST([POIPOID] AS nvarchar(20)) + ',%';

    UPDATE [tblPO]
    SET [POShippedStatus] = CASE
            WHEN NOT EXISTS (SELECT 1 FROM [tblPOItem] P WHERE P.[POIPOID] = [tblPO].[POID] AND P.[POITranID] = [tblPO].[POTranID] AND P.[POIQtyShipped] <> 0) THEN 0
            WHEN EXISTS (SELECT 1 FROM [tblPOItem] P WHERE P.[POIPOID] = [tblPO].[POID] AND P.[POITranID] = [tblPO].[POTranID] AND ABS(P.[POIQtyShipped]) < ABS(P.[POIQuantity])) THEN 1
            ELSE 2 END
    WHERE [POTranID] = @TranType AND @List LIKE '%,' + CAST([POID] AS nvarchar(20)) + ',%';
END
GO

-- order totals from the lines (amounts are quantity in base units times price per base unit)
CREATE PROCEDURE [dbo].[sp_UpdateSOVariables]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Lines decimal(18,4), @Taxable decimal(18,4), @FedTax decimal(18,4), @StateTax decimal(18,4);
    -- the promise dates and ship-to splits of a deleted line go with it (SalesOrderBase.DeleteLine deletes the line row)
    DELETE FROM [tblSalesOrderItemLoc] WHERE [SOILSOID] = @DocNo AND [SOILSOTranTypeID] = @TranType
      AND NOT EXISTS (SELECT 1 FROM [tblSalesOrderItem] I WHERE I.[SOISOID] = @DocNo AND I.[SOISOTranTypeID] = @TranType
                      AND I.[SOIDisplayOrder] = [tblSalesOrderItemLoc].[SOILSOIDisplayOrder] AND I.[SOIItemID] = [tblSalesOrderItemLoc].[SOILSOIItemID]);
    DELETE FROM [tblSalesOrderShipDate] WHERE [SOIDSOID] = @DocNo AND [SOIDSOTranTypeID] = @TranType
      AND NOT EXISTS (SELECT 1 FROM [tblSalesOrderItem] I WHERE I.[SOISOID] = @DocNo AND I.[SOISOTranTypeID] = @TranType
                      AND I.[SOIDisplayOrder] = [tblSalesOrderShipDate].[SOIDSOIDisplayOrder] AND I.[SOIItemID] = [tblSalesOrderShipDate].[SOIDSOIItemID]);
    -- a line's quantity is the sum of its ship-to / promise-date splits (the line itself does not save it)
    UPDATE [tblSalesOrderItem]
    SET [SOIQuantity] = ISNULL((SELECT SUM(L.[SOILQuantity]) FROM [tblSalesOrderItemLoc] L WHERE L.[SOILSOID] = [tblSalesOrderItem].[SOISOID]
                                AND L.[SOILSOTranTypeID] = [tblSalesOrderItem].[SOISOTranTypeID] AND L.[SOILSOIDisplayOrder] = [tblSalesOrderItem].[SOIDisplayOrder]), [SOIQuantity])
    WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType;
    SELECT @Lines = ISNULL(SUM([SOIQuantity] * [SOIPrice]), 0),
           @Taxable = ISNULL(SUM(CASE WHEN [SOIIsTaxable] = 1 THEN [SOIQuantity] * [SOIPrice] ELSE 0 END), 0),
           @FedTax = ISNULL(SUM(CASE WHEN [SOIIsTaxable] = 1 THEN [SOIQuantity] * [SOIPrice] * ISNULL([SOIFedTaxRate], 0) ELSE 0 END), 0),
           @StateTax = ISNULL(SUM(CASE WHEN [SOIIsTaxable] = 1 THEN [SOIQuantity] * [SOIPrice] ELSE 0 END), 0)
    FROM [tblSalesOrderItem]
    WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType;
    -- the state tax of the taxable lines is the order's item sales tax rate (SOStateTaxRate, as SalesTaxCode.CalcTargetSalesTax)
    SELECT @StateTax = @StateTax * ISNULL([SOStateTaxRate], 0) FROM [tblSalesOrder] WHERE [SOID] = @DocNo AND [SOTranTypeID] = @TranType;

    UPDATE [tblSalesOrder]
    SET [SOFedTaxableAmount] = @Taxable,
        [SOStateTaxableAmount] = @Taxable,
        [SOFedTaxAmount] = ROUND(@FedTax, 2),
        [SOStateTaxAmount] = ROUND(@StateTax, 2),
        [SOAmount] = @Lines + ISNULL([SOShipPrice], 0)
                     - ISNULL([SODiscountAmount], 0) -- the amount, by rate or not (SalesDoc.CalculateDiscount saves it)
                     + ROUND(@FedTax, 2) + ROUND(@StateTax, 2)
    WHERE [SOID] = @DocNo AND [SOTranTypeID] = @TranType;
END
GO

CREATE PROCEDURE [dbo].[sp_UpdatePOVariables]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    -- the promise dates and ship-to splits of a deleted line go with it (PurchaseOrder.DeleteLine deletes the line row, then
    -- saves the order), as sp_UpdateSOVariables; else a line added again under its number sums them too
    DELETE FROM [tblSalesOrderItemLoc] WHERE [SOILSOID] = @DocNo AND [SOILSOTranTypeID] = @TranType
      AND NOT EXISTS (SELECT 1 FROM [tblPOItem] I WHERE I.[POIPOID] = @DocNo AND I.[POITranID] = @TranType
                      AND I.[POISeqNo] = [tblSalesOrderItemLoc].[SOILSOIDisplayOrder] AND I.[POIItemID] = [tblSalesOrderItemLoc].[SOILSOIItemID]);
    DELETE FROM [tblSalesOrderShipDate] WHERE [SOIDSOID] = @DocNo AND [SOIDSOTranTypeID] = @TranType
      AND NOT EXISTS (SELECT 1 FROM [tblPOItem] I WHERE I.[POIPOID] = @DocNo AND I.[POITranID] = @TranType
                      AND I.[POISeqNo] = [tblSalesOrderShipDate].[SOIDSOIDisplayOrder] AND I.[POIItemID] = [tblSalesOrderShipDate].[SOIDSOIItemID]);
    -- a line's quantity is the sum of its ship-to / promise-date splits (the line itself does not save it), as sp_UpdateSOVariables
    UPDATE [tblPOItem]
    SET [POIQuantity] = ISNULL((SELECT SUM(L.[SOILQuantity]) FROM [tblSalesOrderItemLoc] L WHERE L.[SOILSOID] = [tblPOItem].[POIPOID]
                                AND L.[SOILSOTranTypeID] = [tblPOItem].[POITranID] AND L.[SOILSOIDisplayOrder] = [tblPOItem].[POISeqNo]), [POIQuantity])
    WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType;
    UPDATE [tblPO]
    SET [POAmount] = ISNULL((SELECT SUM(P.[POIQuantity] * P.[POICostPer]) FROM [tblPOItem] P
                             WHERE P.[POIPOID] = @DocNo AND P.[POITranID] = @TranType), 0)
    WHERE [POID] = @DocNo AND [POTranID] = @TranType;
    -- an order made by the program (linked POs, reorder analysis) names only its vendor: it is paid to the vendor's first
    -- address (the order is read joined to its pay-to address)
    UPDATE [tblPO]
    SET [POPayToId] = (SELECT MIN(A.[SeqNo]) FROM [tblVendorAddresses] A WHERE A.[VendorID] = [tblPO].[POVendorID])
    WHERE [POID] = @DocNo AND [POTranID] = @TranType AND ISNULL([POPayToId], 0) = 0;
END
GO

-- kit groups numbered 1..n in line order within one order
CREATE PROCEDURE [dbo].[sp_UpdateSOKitGroups]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [tblSalesOrderItem]
    SET [KitGroupId] = (SELECT COUNT(DISTINCT X.[KitGroupId]) FROM [tblSalesOrderItem] X
                        WHERE X.[SOISOID] = @DocNo AND X.[SOISOTranTypeID] = @TranType AND X.[KitGroupId] <> 0
                          AND X.[KitGroupId] <= [tblSalesOrderItem].[KitGroupId])
    WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType AND [KitGroupId] <> 0;
END
GO

-- FilledStatusEnum: 0 None, 1 Partial, 2 All
CREATE PROCEDURE [dbo].[sp_GetFilledStatus_AOW]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Lines int, @Filled int, @Touched int;
    IF @TranType = 6
        SELECT @Lines = COUNT(*),
               @Filled = ISNULL(SUM(CASE WHEN ABS([POIQtyShipped]) >= ABS([POIQuantity]) OR [POIIsCleared] = 1 THEN 1 ELSE 0 END), 0),
               @Touched = ISNULL(SUM(CASE WHEN [POIQtyShipped] <> 0 THEN 1 ELSE 0 END), 0)
        FROM [tblPOItem] WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType;
    ELSE
        SELECT @Lines = COUNT(*),
               @Filled = ISNULL(SUM(CASE WHEN ABS([SOIQtyShipped]) >= ABS([SOIQuantity]) OR [SOIIsCleared] = 1 THEN 1 ELSE 0 END), 0),
               @Touched = ISNULL(SUM(CASE WHEN [SOIQtyShipped] <> 0 THEN 1 ELSE 0 END), 0)
        FROM [tblSalesOrderItem] WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType;
    SELECT CASE WHEN @Lines = 0 OR @Touched = 0 THEN 0 WHEN @Filled = @Lines THEN 2 ELSE 1 END AS [FilledStatus];
END
GO

CREATE PROCEDURE [dbo].[sp_GetPOFilledStatus_ELVODEX]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CASE
        WHEN NOT EXISTS (SELECT 1 FROM [tblPOItem] WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType AND [POIQtyShipped] <> 0) THEN 0
        WHEN EXISTS (SELECT 1 FROM [tblPOItem] WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType AND ABS([POIQtyShipped]) < ABS([POIQuantity])) THEN 1
        ELSE 2 END AS [FilledStatus];
END
GO

-- 1 when every line is cleared (filled or cleared by hand), else 0
CREATE PROCEDURE [dbo].[sp_IsPurchaseOrderClosed_ELVODEX]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CASE WHEN EXISTS (SELECT 1 FROM [tblPOItem] WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType)
                 AND NOT EXISTS (SELECT 1 FROM [tblPOItem] WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType
                                 AND ISNULL([POIIsCleared], 0) = 0 AND ISNULL([POIIsManuallyCleared], 0) = 0 AND ABS(ISNULL([POIQtyShipped], 0)) < ABS([POIQuantity]))
           THEN 1 ELSE 0 END AS [IsClosed];
END
GO

CREATE PROCEDURE [dbo].[sp_IsSalesOrderClosed_ELVODEX]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CASE WHEN EXISTS (SELECT 1 FROM [tblSalesOrderItem] WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType)
                 AND NOT EXISTS (SELECT 1 FROM [tblSalesOrderItem] WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType
                                 AND ISNULL([SOIIsCleared], 0) = 0 AND ISNULL([SOIIsManuallyCleared], 0) = 0 AND ABS(ISNULL([SOIQtyShipped], 0)) < ABS([SOIQuantity]))
           THEN 1 ELSE 0 END AS [IsClosed];
END
GO

-- two result sets, one count each: shipped quantities on promise dates, then on ship-to splits (0 = still editable)
CREATE PROCEDURE [dbo].[sp_GetEditabilityOfPromiseDateAndShipTo_ELVODEX]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) AS [ShippedDates] FROM [tblSalesOrderItem]
    WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType AND ISNULL([SOIQtyShipped], 0) <> 0;
    SELECT COUNT(*) AS [ShippedShipTos] FROM [tblSalesOrderItemLoc]
    WHERE [SOILSOID] = @DocNo AND [SOILSOTranTypeID] = @TranType AND ISNULL([SOILShipped], 0) <> 0;
END
GO

CREATE PROCEDURE [dbo].[sp_GetEditabilityOfPromiseDateForPO_ELVODEX]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) AS [ReceivedLines] FROM [tblPOItem]
    WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType AND ISNULL([POIQtyShipped], 0) <> 0;
END
GO

-- a PO line's promise date (tblSalesOrderShipDate); returns its id
CREATE PROCEDURE [dbo].[sp_SaveShipDate]
    @Id int,
    @DocNo int,
    @TranType int,
    @ItemID int,
    @LineNo int,
    @ShipDate datetime,
    @NCCustom1 nvarchar(255) = NULL, @NCCustom2 nvarchar(255) = NULL, @NCCustom3 nvarchar(255) = NULL,
    @NCCustom4 nvarchar(255) = NULL, @NCCustom5 nvarchar(255) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF ISNULL(@Id, 0) = 0
    BEGIN
        INSERT INTO [tblSalesOrderShipDate] ([SOIDSOID], [SOIDSOTranTypeID], [SOIDSOIItemID], [SOIDSOIDisplayOrder], [SOIDShipDate], [PromiseDate],
            [NCCustom1], [NCCustom2], [NCCustom3], [NCCustom4], [NCCustom5])
        VALUES (@DocNo, @TranType, @ItemID, @LineNo, @ShipDate, @ShipDate, @NCCustom1, @NCCustom2, @NCCustom3, @NCCustom4, @NCCustom5);
        SET @Id = @@IDENTITY;
    END
    ELSE
        UPDATE [tblSalesOrderShipDate]
        SET [SOIDSOID] = @DocNo, [SOIDSOTranTypeID] = @TranType, [SOIDSOIItemID] = @ItemID, [SOIDSOIDisplayOrder] = @LineNo,
            [SOIDShipDate] = @ShipDate, [PromiseDate] = @ShipDate,
            [NCCustom1] = @NCCustom1, [NCCustom2] = @NCCustom2, [NCCustom3] = @NCCustom3, [NCCustom4] = @NCCustom4, [NCCustom5] = @NCCustom5
        WHERE [SOIDCntr] = @Id;
    SELECT @Id AS [Id];
END
GO

-- a PO line's ship-to split (tblSalesOrderItemLoc) with its quantities; returns its id
CREATE PROCEDURE [dbo].[sp_SaveShipTo]
    @Id int,
    @DocNo int,
    @TranType int,
    @ItemID int,
    @LineNo int,
    @ShipDate datetime,
    @AddSeqNo int = 0,
    @Quantity decimal(18,4) = 0,
    @Shipped decimal(18,4) = 0,
    @Canceled decimal(18,4) = 0,
    @CustomerID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF ISNULL(@Id, 0) = 0
    BEGIN
        INSERT INTO [tblSalesOrderItemLoc] ([SOILSOID], [SOILSOTranTypeID], [SOILSOIItemID], [SOILItemID], [SOILSOIDisplayOrder], [SOILDisplayOrder],
            [SOILSOIDShipDate], [SOILShipDate], [SOILAddSeqNo], [SOILQuantity], [SOILShipped], [SOILCustomerID])
        VALUES (@DocNo, @TranType, @ItemID, @ItemID, @LineNo, @LineNo, @ShipDate, @ShipDate, @AddSeqNo, @Quantity - ISNULL(@Canceled, 0), @Shipped, @CustomerID);
        SET @Id = @@IDENTITY;
    END
    ELSE
        UPDATE [tblSalesOrderItemLoc]
        SET [SOILSOID] = @DocNo, [SOILSOTranTypeID] = @TranType, [SOILSOIItemID] = @ItemID, [SOILItemID] = @ItemID,
            [SOILSOIDisplayOrder] = @LineNo, [SOILDisplayOrder] = @LineNo, [SOILSOIDShipDate] = @ShipDate, [SOILShipDate] = @ShipDate,
            [SOILAddSeqNo] = @AddSeqNo, [SOILQuantity] = @Quantity - ISNULL(@Canceled, 0), [SOILShipped] = @Shipped, [SOILCustomerID] = @CustomerID
        WHERE [SOILCntr] = @Id;
    -- a purchase order line's quantity is the sum of its splits (the line does not save it), also for lines saved without
    -- their order (a clone's, a linked PO's), as sp_UpdatePOVariables sets it when the order is saved
    IF @TranType = 6
        UPDATE [tblPOItem]
        SET [POIQuantity] = (SELECT SUM(L.[SOILQuantity]) FROM [tblSalesOrderItemLoc] L
                             WHERE L.[SOILSOID] = @DocNo AND L.[SOILSOTranTypeID] = 6 AND L.[SOILSOIDisplayOrder] = @LineNo)
        WHERE [POIPOID] = @DocNo AND [POITranID] = 6 AND [POISeqNo] = @LineNo;
    SELECT @Id AS [Id];
END
GO

-- open POs to receive (vendor and / or a list of POs): one row a PO and promise date, which ReceiverService.ReceiveFromPOs
-- joins each PO line's dates to
CREATE PROCEDURE [dbo].[sp_GetPurchaseOrderToReceive_ELVODEX]
    @VendorID int = NULL,
    @POs nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @List nvarchar(max);
    SET @List = ',' + REPLACE(ISNULL(@POs, ''), ' ', '') + ',';
    SELECT DISTINCT L.[SOILSOID], L.[SOILSOTranTypeID], L.[SOILSOIDShipDate], P.[POOrderDate]
    FROM [tblSalesOrderItemLoc] L
    INNER JOIN [tblPO] P ON P.[POID] = L.[SOILSOID] AND P.[POTranID] = L.[SOILSOTranTypeID]
    INNER JOIN [tblPOItem] I ON I.[POIPOID] = L.[SOILSOID] AND I.[POITranID] = L.[SOILSOTranTypeID] AND I.[POISeqNo] = L.[SOILSOIDisplayOrder]
    WHERE L.[SOILSOTranTypeID] = 6 AND ISNULL(P.[POIsClosed], 0) = 0 AND ISNULL(I.[POIIsCleared], 0) = 0
      AND ABS(ISNULL(L.[SOILShipped], 0)) < ABS(L.[SOILQuantity])
      AND (@VendorID IS NULL OR P.[POVendorID] = @VendorID)
      AND (@POs IS NULL OR @List LIKE '%,' + CAST(P.[POID] AS nvarchar(20)) + ',%')
    ORDER BY L.[SOILSOIDShipDate], P.[POOrderDate], L.[SOILSOID];
END
GO

-- customer put on / taken off credit hold: its open sales orders move to / from the Credit Hold status
CREATE PROCEDURE [dbo].[sp_UpdateSalesOrderStatusAfterEditCustomerOnHold]
    @CustomerID int,
    @OnHold bit
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @HoldStatus int, @OpenStatus int;
    SELECT TOP 1 @HoldStatus = [ID] FROM [tblRMAStatus] WHERE [TranTypeId] = 7 AND [StatusTypeId] = 200 AND [IsActive] = 1 ORDER BY [DisplayOrder];
    SELECT TOP 1 @OpenStatus = [ID] FROM [tblRMAStatus] WHERE [TranTypeId] = 7 AND [StatusTypeId] = 100 AND [IsActive] = 1 ORDER BY [DisplayOrder];
    IF @OnHold = 1
        UPDATE [tblSalesOrder] SET [DocStatusId] = @HoldStatus
        WHERE [SOCustomerID] = @CustomerID AND [SOTranTypeID] = 7 AND ISNULL([SOIsClosed], 0) = 0 AND @HoldStatus IS NOT NULL
          AND ISNULL([DocStatusId], 0) IN (SELECT [ID] FROM [tblRMAStatus] WHERE [TranTypeId] = 7 AND [StatusTypeId] IN (100, 300, 400));
    ELSE
        UPDATE [tblSalesOrder] SET [DocStatusId] = @OpenStatus
        WHERE [SOCustomerID] = @CustomerID AND [SOTranTypeID] = 7 AND ISNULL([SOIsClosed], 0) = 0 AND @OpenStatus IS NOT NULL
          AND [DocStatusId] IN (SELECT [ID] FROM [tblRMAStatus] WHERE [TranTypeId] = 7 AND [StatusTypeId] = 200);
END
GO

CREATE PROCEDURE [dbo].[sp_UpdateCustomerLastSaleDate]
    @CustomerID int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [Customer]
    SET [LastSaleDate] = (SELECT MAX([SDDate]) FROM [tblShipDoc] WHERE [SDCustomerID] = @CustomerID AND [SDTranType] = 4)
    WHERE [NCCustomerID] = @CustomerID;
END
GO

-- sales order lines with their promise dates and ship-to splits (one row per split), then the configured-BOM selections
CREATE PROCEDURE [dbo].[sp_LoadSalesOrderItems]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT I.[SOICntr], I.[SOISOID], I.[SOISOTranTypeID], I.[SOIDisplayOrder], I.[SOIItemID], II.[FullName] AS [ItemName], I.[SOIDescription], I.[SOIComment],
           I.[SOICustomerNum], I.[SOIIsCleared], I.[SOIIsManuallyCleared], I.[SOISalesTaxCode], T.[Name] AS [SalesTaxCodeName], I.[SOIIsTaxable],
           I.[SOIFedTaxRate], I.[SOIStateTaxRate], I.[SOIConversionRate], I.[SOIUOMID], U.[UOMShort], U.[UOMMeasure], II.[Weight], II.[ImageFile],
           I.[SOIPrice], I.[SOIStdCost], I.[SOIAvgCost], I.[SOIStdPrice], II.[NCItemTypeID], II.[MftgPartNumber], I.[SOIQuantity], I.[SOIQtyShipped],
           ISNULL(I.[KitGroupId], 0) AS [KitGroupId], ISNULL(I.[SOIMatrixID], 0) AS [SOIMatrixID], ISNULL(I.[KitComponentID], 0) AS [KitComponentID],
           KC.[KitItemID], KI.[FullName] AS [KitItemName], KI.[SalesDesc] AS [KitDesc], KI.[ImageFile] AS [KitItemImageFile],
           KI.[NCUnitOfMeasureID] AS [KitUOMId], KU.[UOMShort] AS [KitUOMShort], KS.[KitSelectionID], KC.[ComponentName], KS.[IsOneTime],
           D.[SOIDCntr], ISNULL(D.[SOIDShipDate], S.[SOOrderDate]) AS [SOIDShipDate],
           L.[SOILCntr], L.[SOILAddSeqNo], A.[AddTitle], ISNULL(L.[SOILQuantity], I.[SOIQuantity]) AS [SOILQuantity],
           ISNULL(L.[SOILShipped], I.[SOIQtyShipped]) AS [SOILShipped], ISNULL(L.[SOILKitQuantity], 0) AS [SOILKitQuantity],
           ST.[StyleID], ST.[StyleName], ST.[StyleItemID] AS [StyleItemId], ST.[StyleDescription], ST.[IsSingle] AS [IsPercentage], ST.[StyleType], I.[StyleSKU],
           D.[NCCustom1] AS [SODNCCustom1], I.[NCCustom1], I.[NCCustom2], I.[NCCustom3], I.[NCCustom4], I.[NCCustom5]
    FROM [tblSalesOrderItem] I
    INNER JOIN [tblSalesOrder] S ON S.[SOID] = I.[SOISOID] AND S.[SOTranTypeID] = I.[SOISOTranTypeID]
    LEFT JOIN [ItemInventory] II ON II.[NCItemInventoryID] = I.[SOIItemID]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = I.[SOIUOMID]
    LEFT JOIN [SalesTaxCode] T ON T.[NCSalesTaxCodeID] = I.[SOISalesTaxCode]
    LEFT JOIN [KitComponent] KC ON KC.[KitComponentID] = I.[KitComponentID]
    LEFT JOIN [ItemInventory] KI ON KI.[NCItemInventoryID] = KC.[KitItemID]
    LEFT JOIN [tblUnitOfMeasure] KU ON KU.[UOMID] = KI.[NCUnitOfMeasureID]
    LEFT JOIN [KitSelection] KS ON KS.[KitComponentID] = I.[KitComponentID] AND KS.[KitSelectionItemID] = I.[SOIItemID]
    LEFT JOIN [tblStyleMatrix] SM ON SM.[StyleMatrixID] = I.[SOIMatrixID]   -- a style line's selections: their style through its matrix
    LEFT JOIN [tblStyle] ST ON ST.[StyleID] = ISNULL(I.[StyleID], SM.[StyleID])
    LEFT JOIN [tblSalesOrderShipDate] D ON D.[SOIDSOID] = I.[SOISOID] AND D.[SOIDSOTranTypeID] = I.[SOISOTranTypeID] AND D.[SOIDSOIDisplayOrder] = I.[SOIDisplayOrder]
    LEFT JOIN [tblSalesOrderItemLoc] L ON L.[SOILSOID] = I.[SOISOID] AND L.[SOILSOTranTypeID] = I.[SOISOTranTypeID] AND L.[SOILSOIDisplayOrder] = I.[SOIDisplayOrder]
                                       AND (D.[SOIDShipDate] IS NULL OR L.[SOILSOIDShipDate] = D.[SOIDShipDate])
    LEFT JOIN [tblAddresses] A ON A.[AddSourceID] = S.[SOCustomerID] AND A.[AddSeqNo] = L.[SOILAddSeqNo]
    WHERE I.[SOISOID] = @DocNo AND I.[SOISOTranTypeID] = @TranType
    ORDER BY I.[SOIDisplayOrder], D.[SOIDShipDate], L.[SOILAddSeqNo];

    SELECT C.[SOIDisplayOrder], C.[BOMCompID], C.[ItemID], SI.[FullName] AS [SelectionName], SI.[SalesDesc] AS [SelectionDesc], C.[Qty], C.[Price],
           C.[SOIStdCost], C.[SOIStdPrice], C.[KitCompID], KC.[ComponentName], KS.[KitSelectionID] AS [KitSelectionId]
    FROM [tblSalesOrderItemBOMConfig] C
    LEFT JOIN [ItemInventory] SI ON SI.[NCItemInventoryID] = C.[ItemID]
    LEFT JOIN [KitComponent] KC ON KC.[KitComponentID] = C.[KitCompID]
    LEFT JOIN [KitSelection] KS ON KS.[KitComponentID] = C.[KitCompID] AND KS.[KitSelectionItemID] = C.[ItemID]
    WHERE C.[SOISOID] = @DocNo AND C.[SOISOTranTypeID] = @TranType
    ORDER BY C.[SOIDisplayOrder];
END
GO
-- ===== Prices =====
-- A price level's price for an item: dbo.fn_GetPriceLevelPrice_ELVODEX (PriceLevelTypeEnum rules written there).
-- Row PriceID 0 is the item's standard price (home currency: the caller converts it); the level rows are already converted.
CREATE PROCEDURE [dbo].[sp_GetItemPrices_AOW]
    @ItemID int,
    @Quantity decimal(18,4),
    @CurrencyID int = NULL,
    @ExchangeRate decimal(18,6) = 1,
    @PriceLevelID int = NULL,
    @CustomerID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @CustLevel int;
    IF @CustomerID IS NOT NULL SELECT @CustLevel = [PriceNameID] FROM [Customer] WHERE [NCCustomerID] = @CustomerID;

    SELECT 0 AS [PriceID], CAST('Standard' AS nvarchar(255)) AS [PriceName], ISNULL([Price], 0) AS [Price]
    FROM [ItemInventory] WHERE [NCItemInventoryID] = @ItemID
    UNION ALL
    SELECT [PriceLevelID], [Name], [dbo].[fn_GetPriceLevelPrice_ELVODEX]([PriceLevelID], @ItemID, @Quantity, @CurrencyID, @ExchangeRate)
    FROM [tblPriceLevel]
    WHERE [dbo].[fn_GetPriceLevelPrice_ELVODEX]([PriceLevelID], @ItemID, @Quantity, @CurrencyID, @ExchangeRate) IS NOT NULL
      AND (@PriceLevelID IS NULL OR [PriceLevelID] = @PriceLevelID)
      AND (@PriceLevelID IS NOT NULL OR @CustomerID IS NULL OR [PriceLevelID] = @CustLevel OR [PriceLevelTypeID] IN (10, 60, 130))
    ORDER BY 1;
END
GO

-- the price a customer pays: the customer's price level when it prices the item, else the lowest of the company-wide levels and
-- the item's volume level (ItemInventory.PriceLevelID),
-- else the standard price (converted by the exchange rate)
CREATE PROCEDURE [dbo].[sp_GetPrice]
    @ItemID int,
    @Quantity decimal(18,4),
    @CustomerID int,
    @CurrencyID int = 0,
    @ExchangeRate decimal(18,6) = 1
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @CustLevel int, @Currency int, @Price decimal(18,4);
    SET @Currency = CASE WHEN ISNULL(@CurrencyID, 0) = 0 THEN NULL ELSE @CurrencyID END;
    IF ISNULL(@ExchangeRate, 0) = 0 SET @ExchangeRate = 1;
    SELECT @CustLevel = [PriceNameID] FROM [Customer] WHERE [NCCustomerID] = @CustomerID;
    IF @CustLevel IS NOT NULL
        SET @Price = [dbo].[fn_GetPriceLevelPrice_ELVODEX](@CustLevel, @ItemID, @Quantity, @Currency, @ExchangeRate);
    IF @Price IS NULL
        SELECT @Price = MIN([dbo].[fn_GetPriceLevelPrice_ELVODEX]([PriceLevelID], @ItemID, @Quantity, @Currency, @ExchangeRate))
        FROM [tblPriceLevel] WHERE [PriceLevelTypeID] IN (10, 60, 130);
    IF @Price IS NULL
        SELECT @Price = ISNULL([Price], 0) / @ExchangeRate FROM [ItemInventory] WHERE [NCItemInventoryID] = @ItemID;
    SELECT ISNULL(@Price, 0) AS [Price];
END
GO

-- a kit's price: the default selection of every component (price on the selection, else the item's price) times its quantity per kit
CREATE PROCEDURE [dbo].[sp_GetKitItemPrice_AOW]
    @ItemID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL(SUM(ISNULL(S.[QtyPerUnit], 1) * CASE WHEN ISNULL(S.[Price], 0) <> 0 THEN S.[Price] ELSE ISNULL(I.[Price], 0) END), 0) AS [Price]
    FROM [KitComponent] C
    INNER JOIN [KitSelection] S ON S.[KitComponentID] = C.[KitComponentID] AND S.[IsDefault] = 1
    LEFT JOIN [ItemInventory] I ON I.[NCItemInventoryID] = S.[KitSelectionItemID]
    WHERE C.[KitItemID] = @ItemID AND ISNULL(C.[IsActive], 1) = 1 AND ISNULL(S.[IsActive], 1) = 1;
END
GO
-- ===== Items, kits and bills of material =====
-- A BOM (tblBOM, one per finished item) has steps (tblBOMProcess -> tblProcess) and components per step (tblBOMComponents).
-- A kit item has components (KitComponent, KitItemID = the kit) with selections (KitSelection, KitSelectionItemID = the item chosen).

-- the BOM of an item: one row per step and component (steps without components and BOMs without steps still give a row)
CREATE PROCEDURE [dbo].[sp_LoadBOM_ELVODEX]
    @ItemID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT B.[BOMID], B.[ItemID], FG.[FullName] AS [FGName], B.[BOMInstructions], B.[SumOfCosts], B.[IsPhantom], B.[QtyIsPercentage],
           FG.[SalesDesc], FG.[Price],
           P.[BOMProcessID], P.[ProcessID], PR.[ProcessDescription], PR.[ProcessName], P.[TimeToComplete], P.[TimeUOMID], TU.[UOMShort] AS [StepUOM],
           P.[DisplayOrder], PR.[LocationID], L.[LocLocation], L.[LocLocation] AS [StepLoc], ISNULL(P.[IsActive], 1) AS [ProcIsActive],
           C.[BOMComponentID], C.[CompItemID], C.[CompDescription], CI.[FullName] AS [CompName], C.[CompDisplayOrder], C.[IsCosted], C.[IsOneTime],
           ISNULL(CI.[PurchaseCost], 0) AS [CostPer], C.[QuantityPer], CI.[PurchaseDesc] AS [CompPurchaseDesc], CI.[PurchaseDesc] AS [CompPurchaseDescription],
           CU.[UOMShort] AS [DefUOM], CI.[NCUnitOfMeasureID] AS [CompDefaultUOMID], CI.[NCItemTypeID], KS.[KitComponentID], KC.[ComponentName],
           KS.[KitSelectionID], KC.[ComponentType], ISNULL(C.[IsActive], 1) AS [CompIsActive],
           C.[UseUOMID], ISNULL(UD.[Conversion], 1) AS [UseFactor], UU.[UOMShort] AS [UseUOM], CI.[DefaultBinId] AS [DefaultBin]
    FROM [tblBOM] B
    INNER JOIN [ItemInventory] FG ON FG.[NCItemInventoryID] = B.[ItemID]
    LEFT JOIN [tblBOMProcess] P ON P.[BOMID] = B.[BOMID]
    LEFT JOIN [tblProcess] PR ON PR.[ProcessID] = P.[ProcessID]
    LEFT JOIN [tblUnitOfMeasure] TU ON TU.[UOMID] = P.[TimeUOMID]
    LEFT JOIN [tblLocations] L ON L.[LocID] = PR.[LocationID]
    LEFT JOIN [tblBOMComponents] C ON C.[BOMProcessID] = P.[BOMProcessID]
    LEFT JOIN [ItemInventory] CI ON CI.[NCItemInventoryID] = C.[CompItemID]
    LEFT JOIN [tblUnitOfMeasure] CU ON CU.[UOMID] = CI.[NCUnitOfMeasureID]
    LEFT JOIN [tblUnitOfMeasure] UU ON UU.[UOMID] = C.[UseUOMID]
    LEFT JOIN [tblUomSetDetail] UD ON UD.[UomSetId] = CI.[UomSetId] AND UD.[UomId] = C.[UseUOMID]
    LEFT JOIN [KitSelection] KS ON KS.[BOMCompID] = C.[BOMComponentID]
    LEFT JOIN [KitComponent] KC ON KC.[KitComponentID] = KS.[KitComponentID]
    WHERE B.[ItemID] = @ItemID
    ORDER BY P.[DisplayOrder], P.[BOMProcessID], C.[CompDisplayOrder];
END
GO

-- step parts cost = costed components' purchase cost times quantity per; BOM cost = sum of the steps (parts and non-parts)
CREATE PROCEDURE [dbo].[sp_Update_BOMCost_AOW]
    @BOMID int = NULL,
    @BOMProcessID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @BOMID IS NULL SELECT @BOMID = [BOMID] FROM [tblBOMProcess] WHERE [BOMProcessID] = @BOMProcessID;
    UPDATE [tblBOMProcess]
    SET [PartsCost] = ISNULL((SELECT SUM(C.[QuantityPer] * ISNULL(I.[PurchaseCost], 0)) FROM [tblBOMComponents] C
                              INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = C.[CompItemID]
                              WHERE C.[BOMProcessID] = [tblBOMProcess].[BOMProcessID] AND C.[IsCosted] = 1 AND ISNULL(C.[IsActive], 1) = 1), 0)
    WHERE [BOMID] = @BOMID;
    UPDATE [tblBOM]
    SET [SumOfCosts] = ISNULL((SELECT SUM(ISNULL(P.[PartsCost], 0) + ISNULL(P.[NonPartsCost], 0)) FROM [tblBOMProcess] P
                               WHERE P.[BOMID] = @BOMID AND ISNULL(P.[IsActive], 1) = 1), 0)
    WHERE [BOMID] = @BOMID;
    -- the assembly costs what its BOM costs (its cost, PurchaseCost, is what BOM pricing marks up and a parent BOM adds up)
    UPDATE [ItemInventory] SET [PurchaseCost] = (SELECT [SumOfCosts] FROM [tblBOM] WHERE [BOMID] = @BOMID)
    WHERE [NCItemInventoryID] = (SELECT [ItemID] FROM [tblBOM] WHERE [BOMID] = @BOMID);
END
GO

CREATE PROCEDURE [dbo].[sp_UpdateBomComponentIsCosted_ELVODEX]
    @BOMComponentID int,
    @IsCosted bit
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @BOMProcessID int;
    UPDATE [tblBOMComponents] SET [IsCosted] = @IsCosted WHERE [BOMComponentID] = @BOMComponentID;
    SELECT @BOMProcessID = [BOMProcessID] FROM [tblBOMComponents] WHERE [BOMComponentID] = @BOMComponentID;
    IF @BOMProcessID IS NOT NULL EXEC [dbo].[sp_Update_BOMCost_AOW] NULL, @BOMProcessID;
END
GO

-- a kit component of an assembly changed type: its BOM component takes the default selection's item, selections point back to it
CREATE PROCEDURE [dbo].[sp_FixKitSelectionAndBomComponentForChangeType]
    @KitComponentID int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ItemID int, @BOMComponentID int;
    SELECT TOP 1 @ItemID = [KitSelectionItemID] FROM [KitSelection] WHERE [KitComponentID] = @KitComponentID ORDER BY [IsDefault] DESC, [KitSelectionID];
    SELECT TOP 1 @BOMComponentID = [BOMComponentID] FROM [tblBOMComponents] WHERE [KitComponentID] = @KitComponentID ORDER BY [BOMComponentID];
    IF @BOMComponentID IS NOT NULL
    BEGIN
        UPDATE [tblBOMComponents] SET [CompItemID] = ISNULL(@ItemID, [CompItemID]) WHERE [BOMComponentID] = @BOMComponentID;
        UPDATE [KitSelection] SET [BOMCompID] = @BOMComponentID WHERE [KitComponentID] = @KitComponentID;
    END
    SELECT ISNULL(@BOMComponentID, 0) AS [BOMComponentID];
END
GO

-- every item that is, at any depth, a component of the item's BOM
CREATE PROCEDURE [dbo].[sp_GetSubItemIDs]
    @ItemID int
AS
BEGIN
    SET NOCOUNT ON;
    WITH [Sub] ([ItemID], [Depth]) AS (
        SELECT C.[CompItemID], 1 FROM [tblBOM] B
        INNER JOIN [tblBOMProcess] P ON P.[BOMID] = B.[BOMID]
        INNER JOIN [tblBOMComponents] C ON C.[BOMProcessID] = P.[BOMProcessID]
        WHERE B.[ItemID] = @ItemID
        UNION ALL
        SELECT C.[CompItemID], S.[Depth] + 1 FROM [Sub] S
        INNER JOIN [tblBOM] B ON B.[ItemID] = S.[ItemID]
        INNER JOIN [tblBOMProcess] P ON P.[BOMID] = B.[BOMID]
        INNER JOIN [tblBOMComponents] C ON C.[BOMProcessID] = P.[BOMProcessID]
        WHERE S.[Depth] < 20
    )
    SELECT [ItemID] FROM [Sub] GROUP BY [ItemID];
END
GO

-- a kit: its image, cost and price, then one row per component and selection (none for a kit without components, whose
-- reader (Item.LoadKit) starts a component at each new component id); then the variable rules of the components
CREATE PROCEDURE [dbo].[sp_LoadKit]
    @ItemID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT IMG.[PicName], IMG.[PicPath], IMG.[IsDoc], IMG.[IsFromWeb],
           K.[PurchaseCost] AS [KICost], K.[Price] AS [KIPrice],
           C.[KitComponentID], C.[ComponentType], C.[IsActive], C.[DisplayOrder], C.[ComponentName], C.[Description],
           S.[KitSelectionID], S.[IsDefault], S.[IsOneTime], S.[IsActive] AS [SelectionIsActive], S.[KitSelectionItemID],
           SI.[FullName], SI.[SalesDesc], CASE WHEN ISNULL(S.[Price], 0) <> 0 THEN S.[Price] ELSE SI.[Price] END AS [Price],
           S.[QtyPerUnit], S.[BOMCompID], S.[IsOptional],
           SIMG.[PicName] AS [SelPicName], SIMG.[PicPath] AS [SelPicPath], SIMG.[IsDoc] AS [SelIsDoc], SIMG.[IsFromWeb] AS [SelIsFromWeb],
           SI.[NCUnitOfMeasureID] AS [UOMID], U.[UOMShort], CAST(1 AS decimal(18,4)) AS [ConvRate], SI.[PurchaseCost] AS [StdCost], SI.[Price] AS [StdPrice]
    FROM [ItemInventory] K
    LEFT JOIN [ItemImage] IMG ON IMG.[ItemID] = K.[NCItemInventoryID] AND IMG.[IsDefault] = 1
    INNER JOIN [KitComponent] C ON C.[KitItemID] = K.[NCItemInventoryID]
    LEFT JOIN [KitSelection] S ON S.[KitComponentID] = C.[KitComponentID]
    LEFT JOIN [ItemInventory] SI ON SI.[NCItemInventoryID] = S.[KitSelectionItemID]
    LEFT JOIN [ItemImage] SIMG ON SIMG.[ItemID] = S.[KitSelectionItemID] AND SIMG.[IsDefault] = 1
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = SI.[NCUnitOfMeasureID]
    WHERE K.[NCItemInventoryID] = @ItemID
    ORDER BY C.[DisplayOrder], C.[KitComponentID], S.[KitSelectionID];
    SELECT R.[CntrID], R.[KitComponentID], R.[DisplayOrder], R.[KitComponentItemID], RI.[FullName] AS [KitItemName],
           R.[PreComponentID], PC.[ComponentName] AS [PreComponentName], R.[PreComponentItemID], PI.[FullName] AS [PreItemName]
    FROM [KitVariableRule] R
    INNER JOIN [KitComponent] C ON C.[KitComponentID] = R.[KitComponentID]
    LEFT JOIN [ItemInventory] RI ON RI.[NCItemInventoryID] = R.[KitComponentItemID]
    LEFT JOIN [KitComponent] PC ON PC.[KitComponentID] = R.[PreComponentID]
    LEFT JOIN [ItemInventory] PI ON PI.[NCItemInventoryID] = R.[PreComponentItemID]
    WHERE C.[KitItemID] = @ItemID
    ORDER BY R.[DisplayOrder], R.[CntrID];
END
GO

-- copies the target item's settings from the source item: prices, costs, units, accounts, vendors, customers' part numbers,
-- price-level prices and reorder points
CREATE PROCEDURE [dbo].[sp_CopyItemFrom_ELVODEX]
    @SourceID int,
    @TargetID int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE T
    SET [PurchaseDesc] = S.[PurchaseDesc], [SalesDesc] = S.[SalesDesc], [NCUnitOfMeasureID] = S.[NCUnitOfMeasureID], [MakeUseTypeID] = S.[MakeUseTypeID],
        [SalesAccountRef] = S.[SalesAccountRef], [SalesTaxCodeRef] = S.[SalesTaxCodeRef], [PurchaseTaxCodeRef] = S.[PurchaseTaxCodeRef],
        [Price] = S.[Price], [PurchaseCost] = S.[PurchaseCost], [Weight] = S.[Weight], [Volume] = S.[Volume], [PrefVendorRef] = S.[PrefVendorRef],
        [UomSetId] = S.[UomSetId], [DefaultClassId] = S.[DefaultClassId], [PriceLevelID] = S.[PriceLevelID], [ManID] = S.[ManID],
        [COGSAccountRef] = S.[COGSAccountRef], [AssetAccountRef] = S.[AssetAccountRef], [ExpenseAccountRef] = S.[ExpenseAccountRef],
        [WarrantyTypeID] = S.[WarrantyTypeID], [ReorderPoint] = S.[ReorderPoint], [ReorderAmount] = S.[ReorderAmount], [MaxQty] = S.[MaxQty],
        [MakeTime] = S.[MakeTime], [PurchasesUOMID] = S.[PurchasesUOMID], [PurchaseFactor] = S.[PurchaseFactor]
    FROM [ItemInventory] T INNER JOIN [ItemInventory] S ON S.[NCItemInventoryID] = @SourceID
    WHERE T.[NCItemInventoryID] = @TargetID;

    INSERT INTO [ItemVendor] ([NCVendorID], [NCItemInventoryID], [VendorPartNo], [Cost], [VendorUPC], [IsDefault], [MinOrder], [OrderIncrement], [Leadtime], [IsActive])
    SELECT V.[NCVendorID], @TargetID, V.[VendorPartNo], V.[Cost], NULL, V.[IsDefault], V.[MinOrder], V.[OrderIncrement], V.[Leadtime], V.[IsActive]
    FROM [ItemVendor] V WHERE V.[NCItemInventoryID] = @SourceID
      AND NOT EXISTS (SELECT 1 FROM [ItemVendor] X WHERE X.[NCItemInventoryID] = @TargetID AND X.[NCVendorID] = V.[NCVendorID]);

    INSERT INTO [tblPriceLevelDetail] ([PriceLevelID], [DetailID], [Rate], [DisplayOrder])
    SELECT D.[PriceLevelID], @TargetID, D.[Rate], D.[DisplayOrder]
    FROM [tblPriceLevelDetail] D INNER JOIN [tblPriceLevel] P ON P.[PriceLevelID] = D.[PriceLevelID]
    WHERE D.[DetailID] = @SourceID AND P.[PriceLevelTypeID] IN (40, 50, 70, 80, 90, 100)
      AND NOT EXISTS (SELECT 1 FROM [tblPriceLevelDetail] X WHERE X.[PriceLevelID] = D.[PriceLevelID] AND X.[DetailID] = @TargetID);

    INSERT INTO [ItemLocationReorderPoints] ([ItemID], [LocationID], [ReorderPoint], [ReorderAmount], [MaxQuantity])
    SELECT @TargetID, R.[LocationID], R.[ReorderPoint], R.[ReorderAmount], R.[MaxQuantity]
    FROM [ItemLocationReorderPoints] R WHERE R.[ItemID] = @SourceID
      AND NOT EXISTS (SELECT 1 FROM [ItemLocationReorderPoints] X WHERE X.[ItemID] = @TargetID AND X.[LocationID] = R.[LocationID]);
END
GO

CREATE PROCEDURE [dbo].[sp_DeleteStyleMatrixWhenItemIsDeleted_ELVODEX]
    @ItemID int
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM [tblStyleMatrix] WHERE [ItemID] = @ItemID;
    UPDATE [ItemInventory] SET [StyleMatrixId] = NULL WHERE [NCItemInventoryID] = @ItemID;
END
GO

-- item look-up for the line-item pickers; the searched column is returned under the ItemSearchByEnum name
-- (NameOrNumber 0, Description 1, UPC 2, ManufacturerPartNo 3, VendorPartNo 4, CustomerPartNo 5)
CREATE PROCEDURE [dbo].[sp_SearchItemID_AOW]
    @Search nvarchar(255),
    @SearchBy int,
    @Count int,
    @VendorOrCustomerID int = NULL,
    @TranType int = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP (@Count) I.[NCItemInventoryID] AS [Id], I.[FullName] AS [DisplayNameOrNumber], I.[FullName] AS [NameOrNumber],
           I.[SalesDesc] AS [Description], I.[UPC], I.[MftgPartNumber] AS [ManufacturerPartNo],
           V.[VendorPartNo], C.[CustomerNo] AS [CustomerPartNo], I.[NCItemTypeID]
    FROM [ItemInventory] I
    LEFT JOIN [ItemVendor] V ON V.[NCItemInventoryID] = I.[NCItemInventoryID] AND V.[NCVendorID] = @VendorOrCustomerID AND @TranType IN (2, 6, 8)
    LEFT JOIN [ItemCustomer] C ON C.[ItemID] = I.[NCItemInventoryID] AND C.[CustomerID] = @VendorOrCustomerID AND @TranType NOT IN (2, 6, 8)
    WHERE ISNULL(I.[IsActive], 1) = 1 AND ISNULL(I.[SyncQB], 1) <> 0
      AND ((@SearchBy = 0 AND I.[FullName] LIKE @Search)
        OR (@SearchBy = 1 AND (I.[SalesDesc] LIKE @Search OR I.[PurchaseDesc] LIKE @Search))
        OR (@SearchBy = 2 AND I.[UPC] LIKE @Search)
        OR (@SearchBy = 3 AND I.[MftgPartNumber] LIKE @Search)
        OR (@SearchBy = 4 AND V.[VendorPartNo] LIKE @Search)
        OR (@SearchBy = 5 AND C.[CustomerNo] LIKE @Search))
    ORDER BY I.[FullName];
END
GO

-- an item group's accounts and units pushed down to its items
CREATE PROCEDURE [dbo].[sp_propogateitemgroupproperties]
    @GroupID int,
    @ModifiedBy nvarchar(255) = NULL,
    @ModifiedDate datetime = NULL,
    @IsSaaS bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE I
    SET [SalesAccountRef] = ISNULL(G.[IncomeAccount], I.[SalesAccountRef]),
        [COGSAccountRef] = ISNULL(G.[COGSAccount], I.[COGSAccountRef]),
        [AssetAccountRef] = ISNULL(G.[AssetAccount], I.[AssetAccountRef]),
        [ExpenseAccountRef] = ISNULL(G.[ExpenseAccount], I.[ExpenseAccountRef]),
        [ModifiedBy] = ISNULL(@ModifiedBy, I.[ModifiedBy]),
        [TimeModified] = ISNULL(@ModifiedDate, GETDATE())
    FROM [ItemInventory] I INNER JOIN [tblMakeUseType] G ON G.[MakeUseTypeID] = I.[MakeUseTypeID]
    WHERE G.[MakeUseTypeID] = @GroupID;
END
GO

-- items of a unit-of-measure set take the set's primary unit
CREATE PROCEDURE [dbo].[sp_UpdateItemForUOMSet_ELVODEX]
    @UomSetID int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [ItemInventory]
    SET [NCUnitOfMeasureID] = (SELECT TOP 1 D.[UomId] FROM [tblUomSetDetail] D WHERE D.[UomSetId] = @UomSetID ORDER BY D.[IsPrimary] DESC, D.[Id])
    WHERE [UomSetId] = @UomSetID AND EXISTS (SELECT 1 FROM [tblUomSetDetail] D WHERE D.[UomSetId] = @UomSetID);
END
GO

-- turns unit-of-measure sets on (1) or off (0): the EnableUOMSets preference, and on enabling one set per unit for the items without a set
CREATE PROCEDURE [dbo].[sp_enabledisable_uomset]
    @Enable bit
AS
BEGIN
    SET NOCOUNT ON;
    IF (SELECT COUNT(*) FROM [CompanyPreference] WHERE [PreferenceName] = 'EnableUOMSets') = 0
        INSERT INTO [CompanyPreference] ([PreferenceName], [PreferenceValue], [ShowDialog], [DateTimeModified]) VALUES ('EnableUOMSets', CAST(@Enable AS nvarchar(1)), 0, GETDATE());
    ELSE
        UPDATE [CompanyPreference] SET [PreferenceValue] = CAST(@Enable AS nvarchar(1)), [DateTimeModified] = GETDATE() WHERE [PreferenceName] = 'EnableUOMSets';
    IF @Enable = 1
    BEGIN
        INSERT INTO [tblUOMSet] ([Name], [UserCreated], [CreatedDateTime], [UserLastModified], [ModifiedDateTime])
        SELECT U.[UOMMeasure], 'System', GETDATE(), 'System', GETDATE() FROM [tblUnitOfMeasure] U
        WHERE NOT EXISTS (SELECT 1 FROM [tblUOMSet] S WHERE S.[Name] = U.[UOMMeasure])
          AND EXISTS (SELECT 1 FROM [ItemInventory] I WHERE I.[NCUnitOfMeasureID] = U.[UOMID] AND I.[UomSetId] IS NULL);
        INSERT INTO [tblUomSetDetail] ([UomSetId], [UomId], [Conversion], [IsPrimary], [IsPurchaseAs], [IsSoldAs], [IsUsedAs], [IsProducedAs], [IsShippedAs])
        SELECT S.[Id], U.[UOMID], 1, 1, 1, 1, 1, 1, 1 FROM [tblUOMSet] S INNER JOIN [tblUnitOfMeasure] U ON U.[UOMMeasure] = S.[Name]
        WHERE NOT EXISTS (SELECT 1 FROM [tblUomSetDetail] D WHERE D.[UomSetId] = S.[Id]);
        UPDATE [ItemInventory]
        SET [UomSetId] = (SELECT TOP 1 D.[UomSetId] FROM [tblUomSetDetail] D WHERE D.[UomId] = [ItemInventory].[NCUnitOfMeasureID] AND D.[IsPrimary] = 1 ORDER BY D.[UomSetId])
        WHERE [UomSetId] IS NULL AND [NCUnitOfMeasureID] IS NOT NULL;
    END
END
GO

-- kit selections' items with their sales tax codes (cart tax estimate); @SelectionIDs is a comma list of KitSelectionID
CREATE PROCEDURE [dbo].[sp_GetSelectionsTaxInfo]
    @SelectionIDs nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @List nvarchar(max);
    SET @List = ',' + REPLACE(ISNULL(@SelectionIDs, ''), ' ', '') + ',';
    SELECT S.[KitSelectionID], I.[NCItemInventoryID], I.[SalesTaxCodeRef], I.[NCItemTypeID]
    FROM [KitSelection] S INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = S.[KitSelectionItemID]
    WHERE @List LIKE '%,' + CAST(S.[KitSelectionID] AS nvarchar(20)) + ',%';
END
GO

-- items for the time-entry combo (ListService: two fields, Name = the numerical index, Desc = its text):
-- service items (NCItemTypeID 105) and items whose unit is a time unit
CREATE PROCEDURE [dbo].[sp_ComboListForTimeBasedItems]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT I.[NCItemInventoryID] AS [Name], I.[FullName] AS [Desc]
    FROM [ItemInventory] I LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = I.[NCUnitOfMeasureID]
    WHERE ISNULL(I.[IsActive], 1) = 1 AND ISNULL(I.[SyncQB], 1) <> 0 AND (ISNULL(U.[UOMIsDateTime], 0) <> 0 OR I.[NCItemTypeID] = 105)
    ORDER BY I.[FullName];
END
GO

-- item sales taxes that can be chosen on their own (not groups)
CREATE PROCEDURE [dbo].[sp_ItemTaxDropDown]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [NCItemSalesTaxID], [Name] FROM [ItemSalesTax]
    WHERE ISNULL([IsActive], 1) = 1 AND ISNULL([SyncQB], 1) <> 0 AND ISNULL([NCItemTypeID], 85) <> 80
    ORDER BY [Name];
END
GO

-- a style's attributes, then their selections
CREATE PROCEDURE [dbo].[sp_GetStyleAttributes]
    @StyleID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT A.[AttrID], A.[AttrName], SA.[DisplayOrder]
    FROM [tblStyleAttributes] SA INNER JOIN [tblAttribute] A ON A.[AttrID] = SA.[AttributeID]
    WHERE SA.[StyleID] = @StyleID
    ORDER BY SA.[DisplayOrder];
END
GO

CREATE PROCEDURE [dbo].[sp_GetStyleSelections]
    @StyleID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT S.[AttrID], S.[AttrSelID], S.[AttrSelName], S.[AttrSelShort]
    FROM [tblStyleAttributes] SA INNER JOIN [tblAttributeSelection] S ON S.[AttrID] = SA.[AttributeID]
    WHERE SA.[StyleID] = @StyleID AND ISNULL(S.[AttrSelIsActive], 1) = 1
    ORDER BY SA.[DisplayOrder], S.[AttrSelID];
END
GO
-- ===== Payments, returns, customers, contacts =====
-- CustomerLedger: one row per document or payment that changes what a customer owes (payments and credits negative);
-- CustomerLedgerApplied links a payment / credit (From) to what it pays (To); CustomerLedgerOrderLink links a payment to an order.

-- a customer's payments and credits with money left to apply (Applied is what is already applied, negative)
CREATE PROCEDURE [dbo].[sp_GetPaymentToLinkToDoc_ELVODEX]
    @CustomerID int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    -- a customer return's ledger entry is offered as its credit (ReturnCredit, as ApplyExistingPaymentsModel applies it)
    SELECT CL.[ID], CASE WHEN CL.[TranType] = 10 THEN 675 ELSE CL.[TranType] END AS [TranType], CL.[DocNo], CL.[EntryDate] AS [Date], CL.[Amount], ISNULL(P.[FXRate], 1) AS [ExchangeRate],
           -(ISNULL((SELECT SUM(A.[AmountApplied]) FROM [CustomerLedgerApplied] A WHERE A.[CustomerLedgerFromID] = CL.[ID]), 0)
             + ISNULL((SELECT SUM(O.[AmountApplied]) FROM [CustomerLedgerOrderLink] O WHERE O.[CustomerLedgerID] = CL.[ID]), 0)) AS [Applied]
    FROM [CustomerLedger] CL
    LEFT JOIN [Payment] P ON P.[ID] = CL.[DocNo] AND P.[PaymentTranType] = CL.[TranType]
    WHERE CL.[CustomerID] = @CustomerID
      AND CL.[TranType] IN (660, 675, 10)
      AND ABS(CL.[Amount]) > ABS(ISNULL((SELECT SUM(A.[AmountApplied]) FROM [CustomerLedgerApplied] A WHERE A.[CustomerLedgerFromID] = CL.[ID]), 0)
                                + ISNULL((SELECT SUM(O.[AmountApplied]) FROM [CustomerLedgerOrderLink] O WHERE O.[CustomerLedgerID] = CL.[ID]), 0))
    ORDER BY CL.[EntryDate], CL.[ID];
END
GO

-- a customer's open orders and invoices not fully paid
CREATE PROCEDURE [dbo].[sp_GetUnpaidDocsToApplyToPayment_ELVODEX]
    @CustomerID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT 0 AS [ID], S.[SOID] AS [DocNo], S.[SOTranTypeID] AS [TranType], S.[SOOrderDate] AS [Date], ISNULL(S.[SOAmount], 0) AS [TotalAmount],
           ISNULL(S.[SOFXRate], 1) AS [SalesDocExchangeRate],
           ISNULL((SELECT SUM(O.[AmountApplied]) FROM [CustomerLedgerOrderLink] O WHERE O.[DocNo] = S.[SOID] AND O.[TranType] = S.[SOTranTypeID] AND O.[AmountApplied] > 0), 0) AS [PaidOrRefundAmount],
           ISNULL((SELECT SUM(O.[AmountApplied]) FROM [CustomerLedgerOrderLink] O WHERE O.[DocNo] = S.[SOID] AND O.[TranType] = S.[SOTranTypeID] AND O.[AmountApplied] < 0), 0) AS [Rufunded]
    FROM [tblSalesOrder] S
    WHERE S.[SOCustomerID] = @CustomerID AND S.[SOTranTypeID] = 7 AND ISNULL(S.[SOIsClosed], 0) = 0
      AND ISNULL(S.[SOAmount], 0) > ISNULL((SELECT SUM(O.[AmountApplied]) FROM [CustomerLedgerOrderLink] O WHERE O.[DocNo] = S.[SOID] AND O.[TranType] = S.[SOTranTypeID]), 0)
    UNION ALL
    SELECT 0, D.[SDID], D.[SDTranType], D.[SDDate], ISNULL(D.[SDAmount], 0), ISNULL(D.[SDFXRate], 1),
           ISNULL((SELECT SUM(A.[AmountApplied]) FROM [CustomerLedgerApplied] A WHERE A.[DocNo] = D.[SDID] AND A.[TranType] = D.[SDTranType] AND A.[AmountApplied] > 0), 0),
           ISNULL((SELECT SUM(A.[AmountApplied]) FROM [CustomerLedgerApplied] A WHERE A.[DocNo] = D.[SDID] AND A.[TranType] = D.[SDTranType] AND A.[AmountApplied] < 0), 0)
    FROM [tblShipDoc] D
    WHERE D.[SDCustomerID] = @CustomerID AND D.[SDTranType] = 4
      AND ISNULL(D.[SDAmount], 0) > ISNULL((SELECT SUM(A.[AmountApplied]) FROM [CustomerLedgerApplied] A WHERE A.[DocNo] = D.[SDID] AND A.[TranType] = D.[SDTranType]), 0)
    ORDER BY 4, 2;
END
GO

-- terms and total of a shipping document (decides whether its payment is recorded)
CREATE PROCEDURE [dbo].[sp_GetShipDocQBInfo_QBO]
    @DocNo int,
    @TranType int,
    @ForSync bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT D.[SDID], D.[SDTranType], ISNULL(T.[TermType], 1) AS [TermType], ISNULL(D.[SDAmount], 0) AS [SDPaymentAmount],
           D.[SDQBTxnID], D.[SDQBDocNo], D.[SDCustomerID], C.[ListID] AS [CustomerListID]
    FROM [tblShipDoc] D
    LEFT JOIN [Term] T ON T.[NCTermID] = D.[SDTermID]
    LEFT JOIN [Customer] C ON C.[NCCustomerID] = D.[SDCustomerID]
    WHERE D.[SDID] = @DocNo AND D.[SDTranType] = @TranType;
END
GO

-- receiver lines that can still be returned to the vendor: per line (SumLine) and, for tracked items, per lot (SumLot)
CREATE PROCEDURE [dbo].[sp_GetBillReturnInfo]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT B.[BItemSeqNo], B.[BitemItemID] AS [ItemID],
           ABS(B.[BItemQuantity]) - ISNULL((SELECT SUM(ABS(R.[BItemQuantity])) FROM [tblBillItem] R INNER JOIN [tblBill] RB ON RB.[BillID] = R.[BItemBillID] AND RB.[BillTranID] = R.[BItemBillTranID]
                                             WHERE R.[BItemBillTranID] = 8 AND RB.[BillSourceID] = @DocNo AND R.[BItemSeqNo] = B.[BItemSeqNo]), 0) AS [SumLine],
           N.[ILNoNumber], ABS(ISNULL(N.[ILNoQuantity], 0)) AS [SumLot]
    FROM [tblBillItem] B
    LEFT JOIN [tblItemLotNumbers] N ON N.[ILNoSourceID] = B.[BItemBillID] AND N.[ILNoTxnTypeID] = B.[BItemBillTranID] AND N.[ILNoRefNo3] = B.[BItemSeqNo] AND N.[ILNoItemID] = B.[BitemItemID]
    WHERE B.[BItemBillID] = @DocNo AND B.[BItemBillTranID] = @TranType AND B.[BItemQuantity] <> 0
    ORDER BY B.[BItemSeqNo];
END
GO

-- shipping-document lines that can still be returned by the customer
CREATE PROCEDURE [dbo].[sp_GetShipDocReturnInfo]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT D.[SDIDisplayOrder], D.[SDISOILItemID] AS [ItemID],
           ABS(D.[SDIQuantity]) - ISNULL((SELECT SUM(ABS(R.[SDIQuantity])) FROM [tblShipDocItem] R INNER JOIN [tblShipDoc] RS ON RS.[SDID] = R.[SDISDID] AND RS.[SDTranType] = R.[SDISDTranTypeID]
                                          WHERE R.[SDISDTranTypeID] = 10 AND RS.[SDSourceID] = @DocNo AND R.[SDIDisplayOrder] = D.[SDIDisplayOrder]), 0) AS [SumLine],
           N.[ILNoNumber], ABS(ISNULL(N.[ILNoQuantity], 0)) AS [SumLot]
    FROM [tblShipDocItem] D
    LEFT JOIN [tblItemLotNumbers] N ON N.[ILNoSourceID] = D.[SDISDID] AND N.[ILNoTxnTypeID] = D.[SDISDTranTypeID] AND N.[ILNoRefNo3] = D.[SDIDisplayOrder] AND N.[ILNoItemID] = D.[SDISOILItemID]
    WHERE D.[SDISDID] = @DocNo AND D.[SDISDTranTypeID] = @TranType AND D.[SDIQuantity] <> 0
    ORDER BY D.[SDIDisplayOrder];
END
GO

-- e-mail addresses (address, name) for a record: the customer / vendor itself, its contacts and addresses, or a document's customer / vendor
CREATE PROCEDURE [dbo].[sp_GetEmails_ELVODEX]
    @RecordType int,
    @ID int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @CustomerID int, @VendorID int;
    IF @RecordType IN (120, 500) SET @CustomerID = @ID;
    ELSE IF @RecordType = 130 SET @VendorID = @ID;
    ELSE IF @RecordType IN (7, 13) SELECT @CustomerID = [SOCustomerID] FROM [tblSalesOrder] WHERE [SOID] = @ID AND [SOTranTypeID] = @RecordType;
    ELSE IF @RecordType IN (4, 10) SELECT @CustomerID = [SDCustomerID] FROM [tblShipDoc] WHERE [SDID] = @ID AND [SDTranType] = @RecordType;
    ELSE IF @RecordType = 640 SELECT @CustomerID = [ROCustomerID] FROM [tblRepairOrder] WHERE [ROID] = @ID;
    ELSE IF @RecordType = 6 SELECT @VendorID = [POVendorID] FROM [tblPO] WHERE [POID] = @ID AND [POTranID] = 6;
    ELSE IF @RecordType IN (2, 8) SELECT @VendorID = [BillVendorID] FROM [tblBill] WHERE [BillID] = @ID AND [BillTranID] = @RecordType;

    SELECT [Email], ISNULL([FullName], [Email]) AS [Name] FROM [Customer]
    WHERE [NCCustomerID] = @CustomerID AND ISNULL([Email], '') <> ''
    UNION
    SELECT [Email], ISNULL([FirstName] + ' ', '') + ISNULL([LastName], '') FROM [Contact]
    WHERE [CustomerID] = @CustomerID AND ISNULL([Email], '') <> ''
    UNION
    SELECT [AddEmail], ISNULL([AddContact], [AddEmail]) FROM [tblAddresses]
    WHERE [AddSourceID] = @CustomerID AND ISNULL([AddEmail], '') <> ''
    UNION
    SELECT [AddEmail], ISNULL([AddContact], [AddEmail]) FROM [tblVendorAddresses]
    WHERE [VendorID] = @VendorID AND ISNULL([AddEmail], '') <> '';
END
GO

-- a customer's address (insert or update by sequence number); custom-field slots may follow by name
CREATE PROCEDURE [dbo].[sp_Save_CustomerAddress]
    @CustomerID int, @SeqNo int, @IsActive bit, @IsDefault bit, @Title nvarchar(255),
    @Addr1 nvarchar(255), @Addr2 nvarchar(255), @Addr3 nvarchar(255), @Addr4 nvarchar(255),
    @City nvarchar(255), @State nvarchar(255), @Zip nvarchar(255), @Country nvarchar(255), @Contact nvarchar(255),
    @AltContact nvarchar(255), @Email nvarchar(255), @Fax nvarchar(255), @Phone nvarchar(255), @AltPhone nvarchar(255), @Note nvarchar(max) = NULL,
    @SalesTaxCodeID int = NULL, @ItemSalesTaxID int = NULL, @LocationID int = NULL, @Website nvarchar(255) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF (SELECT COUNT(*) FROM [tblAddresses] WHERE [AddSourceID] = @CustomerID AND [AddSeqNo] = @SeqNo) = 0
        INSERT INTO [tblAddresses] ([AddSourceID], [AddSeqNo], [AddIsActive], [AddDefault], [AddTitle], [AddAddr1], [AddAddr2], [AddAddr3], [AddAddr4],
            [AddCity], [AddState], [AddZip], [AddCountry], [AddContact], [AddAltContact], [AddEmail], [AddFax], [AddPhone], [AddAltPhone],
            [AddSalesTaxCodeRef], [AddItemSalesTaxRef], [AddLocID], [AddWebsite])
        VALUES (@CustomerID, @SeqNo, @IsActive, @IsDefault, @Title, @Addr1, @Addr2, @Addr3, @Addr4, @City, @State, @Zip, @Country, @Contact,
            @AltContact, @Email, @Fax, @Phone, @AltPhone, @SalesTaxCodeID, @ItemSalesTaxID, @LocationID, @Website);
    ELSE
        UPDATE [tblAddresses]
        SET [AddIsActive] = @IsActive, [AddDefault] = @IsDefault, [AddTitle] = @Title, [AddAddr1] = @Addr1, [AddAddr2] = @Addr2, [AddAddr3] = @Addr3,
            [AddAddr4] = @Addr4, [AddCity] = @City, [AddState] = @State, [AddZip] = @Zip, [AddCountry] = @Country, [AddContact] = @Contact,
            [AddAltContact] = @AltContact, [AddEmail] = @Email, [AddFax] = @Fax, [AddPhone] = @Phone, [AddAltPhone] = @AltPhone,
            [AddSalesTaxCodeRef] = @SalesTaxCodeID, [AddItemSalesTaxRef] = @ItemSalesTaxID, [AddLocID] = @LocationID, [AddWebsite] = @Website
        WHERE [AddSourceID] = @CustomerID AND [AddSeqNo] = @SeqNo;
END
GO

CREATE PROCEDURE [dbo].[sp_Save_VendorAddress]
    @VendorID int, @SeqNo int, @IsActive bit, @IsDefault bit, @Title nvarchar(255),
    @Addr1 nvarchar(255), @Addr2 nvarchar(255), @Addr3 nvarchar(255), @Addr4 nvarchar(255),
    @City nvarchar(255), @State nvarchar(255), @Zip nvarchar(255), @Country nvarchar(255), @Contact nvarchar(255),
    @AltContact nvarchar(255), @Email nvarchar(255), @Fax nvarchar(255), @Phone nvarchar(255), @AltPhone nvarchar(255), @Note nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF (SELECT COUNT(*) FROM [tblVendorAddresses] WHERE [VendorID] = @VendorID AND [SeqNo] = @SeqNo) = 0
        INSERT INTO [tblVendorAddresses] ([VendorID], [SeqNo], [AddIsActive], [AddDefault], [AddTitle], [AddAddr1], [AddAddr2], [AddAddr3], [AddAddr4],
            [AddCity], [AddState], [AddZip], [AddCountry], [AddContact], [AddAltContact], [AddEmail], [AddFax], [AddPhone], [AddAltPhone])
        VALUES (@VendorID, @SeqNo, @IsActive, @IsDefault, @Title, @Addr1, @Addr2, @Addr3, @Addr4, @City, @State, @Zip, @Country, @Contact,
            @AltContact, @Email, @Fax, @Phone, @AltPhone);
    ELSE
        UPDATE [tblVendorAddresses]
        SET [AddIsActive] = @IsActive, [AddDefault] = @IsDefault, [AddTitle] = @Title, [AddAddr1] = @Addr1, [AddAddr2] = @Addr2, [AddAddr3] = @Addr3,
            [AddAddr4] = @Addr4, [AddCity] = @City, [AddState] = @State, [AddZip] = @Zip, [AddCountry] = @Country, [AddContact] = @Contact,
            [AddAltContact] = @AltContact, [AddEmail] = @Email, [AddFax] = @Fax, [AddPhone] = @Phone, [AddAltPhone] = @AltPhone
        WHERE [VendorID] = @VendorID AND [SeqNo] = @SeqNo;
END
GO

-- ===== Activities (events, tasks) =====
-- events whose end has passed are closed (all, or the one given)
CREATE PROCEDURE [dbo].[sp_ClosePastEvents_AOW]
    @Now datetime,
    @ActivityID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [Activity]
    SET [IsClosed] = 1, [ClosedDateTime] = @Now
    WHERE ISNULL([IsClosed], 0) = 0 AND ISNULL([EndDateTime], [DueDateTime]) < @Now
      AND (@ActivityID IS NULL OR [Id] = @ActivityID)
      AND [ActivityTypeRefId] IN (SELECT [Id] FROM [ActivityType] WHERE [ActivityEnum] = 1);
END
GO

-- an event dragged or resized in the calendar
CREATE PROCEDURE [dbo].[sp_UpdateEventFromUI_ELVODEX]
    @ID int,
    @Start datetime,
    @End datetime,
    @IsAllDay bit,
    @Now datetime,
    @UserName nvarchar(255)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [Activity]
    SET [DueDateTime] = @Start, [EndDateTime] = @End, [IsAllDay] = @IsAllDay, [ModifiedDateTime] = @Now, [UserLastModified] = @UserName,
        [IsClosed] = CASE WHEN @End >= @Now THEN 0 ELSE [IsClosed] END,
        [ClosedDateTime] = CASE WHEN @End >= @Now THEN NULL ELSE [ClosedDateTime] END
    WHERE [Id] = @ID;
END
GO

-- ===== Custom fields =====
-- a custom-field slot changes its data type / size (the slot columns are nvarchar and hold every type)
CREATE PROCEDURE [dbo].[sp_ChangeFieldType]
    @TableName nvarchar(255),
    @FieldName nvarchar(255),
    @TypeID int,
    @FieldSize int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [refCustomFields]
    SET [NCFieldTypeID] = @TypeID, [FieldSize] = @FieldSize, [DateTimeModified] = GETDATE()
    WHERE [NCTable] = @TableName AND [NCField] = @FieldName;
END
GO

-- list and report column definitions of a custom field follow its data type
CREATE PROCEDURE [dbo].[sp_UpdateRptAndListCustFldTypes]
    @FieldName nvarchar(255)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [refNCListFields]
    SET [TypeID] = (SELECT TOP 1 F.[NCFieldTypeID] FROM [refCustomFields] F WHERE F.[NCField] = @FieldName),
        [Caption] = ISNULL((SELECT TOP 1 F.[QBField] FROM [refCustomFields] F WHERE F.[NCField] = @FieldName), [Caption])
    WHERE [FieldName] = @FieldName OR [Name] = @FieldName;
END
GO

-- ===== Shipping estimator, carts, RFQs =====
-- ship methods linked to carrier rate services, for a destination country (DestinationType 0 any, 1 domestic, 2 international)
CREATE PROCEDURE [dbo].[sp_ShippingEstLinkedMethods]
    @Country nvarchar(255)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT S.[ServiceName], M.[ShippingEstimatorAssignRateToDoc], M.[ShippingEstimatorMarkup], M.[NCShipMethodID], M.[Name] AS [ShipMethod], M.[Price]
    FROM [ShipMethod] M INNER JOIN [ShippingCarrierEstimatorServices] S ON S.[ID] = M.[ShippingEstimatorServiceID]
    WHERE ISNULL(M.[IsActive], 1) = 1 AND ISNULL(M.[SyncQB], 1) <> 0 AND ISNULL(S.[IsActive], 1) = 1
      AND (ISNULL(M.[ShippingEstimatorDestinationType], 0) = 0
        OR (M.[ShippingEstimatorDestinationType] = 1 AND ISNULL(@Country, '') IN ('', 'US', 'USA', 'United States'))
        OR (M.[ShippingEstimatorDestinationType] = 2 AND ISNULL(@Country, '') NOT IN ('', 'US', 'USA', 'United States')))
    ORDER BY S.[ServiceName];
END
GO

-- a cart's lines (all, one, or those after a given line)
CREATE PROCEDURE [dbo].[sp_LoadCartItemsDisplay]
    @CartID int,
    @CartItemID int = NULL,
    @AfterCartItemID int = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT C.[CartItemId], C.[CartId], C.[ItemId], C.[Quantity], C.[Price], C.[UomId], CAST(1 AS decimal(18,4)) AS [ConversionRate],
           I.[FullName] AS [ItemName], ISNULL(C.[Description], I.[SalesDesc]) AS [Description], I.[SalesDesc], U.[UOMShort], I.[ImageFile], I.[NCItemTypeID],
           CAST(CASE WHEN EXISTS (SELECT 1 FROM [CartItemKit] K WHERE K.[CartItemId] = C.[CartItemId]) THEN 1 ELSE 0 END AS bit) AS [HasSelections],
           C.[Quantity] * C.[Price] AS [PriceExt]
    FROM [CartItem] C
    LEFT JOIN [ItemInventory] I ON I.[NCItemInventoryID] = C.[ItemId]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = C.[UomId]
    WHERE C.[CartId] = @CartID AND (@CartItemID IS NULL OR C.[CartItemId] = @CartItemID) AND C.[CartItemId] > ISNULL(@AfterCartItemID, 0)
    ORDER BY C.[CartItemId];
END
GO

CREATE PROCEDURE [dbo].[sp_LoadCartKitItemsDisplay]
    @CartItemID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT K.[CartitemKitId], S.[KitSelectionID] AS [KitSelectionId], K.[Quantity], K.[Price], I.[NCItemInventoryID], I.[FullName] AS [ItemName], I.[SalesDesc]
    FROM [CartItemKit] K
    LEFT JOIN [KitSelection] S ON S.[KitComponentID] = K.[KitCompId] AND S.[KitSelectionItemID] = K.[ItemId]
    LEFT JOIN [ItemInventory] I ON I.[NCItemInventoryID] = K.[ItemId]
    WHERE K.[CartItemId] = @CartItemID
    ORDER BY K.[CartitemKitId];
END
GO

-- vendors that supply at least one item of a sales order / quote
CREATE PROCEDURE [dbo].[sp_GetVendorsForSaleOrderItemRFQ_ELVODEX]
    @SOID int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT V.[NCVendorID], V.[Name]
    FROM [Vendor] V
    WHERE ISNULL(V.[IsActive], 1) = 1 AND ISNULL(V.[SyncQB], 1) <> 0
      AND EXISTS (SELECT 1 FROM [tblSalesOrderItem] I INNER JOIN [ItemVendor] IV ON IV.[NCItemInventoryID] = I.[SOIItemID]
                  WHERE I.[SOISOID] = @SOID AND I.[SOISOTranTypeID] = @TranType AND IV.[NCVendorID] = V.[NCVendorID])
    ORDER BY V.[Name];
END
GO

-- RFQ lines of a purchase order
CREATE PROCEDURE [dbo].[sp_GetSaleOrderItemRFQByPOID_ELVODEX]
    @POID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT R.[RFQItemID] AS [Id], R.[RFQSOID] AS [SOISOID], R.[RFQSOTranID] AS [SOISOTranTypeID], R.[POID], R.[RFQVendorID], R.[RFQIsSelected],
           R.[RFQSOItemDispOrder] AS [SOIDisplayOrder], ISNULL(I.[SOIConversionRate], 1) AS [ConvRate], R.[RFQDisplayOrder] AS [LineNo],
           R.[RFQSOItemID] AS [SOIItemID], II.[FullName], II.[PurchaseDesc], I.[SOIUOMID] AS [UOMId], U.[UOMShort], I.[SOICntr], I.[SOIPrice],
           R.[RFQCost], I.[SOIQuantity] AS [Qty]
    FROM [tblSaleOrderItemRFQ] R
    LEFT JOIN [tblSalesOrderItem] I ON I.[SOISOID] = R.[RFQSOID] AND I.[SOISOTranTypeID] = R.[RFQSOTranID] AND I.[SOIDisplayOrder] = R.[RFQSOItemDispOrder]
    LEFT JOIN [ItemInventory] II ON II.[NCItemInventoryID] = R.[RFQSOItemID]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = I.[SOIUOMID]
    WHERE R.[POID] = @POID
    ORDER BY R.[RFQDisplayOrder];
END
GO

-- lines of a sales order / quote a vendor can quote on, with the vendor's RFQ line when one exists
CREATE PROCEDURE [dbo].[sp_GetSaleOrderItemBySOIDandVendorId_ELVODEX]
    @VendorID int,
    @SOID int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL(R.[RFQItemID], 0) AS [Id], I.[SOISOID], I.[SOISOTranTypeID], R.[POID], ISNULL(R.[RFQVendorID], @VendorID) AS [RFQVendorID],
           ISNULL(R.[RFQIsSelected], 0) AS [RFQIsSelected], I.[SOIDisplayOrder], ISNULL(I.[SOIConversionRate], 1) AS [ConvRate],
           I.[SOIDisplayOrder] AS [LineNo], I.[SOIItemID], II.[FullName], II.[PurchaseDesc], I.[SOIUOMID] AS [UOMId], U.[UOMShort], I.[SOICntr], I.[SOIPrice],
           ISNULL(R.[RFQCost], IV.[Cost]) AS [RFQCost], I.[SOIQuantity] AS [Qty]
    FROM [tblSalesOrderItem] I
    INNER JOIN [ItemInventory] II ON II.[NCItemInventoryID] = I.[SOIItemID]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = I.[SOIUOMID]
    LEFT JOIN [ItemVendor] IV ON IV.[NCItemInventoryID] = I.[SOIItemID] AND IV.[NCVendorID] = @VendorID
    LEFT JOIN [tblSaleOrderItemRFQ] R ON R.[RFQSOID] = I.[SOISOID] AND R.[RFQSOTranID] = I.[SOISOTranTypeID]
                                      AND R.[RFQSOItemDispOrder] = I.[SOIDisplayOrder] AND R.[RFQVendorID] = @VendorID
    WHERE (@SOID IS NULL OR (I.[SOISOID] = @SOID AND I.[SOISOTranTypeID] = @TranType))
      AND (@VendorID IS NULL OR IV.[NCVendorID] IS NOT NULL OR R.[RFQItemID] IS NOT NULL)
    ORDER BY I.[SOIDisplayOrder];
END
GO
-- ===== Reorder analysis =====
-- A run (ReorderAnalysisResult) holds one ReorderAnalysisResultItem per item (ROIRId = the run); the procedures fill in
-- availability, requirements, quantities on order, historical usage, vendor details and lead times.
-- @Locations / @items are comma lists or NULL for all; dates are the end of the analysed period.

-- candidate items: inventory items (of the given item type when one is given) of the item group / vendor / class, stocked at the location
CREATE PROCEDURE [dbo].[sp_GetROA_PrelimItemsList_ELVODEX]
    @RecordType int,
    @ItemGroupID int = NULL,
    @VendorID int = NULL,
    @ClassID int = NULL,
    @LocationID int = NULL,
    @ReorderPointOnly int = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT I.[NCItemInventoryID]
    FROM [ItemInventory] I
    WHERE ISNULL(I.[IsActive], 1) = 1 AND ISNULL(I.[SyncQB], 1) <> 0
      AND I.[NCItemTypeID] IN (10, 45)
      AND (@RecordType NOT BETWEEN 101 AND 109 OR I.[NCItemTypeID] = @RecordType)
      AND (@ItemGroupID IS NULL OR I.[MakeUseTypeID] = @ItemGroupID)
      AND (@ClassID IS NULL OR I.[DefaultClassId] = @ClassID)
      AND (@VendorID IS NULL OR I.[PrefVendorRef] = @VendorID
           OR EXISTS (SELECT 1 FROM [ItemVendor] V WHERE V.[NCItemInventoryID] = I.[NCItemInventoryID] AND V.[NCVendorID] = @VendorID))
      AND (ISNULL(@ReorderPointOnly, 0) = 0
           OR ISNULL((SELECT TOP 1 R.[ReorderPoint] FROM [ItemLocationReorderPoints] R WHERE R.[ItemID] = I.[NCItemInventoryID] AND R.[LocationID] = @LocationID), I.[ReorderPoint]) > 0)
    ORDER BY I.[FullName];
END
GO

-- open requirements up to a date: one row per item (Required, ItemID)
CREATE PROCEDURE [dbo].[sp_GetRequiredItemsForROA_ELVODEX]
    @Tdate datetime,
    @Locations nvarchar(max) = NULL,
    @Items nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @LocList nvarchar(max), @ItemList nvarchar(max);
    SET @LocList = ',' + REPLACE(ISNULL(@Locations, ''), ' ', '') + ',';
    SET @ItemList = ',' + REPLACE(ISNULL(@Items, ''), ' ', '') + ',';
    SELECT SUM(R.[Quantity]) AS [Required], R.[ItemId] AS [ItemID]
    FROM [elvodex_qryRequiredDetails] R
    WHERE R.[PromiseDate] <= @Tdate
      AND (@Locations IS NULL OR @LocList LIKE '%,' + CAST(R.[LocId] AS nvarchar(20)) + ',%')
      AND (@Items IS NULL OR @ItemList LIKE '%,' + CAST(R.[ItemId] AS nvarchar(20)) + ',%')
    GROUP BY R.[ItemId]
    HAVING SUM(R.[Quantity]) > 0;
END
GO

-- quantity on order for one item up to a date
CREATE PROCEDURE [dbo].[sp_GetOnOrderByItem_ELVODEX]
    @Tdate datetime,
    @Locations nvarchar(max) = NULL,
    @ItemID int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @LocList nvarchar(max);
    SET @LocList = ',' + REPLACE(ISNULL(@Locations, ''), ' ', '') + ',';
    SELECT ISNULL(SUM(O.[Quantity]), 0) AS [OnOrder]
    FROM [elvodex_qryOnOrderDetail] O
    WHERE O.[ItemId] = @ItemID AND O.[PromiseDate] <= @Tdate
      AND (@Locations IS NULL OR @LocList LIKE '%,' + CAST(O.[LocId] AS nvarchar(20)) + ',%');
END
GO

-- the requirements behind an item's Required figure
CREATE PROCEDURE [dbo].[sp_GetRequiredDetailsByItem_ELVODEX]
    @ItemID int,
    @Tdate datetime,
    @Locations nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @LocList nvarchar(max);
    SET @LocList = ',' + REPLACE(ISNULL(@Locations, ''), ' ', '') + ',';
    SELECT R.[Quantity] AS [Required], R.[DocNo] AS [TargetDocNo], R.[TranType] AS [TargetTranType],
           CASE WHEN R.[TranType] = 3 THEN R.[StepId] ELSE R.[DisplayOrder] END AS [TargetLineNo], R.[PromiseDate] AS [TargetShipDate]
    FROM [elvodex_qryRequiredDetails] R
    WHERE R.[ItemId] = @ItemID AND R.[PromiseDate] <= @Tdate
      AND (@Locations IS NULL OR @LocList LIKE '%,' + CAST(R.[LocId] AS nvarchar(20)) + ',%')
    ORDER BY R.[PromiseDate], R.[DocNo];
END
GO

CREATE PROCEDURE [dbo].[sp_UpdateAvailableForROA_ELVODEX]
    @ROIId int,
    @Locations nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @LocList nvarchar(max);
    SET @LocList = ',' + REPLACE(ISNULL(@Locations, ''), ' ', '') + ',';
    UPDATE [ReorderAnalysisResultItem]
    SET [Available] = ISNULL((SELECT SUM(S.[Available]) FROM [elvodex_qryInventoryStatusByLocation] S
                              WHERE S.[ItemID] = [ReorderAnalysisResultItem].[ItemId]
                                AND (@Locations IS NULL OR @LocList LIKE '%,' + CAST(S.[LocId] AS nvarchar(20)) + ',%')), 0)
    WHERE [ROIRId] = @ROIId;
END
GO

CREATE PROCEDURE [dbo].[sp_UpdateOnOrderForROA_ELVODEX]
    @ROIId int,
    @Tdate datetime,
    @Locations nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @LocList nvarchar(max);
    SET @LocList = ',' + REPLACE(ISNULL(@Locations, ''), ' ', '') + ',';
    UPDATE [ReorderAnalysisResultItem]
    SET [OnOrder] = ISNULL((SELECT SUM(O.[Quantity]) FROM [elvodex_qryOnOrderDetail] O
                            WHERE O.[ItemId] = [ReorderAnalysisResultItem].[ItemId] AND O.[PromiseDate] <= @Tdate
                              AND (@Locations IS NULL OR @LocList LIKE '%,' + CAST(O.[LocId] AS nvarchar(20)) + ',%')), 0)
    WHERE [ROIRId] = @ROIId;
END
GO

CREATE PROCEDURE [dbo].[sp_UpdateRequiredForROA_ELVODEX]
    @ROIId int,
    @Tdate datetime,
    @Locations nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @LocList nvarchar(max);
    SET @LocList = ',' + REPLACE(ISNULL(@Locations, ''), ' ', '') + ',';
    UPDATE [ReorderAnalysisResultItem]
    SET [Required] = ISNULL((SELECT SUM(R.[Quantity]) FROM [elvodex_qryRequiredDetails] R
                             WHERE R.[ItemId] = [ReorderAnalysisResultItem].[ItemId] AND R.[PromiseDate] <= @Tdate
                               AND (@Locations IS NULL OR @LocList LIKE '%,' + CAST(R.[LocId] AS nvarchar(20)) + ',%')), 0)
    WHERE [ROIRId] = @ROIId;
END
GO

-- usage in a past period: quantities shipped and used in production, and the average per day
CREATE PROCEDURE [dbo].[sp_UpdateHistoricalForROA_ELVODEX]
    @ROIId int,
    @FromDate datetime,
    @ToDate datetime,
    @Locations nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @LocList nvarchar(max), @Days int;
    SET @LocList = ',' + REPLACE(ISNULL(@Locations, ''), ' ', '') + ',';
    SET @Days = [dbo].[fn_DayNumber_ELVODEX](@ToDate) - [dbo].[fn_DayNumber_ELVODEX](@FromDate) + 1;
    IF @Days < 1 SET @Days = 1;
    UPDATE [ReorderAnalysisResultItem]
    SET [HistoricalUsage] = ISNULL((SELECT -SUM(L.[ItemLotQty]) FROM [tblItemLot] L LEFT JOIN [tblBin] B ON B.[BinID] = L.[ItemLotBinID]
                                    WHERE L.[ItemLotItemID] = [ReorderAnalysisResultItem].[ItemId] AND L.[ItemLotTxnTypeID] IN (3, 4, 9)
                                      AND L.[ItemLotQty] < 0 AND L.[ItemLotCreateDate] BETWEEN @FromDate AND @ToDate
                                      AND (@Locations IS NULL OR @LocList LIKE '%,' + CAST(B.[LocID] AS nvarchar(20)) + ',%')), 0)
    WHERE [ROIRId] = @ROIId;
    UPDATE [ReorderAnalysisResultItem]
    SET [AvgDailyUsage] = ISNULL([HistoricalUsage], 0) / @Days
    WHERE [ROIRId] = @ROIId;
END
GO

-- reorder points, amounts, vendor, cost, unit and the quantity to order for each result item
CREATE PROCEDURE [dbo].[sp_PopulateItemDetailsForROA_ELVODEX]
    @RecordType int,
    @ROAId int,
    @DefaultLeadTime smallint,
    @VendorID int = NULL,
    @LocationID int = NULL,
    @ReorderPoint int = 0
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE R
    SET [ReorderPoint] = ISNULL(LR.[ReorderPoint], ISNULL(I.[ReorderPoint], 0)),
        [ReorderAmount] = ISNULL(LR.[ReorderAmount], ISNULL(I.[ReorderAmount], 0)),
        [MaxQty] = ISNULL(LR.[MaxQuantity], ISNULL(I.[MaxQty], 0)),
        [VendorId] = ISNULL(@VendorID, I.[PrefVendorRef]),
        [UomId] = ISNULL(I.[PurchasesUOMID], I.[NCUnitOfMeasureID]),
        [ConversionRate] = CASE WHEN ISNULL(I.[PurchaseFactor], 0) = 0 THEN 1 ELSE I.[PurchaseFactor] END,
        [Cost] = ISNULL((SELECT TOP 1 V.[Cost] FROM [ItemVendor] V WHERE V.[NCItemInventoryID] = I.[NCItemInventoryID]
                         AND V.[NCVendorID] = ISNULL(@VendorID, I.[PrefVendorRef])), ISNULL(I.[PurchaseCost], 0)),
        [Leadtime] = ISNULL((SELECT TOP 1 V.[Leadtime] FROM [ItemVendor] V WHERE V.[NCItemInventoryID] = I.[NCItemInventoryID]
                             AND V.[NCVendorID] = ISNULL(@VendorID, I.[PrefVendorRef])), @DefaultLeadTime)
    FROM [ReorderAnalysisResultItem] R
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = R.[ItemId]
    LEFT JOIN [ItemLocationReorderPoints] LR ON LR.[ItemID] = R.[ItemId] AND LR.[LocationID] = @LocationID
    WHERE R.[ROIRId] = @ROAId;

    -- what to order: ReorderAnalysisResultItem.SuggestedOrderQuantity, by the analysis's option each item carries
    -- (ShowItemWhenOption): at its reorder point (1) the reorder amount without a maximum, else what fills up to the maximum,
    -- at most the reorder amount when one is set; the requirement (2); the shortfall against it (3); else the reorder amount
    UPDATE [ReorderAnalysisResultItem]
    SET [OrderQuantity] = CASE ISNULL([ShowItemWhenOption], 0)
            WHEN 1 THEN CASE WHEN ISNULL([MaxQty], 0) = 0 THEN ISNULL([ReorderAmount], 0)
                             WHEN ISNULL([MaxQty], 0) - ISNULL([Available], 0) - ISNULL([OnOrder], 0) > ISNULL([ReorderAmount], 0)
                                  AND ISNULL([ReorderAmount], 0) > 0 THEN [ReorderAmount]
                             ELSE ISNULL([MaxQty], 0) - ISNULL([Available], 0) - ISNULL([OnOrder], 0) END
            WHEN 2 THEN ISNULL([Required], 0)
            WHEN 3 THEN ISNULL([Required], 0) - ISNULL([Available], 0) - ISNULL([OnOrder], 0)
            ELSE ISNULL([ReorderAmount], 0) END
    WHERE [ROIRId] = @ROAId;
    -- never below 0; a part's at least its vendor's minimum order, rounded up to its order increment (each 1 unless set),
    -- in the purchase unit
    UPDATE R
    SET [OrderQuantity] = CASE WHEN R.[OrderQuantity] <= 0 THEN 0 WHEN I.[NCItemTypeID] <> 10 THEN R.[OrderQuantity]
            ELSE CEILING(CASE WHEN R.[OrderQuantity] / R.[ConversionRate] < ISNULL(NULLIF(V.[MinOrder], 0), 1) THEN ISNULL(NULLIF(V.[MinOrder], 0), 1)
                              ELSE R.[OrderQuantity] / R.[ConversionRate] END / ISNULL(NULLIF(V.[OrderIncrement], 0), 1))
                 * ISNULL(NULLIF(V.[OrderIncrement], 0), 1) * R.[ConversionRate] END
    FROM [ReorderAnalysisResultItem] R
    INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = R.[ItemId]
    LEFT JOIN [ItemVendor] V ON V.[NCItemInventoryID] = R.[ItemId] AND V.[NCVendorID] = R.[VendorId]
    WHERE R.[ROIRId] = @ROAId;
END
GO

-- lead times and the reorder point / maximum they imply from the average daily usage
CREATE PROCEDURE [dbo].[sp_PopulateLeadTimesForROA_ELVODEX]
    @ROAId int,
    @DefaultLeadTime smallint,
    @LocationID int = NULL,
    @ReorderPoint int = 0
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [ReorderAnalysisResultItem]
    SET [Leadtime] = CASE WHEN ISNULL([Leadtime], 0) = 0 THEN @DefaultLeadTime ELSE [Leadtime] END
    WHERE [ROIRId] = @ROAId;
    UPDATE [ReorderAnalysisResultItem]
    SET [ReorderPointComputed] = ISNULL([AvgDailyUsage], 0) * ([Leadtime] + ISNULL([SafetyStockDays], 0)),
        [MaxQtyComputed] = ISNULL([AvgDailyUsage], 0) * ([Leadtime] + ISNULL([SafetyStockDays], 0) + ISNULL([MaxQtyDays], 0))
    WHERE [ROIRId] = @ROAId;
END
GO

-- ===== Item figures, dependencies, valuation =====
-- available, on order, required, earliest receipt and how many could be made from stock (BOM components)
CREATE PROCEDURE [dbo].[sp_LoadItemInfo_ELVODEX]
    @ItemID int,
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @CanMake decimal(18,4);
    SELECT @CanMake = MIN(CASE WHEN C.[QuantityPer] > 0 THEN FLOOR(ISNULL(S.[Available], 0) / C.[QuantityPer]) ELSE NULL END)
    FROM [tblBOM] B
    INNER JOIN [tblBOMProcess] P ON P.[BOMID] = B.[BOMID]
    INNER JOIN [tblBOMComponents] C ON C.[BOMProcessID] = P.[BOMProcessID]
    LEFT JOIN [elvodex_qryInventoryStatusByItem] S ON S.[ItemId] = C.[CompItemID]
    WHERE B.[ItemID] = @ItemID AND ISNULL(C.[IsActive], 1) = 1;

    SELECT S.[ItemId], S.[Available], S.[OnHand],
           ISNULL((SELECT SUM(O.[Quantity]) FROM [elvodex_qryOnOrderDetail] O WHERE O.[ItemId] = @ItemID AND O.[PromiseDate] <= @Date), 0) AS [OnOrder],
           ISNULL((SELECT SUM(R.[Quantity]) FROM [elvodex_qryRequiredDetails] R WHERE R.[ItemId] = @ItemID AND R.[PromiseDate] <= @Date), 0) AS [Required],
           (SELECT MIN(O.[PromiseDate]) FROM [elvodex_qryOnOrderDetail] O WHERE O.[ItemId] = @ItemID) AS [ETA],
           ISNULL(@CanMake, 0) AS [CanMake]
    FROM [elvodex_qryInventoryStatusByItem] S
    WHERE S.[ItemId] = @ItemID;
END
GO

-- drops the item's dependencies whose source or target line is gone, cleared or no longer the item's, and trims them to what is still open
CREATE PROCEDURE [dbo].[sp_RecalcDep]
    @ItemID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM [tblDependency]
    WHERE (@ItemID IS NULL OR [DepItemID] = @ItemID)
      AND (([SourceTranType] = 6 AND NOT EXISTS (SELECT 1 FROM [tblPOItem] P WHERE P.[POIPOID] = [tblDependency].[SourceID] AND P.[POITranID] = 6
                                                  AND P.[POISeqNo] = [tblDependency].[SourceLineNo] AND P.[POIItemID] = [tblDependency].[DepItemID]
                                                  AND ISNULL(P.[POIIsCleared], 0) = 0))
        OR ([TargetTranType] IN (7, 13) AND NOT EXISTS (SELECT 1 FROM [tblSalesOrderItem] S WHERE S.[SOISOID] = [tblDependency].[TargetID]
                                                  AND S.[SOISOTranTypeID] = [tblDependency].[TargetTranType] AND S.[SOIDisplayOrder] = [tblDependency].[TargetLineNo]
                                                  AND S.[SOIItemID] = [tblDependency].[DepItemID] AND ISNULL(S.[SOIIsCleared], 0) = 0)));
    UPDATE [tblDependency]
    SET [Quantity] = (SELECT S.[SOIQuantity] - ISNULL(S.[SOIQtyShipped], 0) FROM [tblSalesOrderItem] S
                      WHERE S.[SOISOID] = [tblDependency].[TargetID] AND S.[SOISOTranTypeID] = [tblDependency].[TargetTranType]
                        AND S.[SOIDisplayOrder] = [tblDependency].[TargetLineNo] AND S.[SOIItemID] = [tblDependency].[DepItemID])
    WHERE (@ItemID IS NULL OR [DepItemID] = @ItemID) AND [TargetTranType] IN (7, 13)
      AND [Quantity] > (SELECT S.[SOIQuantity] - ISNULL(S.[SOIQtyShipped], 0) FROM [tblSalesOrderItem] S
                        WHERE S.[SOISOID] = [tblDependency].[TargetID] AND S.[SOISOTranTypeID] = [tblDependency].[TargetTranType]
                          AND S.[SOIDisplayOrder] = [tblDependency].[TargetLineNo] AND S.[SOIItemID] = [tblDependency].[DepItemID]);
END
GO

-- purchase-order lines with their promise dates and ship-to splits (one row per split)
CREATE PROCEDURE [dbo].[sp_LoadPOItems_ELVODEX]
    @DocNo int,
    @TranType int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT I.[POICntr], I.[POIPOID], I.[POISeqNo], I.[POIItemID], II.[FullName], I.[POIDescription], I.[POIComment], I.[POIQuantity], I.[POIQtyShipped],
           I.[POIUOMID], U.[UOMShort], U.[UOMMeasure], I.[POIConversionRate], I.[POICostPer], I.[POIIsCleared], I.[POIIsManuallyCleared], I.[POIVendorPartNo],
           II.[NCItemTypeID], II.[ImageFile], II.[MftgPartNumber], ISNULL(II.[StyleMatrixId], 0) AS [POIMatrixID],
           ST.[StyleID], ST.[StyleName], ST.[StyleItemID] AS [StyleItemId], ST.[StyleDescription], ST.[StyleType], II.[FullName] AS [StyleSKU],
           D.[SOIDCntr], ISNULL(D.[SOIDShipDate], P.[POShipDate]) AS [SOIDShipDate],
           L.[SOILCntr], ISNULL(L.[SOILQuantity], I.[POIQuantity]) AS [SOILQuantity], ISNULL(L.[SOILShipped], I.[POIQtyShipped]) AS [SOILShipped],
           I.[NCCustom1], I.[NCCustom2], I.[NCCustom3], I.[NCCustom4], I.[NCCustom5]
    FROM [tblPOItem] I
    INNER JOIN [tblPO] P ON P.[POID] = I.[POIPOID] AND P.[POTranID] = I.[POITranID]
    LEFT JOIN [ItemInventory] II ON II.[NCItemInventoryID] = I.[POIItemID]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = I.[POIUOMID]
    LEFT JOIN [tblStyleMatrix] SM ON SM.[StyleMatrixID] = II.[StyleMatrixId]
    LEFT JOIN [tblStyle] ST ON ST.[StyleID] = SM.[StyleID]
    LEFT JOIN [tblSalesOrderShipDate] D ON D.[SOIDSOID] = I.[POIPOID] AND D.[SOIDSOTranTypeID] = I.[POITranID] AND D.[SOIDSOIDisplayOrder] = I.[POISeqNo]
    LEFT JOIN [tblSalesOrderItemLoc] L ON L.[SOILSOID] = I.[POIPOID] AND L.[SOILSOTranTypeID] = I.[POITranID] AND L.[SOILSOIDisplayOrder] = I.[POISeqNo]
                                       AND (D.[SOIDShipDate] IS NULL OR L.[SOILSOIDShipDate] = D.[SOIDShipDate])
    WHERE I.[POIPOID] = @DocNo AND I.[POITranID] = @TranType
    ORDER BY I.[POISeqNo], D.[SOIDShipDate], L.[SOILCntr];
END
GO

-- the valuation layers an item's value adjustment can change: receipts (and other incoming rows) up to the date, for a lot / location /
-- document when given, with the quantity and value not yet used (uses are links of negative quantity and amount from the source,
-- value adjustments links of quantity 0 to it)
CREATE PROCEDURE [dbo].[sp_GetValuationStack_ELVODEX]
    @ItemID int,
    @Date datetime,
    @LotSer nvarchar(255) = NULL,
    @LocID int = NULL,
    @DocNo int = NULL,
    @TranType int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT V.[Id], V.[RecordType], V.[TableId], L.[ItemLotTxnTypeID] AS [TranType], L.[ItemLotSourceID] AS [DocNo], L.[ItemLotItemID] AS [ItemRef_Id],
           L.[ItemLotRefNo1] AS [Ref1], L.[ItemLotRefNo2] AS [Ref2], L.[ItemLotRefNo3] AS [Ref3], L.[ItemLotBinID] AS [BinRef_Id], B.[LocID] AS [LocationRef_Id],
           CAST(NULL AS nvarchar(255)) AS [LotOrSerialNo],
           V.[Quantity] + ISNULL((SELECT SUM(U.[Quantity]) FROM [tblItemLotValutionSourceUse] U WHERE U.[SourceId] = V.[Id]), 0) AS [Quantity],
           V.[ValueAmount] + ISNULL((SELECT SUM(U.[Amount]) FROM [tblItemLotValutionSourceUse] U WHERE U.[SourceId] = V.[Id] OR (U.[UseId] = V.[Id] AND U.[Quantity] = 0)), 0) AS [OldValue],
           CAST(0 AS decimal(18,4)) AS [Amount], V.[SourceUseId]
    FROM [tblItemLotValuation] V
    INNER JOIN [tblItemLot] L ON V.[RecordType] = 1120 AND L.[ItemLotID] = V.[TableId]
    LEFT JOIN [tblBin] B ON B.[BinID] = L.[ItemLotBinID]
    WHERE L.[ItemLotItemID] = @ItemID AND L.[ItemLotQty] > 0 AND L.[ItemLotCreateDate] <= @Date
      AND (@LocID IS NULL OR B.[LocID] = @LocID)
      AND (@DocNo IS NULL OR (L.[ItemLotSourceID] = @DocNo AND L.[ItemLotTxnTypeID] = @TranType))
      AND V.[Quantity] + ISNULL((SELECT SUM(U.[Quantity]) FROM [tblItemLotValutionSourceUse] U WHERE U.[SourceId] = V.[Id]), 0) > 0
    UNION ALL
    SELECT V.[Id], V.[RecordType], V.[TableId], N.[ILNoTxnTypeID], N.[ILNoSourceID], N.[ILNoItemID], N.[ILNoRefNo1], N.[ILNoRefNo2], N.[ILNoRefNo3],
           N.[ILNoBinID], B.[LocID], N.[ILNoNumber],
           V.[Quantity] + ISNULL((SELECT SUM(U.[Quantity]) FROM [tblItemLotValutionSourceUse] U WHERE U.[SourceId] = V.[Id]), 0),
           V.[ValueAmount] + ISNULL((SELECT SUM(U.[Amount]) FROM [tblItemLotValutionSourceUse] U WHERE U.[SourceId] = V.[Id] OR (U.[UseId] = V.[Id] AND U.[Quantity] = 0)), 0),
           0, V.[SourceUseId]
    FROM [tblItemLotValuation] V
    INNER JOIN [tblItemLotNumbers] N ON V.[RecordType] = 1130 AND N.[ILNoID] = V.[TableId]
    LEFT JOIN [tblBin] B ON B.[BinID] = N.[ILNoBinID]
    WHERE N.[ILNoItemID] = @ItemID AND N.[ILNoQuantity] > 0 AND N.[ILNoCreateDate] <= @Date
      AND (@LotSer IS NULL OR N.[ILNoNumber] = @LotSer)
      AND (@LocID IS NULL OR B.[LocID] = @LocID)
      AND (@DocNo IS NULL OR (N.[ILNoSourceID] = @DocNo AND N.[ILNoTxnTypeID] = @TranType))
      AND V.[Quantity] + ISNULL((SELECT SUM(U.[Quantity]) FROM [tblItemLotValutionSourceUse] U WHERE U.[SourceId] = V.[Id]), 0) > 0
    ORDER BY 5, 1;
END
GO

-- a value adjustment's lines with what they change: the adjustment's own fill of each line's item (a bin, or a lot / serial
-- number) with its ledger row (IsValueAdj), linked to each valuation layer it adjusts by a row of tblItemLotValutionSourceUse
-- of quantity 0 and the amount (ValueAdjustment.MakeLedgerEntries); a layer's quantity and old value are those it had when
-- the adjustment was made (its own row's date, then id): the uses and the other value adjustments before it
CREATE PROCEDURE [dbo].[sp_LoadValuationItems_ELVODEX]
    @DocNo int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT A.[VAICntr], A.[VAIAmount], A.[VAIDisplayOrder], A.[VAIItemID] AS [ItemRef_Id], I.[FullName] AS [ItemName], I.[ListID] AS [ExternaId],
           A.[NCUnitOfMeasureID] AS [UOMID], U.[UOMShort], A.[VAIDescription] AS [Description], I.[NCItemTypeID] AS [NCItemTypeId], I.[HasLotSer],
           A.[AssetAccountRef] AS [AssetAccountId], AC.[FullName] AS [AssetAccountName], AC.[ListID] AS [AssetAccountExternalId],
           COALESCE(L.[ItemLotBinID], N.[ILNoBinID]) AS [BinRef_Id], N.[ILNoNumber] AS [LotOrSerialNo], V.[TableId], V.[RecordType],
           BN.[BinName], BN.[LocID], LC.[LocLocation], COALESCE(L.[ValueAmount], N.[ValueAmount]) AS [ValueAmount], S.[Amount] AS [SourceUseAmount],
           T.[ValueAmount] + ISNULL((SELECT SUM(X.[Amount]) FROM [tblItemLotValutionSourceUse] X
                                     INNER JOIN [tblItemLotValuation] W ON W.[Id] = CASE WHEN X.[Quantity] = 0 THEN X.[SourceId] ELSE X.[UseId] END
                                     WHERE (X.[SourceId] = T.[Id] OR (X.[UseId] = T.[Id] AND X.[Quantity] = 0))
                                       AND (W.[MovementStartDate] < V.[MovementStartDate] OR (W.[MovementStartDate] = V.[MovementStartDate] AND W.[Id] < V.[Id]))), 0) AS [TargetValueAmount],
           T.[Quantity] + ISNULL((SELECT SUM(X.[Quantity]) FROM [tblItemLotValutionSourceUse] X INNER JOIN [tblItemLotValuation] W ON W.[Id] = X.[UseId]
                                  WHERE X.[SourceId] = T.[Id]
                                    AND (W.[MovementStartDate] < V.[MovementStartDate] OR (W.[MovementStartDate] = V.[MovementStartDate] AND W.[Id] < V.[Id]))), 0) AS [TargetQuantity],
           COALESCE(TL.[ItemLotSourceID], TN.[ILNoSourceID]) AS [TargetDocNo], COALESCE(TL.[ItemLotTxnTypeID], TN.[ILNoTxnTypeID]) AS [TargetTranType],
           COALESCE(TL.[ItemLotRefNo1], TN.[ILNoRefNo1]) AS [TargetRef1], COALESCE(TL.[ItemLotRefNo2], TN.[ILNoRefNo2]) AS [TargetRef2],
           COALESCE(TL.[ItemLotRefNo3], TN.[ILNoRefNo3]) AS [TargetRef3], T.[Id] AS [UseId], T.[TableId] AS [TargetTableId], S.[Id] AS [SourceUse_Id]
    FROM [tblValAdjItem] A
    LEFT JOIN [ItemInventory] I ON I.[NCItemInventoryID] = A.[VAIItemID]
    LEFT JOIN [tblUnitOfMeasure] U ON U.[UOMID] = A.[NCUnitOfMeasureID]
    LEFT JOIN [Account] AC ON AC.[NCAccountID] = A.[AssetAccountRef]
    LEFT JOIN [tblItemLot] L ON L.[ItemLotTxnTypeID] = 21 AND L.[ItemLotSourceID] = A.[VAIValAdjID] AND L.[ItemLotItemID] = A.[VAIItemID] AND ISNULL(I.[HasLotSer], 0) = 0
    LEFT JOIN [tblItemLotNumbers] N ON N.[ILNoTxnTypeID] = 21 AND N.[ILNoSourceID] = A.[VAIValAdjID] AND N.[ILNoItemID] = A.[VAIItemID] AND I.[HasLotSer] = 1
    LEFT JOIN [tblItemLotValuation] V ON V.[IsValueAdj] = 1 AND ((V.[RecordType] = 1120 AND V.[TableId] = L.[ItemLotID]) OR (V.[RecordType] = 1130 AND V.[TableId] = N.[ILNoID]))
    LEFT JOIN [tblItemLotValutionSourceUse] S ON S.[SourceId] = V.[Id] AND S.[Quantity] = 0
    LEFT JOIN [tblItemLotValuation] T ON T.[Id] = S.[UseId]
    LEFT JOIN [tblItemLot] TL ON T.[RecordType] = 1120 AND TL.[ItemLotID] = T.[TableId]
    LEFT JOIN [tblItemLotNumbers] TN ON T.[RecordType] = 1130 AND TN.[ILNoID] = T.[TableId]
    LEFT JOIN [tblBin] BN ON BN.[BinID] = COALESCE(L.[ItemLotBinID], N.[ILNoBinID])
    LEFT JOIN [tblLocations] LC ON LC.[LocID] = BN.[LocID]
    WHERE A.[VAIValAdjID] = @DocNo
    ORDER BY A.[VAIDisplayOrder], V.[Id], S.[Id];
END
GO
