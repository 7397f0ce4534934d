/*
 * Describes one package or line item: integer dimensions and weight parts, quantities, prices and
 * values kept as text, and a bit field of special-service options. Every constructor overload with
 * arguments funnels into the fifteen-argument constructor with fixed defaults, while the
 * parameterless one uses ResetPackage instead. All strings live in private TextBuffer fields, so
 * Clone has to rebuild each buffer for the copy to be independent of the original.
 */
using System;
namespace MimeCore
{
    internal class PackageLineItem : System.ICloneable
    {
  private int length;
  private int width;
  private int height;
  /// <summary>
  /// Bit field read by HasOptionA through HasOptionE, one bit each: 1, 2, 4, 8 and 16; for example
  /// a value of 5 makes HasOptionA and HasOptionC true and the rest false.
  /// </summary>
  private int specialServiceFlags;
  private int quantity;
  private int pieceCount;
  private int weightWhole;
  private int weightFraction;
  private int precision;
  private TextBuffer description = new TextBuffer();
  private TextBuffer content = new TextBuffer();
  private TextBuffer reference = new TextBuffer();
  private TextBuffer units = new TextBuffer();
  private TextBuffer packageType = new TextBuffer();
  private TextBuffer unitOfMeasure = new TextBuffer();
  /// <summary>
  /// Text form of quantity, written only by the constructor and ResetPackage; SetQuantity does not
  /// change it.
  /// </summary>
  private TextBuffer quantityText = new TextBuffer();
  private TextBuffer unitPrice = new TextBuffer();
  private TextBuffer customsValue = new TextBuffer();
  private TextBuffer dimensionsText = new TextBuffer();
  private TextBuffer insuredValue = new TextBuffer();


