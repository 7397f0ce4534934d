-- Views the services read like tables (DataServiceAttributes<T> over elvodex_qry* / qry* names).

-- open purchase-order quantities by promise date (ship-to split of each PO line) and open work-order output
CREATE VIEW [dbo].[elvodex_qryOnOrderDetail]
AS
SELECT L.[SOILCntr] * 10 + 6 AS [Id], L.[SOILSOID] AS [DocNo], L.[SOILSOTranTypeID] AS [TranType],
       ISNULL(L.[SOILSOIDShipDate], P.[POShipDate]) AS [PromiseDate], I.[POIItemID] AS [ItemId], P.[POLocationID] AS [LocId],
       130 AS [RelatedToTypeId], P.[POVendorID] AS [RelatedToId], P.[DocStatusId],
       CAST(L.[SOILQuantity] - ISNULL(L.[SOILShipped], 0) AS decimal(18,4)) AS [Quantity],
       CAST((L.[SOILQuantity] - ISNULL(L.[SOILShipped], 0)) * ISNULL(I.[POICostPer], 0) AS decimal(18,4)) AS [Amount]
FROM [tblSalesOrderItemLoc] L
INNER JOIN [tblPO] P ON P.[POID] = L.[SOILSOID] AND P.[POTranID] = L.[SOILSOTranTypeID]
INNER JOIN [tblPOItem] I ON I.[POIPOID] = L.[SOILSOID] AND I.[POITranID] = L.[SOILSOTranTypeID] AND I.[POISeqNo] = L.[SOILSOIDisplayOrder]
WHERE L.[SOILSOTranTypeID] = 6 AND ISNULL(P.[POIsClosed], 0) = 0 AND ISNULL(I.[POIIsCleared], 0) = 0
  AND L.[SOILQuantity] - ISNULL(L.[SOILShipped], 0) > 0
UNION ALL
SELECT I.[POICntr] * 10 + 7, I.[POIPOID], I.[POITranID], P.[POShipDate], I.[POIItemID], P.[POLocationID], 130, P.[POVendorID], P.[DocStatusId],
       I.[POIQuantity] - ISNULL(I.[POIQtyShipped], 0), (I.[POIQuantity] - ISNULL(I.[POIQtyShipped], 0)) * ISNULL(I.[POICostPer], 0)
FROM [tblPOItem] I
INNER JOIN [tblPO] P ON P.[POID] = I.[POIPOID] AND P.[POTranID] = I.[POITranID]
WHERE I.[POITranID] = 6 AND ISNULL(P.[POIsClosed], 0) = 0 AND ISNULL(I.[POIIsCleared], 0) = 0
  AND I.[POIQuantity] - ISNULL(I.[POIQtyShipped], 0) > 0
  AND NOT EXISTS (SELECT 1 FROM [tblSalesOrderItemLoc] X WHERE X.[SOILSOID] = I.[POIPOID] AND X.[SOILSOTranTypeID] = I.[POITranID] AND X.[SOILSOIDisplayOrder] = I.[POISeqNo])
UNION ALL
SELECT W.[WOID] * 10 + 3, W.[WODocNo], W.[WOTranType], ISNULL(W.[WODueDate], W.[WODate]), W.[WOItemID], W.[WOLastLocID], 0, NULL, W.[DocStatusId],
       ISNULL(W.[WOQtyOrdered], 0) - ISNULL(W.[WOQtyProduced], 0), 0
FROM [tblWorkOrder] W
WHERE W.[WOTranType] = 3 AND W.[WOFinishedDate] IS NULL AND ISNULL(W.[WOQtyOrdered], 0) - ISNULL(W.[WOQtyProduced], 0) > 0;
GO

