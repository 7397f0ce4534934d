-- Scalar functions named in the SQL the code sends and in [NCCalculatedField] formulas.

-- last day of the date's month (charts group sales by month with it)
CREATE FUNCTION [dbo].[fn_EndOfMonth] (@Date datetime)
RETURNS datetime
AS
BEGIN
    RETURN EOMONTH(@Date);
END
GO

-- the conversion rate (units of measure) of the document line a fill-bin row belongs to
CREATE FUNCTION [dbo].[fn_GetLineConversionForFillBin_ELVODEX]
    (@TranType int, @DocNo int, @ItemID int, @Ref1 int, @Ref2 int, @Ref3 int)
RETURNS decimal(18,4)
AS
BEGIN
    DECLARE @Rate decimal(18,4);
    -- the fill-bin references (FillBinService.PopulateStructure): shipping documents and receivers give the linked order in Ref1/Ref2
    -- and their own line number in Ref3; work-order components give the step in Ref1 and the component in Ref2; orders give none
    IF @TranType IN (7, 13)
        SELECT TOP 1 @Rate = [SOIConversionRate] FROM [tblSalesOrderItem]
        WHERE [SOISOID] = @DocNo AND [SOISOTranTypeID] = @TranType AND [SOIItemID] = @ItemID ORDER BY [SOIDisplayOrder];
    ELSE IF @TranType IN (4, 10)
        SELECT TOP 1 @Rate = [SDIConversionRate] FROM [tblShipDocItem]
        WHERE [SDISDID] = @DocNo AND [SDISDTranTypeID] = @TranType AND [SDIDisplayOrder] = @Ref3;
    ELSE IF @TranType = 6
        SELECT TOP 1 @Rate = [POIConversionRate] FROM [tblPOItem]
        WHERE [POIPOID] = @DocNo AND [POITranID] = @TranType AND [POIItemID] = @ItemID ORDER BY [POISeqNo];
    ELSE IF @TranType IN (2, 8)
        SELECT TOP 1 @Rate = [BItemConversionRate] FROM [tblBillItem]
        WHERE [BItemBillID] = @DocNo AND [BItemBillTranID] = @TranType AND [BItemSeqNo] = @Ref3;
    ELSE IF @TranType IN (3, 9) AND ISNULL(@Ref2, 0) <> 0
        SELECT TOP 1 @Rate = [WOCConvRate] FROM [tblWOComponent] WHERE [WOCID] = @Ref2;
    RETURN CASE WHEN ISNULL(@Rate, 0) = 0 THEN 1 ELSE @Rate END;
END
GO

-- the item's price on a date: its own price level (when active on that date) applied to its standard price
CREATE FUNCTION [dbo].[fn_GetItemBasePrice] (@ItemID int, @Date datetime)
RETURNS decimal(18,4)
AS
BEGIN
    DECLARE @Price decimal(18,4), @Cost decimal(18,4), @LevelID int, @Type int, @Rate decimal(18,4), @UseCost bit, @Detail decimal(18,4);
    SELECT @Price = ISNULL([Price], 0), @Cost = ISNULL([PurchaseCost], 0), @LevelID = [PriceLevelID]
    FROM [ItemInventory] WHERE [NCItemInventoryID] = @ItemID;
    IF @LevelID IS NULL RETURN ISNULL(@Price, 0);
    SELECT @Type = [PriceLevelTypeID], @Rate = ISNULL([Rate], 0), @UseCost = ISNULL([UseCostForBase], 0)
    FROM [tblPriceLevel]
    WHERE [PriceLevelID] = @LevelID AND ISNULL([IsActive], 1) = 1
      AND (ISNULL([CheckStartEndDate], 0) = 0 OR (@Date >= ISNULL([StartDate], @Date) AND @Date <= ISNULL([EndDate], @Date)));
    IF @Type IS NULL RETURN @Price;
    SELECT TOP 1 @Detail = [Rate] FROM [tblPriceLevelDetail] WHERE [PriceLevelID] = @LevelID AND [DetailID] = @ItemID;
    IF @Type IN (40, 70, 90) RETURN ISNULL(@Detail, @Price);
    IF @Type IN (50, 80, 100) RETURN CASE WHEN @UseCost = 1 THEN @Cost ELSE @Price END * (1 + ISNULL(@Detail, 0));
    RETURN CASE WHEN @UseCost = 1 THEN @Cost ELSE @Price END * (1 + @Rate);
