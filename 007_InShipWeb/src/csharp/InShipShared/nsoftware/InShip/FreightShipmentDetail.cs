/*
 * Wraps one TrackingRecord as a freight shipment detail whose properties read and write the
 * record's fields directly, with no copy kept in the wrapper. Each accessor forwards to a single
 * record getter or setter and rethrows EngineException as InShipException. The enum and integer
 * properties pass through plain casts with no range checks. Record field names differ from the
 * property names: billing data lands in the record's primary address and contact fields, and
 * alternate billing data in the secondary ones, apart from its account number. The mapping noted
 * on each property is therefore the one to rely on. Clone copies the record, and Dispose releases
 * it.
 */
using System;
using MimeCore;

namespace nsoftware.InShip {

    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand this detail. The DefaultValue
    /// attributes tell designers and serializers what counts as default; they do not set what a new
    /// TrackingRecord starts with.
    /// </summary>
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FreightShipmentDetail : ICloneable, IDisposable, IDescriptiveProps {
/// <summary>
/// Sole state: wrappers built around the same record see each other's changes.
/// </summary>
private TrackingRecord obj = null;

/// <summary>
/// Starts with a new record owned by this detail alone.
/// </summary>
public FreightShipmentDetail()
{
    obj = new TrackingRecord();
}

/// <summary>
/// Adopts a caller's record without copying, so the caller and this detail share it.
/// </summary>
internal FreightShipmentDetail(TrackingRecord obj)
{
    this.obj = obj;
}
/// <summary>
/// Returns the live record rather than a copy.
/// </summary>
internal TrackingRecord Unwrap()
{
    return obj;
}

	/// <summary>
	/// Stored in the record's Name field. Only EngineException is caught and rethrown as
	/// InShipException, here and below; other exceptions, such as NullReferenceException after
	/// Dispose, pass through.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AccountNumber
	{
		get
		{
			try
			{
				return obj.GetName();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetName(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the record's ReferenceText field, not in the secondary group.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingAccountNumber
	{
		get
		{
			try
			{
				return obj.GetReferenceText();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetReferenceText(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the secondary address City field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingCity
	{
		get
		{
			try
			{
				return obj.GetSecondaryAddressCity();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetSecondaryAddressCity(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the secondary contact Phone field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingCompanyName
	{
		get
		{
			try
			{
				return obj.GetSecondaryContactPhone();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetSecondaryContactPhone(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the secondary address Country field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingCountryCode
	{
		get
		{
			try
			{
				return obj.GetSecondaryAddressCountry();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetSecondaryAddressCountry(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the secondary contact Name field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingPersonName
	{
		get
		{
			try
			{
				return obj.GetSecondaryContactName();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetSecondaryContactName(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the secondary address State field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingState
	{
		get
		{
			try
			{
				return obj.GetSecondaryAddressState();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetSecondaryAddressState(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the secondary address Line1 field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingStreetAddress
	{
		get
		{
			try
			{
				return obj.GetSecondaryAddressLine1();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetSecondaryAddressLine1(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the secondary address PostalCode field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string AlternateBillingZipCode
	{
		get
		{
			try
			{
				return obj.GetSecondaryAddressPostalCode();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetSecondaryAddressPostalCode(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary address Line1 field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingAddress1
	{
		get
		{
			try
			{
				return obj.GetPrimaryAddressLine1();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryAddressLine1(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary address City field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingAddress2
	{
		get
		{
			try
			{
				return obj.GetPrimaryAddressCity();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryAddressCity(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary address State field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingCity
	{
		get
		{
			try
			{
				return obj.GetPrimaryAddressState();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryAddressState(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary contact Phone field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingCompanyName
	{
		get
		{
			try
			{
				return obj.GetPrimaryContactPhone();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryContactPhone(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary address PostalCode field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingCountryCode
	{
		get
		{
			try
			{
				return obj.GetPrimaryAddressPostalCode();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryAddressPostalCode(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary contact Reference field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingEmail
	{
		get
		{
			try
			{
				return obj.GetPrimaryContactReference();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryContactReference(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary contact Company field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingFax
	{
		get
		{
			try
			{
				return obj.GetPrimaryContactCompany();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryContactCompany(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary contact Name field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingPersonName
	{
		get
		{
			try
			{
				return obj.GetPrimaryContactName();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryContactName(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary contact Email field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingPhone
	{
		get
		{
			try
			{
				return obj.GetPrimaryContactEmail();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryContactEmail(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary address Country field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingState
	{
		get
		{
			try
			{
				return obj.GetPrimaryAddressCountry();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryAddressCountry(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the primary address Kind field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string BillingZipCode
	{
		get
		{
			try
			{
				return obj.GetPrimaryAddressKind();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPrimaryAddressKind(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Kept as text in the record's Contact field; no numeric parsing or range check happens in
	/// this wrapper.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string ClientDiscountPercent
	{
		get
		{
			try
			{
				return obj.GetContact();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetContact(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Travels as the record's RecordId integer. The getter casts without validation, so an integer
	/// outside TCollectTermsTypes comes back as an unnamed enum value.
	/// </summary>
	[System.ComponentModel.DefaultValue(TCollectTermsTypes.fctStandard)]
	public TCollectTermsTypes CollectTermsType
	{
		get
		{
			try
			{
				return (TCollectTermsTypes)obj.GetRecordId();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetRecordId((int)(value));
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the record's Street field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string Comments
	{
		get
		{
			try
			{
				return obj.GetStreet();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetStreet(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the record's Phone field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string Coupons
	{
		get
		{
			try
			{
				return obj.GetPhone();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPhone(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Kept as text in the City field; this wrapper does not tie it to DeclaredValueUnits.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string DeclaredValue
	{
		get
		{
			try
			{
				return obj.GetCity();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetCity(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the record's State field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string DeclaredValueUnits
	{
		get
		{
			try
			{
				return obj.GetState();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetState(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the record's PostalCode field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string EmergencyContactPhone
	{
		get
		{
			try
			{
				return obj.GetPostalCode();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPostalCode(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the record's Country field.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string HazardousMaterialsOfferor
	{
		get
		{
			try
			{
				return obj.GetCountry();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetCountry(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Kept as text in the Email field, so no amount format is checked here.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string LiabilityCoverageAmount
	{
		get
		{
			try
			{
				return obj.GetEmail();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetEmail(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored as the record's Priority integer; the same unchecked cast applies as for
	/// CollectTermsType.
	/// </summary>
	[System.ComponentModel.DefaultValue(TLiabilityCoverageTypes.lctNew)]
	public TLiabilityCoverageTypes LiabilityCoverageType
	{
		get
		{
			try
			{
				return (TLiabilityCoverageTypes)obj.GetPriority();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetPriority((int)(value));
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Kept as text in the Note field, without any numeric check.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string PalletWeight
	{
		get
		{
			try
			{
				return obj.GetNote();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetNote(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored as the record's Level integer and cast back to TFreightShipmentRoles without a range
	/// check.
	/// </summary>
	[System.ComponentModel.DefaultValue(TFreightShipmentRoles.fsrShipper)]
	public TFreightShipmentRoles Role
	{
		get
		{
			try
			{
				return (TFreightShipmentRoles)obj.GetLevel();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetLevel((int)(value));
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the Mode field. DefaultValue(1) is only a designer hint, and no lower bound is
	/// checked in this wrapper.
	/// </summary>
	[System.ComponentModel.DefaultValue(1)]
	public int TotalHandlingUnits
	{
		get
		{
			try
			{
				return obj.GetMode();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetMode(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the Rank field.
	/// </summary>
	[System.ComponentModel.DefaultValue(0)]
	public int TotalLength
	{
		get
		{
			try
			{
				return obj.GetRank();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetRank(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the Index field.
	/// </summary>
	[System.ComponentModel.DefaultValue(0)]
	public int TotalWidth
	{
		get
		{
			try
			{
				return obj.GetIndex();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetIndex(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Stored in the Total field.
	/// </summary>
	[System.ComponentModel.DefaultValue(0)]
	public int TotalHeight
	{
		get
		{
			try
			{
				return obj.GetTotal();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetTotal(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}
        /// <summary>
        /// Disposes the record if its type implements IDisposable, then clears the field, so later
        /// property reads throw NullReferenceException. A detail built around a shared record
        /// disposes that record for every holder.
        /// </summary>
        public void Dispose()
        {
            if (obj != null && (object)obj is IDisposable) {
                ((IDisposable)(object)obj).Dispose();
            }
            obj = null;
        }
    
		
	
		/// <summary>
		/// Copies through TrackingRecord.Clone, giving the new detail its own record; after Dispose
		/// this throws NullReferenceException.
		/// </summary>
		public Object Clone()
		{
			return new FreightShipmentDetail((TrackingRecord)obj.Clone());
		}

		/// <summary>
		/// Hidden from editor completion lists. Forwards when the record implements
		/// IDescriptiveProps; otherwise, or once Dispose has nulled the field, returns an empty
		/// array.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps()
		{
            if ((object)obj is IDescriptiveProps) {
                return ((IDescriptiveProps)(object)obj).GetDescriptiveProps();
            }
            return new string[0];
        }

		/// <summary>
		/// Same forwarding rule, answering false when the record has no such support or has been
		/// released.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GetShouldSerialize()
        {
            if ((object)obj is IDescriptiveProps) {
                return ((IDescriptiveProps)(object)obj).GetShouldSerialize();
            }
            return false;
        }  }
}
