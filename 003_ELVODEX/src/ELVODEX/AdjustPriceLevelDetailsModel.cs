/*
 * Carries a request to shift the prices of a price level's detail rows by a percentage, and
 * applies it. IsValid checks that rows are selected and a direction is given. SaveAdjustments then
 * loads the price level, picks the detail service from the level's type, fetches the chosen rows,
 * turns the percentage into a signed fraction and hands both to that service. The session captured
 * in the constructor is used for both service lookups.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace ELVODEX
{
	public class AdjustPriceLevelDetailsModel
	{
		public AdjustPriceLevelDetailsModel()
		{
			_appSession = SessionHelper.GetSessionInfo();
		}

		// Local Variables
		private SessionInfo _appSession { get; set; }

		// Properties
		public int PriceLevelId { get; set; }
		public List<int> PriceLevelDetailIds { get; set; }
		public Boolean ApplyToAllDetails { get; set; }
		[Range(0, 100, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
		[UIHint("Percent")]
		public decimal AdjustRate { get; set; }
		public string AdjustRateType { get; set; }
		public RecordTypeEnum PriceLevelDetailType { get; set; }
		public PriceLevelDetailsAdjustCategoryEnum AdjustCategory { get; set; }

		public Boolean IsValid()
		{
			Boolean IsValid = true;
			// A row selection is needed only when ApplyToAllDetails is false; a null list and an
			// empty list are both rejected.
			if (!ApplyToAllDetails && (PriceLevelDetailIds == null || PriceLevelDetailIds.Count == 0))
			{
				IsValid = false;
			}
			// Any non-empty text passes here; SaveAdjustments treats only "low" specially.
			if (String.IsNullOrEmpty(AdjustRateType))
			{
				IsValid = false;
			}
			return IsValid;
		}

		public void SaveAdjustments()
		{
			dynamic PriceLevelService = DataServiceHelper.GetService(RecordTypeEnum.PriceLevel, _appSession);
			dynamic Pl = PriceLevelService.Load(PriceLevelId);
			// The detail record type depends on the level's type, so the level must be loaded
			// before the detail service can be chosen.
			dynamic PlType = EnumHelper<PriceLevelTypeEnum>.ParseInt(Pl.TypeRef.Id);
			dynamic PlDetailType = PriceLevelService.GetDetailRecordType(PlType);

			dynamic Svc = DataServiceHelper.GetService(PlDetailType, _appSession);

			List<PriceLevelDetail> PriceLevelDetails = new List<PriceLevelDetail>();
			List<FilterField> UpdateParm = new List<FilterField>();

			if (ApplyToAllDetails)
			{
				UpdateParm.Add(new FilterField() { IsHidden = true, PropertyName = "PriceLevelRef.Id", FieldName = "PriceLevelID", FilterValueArray = PriceLevelId.ToString() });
				PriceLevelDetails.AddRange(Svc.List(UpdateParm));
			}
			else
			{
				// The ids are joined for an "in" filter; for example, [4, 9] becomes "4,9".
				UpdateParm.Add(new FilterField() { IsHidden = true, PropertyName = "Id", FieldName = "PriceLevelDetailID", Operator = FilterOpEnum.ncIn, FilterValueArray = String.Join(",", PriceLevelDetailIds), FieldType = DataTypeEnum.ncInt });
				PriceLevelDetails.AddRange(Svc.List(UpdateParm));
			}

			// For example, 15 with "low" gives 0.15 × -1 = -0.15, while any other type gives 0.15.
			// The comparison is case-sensitive and relies on IsValid having rejected a null type.
			Decimal AdjRate = (AdjustRate / 100) * (AdjustRateType.Equals("low") ? (-1) : 1);
			Svc.SaveAdjustment(PriceLevelDetails, AdjRate, AdjustCategory);
		}
	}
}