END
GO

-- the active delivery services of a shipping carrier, comma separated
CREATE FUNCTION [dbo].[fn_GetActiveCarrierDeliveryServices] (@CarrierID int)
RETURNS nvarchar(max)
AS
BEGIN
    DECLARE @Result nvarchar(max), @LastID int, @ID int, @Name nvarchar(255);
    SET @LastID = 0;
    WHILE 1 = 1
    BEGIN
        SET @ID = NULL;
        SELECT TOP 1 @ID = [ID], @Name = [ServiceName] FROM [ShippingCarrierEstimatorServices]
        WHERE [CarrierID] = @CarrierID AND ISNULL([IsActive], 1) = 1 AND [ID] > @LastID ORDER BY [ID];
        IF @ID IS NULL BREAK;
        SET @Result = CASE WHEN @Result IS NULL THEN @Name ELSE @Result + ', ' + @Name END;
        SET @LastID = @ID;
    END
    RETURN ISNULL(@Result, '');
END
GO

-- the day number of a date (days since a fixed origin, from its year, month and day), for whole-day comparisons and differences
CREATE FUNCTION [dbo].[fn_DayNumber_ELVODEX] (@Date datetime)
RETURNS int
AS
BEGIN
    DECLARE @Y int, @M int, @D int, @A int;
    SET @Y = YEAR(@Date);
    SET @M = MONTH(@Date);
    SET @D = DAY(@Date);
    SET @A = (@M - 14) / 12;
    RETURN (1461 * (@Y + 4800 + @A)) / 4 + (367 * (@M - 2 - 12 * @A)) / 12 - (3 * ((@Y + 4900 + @A) / 100)) / 4 + @D - 32075;
END
GO
-- helper of sp_GetItemPrices_AOW / sp_GetPrice: one price level's price for an item and quantity,
-- NULL when the level does not price the item (inactive, out of its dates, no detail row, vendor level).
-- Rows (tblPriceLevelDetail of the level) as FenneNix's PriceLevelDetail classes keep them: 40, 90 the item's price (DetailID the
-- item); 70 an amount added to the price; 50, 100 a fraction added (PriceLevelDetailItemPercent.NewPrice); 80 a fraction off
-- (DetailID the item group); 60, 130 quantity breaks (DetailID the quantity; 60 a fraction off, 130 the price) for the items given
-- the level (ItemInventory.PriceLevelID, profile/ApplyVolumenDiscount); 110, 120 member levels (DetailID) in their DisplayOrder:
-- 110 the price its FindPriceBy finds among theirs (1 lowest, 2 highest, 3 the last found), 120 their rates applied in turn.
CREATE FUNCTION [dbo].[fn_GetPriceLevelPrice_ELVODEX]
    (@PriceLevelID int, @ItemID int, @Quantity decimal(18,4), @CurrencyID int, @ExchangeRate decimal(18,6))