-- open requirements: sales-order lines not yet shipped and work-order components not yet used, with what dependencies cover
CREATE VIEW [dbo].[elvodex_qryRequiredDetails]
AS
SELECT I.[SOICntr] * 10 + 7 AS [Id], I.[SOISOID] AS [DocNo], I.[SOISOTranTypeID] AS [TranType], S.[SOOrderDate] AS [Date],
       ISNULL((SELECT MIN(D.[SOIDShipDate]) FROM [tblSalesOrderShipDate] D WHERE D.[SOIDSOID] = I.[SOISOID] AND D.[SOIDSOTranTypeID] = I.[SOISOTranTypeID]
               AND D.[SOIDSOIDisplayOrder] = I.[SOIDisplayOrder]), ISNULL(S.[SODueDate], S.[SOOrderDate])) AS [PromiseDate],
       I.[SOIItemID] AS [ItemId], S.[SOShipFromID] AS [LocId], CAST(I.[SOIQuantity] - ISNULL(I.[SOIQtyShipped], 0) AS decimal(18,4)) AS [Quantity],
       120 AS [RelatedToTypeId], S.[SOCustomerID] AS [RelatedToId], S.[SOSalesRepID], I.[SOIDisplayOrder] AS [DisplayOrder], S.[DocStatusId],
       0 AS [StepId],
       CAST(ISNULL((SELECT SUM(X.[Quantity]) FROM [tblDependency] X WHERE X.[TargetID] = I.[SOISOID] AND X.[TargetTranType] = I.[SOISOTranTypeID]
               AND X.[TargetLineNo] = I.[SOIDisplayOrder] AND X.[DepItemID] = I.[SOIItemID]), 0) AS decimal(18,4)) AS [QuantityAssociated],
       CAST(0 AS decimal(18,4)) AS [QuantityPreviouslyAssociated]
FROM [tblSalesOrderItem] I
INNER JOIN [tblSalesOrder] S ON S.[SOID] = I.[SOISOID] AND S.[SOTranTypeID] = I.[SOISOTranTypeID]
WHERE I.[SOISOTranTypeID] = 7 AND ISNULL(S.[SOIsClosed], 0) = 0 AND ISNULL(I.[SOIIsCleared], 0) = 0
  AND I.[SOIQuantity] - ISNULL(I.[SOIQtyShipped], 0) > 0
UNION ALL
SELECT C.[WOCID] * 10 + 3, W.[WODocNo], W.[WOTranType], W.[WODate], ISNULL(W.[WODueDate], W.[WODate]), C.[WOCItemID], W.[WOLastLocID],
       ISNULL(C.[WOCQtyRequired], 0) - ISNULL(C.[WOCQtyUsed], 0), 0, NULL, NULL, C.[WOCDisplayOrder], W.[DocStatusId], C.[WOPID],
       ISNULL((SELECT SUM(X.[Quantity]) FROM [tblDependency] X WHERE X.[TargetID] = W.[WODocNo] AND X.[TargetTranType] = W.[WOTranType]
               AND X.[TargetLineNo] = C.[WOCDisplayOrder] AND X.[DepItemID] = C.[WOCItemID]), 0),
       0
FROM [tblWOComponent] C
INNER JOIN [tblWOProcess] P ON P.[WOPID] = C.[WOPID]
INNER JOIN [tblWorkOrder] W ON W.[WOID] = P.[WOID]
WHERE W.[WOTranType] = 3 AND W.[WOFinishedDate] IS NULL AND ISNULL(C.[WOCQtyRequired], 0) - ISNULL(C.[WOCQtyUsed], 0) > 0;
GO