  public PackageLineItem()
  {
    ResetPackage();
  }
  /// <summary>
  /// Description, reference and insured value only: length and width 0, height 1, empty content,
  /// quantity 1, pieceCount 0, unit EA, unit price 1.00, zero weight parts and dimensions text 0.0.
  /// </summary>
  public PackageLineItem(string description, string reference, string insuredValue):this(description, 0, 0, 1, "", reference, 1, 0, "EA", "1.00", insuredValue, 0, 0, 0, "0.0")
  {
  }
  /// <summary>
  /// Uses quantity 1 and insured value 0.00, with zero dimensions except height 1.
  /// </summary>
  public PackageLineItem(string description,  string content, string reference, int pieceCount, string unitOfMeasure,string unitPrice):this(description, 0, 0, 1, content, reference, 1, pieceCount, unitOfMeasure, unitPrice, "0.00", 0, 0, 0, "0.0")
  {
  }
  /// <summary>
  /// Same defaults as the previous overload, but the insured value comes from the caller.
  /// </summary>
  public PackageLineItem(string description,  string content, string reference, int pieceCount, string unitOfMeasure, string unitPrice, string insuredValue):this(description, 0, 0, 1, content, reference, 1, pieceCount, unitOfMeasure, unitPrice, insuredValue, 0, 0, 0, "0.0")
  {
  }
  /// <summary>
  /// Takes dimensions and weight parts; fills reference with US, empty content, quantity 1,
  /// pieceCount 0, unit EA and unit price 1.00.
  /// </summary>
  public PackageLineItem(string description, int length, int width, int height, string insuredValue, int weightWhole, int weightFraction, int precision, string dimensionsText):this(description, length, width, height, "", "US", 1, 0, "EA", "1.00", insuredValue, weightWhole, weightFraction, precision, dimensionsText)
  {
  }
	/// <summary>
	/// The only short overload that lets the caller set quantity separately from pieceCount.
	/// </summary>
	public PackageLineItem(string description,  string content, string reference, int quantity, int pieceCount, string unitOfMeasure,  string unitPrice, string insuredValue) : this(description, 0, 0, 1, content, reference, quantity, pieceCount, unitOfMeasure, unitPrice, insuredValue, 0, 0, 0, "0.0")
  {
  }
  /// <summary>
  /// Sets each field from its argument except units, packageType and customsValue, which are
  /// cleared, and specialServiceFlags, which starts at 0; quantityText is built from the quantity
  /// argument.
  /// </summary>
  public PackageLineItem(string description, int length, int width, int height, string content,string reference, int quantity, int pieceCount, string unitOfMeasure,string unitPrice, string insuredValue, int weightWhole, int weightFraction, int precision, string dimensionsText)
  {
    this.description.SetText(description);
    this.height = height;
    this.content.SetText(content);
    specialServiceFlags = 0;
    this.reference.SetText(reference);
    this.units.Clear();
    this.quantity = quantity;
    this.packageType.Clear();
    this.pieceCount = pieceCount;
    this.unitOfMeasure.SetText(unitOfMeasure);
    this.quantityText.AppendNumber(this.quantity);
    this.unitPrice.SetText(unitPrice);
    this.customsValue.Clear();
    this.dimensionsText.SetText(dimensionsText);
    this.insuredValue.SetText(insuredValue);
    this.weightWhole = weightWhole;
    this.weightFraction = weightFraction;
    this.precision = precision;
    this.length = length;
    this.width = width;
  }
  public string GetDescription()
  {
    return description.q();
  }
  public int GetLength()
  {
    return length;
  }
  public int GetWidth()
  {
    return width;
  }
  public int GetHeight()
  {
    return height;
  }
  public string GetContent()
  {
    return content.q();
  }
  public int GetSpecialServiceFlags()
  {
    return specialServiceFlags;
  }
  public bool HasOptionA()
  {
    return ((specialServiceFlags & 1) != 0);
  }
  public bool HasOptionB()
  {
    return ((specialServiceFlags & 2) != 0);
  }
  public string GetReference()
  {
    return reference.q();
  }
  public string GetUnits()
  {
    return units.q();
  }
  public int GetQuantity()
  {
    return quantity;
  }
  public bool HasOptionC()
  {
    return ((specialServiceFlags & 4) != 0);
  }
  public string GetPackageType()
  {
    return packageType.q();
  }
  public int GetPieceCount()
  {
    return pieceCount;
  }
  public string GetUnitOfMeasure()
  {
    return unitOfMeasure.q();
  }
  public bool HasOptionD()
  {
    return ((specialServiceFlags & 8) != 0);
  }
  public string GetUnitPrice()
  {
    return unitPrice.q();
  }
  public bool HasOptionE()
  {
    return ((specialServiceFlags & 16) != 0);
  }
  public string GetCustomsValue()
  {
    return customsValue.q();
  }
  public string GetInsuredValue()
  {
    return insuredValue.q();
  }
  public int GetWeightWhole()
  {
    return weightWhole;
  }
  public int GetWeightFraction()
  {
    return weightFraction;
  }
  public int GetPrecision()
  {
    return precision;
  }
  public string GetDimensionsText()
  {
    return dimensionsText.q();
  }
  public void SetDescription(string value)
  {
    this.description.SetText(value);
  }
  public void SetLength(int value)
  {
    length = value;
  }
  public void SetWidth(int value)
  {
    width = value;
  }
  public void SetHeight(int value)
  {
    height = value;
  }
  public void SetContent(string value)
  {
    content.SetText(value);
  }
  public void SetSpecialServiceFlags(int value)
  {
    specialServiceFlags = value;
  }
  public void SetReference(string value)
  {
    reference.SetText(value);
  }
  public void SetUnits(string value)
  {
    units.SetText(value);
  }
  public void SetQuantity(int value)
  {
    quantity = value;
  }
  public void SetPackageType(string value)
  {
    packageType.SetText(value);
  }
  public void SetPieceCount(int value)
  {
    pieceCount = value;
  }
  public void SetUnitOfMeasure(string value)
  {
    unitOfMeasure.SetText(value);
  }
  public void SetUnitPrice(string value)
  {
    unitPrice.SetText(value);
  }
  public void SetCustomsValue(string value)
  {
    customsValue.SetText(value);
  }
  public void SetInsuredValue(string value)
  {
    insuredValue.SetText(value);
  }
  public void SetWeightWhole(int value)
  {
    weightWhole = value;
  }
  public void SetWeightFraction(int value)
  {
    weightFraction = value;
  }
  public void SetPrecision(int value)
  {
    precision = value;
  }
  public void SetDimensionsText(string value)
  {
    dimensionsText.SetText(value);
  }
  /// <summary>
  /// Restores the defaults used by the parameterless constructor: height 1, quantity and pieceCount
  /// 1, reference US, unit EA, unit price 1.00, insured value 0.00, everything else empty or 0.
  /// Unlike the short overloads, which pass pieceCount 0, this sets it to 1.
  /// </summary>
  public void ResetPackage()
  {
    description.Clear();
    height = 1;
    content.Clear();
    specialServiceFlags = 0;
    reference.SetText("US");
    units.Clear();
    quantity = 1;
    packageType.Clear();
    pieceCount = 1;
    unitOfMeasure.SetText("EA");
    quantityText.AppendNumber(quantity);
    unitPrice.SetText("1.00");
    customsValue.Clear();
    dimensionsText.Clear();
    insuredValue.SetText("0.00");
    weightWhole = 0;
    weightFraction = 0;
    precision = 0;
    length = 0;
    width = 0;
  }
  /// <summary>
  /// MemberwiseClone copies the integer fields but would leave both objects sharing the same
  /// TextBuffer instances, so each buffer is replaced by a new one built from the current text;
  /// editing the copy then leaves the original unchanged.
  /// </summary>
  public object Clone()
  {
    PackageLineItem copy = (PackageLineItem)MemberwiseClone();
    copy.description = new TextBuffer(description.q());
    copy.content = new TextBuffer(content.q());
    copy.reference = new TextBuffer(reference.q());
    copy.units = new TextBuffer(units.q());
    copy.packageType = new TextBuffer(packageType.q());
    copy.unitOfMeasure = new TextBuffer(unitOfMeasure.q());
    copy.quantityText = new TextBuffer(quantityText.q());
    copy.unitPrice = new TextBuffer(unitPrice.q());
    copy.customsValue = new TextBuffer(customsValue.q());
    copy.dimensionsText = new TextBuffer(dimensionsText.q());
    copy.insuredValue = new TextBuffer(insuredValue.q());
    return copy;
  }
    }
}
