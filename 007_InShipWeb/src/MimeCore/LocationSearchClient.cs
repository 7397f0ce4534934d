/*
 * Builds two carrier web-service requests from values set on this object: a drop-off location
 * search and an address validation. It sends them through the inherited request members and turns
 * each reply into lists of records. Callers set the address, company name, phone, coordinates,
 * criteria and the searchOptions masks. They then call GetNotificationText for a location search
 * or GetPackageCount for validation. Both methods write XML with XmlRequestWriter, call
 * SendRequest, pass a Fault path to ThrowIfFault, then read reply values by path, with useSoap
 * choosing enveloped or bare paths. Results land in locations and addressMatches, and ResetRequest
 * restores the request defaults.
 */
using System;
namespace MimeCore {
  internal sealed class LocationSearchClient : FedExShipRequest {
    /// <summary>
    /// Selects what the search is keyed on: 0 sends ADDRESS, 1 GEOGRAPHIC_COORDINATES, 2
    /// PHONE_NUMBER; any other value sends an empty criterion.
    /// </summary>
    private int searchCriterion = 0;
    /// <summary>
    /// Selects the sort order: 0 DISTANCE, 1 express drop-off time, 2 ground drop-off time, 3
    /// LOCATION_TYPE; other values send an empty criterion.
    /// </summary>
    private int sortCriterion = 0;
    private int matchMode = 0;
    private bool reserved = false;
    /// <summary>
    /// Set only when the owner passed to the constructor implements ILabelErrorNotifier; otherwise
    /// it stays null and OnNotificationText drops the text.
    /// </summary>
    internal ILabelErrorNotifier notificationHost;
    
    private TextBuffer companyName = new TextBuffer();
    /// <summary>
    /// Sent as the RadiusDistance units; ResetRequest sets it to "MI", and GetOptionValue can read
    /// or replace it through the "DistanceUnits" option.
    /// </summary>
    private TextBuffer distanceUnits = new TextBuffer();
    private TextBuffer phoneNumber = new TextBuffer();
    /// <summary>
    /// Holds "latitude,longitude" text, which FormatCoordinates rewrites into signed form before it
    /// is sent.
    /// </summary>
    private TextBuffer coordinates = new TextBuffer();
    private AddressData address = new AddressData();
    /// <summary>
    /// Supplies the bit masks read by the Write* helpers, plus the radius, express drop-off time,
    /// skip count and result count written in the Constraints block.
    /// </summary>
    private CarrierInfo searchOptions = new CarrierInfo();
    /// <summary>
    /// Filled by GetNotificationText with one WorkSchedule per AddressToLocationRelationships
    /// element of the search reply.
    /// </summary>
    private ObjectList locations = new ObjectList();
    /// <summary>
    /// Filled by either request: the search adds one record per relationship, and validation adds
    /// one per proposed address; whichever request ran last owns the contents.
    /// </summary>
    private ObjectList addressMatches = new ObjectList();
    /// <summary>
    /// Rebuilt by each RoleName call, so it holds only the change list of the most recently read
    /// proposed address.
    /// </summary>
    internal TextBuffer changeLog = new TextBuffer();
    
    /// <summary>
    /// An EngineException from ResetRequest is caught and discarded, so construction always
    /// completes even if the defaults could not all be applied.
    /// </summary>
    public LocationSearchClient(object owner, object context) : base(owner, context) {
      if (owner is ILabelErrorNotifier) {
        this.notificationHost = ((ILabelErrorNotifier) (owner));
      }
      try {
        this.ResetRequest();
      }
      catch (EngineException ) {
      }
    }

    /// <summary>
    /// Returns the location list built by the last successful location search; it is cleared and
    /// refilled on each search.
    /// </summary>
    public ObjectList GetClientAccount() {
      return locations;
    }

    /// <summary>
    /// Returns the address record list from the last search or validation. After a search, entry i
    /// matches entry i of the location list.
    /// </summary>
    public ObjectList IsCertify() {
      return addressMatches;
    }

    /// <summary>
    /// Returns the address object itself, so changes made through it reach the next request
    /// directly.
    /// </summary>
    public AddressData GetCurrencyCode() {
      return address;
    }

    public void SetAddressInfo(AddressData value) {
      address = value;
    }

    public CarrierInfo GetServerUrl() {
      return searchOptions;
    }

    public void SetSearchOptions(CarrierInfo value) {
      searchOptions = value;
    }

    /// <summary>
    /// Returns the company name that GetPackageCount sends in AddressesToValidate.
    /// </summary>
    public string GetAlternateKey() {
      return this.companyName.q();
    }

    /// <summary>
    /// Returns the coordinates as stored, before FormatCoordinates rewrites them for the request.
    /// </summary>
    public string GetAlternatePassword() {
      return this.coordinates.q();
    }

    /// <summary>
    /// Returns the phone number that the search request writes as PhoneNumber.
    /// </summary>
    public string GetAlternateProductId() {
      return this.phoneNumber.q();
    }
    
    /// <summary>
    /// Returns the search criterion code that SearchCriterionName maps to its request text.
    /// </summary>
    public int GetRequestXml() {
      return this.searchCriterion;
    }
    
    /// <summary>
    /// Returns the sort criterion code that SortCriterionName maps to its request text.
    /// </summary>
    public int GetResponseXml() {
      return this.sortCriterion;
    }
    
    public int GetShipDate() {
      return this.matchMode;
    }
    
    public void SetCompanyName(string value) {
      this.companyName.SetText(value);
    }

    public void SetCoordinates(string value) {
      this.coordinates.SetText(value);
    }

    /// <summary>
    /// Stores the phone number for the search request; despite the name, it does not touch any
    /// country code.
    /// </summary>
    public void CountryCodeValue(string value) {
      this.phoneNumber.SetText(value);
    }
    