-- availability per item and location (bins and locations flagged unavailable count as Unavailable)
CREATE VIEW [dbo].[elvodex_qryInventoryStatusByLocation]
AS
SELECT CAST(A.[ItemID] AS bigint) * 100000 + CAST(ISNULL(A.[LocID], 0) AS decimal(18,4)) AS [Id], A.[ItemID], A.[LocId],
       CAST(A.[Available] AS decimal(18,4)) AS [Available], CAST(A.[SumQty] AS decimal(18,4)) AS [SumQty], CAST(A.[Owned] AS decimal(18,4)) AS [Owned], CAST(A.[OnHand] AS decimal(18,4)) AS [OnHand], CAST(A.[Committed] AS decimal(18,4)) AS [Committed], CAST(A.[Allocated] AS decimal(18,4)) AS [Allocated], CAST(A.[InTransit] AS decimal(18,4)) AS [InTransit], CAST(A.[RMA] AS decimal(18,4)) AS [RMA], CAST(A.[WIP] AS decimal(18,4)) AS [WIP], CAST(A.[Unavailable] AS decimal(18,4)) AS [Unavailable],
       CAST(ISNULL(O.[OnOrder], 0) AS decimal(18,4)) AS [OnOrder], CAST(ISNULL(R.[Required], 0) AS decimal(18,4)) AS [Required],
       CAST(A.[Available] + ISNULL(O.[OnOrder], 0) - ISNULL(R.[Required], 0) AS decimal(18,4)) AS [AvailableNetRequired],
       CAST(CASE WHEN A.[Available] + ISNULL(O.[OnOrder], 0) - ISNULL(R.[Required], 0) < 0 THEN ISNULL(R.[Required], 0) - A.[Available] - ISNULL(O.[OnOrder], 0) ELSE 0 END AS decimal(18,4)) AS [Deficiency]
FROM (SELECT IA.[ItemID], IA.[LocID],
             SUM(CASE WHEN ISNULL(B.[IsAvailable], 1) = 0 OR ISNULL(L.[LocAvailable], 1) = 0 THEN 0 ELSE IA.[SumQty] - IA.[RMA] - IA.[InTransit] END + IA.[Unavail]) AS [Available],
             SUM(IA.[SumQty]) AS [SumQty],
             SUM(IA.[SumQty] + IA.[Committed] + IA.[Allocated] - IA.[RMA]) AS [Owned],
             SUM(IA.[SumQty] + IA.[Committed] + IA.[Allocated] - IA.[RMA] - IA.[InTransit] + IA.[Unavail]) AS [OnHand],
             SUM(IA.[Committed]) AS [Committed], SUM(IA.[Allocated]) AS [Allocated], SUM(IA.[InTransit]) AS [InTransit],
             SUM(IA.[RMA]) AS [RMA], SUM(IA.[WIP]) AS [WIP],
             SUM(CASE WHEN ISNULL(B.[IsAvailable], 1) = 1 AND ISNULL(L.[LocAvailable], 1) = 1 THEN 0 ELSE IA.[SumQty] - IA.[RMA] - IA.[InTransit] END) AS [Unavailable]
      FROM [tblItemAvailable] IA
      LEFT JOIN [tblBin] B ON B.[BinID] = IA.[BinID]
      LEFT JOIN [tblLocations] L ON L.[LocID] = IA.[LocID]
      GROUP BY IA.[ItemID], IA.[LocID]) A
LEFT JOIN (SELECT [ItemId], [LocId], SUM([Quantity]) AS [OnOrder] FROM [elvodex_qryOnOrderDetail] GROUP BY [ItemId], [LocId]) O
       ON O.[ItemId] = A.[ItemID] AND O.[LocId] = A.[LocID]
LEFT JOIN (SELECT [ItemId], [LocId], SUM([Quantity]) AS [Required] FROM [elvodex_qryRequiredDetails] GROUP BY [ItemId], [LocId]) R
       ON R.[ItemId] = A.[ItemID] AND R.[LocId] = A.[LocID];
GO