RETURNS decimal(18,4)
AS
BEGIN
    DECLARE @Price decimal(18,4), @Cost decimal(18,4), @Base decimal(18,4), @Type int, @Rate decimal(18,4), @UseCost bit,
            @LevelCurrency int, @Detail decimal(18,4), @Volume decimal(18,4), @ItemLevel int, @ItemGroup int, @FindBy int,
            @Order int, @RowID int, @MemberRate decimal(18,4);
    IF ISNULL(@ExchangeRate, 0) = 0 SET @ExchangeRate = 1;
    SELECT @Price = ISNULL([Price], 0), @Cost = ISNULL([PurchaseCost], 0), @ItemLevel = [PriceLevelID], @ItemGroup = [MakeUseTypeID]
    FROM [ItemInventory] WHERE [NCItemInventoryID] = @ItemID;
    SELECT @Type = [PriceLevelTypeID], @Rate = ISNULL([Rate], 0), @UseCost = ISNULL([UseCostForBase], 0), @LevelCurrency = [NCCurrencyID],
           @FindBy = ISNULL([FindPriceBy], 1)
    FROM [tblPriceLevel]
    WHERE [PriceLevelID] = @PriceLevelID AND ISNULL([IsActive], 1) = 1 AND ISNULL([SyncQB], 1) <> 0
      AND (ISNULL([CheckStartEndDate], 0) = 0 OR (GETDATE() >= ISNULL([StartDate], GETDATE()) AND GETDATE() <= ISNULL([EndDate], GETDATE())));
    IF @Type IS NULL OR @Type = 140 RETURN NULL;
    SET @Base = CASE WHEN @UseCost = 1 THEN @Cost ELSE @Price END;
    SELECT TOP 1 @Detail = [Rate] FROM [tblPriceLevelDetail]
    WHERE [PriceLevelID] = @PriceLevelID AND [DetailID] = CASE WHEN @Type = 80 THEN @ItemGroup ELSE @ItemID END;
    IF @Type IN (60, 130)
    BEGIN
        IF ISNULL(@ItemLevel, 0) <> @PriceLevelID RETURN NULL;
        SELECT TOP 1 @Volume = [Rate] FROM [tblPriceLevelDetail] WHERE [PriceLevelID] = @PriceLevelID AND [DetailID] <= @Quantity ORDER BY [DetailID] DESC;
        IF @Type = 60 RETURN @Base * (1 - ISNULL(@Volume, 0)) / @ExchangeRate;
        RETURN ISNULL(@Volume, @Price) / @ExchangeRate;
    END
    IF @Type = 90 RETURN CASE WHEN @LevelCurrency = @CurrencyID THEN @Detail ELSE NULL END;
    IF @Type = 40 RETURN @Detail / @ExchangeRate;
    IF @Type = 70 RETURN (@Base + @Detail) / @ExchangeRate;
    IF @Type IN (50, 100) RETURN @Base * (1 + @Detail) / @ExchangeRate;
    IF @Type = 80 RETURN @Base * (1 - @Detail) / @ExchangeRate;
    IF @Type = 110
    BEGIN
        SET @Price = NULL;
        -- each member's price asked once (P), then the one FindPriceBy finds
        IF @FindBy = 3
            SELECT TOP 1 @Price = P.[Price]
            FROM (SELECT [dbo].[fn_GetPriceLevelPrice_ELVODEX](D.[DetailID], @ItemID, @Quantity, @CurrencyID, @ExchangeRate) AS [Price],
                         ISNULL(D.[DisplayOrder], 0) AS [DisplayOrder], D.[PriceLevelDetailID]
                  FROM [tblPriceLevelDetail] D INNER JOIN [tblPriceLevel] M ON M.[PriceLevelID] = D.[DetailID]
                  WHERE D.[PriceLevelID] = @PriceLevelID AND M.[PriceLevelTypeID] NOT IN (110, 120)) P
            WHERE P.[Price] IS NOT NULL
            ORDER BY P.[DisplayOrder] DESC, P.[PriceLevelDetailID] DESC;
        ELSE
            SELECT @Price = CASE WHEN @FindBy = 2 THEN MAX(P.[Price]) ELSE MIN(P.[Price]) END
            FROM (SELECT [dbo].[fn_GetPriceLevelPrice_ELVODEX](D.[DetailID], @ItemID, @Quantity, @CurrencyID, @ExchangeRate) AS [Price]
                  FROM [tblPriceLevelDetail] D INNER JOIN [tblPriceLevel] M ON M.[PriceLevelID] = D.[DetailID]
                  WHERE D.[PriceLevelID] = @PriceLevelID AND M.[PriceLevelTypeID] NOT IN (110, 120)) P;
        RETURN @Price;
    END
    IF @Type = 120
    BEGIN
        SET @Order = -2147483648;
        SET @RowID = 0;
        WHILE 1 = 1
        BEGIN
            SET @MemberRate = NULL;
            SELECT TOP 1 @MemberRate = ISNULL(M.[Rate], 0), @Order = ISNULL(D.[DisplayOrder], 0), @RowID = D.[PriceLevelDetailID]
            FROM [tblPriceLevelDetail] D INNER JOIN [tblPriceLevel] M ON M.[PriceLevelID] = D.[DetailID]
            WHERE D.[PriceLevelID] = @PriceLevelID AND ISNULL(M.[IsActive], 1) = 1
              AND (ISNULL(D.[DisplayOrder], 0) > @Order OR (ISNULL(D.[DisplayOrder], 0) = @Order AND D.[PriceLevelDetailID] > @RowID))
            ORDER BY ISNULL(D.[DisplayOrder], 0), D.[PriceLevelDetailID];
            IF @MemberRate IS NULL BREAK;
            SET @Base = @Base * (1 + @MemberRate);
        END
        RETURN @Base / @ExchangeRate;
    END
    RETURN @Base * (1 + @Rate) / @ExchangeRate;
END
GO