    /// <summary>
    /// Sets the search criterion code: 0 address, 1 coordinates, 2 phone number.
    /// </summary>
    public void ServiceName(int value) {
      this.searchCriterion = value;
    }
    
    /// <summary>
    /// Sets the sort criterion code, 0 to 3, as mapped by SortCriterionName.
    /// </summary>
    public void ReferenceTypeName(int value) {
      this.sortCriterion = value;
    }
    
    public void SetMatchMode(int value) {
      this.matchMode = value;
    }

    /// <summary>
    /// With useSoap the reply is read under the SOAP Envelope/Body prefix; without it, the reply
    /// element is the path root.
    /// </summary>
    private string SearchReplyPath() {
      return this.useSoap ? "/Envelope/Body/SearchLocationsReply/" : "/SearchLocationsReply/";
    }

    private string ValidationReplyPath() {
      return this.useSoap ? "/Envelope/Body/AddressValidationReply/" : "/AddressValidationReply/";
    }

    /// <summary>
    /// The trailing slash lets callers append element names directly when they build paths under
    /// the results node.
    /// </summary>
    private string AddressResultsPath() {
      return this.useSoap ? "/Envelope/Body/AddressValidationReply/AddressResults/" : "/AddressValidationReply/AddressResults/";
    }

    /// <summary>
    /// Passes index + 1 to T and subtracts one from its result before handing that position to S
    /// together with the relative path; callers pass zero-based indexes.
    /// </summary>
    private string ProposedAddressValue(string path, int index) {
      string resultsPath = this.AddressResultsPath();
      int position = this.T(this.AddressResultsPath(), "ProposedAddressDetails", index + 1) - 1;
      return this.S(resultsPath, position, path);
    }

    private string SearchCriterionName() {
      // The checks test 0, then 2, then 1, so the order of the tests does not follow the numeric
      // order of the codes.
      int criterion = this.searchCriterion;
      if (criterion == 0) {
        return "ADDRESS";
      }
      if (criterion == 2) {
        return "PHONE_NUMBER";
      }
      if (criterion == 1) {
        return "GEOGRAPHIC_COORDINATES";
      }
      return "";
    }

    private string SortCriterionName() {
      int criterion = this.sortCriterion;
      if (criterion == 0) {
        return "DISTANCE";
      }
      if (criterion == 1) {
        return "LATEST_EXPRESS_DROPOFF_TIME";
      }
      if (criterion == 2) {
        return "LATEST_GROUND_DROPOFF_TIME";
      }
      if (criterion == 3) {
        return "LOCATION_TYPE";
      }
      return "";
    }

    /// <summary>
    /// Turns a carrier code 0 to 5 into its display name; any other code yields an empty string.
    /// </summary>
    private string CarrierName(int carrier) {
      if (carrier == 0) {
        return "FedEx Cargo";
      }
      if (carrier == 1) {
        return "FedEx Express";
      }
      if (carrier == 2) {
        return "FedEx Ground";
      }
      if (carrier == 3) {
        return "FedEx Custom Critical";
      }
      if (carrier == 4) {
        return "FedEx Freight";
      }
      if (carrier == 5) {
        return "FedEx Smart Post";
      }
      return "";
    }

    /// <summary>
    /// Each set bit of the GetSeqNumber mask writes one RequiredLocationAttributes element, in bit
    /// order. For example, a mask of 3 writes ACCEPTS_CASH then ALREADY_OPEN, and a mask of 0
    /// writes nothing. The return value is always 0.
    /// </summary>
    private int WriteRequiredAttributes(XmlRequestWriter writer) {
      int flags = this.searchOptions.GetSeqNumber();
      if ((flags & 1) != 0) {
        writer.Ev("RequiredLocationAttributes", "ACCEPTS_CASH");
      }
      if ((flags & 2) != 0) {
        writer.Ev("RequiredLocationAttributes", "ALREADY_OPEN");
      }
      if ((flags & 4) != 0) {
        writer.Ev("RequiredLocationAttributes", "COPY_AND_PRINT_SERVICES");
      }
      if ((flags & 8) != 0) {
        writer.Ev("RequiredLocationAttributes", "DANGEROUS_GOODS_SERVICES");
      }
      if ((flags & 16) != 0) {
        writer.Ev("RequiredLocationAttributes", "DIRECT_MAIL_SERVICES");
      }
      if ((flags & 32) != 0) {
        writer.Ev("RequiredLocationAttributes", "EXPRESS_FREIGHT_DROPOFFS");
      }
      if ((flags & 32) != 0) {
        writer.Ev("RequiredLocationAttributes", "EXPRESS_FREIGHT_DROPOFFS");
      }
      if ((flags & 64) != 0) {
        writer.Ev("RequiredLocationAttributes", "EXPRESS_PARCEL_DROPOFFS");
      }
      if ((flags & 128) != 0) {
        writer.Ev("RequiredLocationAttributes", "FEDEX_FREIGHT_DROPOFFS");
      }
      if ((flags & 256) != 0) {
        writer.Ev("RequiredLocationAttributes", "GROUND_DROPOFFS");
      }
      if ((flags & 512) != 0) {
        writer.Ev("RequiredLocationAttributes", "GROUND_HOME_DELIVERY_DROPOFFS");
      }
      if ((flags & 1024) != 0) {
        writer.Ev("RequiredLocationAttributes", "LOCATION_IS_IN_AIRPORT");
      }
      if ((flags & 2048) != 0) {
        writer.Ev("RequiredLocationAttributes", "NOTARY_SERVICES");
      }
      if ((flags & 4096) != 0) {
        writer.Ev("RequiredLocationAttributes", "OBSERVES_DAY_LIGHT_SAVING_TIMES");
      }
      if ((flags & 8192) != 0) {
        writer.Ev("RequiredLocationAttributes", "OPEN_TWENTY_FOUR_HOURS");
      }
      if ((flags & 32768) != 0) {
        writer.Ev("RequiredLocationAttributes", "PACK_AND_SHIP");
      }
      if ((flags & 16384) != 0) {
        writer.Ev("RequiredLocationAttributes", "PACKAGING_SUPPLIES");
      }
      if ((flags & 65536) != 0) {
        writer.Ev("RequiredLocationAttributes", "PASSPORT_PHOTO_SERVICES");
      }
      if ((flags & 131072) != 0) {
        writer.Ev("RequiredLocationAttributes", "RETURNS_SERVICES");
      }
      if ((flags & 262144) != 0) {
        writer.Ev("RequiredLocationAttributes", "SATURDAY_DROPOFFS");
      }
      if ((flags & 524288) != 0) {
        writer.Ev("RequiredLocationAttributes", "SATURDAY_EXPRESS_HOLD_AT_LOCATION");
      }
      if ((flags & 1048576) != 0) {
        writer.Ev("RequiredLocationAttributes", "SIGNS_AND_BANNERS_SERVICE");
      }
      if ((flags & 2097152) != 0) {
        writer.Ev("RequiredLocationAttributes", "SONY_PICTURE_STATION");
      }
      if ((flags & 4194304) != 0) {
        writer.Ev("RequiredLocationAttributes", "VIDEO_CONFERENCING");
      }
      if ((flags & 8388608) != 0) {
        writer.Ev("RequiredLocationAttributes", "WEEKDAY_EXPRESS_HOLD_AT_LOCATION");
      }
      if ((flags & 16777216) != 0) {
        writer.Ev("RequiredLocationAttributes", "WEEKDAY_GROUND_HOLD_AT_LOCATION");
      }
      return 0;
    }