-- availability per item, every inventory item (no stock gives zeros)
CREATE VIEW [dbo].[elvodex_qryInventoryStatusByItem]
AS
SELECT I.[NCItemInventoryID] AS [ItemId],
       CAST(ISNULL(A.[Available], 0) AS decimal(18,4)) AS [Available], CAST(ISNULL(A.[SumQty], 0) AS decimal(18,4)) AS [SumQty], CAST(ISNULL(A.[Owned], 0) AS decimal(18,4)) AS [Owned], CAST(ISNULL(A.[OnHand], 0) AS decimal(18,4)) AS [OnHand],
       CAST(ISNULL(A.[Committed], 0) AS decimal(18,4)) AS [Committed], CAST(ISNULL(A.[Allocated], 0) AS decimal(18,4)) AS [Allocated], CAST(ISNULL(A.[InTransit], 0) AS decimal(18,4)) AS [InTransit],
       CAST(ISNULL(A.[RMA], 0) AS decimal(18,4)) AS [RMA], CAST(ISNULL(A.[WIP], 0) AS decimal(18,4)) AS [WIP], CAST(ISNULL(A.[Unavailable], 0) AS decimal(18,4)) AS [Unavailable],
       CAST(ISNULL(O.[OnOrder], 0) AS decimal(18,4)) AS [OnOrder], CAST(ISNULL(R.[Required], 0) AS decimal(18,4)) AS [Required],
       CAST(ISNULL(A.[Available], 0) + ISNULL(O.[OnOrder], 0) - ISNULL(R.[Required], 0) AS decimal(18,4)) AS [AvailableNetRequired],
       CAST(CASE WHEN ISNULL(A.[Available], 0) + ISNULL(O.[OnOrder], 0) - ISNULL(R.[Required], 0) < 0
            THEN ISNULL(R.[Required], 0) - ISNULL(A.[Available], 0) - ISNULL(O.[OnOrder], 0) ELSE 0 END AS decimal(18,4)) AS [Deficiency]
FROM [ItemInventory] I
LEFT JOIN (SELECT [ItemID], SUM([Available]) AS [Available], SUM([SumQty]) AS [SumQty], SUM([Owned]) AS [Owned], SUM([OnHand]) AS [OnHand],
                  SUM([Committed]) AS [Committed], SUM([Allocated]) AS [Allocated], SUM([InTransit]) AS [InTransit], SUM([RMA]) AS [RMA],
                  SUM([WIP]) AS [WIP], SUM([Unavailable]) AS [Unavailable]
           FROM [elvodex_qryInventoryStatusByLocation] GROUP BY [ItemID]) A ON A.[ItemID] = I.[NCItemInventoryID]
LEFT JOIN (SELECT [ItemId], SUM([Quantity]) AS [OnOrder] FROM [elvodex_qryOnOrderDetail] GROUP BY [ItemId]) O ON O.[ItemId] = I.[NCItemInventoryID]
LEFT JOIN (SELECT [ItemId], SUM([Quantity]) AS [Required] FROM [elvodex_qryRequiredDetails] GROUP BY [ItemId]) R ON R.[ItemId] = I.[NCItemInventoryID];
GO

-- every document header as one list
CREATE VIEW [dbo].[elvodex_qryDocs]
AS
SELECT CAST([SOID] AS bigint) * 1000 + [SOTranTypeID] AS [Id], [SOID] AS [DocNo], 120 AS [RelatedToTypeId], [SOCustomerID] AS [RelatedToId],
       [SOOrderDate] AS [Date], [SOTranTypeID] AS [TranType], [SODescription] AS [Memo], CAST(0 AS bit) AS [IsLoaded], CAST(0 AS bit) AS [IsNew],
       CAST(0 AS bit) AS [IsReadOnly], [DocStatusId], [SORev] AS [Revision], [SOPostingDate] AS [PostingDate], [SOClosedDate] AS [ClosedDate],
       [SOShipFromID] AS [LocId], [SOSalesRepID] AS [SalesRepId], CAST(CASE WHEN [SOPostingDate] IS NULL THEN 0 ELSE 1 END AS bit) AS [IsPosted]
FROM [tblSalesOrder]
UNION ALL
SELECT CAST([SDID] AS bigint) * 1000 + [SDTranType], [SDID], 120, [SDCustomerID], [SDDate], [SDTranType], [SDDescription], CAST(0 AS bit), CAST(0 AS bit), CAST(0 AS bit), [DocStatusId], [SDRev],
       [SDPostingDate], NULL, [SDLocationID], [SDSalesRepID], CASE WHEN [SDPostingDate] IS NULL THEN 0 ELSE 1 END
FROM [tblShipDoc]
UNION ALL
SELECT CAST([POID] AS bigint) * 1000 + [POTranID], [POID], 130, [POVendorID], [POOrderDate], [POTranID], [PODescription], CAST(0 AS bit), CAST(0 AS bit), CAST(0 AS bit), [DocStatusId], NULL,
       NULL, [POClosedDate], [POLocationID], NULL, 0
FROM [tblPO]
UNION ALL
SELECT CAST([BillID] AS bigint) * 1000 + [BillTranID], [BillID], 130, [BillVendorID], ISNULL([BillReceivedDate], [BillOrderDate]), [BillTranID], [BillMemo], 0, 0, 0,
       [DocStatusId], NULL, [BillPostingDate], NULL, [BillLocationID], NULL, CASE WHEN [BillPostingDate] IS NULL THEN 0 ELSE 1 END
FROM [tblBill]
UNION ALL
SELECT CAST([AdjID] AS bigint) * 1000 + [AdjTranID], [AdjID], 0, NULL, [AdjDate], [AdjTranID], [AdjComment], CAST(0 AS bit), CAST(0 AS bit), CAST(0 AS bit), [DocStatusId], [Revision], NULL, [ClosedDate],
       [AdjLocationID], NULL, 0
FROM [tblAdj]
UNION ALL
SELECT CAST([TfrID] AS bigint) * 1000 + 5, [TfrID], 0, NULL, [TfrDate], 5, [TfrMemo], CAST(0 AS bit), CAST(0 AS bit), CAST(0 AS bit), [DocStatusId], [Revision], NULL, [ClosedDate], [TfrFromLocationID], NULL, 0
FROM [tblTransfer]
UNION ALL
SELECT CAST([ValAdjID] AS bigint) * 1000 + 21, [ValAdjID], 130, [ValAdjVendorID], [ValAdjDate], 21, [ValAdjMemo], CAST(0 AS bit), CAST(0 AS bit), CAST(0 AS bit), [DocStatusId], [Revision], NULL, [ClosedDate], NULL, NULL, 0
FROM [tblValAdj]
UNION ALL
SELECT CAST([CntID] AS bigint) * 1000 + 22, [CntID], 0, NULL, [CntDate], 22, [CntMemo], CAST(0 AS bit), CAST(0 AS bit), CAST(0 AS bit), [DocStatusId], [Revision], NULL, NULL, [CntLocID], NULL, 0
FROM [tblCount]
UNION ALL
SELECT CAST([WODocNo] AS bigint) * 1000 + [WOTranType], [WODocNo], 0, NULL, [WODate], [WOTranType], [WOMemo], CAST(0 AS bit), CAST(0 AS bit), CAST(0 AS bit), [DocStatusId], [Revision], NULL,
       [WOFinishedDate], [WOLastLocID], NULL, 0
FROM [tblWorkOrder]
UNION ALL
SELECT CAST([ROID] AS bigint) * 1000 + 640, [ROID], 120, [ROCustomerID], [ROOrderDate], 640, CAST(NULL AS nvarchar(max)), 0, 0, 0, NULL, [RORev], [PostingDate], CAST(NULL AS datetime), CAST(NULL AS int), [ROSalesRepID],
       CAST(CASE WHEN [PostingDate] IS NULL THEN 0 ELSE 1 END AS bit)
FROM [tblRepairOrder];
GO