    /// <summary>
    /// Rewrites "lat,long" into a signed, slash-terminated form. Each side of the comma is trimmed
    /// and gets a leading "+" unless it already starts with "-" or "+", then the two are joined and
    /// "/" is appended. For example, "40.7, -74.0" becomes "+40.7-74.0/". Input with no comma, or
    /// with a comma at position 0, is copied unchanged; if Lv does not report a positive value, the
    /// result is empty.
    /// </summary>
    private string FormatCoordinates(string value) {
      TextBuffer result = new TextBuffer();
      if (this.Lv(value) > 0) {
        TextBuffer part = new TextBuffer();
        part.SetText(value);
        int comma = part.IndexOf(',');
        if (comma > 0) {
          part.Crop(0, comma);
          part.Trim();
          // The non-short-circuit & is harmless here, because both operands are plain StartsWith
          // calls with no side effects.
          if (!part.StartsWith("-") & !part.StartsWith("+")) {
            result.Append("+");
          }
          result.Append(part.q());
          // The buffer is reloaded from the original value because the Crop above removed
          // everything after the comma.
          part.SetText(value);
          part.RemoveFirst(comma + 1);
          part.Trim();
          if (!part.StartsWith("-") & !part.StartsWith("+")) {
            result.Append("+");
          }
          result.Append(part.q());
          result.Append("/");
        }
        else {
          result.SetText(value);
        }
      }
      return result.q();
    }

    /// <summary>
    /// Uses the same index + 1 and minus-one arithmetic as ProposedAddressValue, but under the
    /// search reply's AddressToLocationRelationships elements.
    /// </summary>
    private string RelationshipValue(string path, int index) {
      string replyPath = this.SearchReplyPath();
      int position = this.T(this.SearchReplyPath(), "AddressToLocationRelationships", index + 1) - 1;
      return this.S(replyPath, position, path);
    }
    
    /// <summary>
    /// Same path arithmetic as RelationshipValue, but the value comes from b instead of S; it is
    /// used for the numeric StoreNumber.
    /// </summary>
    private int RelationshipNumber(string path, int index) {
      string replyPath = this.SearchReplyPath();
      int position = this.T(this.SearchReplyPath(), "AddressToLocationRelationships", index + 1) - 1;
      return this.b(replyPath, position, path);
    }
    
    /// <summary>
    /// Reads a field of the item-th element repeated under one relationship's LocationDetail, such
    /// as the j-th NormalHours entry. The bracketed number in detailPath is the value T returned
    /// for relationship + 1. The field is given a leading "/", so "Hours/Begins" becomes
    /// "/Hours/Begins".
    /// </summary>
    private string LocationDetailValue(string element, int relationship, int item, string field) {
      int position = this.T(this.SearchReplyPath(), "AddressToLocationRelationships", relationship + 1) - 1;
      TextBuffer detailPath = new TextBuffer();
      detailPath.SetText(this.SearchReplyPath());
      detailPath.Append("[");
      detailPath.AppendNumber(position + 1);
      detailPath.Append("]/DistanceAndLocationDetails/LocationDetail/");
      int itemPosition = this.T(detailPath.q(), element, item + 1) - 1;
      TextBuffer fieldPath = new TextBuffer();
      fieldPath.Append("/");
      fieldPath.Append(field);
      return this.S(detailPath.q(), itemPosition, fieldPath.q());
    }