-- the names (customer / vendor), dates and locations on document headers
CREATE VIEW [dbo].[elvodex_qryNamesOnTransactionHeaders]
AS
SELECT CAST([Id] AS int) AS [Id], [DocNo], [TranType], [Date], [LocId], [RelatedToTypeId], [RelatedToId], [IsPosted] AS [Posting], [SalesRepId], [DocStatusId]
FROM [elvodex_qryDocs];
GO

-- every bin movement with its document, name and availability effect
CREATE VIEW [dbo].[elvodex_qryItemTransactionList]
AS
SELECT L.[ItemLotID] AS [Id], L.[ItemLotSourceID] AS [DocNo], L.[ItemLotTxnTypeID] AS [TranType], ISNULL(D.[Date], L.[ItemLotCreateDate]) AS [Date],
       L.[ItemLotCreateDate] AS [PromiseDate], L.[ItemLotItemID] AS [ItemID], B.[LocID],
       CAST(ISNULL((SELECT SUM(V.[ValueAmount]) FROM [tblItemLotValuation] V WHERE V.[TableId] = L.[ItemLotID] AND V.[RecordType] = 1120), 0) AS decimal(18,4)) AS [ValueAmount],
       L.[ItemLotQty] AS [Quantity], D.[RelatedToTypeId], D.[RelatedToId], D.[SalesRepId],
       CAST(CASE WHEN L.[ItemLotTxnTypeID] IN (7, 640) THEN -L.[ItemLotQty] ELSE 0 END AS decimal(18,4)) AS [Committed],
       CAST(CASE WHEN L.[ItemLotTxnTypeID] IN (3, 9) AND L.[ItemLotQty] < 0 THEN -L.[ItemLotQty] ELSE 0 END AS decimal(18,4)) AS [Allocated],
       CAST(CASE WHEN L.[ItemLotTxnTypeID] = 5 AND L.[ItemLotQty] > 0 THEN L.[ItemLotQty] ELSE 0 END AS decimal(18,4)) AS [InTransit],
       CAST(CASE WHEN L.[ItemLotTxnTypeID] = 10 THEN L.[ItemLotQty] ELSE 0 END AS decimal(18,4)) AS [RMA],
       CAST(CASE WHEN L.[ItemLotTxnTypeID] IN (3, 9) AND L.[ItemLotQty] > 0 THEN L.[ItemLotQty] ELSE 0 END AS decimal(18,4)) AS [InProduction],
       D.[PostingDate], ISNULL(D.[IsPosted], 0) AS [IsPosted], D.[DocStatusId]
FROM [tblItemLot] L
LEFT JOIN [tblBin] B ON B.[BinID] = L.[ItemLotBinID]
LEFT JOIN [elvodex_qryDocs] D ON D.[DocNo] = L.[ItemLotSourceID] AND D.[TranType] = L.[ItemLotTxnTypeID];
GO

-- bin movements with their lot / serial numbers (report source)
CREATE VIEW [dbo].[elvodex_ReportFillAndLotOrSerial]
AS
SELECT L.[ItemLotID] * 2 AS [Id], L.[ItemLotTxnTypeID] AS [TranType], L.[ItemLotSourceID] AS [DocNo], L.[ItemLotItemID] AS [ItemRef_Id],
       L.[ItemLotRefNo1] AS [Ref1], L.[ItemLotRefNo2] AS [Ref2], L.[ItemLotRefNo3] AS [Ref3], L.[ItemLotBinID] AS [BinRef_Id], L.[ItemLotQty] AS [Quantity],
       L.[ItemLotCreateDate] AS [ModifiedDate], B.[LocID] AS [LocRef_Id],
       [dbo].[fn_GetLineConversionForFillBin_ELVODEX](L.[ItemLotTxnTypeID], L.[ItemLotSourceID], L.[ItemLotItemID], L.[ItemLotRefNo1], L.[ItemLotRefNo2], L.[ItemLotRefNo3]) AS [UomConversionRate],
       CAST(ISNULL((SELECT SUM(V.[ValueAmount]) FROM [tblItemLotValuation] V WHERE V.[TableId] = L.[ItemLotID] AND V.[RecordType] = 1120), 0) AS decimal(18,4)) AS [ValueAmount],
       I.[SalesDesc] AS [Description], CAST(NULL AS nvarchar(255)) AS [LotOrSerialNo], CAST(NULL AS nvarchar(255)) AS [PartOf],
       CAST(NULL AS int) AS [WarrantyTypeRef_Id], CAST(NULL AS int) AS [WarrantyDays], CAST(NULL AS int) AS [LotOrSerialRef_Id], L.[ItemLotQty] AS [MovementQuantity]
FROM [tblItemLot] L
INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = L.[ItemLotItemID]
LEFT JOIN [tblBin] B ON B.[BinID] = L.[ItemLotBinID]
WHERE ISNULL(I.[HasLotSer], 0) = 0
UNION ALL
SELECT N.[ILNoID] * 2 + 1, N.[ILNoTxnTypeID], N.[ILNoSourceID], N.[ILNoItemID], N.[ILNoRefNo1], N.[ILNoRefNo2], N.[ILNoRefNo3], N.[ILNoBinID], N.[ILNoQuantity],
       N.[ILNoCreateDate], B.[LocID],
       [dbo].[fn_GetLineConversionForFillBin_ELVODEX](N.[ILNoTxnTypeID], N.[ILNoSourceID], N.[ILNoItemID], N.[ILNoRefNo1], N.[ILNoRefNo2], N.[ILNoRefNo3]),
       ISNULL((SELECT SUM(V.[ValueAmount]) FROM [tblItemLotValuation] V WHERE V.[TableId] = N.[ILNoID] AND V.[RecordType] = 1130), 0),
       ISNULL(N.[ILNoComment], I.[SalesDesc]), N.[ILNoNumber], N.[ILNoPartOf], N.[ILNoWarrantyTypeID], N.[ILNoWarrantyDays], S.[TableID], N.[ILNoQuantity]
FROM [tblItemLotNumbers] N
INNER JOIN [ItemInventory] I ON I.[NCItemInventoryID] = N.[ILNoItemID]
LEFT JOIN [tblBin] B ON B.[BinID] = N.[ILNoBinID]
LEFT JOIN [tblItem_LotSer] S ON S.[ItemID] = N.[ILNoItemID] AND S.[LotSer] = N.[ILNoNumber]
WHERE I.[HasLotSer] = 1;
GO

-- dependencies (a PO / WO line covering a SO / WO requirement), once from each side
CREATE VIEW [dbo].[elvodex_qryDependencyAllocation]
AS
SELECT D.[DepID] * 2 AS [Id], D.[DepID] AS [DependencyId], D.[SourceID] AS [DocNo], D.[SourceTranType] AS [TranType], D.[SourceLineNo] AS [LineNoOrStepId],
       D.[Quantity] AS [QuantityAllocated], P.[POICntr] AS [TableId], 1040 AS [RecordType], P.[POIQuantity] AS [QuantityOnDoc], D.[DepItemID] AS [ItemId]
FROM [tblDependency] D
LEFT JOIN [tblPOItem] P ON P.[POIPOID] = D.[SourceID] AND P.[POITranID] = D.[SourceTranType] AND P.[POISeqNo] = D.[SourceLineNo]
UNION ALL
SELECT D.[DepID] * 2 + 1, D.[DepID], D.[TargetID], D.[TargetTranType], D.[TargetLineNo], D.[Quantity], S.[SOICntr], 1000, S.[SOIQuantity], D.[DepItemID]
FROM [tblDependency] D
LEFT JOIN [tblSalesOrderItem] S ON S.[SOISOID] = D.[TargetID] AND S.[SOISOTranTypeID] = D.[TargetTranType] AND S.[SOIDisplayOrder] = D.[TargetLineNo];
GO