    /// <summary>
    /// Reaches one level deeper than LocationDetailValue: relationship, then the item-th element
    /// (such as CarrierDetails), then the detailIndex-th nested detail (such as
    /// NormalLatestDropOffDetails), then the field.
    /// </summary>
    private string CarrierDropOffValue(string element, int relationship, int item, string detail, int detailIndex, string field) {
      int position = this.T(this.SearchReplyPath(), "AddressToLocationRelationships", relationship + 1) - 1;
      TextBuffer detailPath = new TextBuffer();
      detailPath.SetText(this.SearchReplyPath());
      detailPath.Append("[");
      detailPath.AppendNumber(position + 1);
      // No trailing slash is added here, because the item bracket is appended as "/[n]/" after the
      // item position is found.
      detailPath.Append("]/DistanceAndLocationDetails/LocationDetail");
      int itemPosition = this.T(detailPath.q(), element, item + 1) - 1;
      detailPath.Append("/[");
      detailPath.AppendNumber(itemPosition + 1);
      detailPath.Append("]/");
      int detailPosition = this.T(detailPath.q(), detail, detailIndex + 1) - 1;
      TextBuffer fieldPath = new TextBuffer();
      fieldPath.Append("/");
      fieldPath.Append(field);
      return this.S(detailPath.q(), detailPosition, fieldPath.q());
    }

    /// <summary>
    /// The names tested here mirror the bits written by WriteRequiredAttributes. Each setter's
    /// number is the same bit value, so a location's flags can be compared with the required mask.
    /// </summary>
    private int ReadLocationAttributes(WorkSchedule schedule, string path, int relationship) {
      int count = this.MM(path, "Attributes");
      for (int i = 0; i < count; i++) {
        int position = this.T(path, "Attributes", i + 1) - 1;
        // Each attribute name is tested against the list in turn; the first test that yields zero
        // sets its flag, and names that match none set nothing.
        string attribute = this.T(this.SearchReplyPath(), relationship, "/DistanceAndLocationDetails/LocationDetail/", position);
        if (this.I(attribute, "ACCEPTS_CASH") == 0) {
          schedule.SetFlag1();
        }
        else if (this.I(attribute, "ALREADY_OPEN") == 0) {
          schedule.SetFlag2();
        }
        else if (this.I(attribute, "COPY_AND_PRINT_SERVICES") == 0) {
          schedule.SetFlag4();
        }
        else if (this.I(attribute, "DANGEROUS_GOODS_SERVICES") == 0) {
          schedule.SetFlag8();
        }
        else if (this.I(attribute, "DIRECT_MAIL_SERVICES") == 0) {
          schedule.SetFlag16();
        }
        else if (this.I(attribute, "EXPRESS_FREIGHT_DROPOFFS") == 0) {
          schedule.SetFlag32();
        }
        else if (this.I(attribute, "EXPRESS_PARCEL_DROPOFFS") == 0) {
          schedule.SetFlag64();
        }
        else if (this.I(attribute, "FEDEX_FREIGHT_DROPOFFS") == 0) {
          schedule.SetFlag128();
        }
        else if (this.I(attribute, "GROUND_DROPOFFS") == 0) {
          schedule.SetFlag256();
        }
        else if (this.I(attribute, "GROUND_HOME_DELIVERY_DROPOFFS") == 0) {
          schedule.SetFlag512();
        }
        else if (this.I(attribute, "LOCATION_IS_IN_AIRPORT") == 0) {
          schedule.SetFlag1024();
        }
        else if (this.I(attribute, "NOTARY_SERVICES") == 0) {
          schedule.SetFlag2048();
        }
        else if (this.I(attribute, "OBSERVES_DAY_LIGHT_SAVING_TIMES") == 0) {
          schedule.SetFlag4096();
        }
        else if (this.I(attribute, "OPEN_TWENTY_FOUR_HOURS") == 0) {
          schedule.SetFlag8192();
        }
        else if (this.I(attribute, "PACKAGING_SUPPLIES") == 0) {
          schedule.SetFlag16384();
        }
        else if (this.I(attribute, "PACK_AND_SHIP") == 0) {
          schedule.SetFlag32768();
        }
        else if (this.I(attribute, "PASSPORT_PHOTO_SERVICES") == 0) {
          schedule.SetFlag65536();
        }
        else if (this.I(attribute, "RETURNS_SERVICES") == 0) {
          schedule.SetFlag131072();
        }
        else if (this.I(attribute, "SATURDAY_DROPOFFS") == 0) {
          schedule.SetFlag262144();
        }
        else if (this.I(attribute, "SATURDAY_EXPRESS_HOLD_AT_LOCATION") == 0) {
          schedule.SetFlag524288();
        }
        else if (this.I(attribute, "SIGNS_AND_BANNERS_SERVICE") == 0) {
          schedule.SetFlag1048576();
        }
        else if (this.I(attribute, "SONY_PICTURE_STATION") == 0) {
          schedule.SetFlag2097152();
        }
        else if (this.I(attribute, "VIDEO_CONFERENCING") == 0) {
          schedule.SetFlag4194304();
        }
        else if (this.I(attribute, "WEEKDAY_EXPRESS_HOLD_AT_LOCATION") == 0) {
          schedule.SetFlag8388608();
        }
        else if (this.I(attribute, "WEEKDAY_GROUND_HOLD_AT_LOCATION") == 0) {
          schedule.SetFlag16777216();
        }
      }
      return 0;
    }
    
    /// <summary>
    /// Codes 0 to 7 correspond to bit 1 &lt;&lt; code in the GetOffset mask used by
    /// WriteLocationTypes. For example, FEDEX_OFFICE is 5 here and bit 32 there. Unknown or empty
    /// text also returns 0, the same as FEDEX_AUTHORIZED_SHIP_CENTER.
    /// </summary>
    private int LocationTypeValue(string value) {
      TextBuffer text = new TextBuffer();
      text.SetText(value);
      if (text.EqualsIgnoreCase("FEDEX_AUTHORIZED_SHIP_CENTER")) {
        return 0;
      }
      if (text.EqualsIgnoreCase("FEDEX_EXPRESS_STATION")) {
        return 1;
      }
      if (text.EqualsIgnoreCase("FEDEX_FREIGHT_SERVICE_CENTER")) {
        return 2;
      }
      if (text.EqualsIgnoreCase("FEDEX_GROUND_TERMINAL")) {
        return 3;
      }
      if (text.EqualsIgnoreCase("FEDEX_HOME_DELIVERY_STATION")) {
        return 4;
      }
      if (text.EqualsIgnoreCase("FEDEX_OFFICE")) {
        return 5;
      }
      if (text.EqualsIgnoreCase("FEDEX_SELF_SERVICE_LOCATION")) {
        return 6;
      }
      if (text.EqualsIgnoreCase("FEDEX_SMART_POST_HUB")) {
        return 7;
      }
      return 0;
    }

    /// <summary>
    /// Writes one LocationTypesToInclude element per set bit of the GetOffset mask; a mask of 0
    /// places no type filter in the request.
    /// </summary>
    private int WriteLocationTypes(XmlRequestWriter writer) {
      int flags = this.searchOptions.GetOffset();
      if ((flags & 1) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_AUTHORIZED_SHIP_CENTER");
      }
      if ((flags & 2) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_EXPRESS_STATION");
      }
      if ((flags & 4) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_FREIGHT_SERVICE_CENTER");
      }
      if ((flags & 8) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_GROUND_TERMINAL");
      }
      if ((flags & 16) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_HOME_DELIVERY_STATION");
      }
      if ((flags & 32) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_OFFICE");
      }
      if ((flags & 64) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_SELF_SERVICE_LOCATION");
      }
      if ((flags & 128) != 0) {
        writer.Ev("LocationTypesToInclude", "FEDEX_SMART_POST_HUB");
      }
      return 0;
    }

    /// <summary>
    /// Bits of the GetPriority mask request optional reply content: 1 holidays, 2 drop-off times, 4
    /// a map URL.
    /// </summary>
    private int WriteContentOptions(XmlRequestWriter writer) {
      int flags = this.searchOptions.GetPriority();
      if ((flags & 1) != 0) {
        writer.Ev("LocationContentOptions", "HOLIDAYS");
      }
      if ((flags & 2) != 0) {
        writer.Ev("LocationContentOptions", "LOCATION_DROPOFF_TIMES");
      }
      if ((flags & 4) != 0) {
        writer.Ev("LocationContentOptions", "MAP_URL");
      }
      return 0;
    }

    /// <summary>
    /// Only bit 1 of the GetRank mask has an effect; all other bits are ignored.
    /// </summary>
    private int WriteResultsFilters(XmlRequestWriter writer) {
      int flags = this.searchOptions.GetRank();
      if ((flags & 1) != 0) {
        writer.Ev("ResultsFilters", "EXCLUDE_LOCATIONS_OUTSIDE_STATE_OR_PROVINCE");
      }
      return 0;
    }

    /// <summary>
    /// Bits 1, 2 and 4 of the GetCategory mask each add one SupportedRedirectToHoldServices value.
    /// </summary>
    private int WriteRedirectServices(XmlRequestWriter writer) {
      int flags = this.searchOptions.GetCategory();
      if ((flags & 1) != 0) {
        writer.Ev("SupportedRedirectToHoldServices", "RHS_FEDEX_EXPRESS");
      }
      if ((flags & 2) != 0) {
        writer.Ev("SupportedRedirectToHoldServices", "RHS_FEDEX_GROUND");
      }
      if ((flags & 4) != 0) {
        writer.Ev("SupportedRedirectToHoldServices", "RHS_FEDEX_GROUND_HOME_DELIVERY");
      }
      return 0;
    }

    /// <summary>
    /// Builds a comma-separated list of the "v2:Changes" children of one proposed address, given
    /// its zero-based index. It positions avi on the results path, then on "[index+1]". It then
    /// steps through children numbered 1 to the count from avi.LH(), appending avi.Lb() for each
    /// child whose test yields zero and stepping back with ".." after each. Any EngineException
    /// during the walk returns an empty string.
    /// </summary>
    public string RoleName(int index) {
      this.changeLog.Clear();
      this.avi.LT(this.AddressResultsPath());
      int count = 0;
      index++;
      TextBuffer path = new TextBuffer();
      path.Append("[");
      path.AppendNumber(index);
      path.Append("]");
      this.avi.LT(path.q());
      try {
        count = this.avi.LH();
        for (int i = 1; i <= count; i++) {
          path.SetText("[");
          path.AppendNumber(i);
          path.Append("]");
          this.avi.LT(path.q());
          if (this.I(this.avi.Lr(), "v2:Changes") == 0) {
            // The separator goes in only after the first entry, so two changes read "A, B" with no
            // leading comma.
            if (this.changeLog.Length() > 0) {
              this.changeLog.Append(", ");
            }
            this.changeLog.Append(this.avi.Lb());
          }
          this.avi.LT("..");
        }
        return this.changeLog.q();
      }
      catch (EngineException ) {
        return "";
      }
    }