-- payments and credits applied to shipping documents (OrderNo = the shipping document)
CREATE VIEW [dbo].[elvodex_qryShipDocPaymentOrReturnRefund]
AS
SELECT P.[ID], A.[DocNo] AS [OrderNo], A.[TranType] AS [OrderTranType], A.[AmountApplied], A.[ExchangeGainOrLoss],
       P.[PaymentTranType], P.[CustomerID], P.[PaymentDate], P.[Amount], P.[PaymentMethod], P.[RefNo], P.[Memo], P.[CurrencyID], P.[FXRate] AS [ExchangeRate],
       P.[DocStatusId], P.[IsActive]
FROM [CustomerLedgerApplied] A
INNER JOIN [CustomerLedger] F ON F.[ID] = A.[CustomerLedgerFromID]
INNER JOIN [Payment] P ON P.[ID] = F.[DocNo] AND P.[PaymentTranType] = F.[TranType]
WHERE A.[TranType] IN (4, 10);
GO

-- customers and vendors as one list of names
CREATE VIEW [dbo].[qryNames]
AS
SELECT [NCCustomerID] * 1000 + 120 AS [Id], [NCCustomerID] AS [NameID], [FullName] AS [Name], 120 AS [TranTypeID],
       [Phone] AS [RelatedEntityRefPhone], [Email] AS [RelatedEntityRefEmail]
FROM [Customer] WHERE ISNULL([SyncQB], 1) <> 0
UNION ALL
SELECT V.[NCVendorID] * 1000 + 130, V.[NCVendorID], V.[Name], 130,
       (SELECT TOP 1 A.[AddPhone] FROM [tblVendorAddresses] A WHERE A.[VendorID] = V.[NCVendorID] ORDER BY A.[AddDefault] DESC),
       (SELECT TOP 1 A.[AddEmail] FROM [tblVendorAddresses] A WHERE A.[VendorID] = V.[NCVendorID] ORDER BY A.[AddDefault] DESC)
FROM [Vendor] V WHERE ISNULL(V.[SyncQB], 1) <> 0;
GO

-- employees / other names and vendors that time can be recorded against
CREATE VIEW [dbo].[qryrptTimeNames]
AS
SELECT [NCEmployeeID] * 1000 + 450 AS [Id], 450 AS [NameTypeID], [Name], [NCEmployeeID] AS [NameID] FROM [Employee]
UNION ALL
SELECT [NCVendorID] * 1000 + 130, 130, [Name], [NCVendorID] FROM [Vendor];
GO

-- items sold: shipped lines of shipping documents
CREATE VIEW [dbo].[elvodex_qryItemsSold]
AS
SELECT D.[SDICntr] AS [Id], D.[SDISOILItemID] AS [ItemId], D.[SDIDescription] AS [Description], S.[SDID] AS [DocNo], D.[SDIPrice] AS [Price],
       D.[SDIQuantity] AS [Quantity], S.[SDCustomerID] AS [CustomerId], S.[SDDate] AS [Date], D.[SDIUOMID] AS [UomId], CAST(1 AS bit) AS [IsActive]
FROM [tblShipDocItem] D
INNER JOIN [tblShipDoc] S ON S.[SDID] = D.[SDISDID] AND S.[SDTranType] = D.[SDISDTranTypeID]
WHERE S.[SDTranType] = 4;
GO

-- an activity's files (ActivityAttachment: activity/GetActivityAttachmentPopHTML, the activity's attachment tab): the
-- attachments saved to the activity (attachment/Save with TranType 1050, Activity; EntityID the activity's id)
CREATE VIEW [dbo].[ActivityAttachment]
AS
SELECT [ID] AS [Id], [EntityID] AS [ActivityId], [ID] AS [AttachmentId]
FROM [Attachment]
WHERE [TranType] = 1050;
GO