    /// <summary>
    /// Runs after a validation reply is loaded and makes one AddressRecord per
    /// ProposedAddressDetails element. The setters do not follow the element names: SetCounty holds
    /// CompanyName, SetPostcode the CountryCode, SetCountry the Score, SetReference the
    /// ResidentialStatus, SetNotes the state code and SetCode the postal code.
    /// </summary>
    public void LoadAddressMatches() {
      this.addressMatches.Clear();
      int count = this.MM(this.AddressResultsPath(), "ProposedAddressDetails");
      for (int i = 0; i < count; i++) {
        AddressRecord match = new AddressRecord();
        match.SetLine1(this.ProposedAddressValue("/Address/StreetLines", i));
        // RoleName clears and rebuilds changeLog, so each record receives only its own change
        // list.
        match.SetLine3(this.RoleName(i));
        match.SetCity(this.ProposedAddressValue("/Address/City", i));
        match.SetCounty(this.ProposedAddressValue("/CompanyName", i));
        match.SetPostcode(this.ProposedAddressValue("/Address/CountryCode", i));
        match.SetCountry(this.ProposedAddressValue("/Score", i));
        match.SetReference(this.ProposedAddressValue("/ResidentialStatus", i));
        match.SetNotes(this.ProposedAddressValue("/Address/StateOrProvinceCode", i));
        match.SetCode(this.ProposedAddressValue("/Address/PostalCode", i));
        this.addressMatches.Add(match);
      }
    }

    /// <summary>
    /// Restores the request defaults: empty name, phone, coordinates and dates, distance units
    /// "MI", and criterion codes 0 (ADDRESS, sorted by DISTANCE). matchMode, searchOptions and both
    /// result lists keep their values.
    /// </summary>
    public override void ResetRequest() {
      base.ResetRequest();
      this.address.Fq();
      this.companyName.Clear();
      this.distanceUnits.SetText("MI");
      this.reserved = false;
      this.coordinates.Clear();
      this.searchCriterion = 0;
      this.phoneNumber.Clear();
      this.shipDate.Clear();
      this.shipTime.Clear();
      this.sortCriterion = 0;
    }

    /// <summary>
    /// Sends a location search and rebuilds both result lists from the reply. Values must be set
    /// beforehand; the criterion decides whether the address, the phone number or the coordinates
    /// are used. Errors from sending or from ThrowIfFault leave the previous lists untouched.
    /// </summary>
    public void GetNotificationText() {
      XmlRequestWriter writer = new XmlRequestWriter();
      this.WriteSoapEnvelopeStart(writer, "SearchLocationsRequest", "http://fedex.com/ws/gsai/v1");
      this.WriteWebAuthenticationDetail(writer);
      writer.n("<TransactionDetail>\r\n");
      writer.Ev("CustomerTransactionId", "Find Dropoff Locations US Domestic");
      writer.n("</TransactionDetail>\r\n");
      writer.n("<Version>\r\n");
      writer.Ev("ServiceId", "gsai");
      writer.Ev("Major", "1");
      writer.Ev("Intermediate", "0");
      writer.Ev("Minor", "0");
      writer.n("</Version>\r\n");
      this.WriteTimestampDetailed(writer, "EffectiveDate", true, true);
      writer.Ev("LocationsSearchCriterion", this.SearchCriterionName());
      this.WriteAddress(writer, this.address, "Address");
      writer.Ey("PhoneNumber", this.phoneNumber);
      writer.Ev("GeographicCoordinates", this.FormatCoordinates(this.coordinates.q()));
      writer.Ev("MultipleMatchesAction", "RETURN_ALL");
      writer.n("<SortDetail>\r\n");
      writer.Ev("Criterion", this.SortCriterionName());
      writer.Ev("Order", "LOWEST_TO_HIGHEST");
      writer.n("</SortDetail>\r\n");
      writer.n("<Constraints>\r\n");
      // RadiusDistance is written only when Lv reports a positive value for the label; otherwise
      // no radius is sent, and the distance units are omitted too.
      if (this.Lv(this.searchOptions.GetLabel()) > 0) {
        writer.n("<RadiusDistance>\r\n");
        writer.Ev("Value", this.searchOptions.GetLabel());
        writer.Ey("Units", this.distanceUnits);
        writer.n("</RadiusDistance>\r\n");
      }
      writer.Ev("ExpressDropOffTimeNeeded", this.searchOptions.GetNotes());
      this.WriteResultsFilters(writer);
      this.WriteRedirectServices(writer);
      this.WriteRequiredAttributes(writer);
      // The skip and result counts from searchOptions let callers page through results, for
      // example a skip of 10 with 10 requested for the second page.
      writer.EH("ResultsToSkip", this.searchOptions.GetDepth());
      writer.EH("ResultsRequested", this.searchOptions.GetScale());
      this.WriteContentOptions(writer);
      this.WriteLocationTypes(writer);
      writer.n("</Constraints>\r\n");
      this.WriteSoapEnvelopeEnd(writer, "SearchLocationsRequest");
      this.SendRequest(writer.q());
      this.ThrowIfFault(this.useSoap ? "/Envelope/Body/Fault/" : "/soapenv:Fault/");
      this.ParseNotifications(this.SearchReplyPath());
      int count = this.MM(this.SearchReplyPath(), "AddressToLocationRelationships");
      // With no relationships but a non-empty resultBuffer, error 527 carries that text. Because
      // this check comes before the clearing below, the previous results survive the error.
      if (count == 0 && this.resultBuffer.Length() > 0) {
        throw new EngineException(527, this.resultBuffer.q());
      }
      this.locations.Clear();
      this.addressMatches.Clear();
      // Each relationship adds one AddressRecord and one WorkSchedule, so index i lines up across
      // both lists.
      for (int i = 0; i < count; i++) {
        AddressRecord match = new AddressRecord();
        // The field mapping matches LoadAddressMatches, except that Residential is read here
        // instead of ResidentialStatus, and no change list is stored in Line3.
        match.SetLine1(this.RelationshipValue("/MatchedAddress/StreetLines", i));
        match.SetCity(this.RelationshipValue("/MatchedAddress/City", i));
        match.SetCounty(this.RelationshipValue("/MatchedAddress/CompanyName", i));
        match.SetPostcode(this.RelationshipValue("/MatchedAddress/CountryCode", i));
        match.SetCountry(this.RelationshipValue("/MatchedAddress/Score", i));
        match.SetReference(this.RelationshipValue("/MatchedAddress/Residential", i));
        match.SetNotes(this.RelationshipValue("/MatchedAddress/StateOrProvinceCode", i));
        match.SetCode(this.RelationshipValue("/MatchedAddress/PostalCode", i));
        this.addressMatches.Add(match);
        WorkSchedule location = new WorkSchedule();
        location.SetOwnerName(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationId", i));
        location.SetCursor(this.RelationshipNumber("/DistanceAndLocationDetails/LocationDetail/StoreNumber", i));
        location.SetLabelTwo(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Contact/CompanyName", i));
        location.SetLabelOne(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Contact/PersonName", i));
        location.SetLabelThree(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Contact/PhoneNumber", i));
        location.SetLabelFour(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Contact/FaxNumber", i));
        location.SetLabelFive(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Contact/EMailAddress", i));
        location.SetOptionCode(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Address/StreetLines", i));
        location.SetOptionOne(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Address/City", i));
        location.SetOptionTwo(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Address/StateOrProvinceCode", i));
        location.SetOptionFour(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Address/PostalCode", i));
        location.SetOptionThree(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationContactAndAddress/Address/CountryCode", i));
        location.SetSourceName(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/SpecialInstructions", i));
        location.SetReference(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/GeographicCoordinates", i));
        // The location type text becomes a code 0 to 7 through LocationTypeValue; an unknown type
        // is stored as 0.
        location.SetPeriodIndex(this.LocationTypeValue(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/LocationType", i)));
        location.SetTitle(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/MapUrl", i));
        location.SetCode(this.RelationshipValue("/DistanceAndLocationDetails/LocationDetail/EntityId", i));
        // Recomputes the relationship's node path so that attributes and the repeated hour and
        // carrier elements can be counted under it.
        int position = this.T(this.SearchReplyPath(), "AddressToLocationRelationships", i + 1) - 1;
        TextBuffer detailPath = new TextBuffer();
        detailPath.SetText(this.SearchReplyPath());
        detailPath.Append("[");
        detailPath.AppendNumber(position + 1);
        detailPath.Append("]/DistanceAndLocationDetails/LocationDetail/");
        this.ReadLocationAttributes(location, detailPath.q(), position);
        // Holidays are stored in the normal-hour slots: the Date goes to the end field and the
        // Name to the start field.
        location.EnsureNormalHourCount(this.MM(detailPath.q(), "LocationHolidays"));
        for (int j = 0; j < location.GetNormalHourCount(); j++) {
          location.SelectNormalHour(j);
          location.SetNormalHourEnd(this.LocationDetailValue("LocationHolidays", i, j, "Date"));
          location.SetNormalHourStart(this.LocationDetailValue("LocationHolidays", i, j, "Name"));
        }
        // One buffer is reused for all hour labels; SetText resets it on each pass, giving text
        // such as "08:00 - 18:00".
        TextBuffer hours = new TextBuffer();
        location.EnsureRestCount(this.MM(detailPath.q(), "NormalHours"));
        for (int j = 0; j < location.GetRestHourCount(); j++) {
          location.SelectRestHour(j);
          location.SetRestStart(this.LocationDetailValue("NormalHours", i, j, "DayofWeek"));
          location.SetRestEnd(this.LocationDetailValue("NormalHours", i, j, "OperationalHours"));
          hours.SetText(this.LocationDetailValue("NormalHours", i, j, "Hours/Begins"));
          hours.Append(" - ");
          hours.Append(this.LocationDetailValue("NormalHours", i, j, "Hours/Ends"));
          location.SetRestLabel(hours.q());
        }
        location.EnsureExceptionalCount(this.MM(detailPath.q(), "ExceptionalHours"));
        for (int j = 0; j < location.GetExceptionalCount(); j++) {
          location.SelectExceptionalHour(j);
          location.SetExceptionalStart(this.LocationDetailValue("ExceptionalHours", i, j, "DayofWeek"));
          location.SetExceptionalEnd(this.LocationDetailValue("ExceptionalHours", i, j, "OperationalHours"));
          hours.SetText(this.LocationDetailValue("ExceptionalHours", i, j, "Hours/Begins"));
          hours.Append(" - ");
          hours.Append(this.LocationDetailValue("ExceptionalHours", i, j, "Hours/Ends"));
          location.SetExceptionalLabel(hours.q());
        }
        location.EnsureEffectiveCount(this.MM(detailPath.q(), "HoursForEffectiveDate"));
        for (int j = 0; j < location.GetEffectiveCount(); j++) {
          location.SelectEffectiveHour(j);
          location.SetEffectiveStart(this.LocationDetailValue("HoursForEffectiveDate", i, j, "DayofWeek"));
          location.SetEffectiveEnd(this.LocationDetailValue("HoursForEffectiveDate", i, j, "OperationalHours"));
          hours.SetText(this.LocationDetailValue("HoursForEffectiveDate", i, j, "Hours/Begins"));
          hours.Append(" - ");
          hours.Append(this.LocationDetailValue("HoursForEffectiveDate", i, j, "Hours/Ends"));
          location.SetEffectiveLabel(hours.q());
        }
        location.EnsureCarrierCount(this.MM(detailPath.q(), "CarrierDetails"));
        for (int j = 0; j < location.GetCarrierCount(); j++) {
          // Unlike the other lookups, this result is used in the bracket as returned, without the
          // minus-one and plus-one step.
          int carrierPosition = this.T(detailPath.q(), "CarrierDetails", j + 1);
          TextBuffer carrierPath = new TextBuffer();
          carrierPath.SetText(detailPath.q());
          carrierPath.Append("[");
          carrierPath.AppendNumber(carrierPosition);
          carrierPath.Append("]/");
          location.SetCarrierValueK(this.MM(carrierPath.q(), "NormalLatestDropOffDetails"));
          location.SetCarrierValueN(this.MM(carrierPath.q(), "ExceptionalLatestDropOffDetails"));
          location.SetCarrierFlagA(this.MM(carrierPath.q(), "EffectiveLatestDropOffDetails"));
          location.SelectCarrier(j);
          // base. reaches the inherited CountryCodeValue; the same-named method in this class
          // stores the phone number instead.
          location.SetCarrierValueC(base.CountryCodeValue(this.LocationDetailValue("CarrierDetails", i, j, "Carrier")));
          location.SetCarrierTextO(this.CarrierName(location.GetCarrierValueG()));
          int k;
          // Each of the three inner loops runs to a count read back from location and fills
          // DayOfWeek and Time for one drop-off list: normal, exceptional and effective-date.
          for (k = 0; k < location.GetCarrierValueE(); k++) {
            location.SetCarrierValueD(k);
            location.SetCarrierTextU(this.CarrierDropOffValue("CarrierDetails", i, j, "NormalLatestDropOffDetails", k, "DayOfWeek"));
            location.SetCarrierTextR(this.CarrierDropOffValue("CarrierDetails", i, j, "NormalLatestDropOffDetails", k, "Time"));
          }
          for (k = 0; k < location.GetCarrierValueC(); k++) {
            location.SetCarrierValueB(k);
            location.SetCarrierTextY(this.CarrierDropOffValue("CarrierDetails", i, j, "ExceptionalLatestDropOffDetails", k, "DayOfWeek"));
            location.SetCarrierTextH(this.CarrierDropOffValue("CarrierDetails", i, j, "ExceptionalLatestDropOffDetails", k, "Time"));
          }
          for (k = 0; k < location.GetCarrierFlagA(); k++) {
            location.SetCarrierValueI(k);
            location.SetCarrierTextQ(this.CarrierDropOffValue("CarrierDetails", i, j, "EffectiveLatestDropOffDetails", k, "DayOfWeek"));
            location.SetCarrierTextV(this.CarrierDropOffValue("CarrierDetails", i, j, "EffectiveLatestDropOffDetails", k, "Time"));
          }
        }
        this.locations.Add(location);
      }
    }

    /// <summary>
    /// Sends an address validation request for the stored company name and address, with fixed
    /// options: up to 10 matches, medium street and directional accuracy, loose company-name
    /// matching, and upper-case output. It then fills addressMatches from the proposed addresses.
    /// </summary>
    public void GetPackageCount() {
      XmlRequestWriter writer = new XmlRequestWriter();
      this.WriteSoapEnvelopeStart(writer, "AddressValidationRequest", "http://fedex.com/ws/addressvalidation/v2");
      this.WriteWebAuthenticationDetail(writer);
      writer.n("<TransactionDetail>\r\n");
      writer.Ev("CustomerTransactionId", "Address Verification US Domestic");
      writer.n("</TransactionDetail>\r\n");
      writer.n("<Version>\r\n");
      writer.Ev("ServiceId", "aval");
      writer.Ev("Major", "2");
      writer.Ev("Intermediate", "0");
      writer.Ev("Minor", "0");
      writer.n("</Version>\r\n");
      this.WriteTimestamp(writer, "RequestTimestamp", true);
      writer.n("<Options>\r\n");
      writer.Ev("VerifyAddresses", "1");
      writer.Ev("CheckResidentialStatus", "1");
      writer.Ev("MaximumNumberOfMatches", "10");
      writer.Ev("StreetAccuracy", "MEDIUM");
      writer.Ev("DirectionalAccuracy", "MEDIUM");
      writer.Ev("CompanyNameAccuracy", "LOOSE");
      writer.Ev("ConvertToUpperCase", "true");
      writer.Ev("RecognizeAlternateCityNames", "true");
      writer.n("</Options>\r\n<AddressesToValidate>\r\n");
      writer.Ev("CompanyName", this.companyName.q());
      this.WriteAddress(writer, this.address, "Address");
      writer.n("</AddressesToValidate>\r\n");
      this.WriteSoapEnvelopeEnd(writer, "AddressValidationRequest");
      this.SendRequest(writer.q());
      this.ThrowIfFault(this.useSoap ? "/Envelope/Body/Fault/" : "/soapenv:Fault/");
      this.ParseNotifications(this.ValidationReplyPath());
      this.LoadAddressMatches();
      // LoadAddressMatches has already cleared the list. So when error 527 is thrown with the
      // resultBuffer text, no old matches remain, unlike in the search.
      if (this.addressMatches.H() == 0 && this.resultBuffer.Length() > 0) {
        throw new EngineException(527, this.resultBuffer.q());
      }
    }

    /// <summary>
    /// When field.A matches "DistanceUnits", either returns the stored units (if field.y() holds)
    /// or stores field.d() as the new units. In the storing case the field is still passed on to
    /// the base.
    /// </summary>
    protected internal override string GetOptionValue(FieldReader field) {
      if (field.A("DistanceUnits")) {
        if (field.y()) {
          return this.distanceUnits.q();
        }
        this.distanceUnits.SetText(field.d());
      }
      return base.GetOptionValue(field);
    }
    
    /// <summary>
    /// Forwards text to notificationHost only while mt is null and a host was captured in the
    /// constructor; in every other case the text is dropped.
    /// </summary>
    public override void OnNotificationText(string text) {
      if (this.mt == null && this.notificationHost != null) {
        this.notificationHost.FireNotification(text);
      }
    }
  }
}
