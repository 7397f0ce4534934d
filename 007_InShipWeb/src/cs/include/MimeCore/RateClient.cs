/*
 * Builds postage-rate and delivery-commitment requests as XML, sends them through the inherited
 * request methods, and reads the replies back into per-package results. Per-package inputs live in
 * parallel CodeLists indexed by the shared packageIndex cursor. When multipleRates is false the
 * builders handle only package 0, and EnsureCapacity leaves the lists unresized. SubmitRateRequest
 * picks one of three builders by provider and destination country; each writes its request, sends
 * it and stores CommodityLine rate lines in Results. ProcessRequest exposes settings and results
 * as named string properties, and ResetState returns every per-package list to a single default
 * slot.
 */
using System;
namespace MimeCore {
	internal sealed class RateClient : PostageApiClient {
		/// <summary>
		/// Code turned into the SortType element by GetSortTypeName for provider 1; 0 or an
		/// unlisted value yields an empty name.
		/// </summary>
		private int sortType;
		/// <summary>
		/// Code turned into the EntryFacility element by GetEntryFacilityName; 0 or an unlisted
		/// value yields an empty name.
		/// </summary>
		private int entryFacility;
		/// <summary>
		/// Cursor shared by every per-package getter and setter here. The rate builders and parsers
		/// move it through 0 to packageCount - 1 while they run and leave it at 0 when they finish
		/// normally. A caller that set ServicePackageIndex must set it again after a rate call.
		/// </summary>
		private int packageIndex;
		/// <summary>
		/// Written as the AutomationRate element of the provider-1 request; ResetState sets it
		/// false.
		/// </summary>
		private bool automationRate;
		/// <summary>
		/// When true, ComputeWeight replaces the scale weight with the dimensional weight whenever
		/// that is larger.
		/// </summary>
		private bool useDimensionalWeight;
		/// <summary>
		/// Batch switch: when true, the builders send Packages.Count() packages, and the
		/// per-package lists grow to one slot per package. When false, one package is sent and the
		/// zip and country getters read the single sender and recipient addresses.
		/// </summary>
		private bool multipleRates;
		/// <summary>
		/// ExportRecord entries, cast on read. The builders read entry 0 at least, so one must
		/// exist before a rate call. The request code writes Priority as width, LineCount as
		/// length, VersionNumber as height, SequenceNumber as girth, ErrorCount as the size code
		/// and FilingType as the container code.
		/// </summary>
		protected internal ObjectList Packages = new ObjectList();
		/// <summary>
		/// One ItemListHolder of CommodityLine rates per package, in package order. ResetState
		/// seeds one empty holder so that entry 0 exists before any response.
		/// </summary>
		protected internal ObjectList Results = new ObjectList();
		/// <summary>
		/// One SettingsHolder per package, added by ParseRateV4Response even when empty, so its
		/// positions line up with the package indexes read by the RestrictionsCount and
		/// Restrictions properties.
		/// </summary>
		protected internal ObjectList Restrictions = new ObjectList();
		private AddressData recipient = new AddressData();
		private AddressData sender = new AddressData();
		/// <summary>
		/// Filled only by BuildDomesticCommitmentRequest and returned by HasFlagAud.
		/// </summary>
		private TextBuffer commitmentDays = new TextBuffer();
		/// <summary>
		/// RateType property text, sent unchanged as the Pricing element.
		/// </summary>
		private TextBuffer rateType = new TextBuffer();
		/// <summary>
		/// Service type per package, kept to 0 or 70 through 84 by SetServiceType; for the RateV4
		/// request, GetMailServiceName sends 0 as the Service text ALL.
		/// </summary>
		private CodeList serviceTypes = new CodeList();
		/// <summary>
		/// Bit mask per package, set through the RatesSpecialServices property.
		/// WriteSpecialServices, WriteExtraServices and RequestEndiciaRate each turn its set bits
		/// into service elements.
		/// </summary>
		private CodeList specialServices = new CodeList();
		private CodeList senderZips = new CodeList();
		private CodeList recipientZips = new CodeList();
		private CodeList recipientCountries = new CodeList();
		/// <summary>
		/// ResetState seeds slot 0 with True; SetMachinable stores True or False, and HasFlagBnd
		/// compares the slot against true.
		/// </summary>
		private CodeList machinable = new CodeList();
		/// <summary>
		/// Zones and the lists below it through expressMail are filled from responses, one slot per
		/// package, and read back by getters at packageIndex.
		/// </summary>
		private CodeList zones = new CodeList();
		private CodeList restrictionTexts = new CodeList();
		private CodeList prohibitions = new CodeList();
		private CodeList observations = new CodeList();
		private CodeList customsForms = new CodeList();
		private CodeList expressMail = new CodeList();
		/// <summary>
		/// Areas-served text per package, filled from the international response and returned by
		/// GetPostageProvider.
		/// </summary>
		private CodeList areasServed = new CodeList();
		/// <summary>
		/// Declared content value per package, set by GetXmlValue. It is sent as ValueOfContents in
		/// the international request and as Value (slot 0 only) for provider 1.
		/// </summary>
		private CodeList contentValues = new CodeList();
		/// <summary>
		/// Runs ResetState so every list has its first slot and Results holds one holder. An
		/// EngineException from the reset is caught and dropped, so construction completes with
		/// whatever state the reset had reached.
		/// </summary>
		public RateClient( Object owner, Object config ) : base( owner, config ) {
			try {
				this.ResetState();
			} catch ( MimeCore.EngineException ) {
			}
		}
		/// <summary>
		/// Returns the live Packages list rather than a copy, so callers add ExportRecord entries
		/// through it.
		/// </summary>
		public ObjectList GetSettings() {
			return this.Packages;
		}
		/// <summary>
		/// Rates for the package at packageIndex. Results must hold an entry at that position;
		/// after ResetState only entry 0 exists until a batch response is parsed.
		/// </summary>
		public ObjectList GetCertify() {
			return ((ItemListHolder) this.Results.GetItem( packageIndex )).GetItems();
		}
		public AddressData GetResponseText() {
			return recipient;
		}
		public AddressData GetRequestText() {
			return sender;
		}
		/// <summary>
		/// Stores the caller's object itself, so later SetRecipientZip calls in single mode write
		/// into that object.
		/// </summary>
		public void SetToAddress( AddressData address ) {
			recipient = address;
		}
		public void SetFromAddress( AddressData address ) {
			sender = address;
		}
		/// <summary>
		/// Like the getters down to GetServiceText, reads the per-package list at the current
		/// packageIndex.
		/// </summary>
		public
		string GetPostageProvider() {
			return this.areasServed.GetText( packageIndex );
		}
		public
		string GetFlags() {
			return this.customsForms.GetText( packageIndex );
		}
		public
		string HasFlagAud() {
			return commitmentDays.Text();
		}
		public
		string HasFlagCnc() {
			return this.expressMail.GetText( packageIndex );
		}
		/// <summary>
		/// True when the machinable slot compares equal to true under CompareText. The RateV4,
		/// international and provider-1 requests all send this as the Machinable element.
		/// </summary>
		public
		bool HasFlagBnd() {
			return this.CompareText( this.machinable.GetText( packageIndex ), "true" ) == 0;
		}
		public
		string HasFlagBne() {
			return this.observations.GetText( packageIndex );
		}
		public
		string HasFlagBms() {
			return this.zones.GetText( packageIndex );
		}
		public
		string HasFlagMo() {
			return this.prohibitions.GetText( packageIndex );
		}
		/// <summary>
		/// In batch mode the country comes from recipientCountries at packageIndex; otherwise it
		/// comes from the recipient address. HasFlagMr uses the same split for the destination zip,
		/// and HasFlagMv uses it for the origin zip.
		/// </summary>
		public
		string HasFlagMu() {
			return multipleRates ? this.recipientCountries.GetText( packageIndex ) : recipient.CountryCode();
		}
		public
		string HasFlagMr() {
			return multipleRates ? this.recipientZips.GetText( packageIndex ) : recipient.ZipCode();
		}
		public
		int HasFlagMy() {
			return serviceTypes.GetInt( packageIndex );
		}
		public
		string HasFlagMq() {
			return this.restrictionTexts.GetText( packageIndex );
		}
		public
		string HasFlagMv() {
			return multipleRates ? senderZips.GetText( packageIndex ) : sender.ZipCode();
		}
		public
		string GetServiceText() {
			return this.contentValues.GetText( packageIndex );
		}
		public
		void SetMachinable( bool value ) {
			this.EnsureCapacity( this.machinable );
			this.machinable.SetText( packageIndex, value ? "True" : "False" );
		}
		public
		void SetRecipientZip( String zip ) {
			if( multipleRates ) {
				this.EnsureCapacity( this.recipientZips );
				this.recipientZips.SetText( packageIndex, zip );
			} else {
				recipient.SetZipCode( zip );
			}
		}
		public
		void SetServiceType( int serviceType ) {
			if( !( serviceType == 0 || ( serviceType >= 70 && !( serviceType > 84 ) ) ) ) {
				throw new MimeCore.EngineException( 528, "Invalid Service Type." );
			}
			this.EnsureCapacity( serviceTypes );
			serviceTypes.SetInt( packageIndex, serviceType );
		}
		public
		void ThrowOnErrorAt( String zip ) {
			if( multipleRates ) {
				this.EnsureCapacity( senderZips );
				senderZips.SetText( packageIndex, zip );
			} else {
				sender.SetZipCode( zip );
			}
		}
		public
		void GetXmlValue( String value ) {
			this.EnsureCapacity( this.contentValues );
			this.contentValues.SetText( packageIndex, value );
		}
		/// <summary>
		/// Makes slot packageIndex writable in batch mode; in single mode it does nothing. The list
		/// grows to the larger of Packages.Count() and packageIndex + 1. For example, with 3
		/// packages, a list of 1 and packageIndex 1, it resizes to 3; with packageIndex 5, it
		/// resizes to 6.
		/// </summary>
		private void EnsureCapacity( CodeList list ) {
			bool condition = !multipleRates;
			if( !condition ) {
				condition = packageIndex < list.Count();
				if( !condition ) {
					list.Resize( this.Packages.Count() > packageIndex + 1 ? this.Packages.Count() : packageIndex + 1 );
				}
			}
		}
		/// <summary>
		/// Empties the list and leaves one slot, the starting state of every per-package list.
		/// </summary>
		private void ResetList( CodeList list ) {
			list.Clear();
			list.Resize( 1 );
		}
		/// <summary>
		/// Maps mask bits to SpecialService codes for the RateV4 request. Bit 4 gives 5 when
		/// combined with bit 16; without bit 16 it gives 11 if the whole mask equals 70, else 1.
		/// Bit 16 alone gives 4. Example: services 70 (64 + 4 + 2) writes 11, then 6 for bit 2 and
		/// 7 for bit 64; services 20 (16 + 4) writes only 5.
		/// </summary>
		private void WriteSpecialServices( int services, XmlRequestWriter writer ) {
			writer.Append( "<SpecialServices>\r\n" );
			bool condition = ( services&1 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>0</SpecialService>\r\n" );
			}
			condition = ( services&4 ) == 0;
			if( !condition ) {
				condition = ( services&16 ) == 0;
				if( !condition ) {
					writer.Append( "<SpecialService>5</SpecialService>\r\n" );
				} else {
					condition = !( services == 70 );
					if( !condition ) {
						writer.Append( "<SpecialService>11</SpecialService>\r\n" );
					} else {
						writer.Append( "<SpecialService>1</SpecialService>\r\n" );
					}
				}
			} else {
				condition = ( services&16 ) == 0;
				if( !condition ) {
					writer.Append( "<SpecialService>4</SpecialService>\r\n" );
				}
			}
			condition = ( services&8 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>3</SpecialService>\r\n" );
			}
			condition = ( services&2 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>6</SpecialService>\r\n" );
			}
			condition = ( services&64 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>7</SpecialService>\r\n" );
			}
			condition = ( services&32 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>8</SpecialService>\r\n" );
			}
			condition = ( services&256 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>9</SpecialService>\r\n" );
			}
			condition = ( services&1024 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>13</SpecialService>\r\n" );
			}
			condition = ( services&2048 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>15</SpecialService>\r\n" );
			}
			condition = ( services&128 ) == 0;
			if( !condition ) {
				writer.Append( "<SpecialService>16</SpecialService>\r\n" );
			}
			writer.Append( "</SpecialServices>\r\n" );
		}
		/// <summary>
		/// Maps mask bits to ExtraService codes for the international request; bits not listed are
		/// ignored. Example: services 48 (32 + 16) writes ExtraService 0 and then 2.
		/// </summary>
		private void WriteExtraServices( int services, XmlRequestWriter writer ) {
			writer.Append( "<ExtraServices>\r\n" );
			bool condition = ( services&16 ) == 0;
			if( !condition ) {
				writer.Append( "<ExtraService>0</ExtraService>\r\n" );
			}
			condition = ( services&4 ) == 0;
			if( !condition ) {
				writer.Append( "<ExtraService>1</ExtraService>\r\n" );
			}
			condition = ( services&32 ) == 0;
			if( !condition ) {
				writer.Append( "<ExtraService>2</ExtraService>\r\n" );
			}
			condition = ( services&8 ) == 0;
			if( !condition ) {
				writer.Append( "<ExtraService>3</ExtraService>\r\n" );
			}
			condition = ( services&512 ) == 0;
			if( !condition ) {
				writer.Append( "<ExtraService>5</ExtraService>\r\n" );
			}
			condition = ( services&256 ) == 0;
			if( !condition ) {
				writer.Append( "<ExtraService>6</ExtraService>\r\n" );
			}
			writer.Append( "</ExtraServices>\r\n" );
		}
		/// <summary>
		/// Provider 1 takes its own single-package path. Otherwise the domestic RateV4 request is
		/// chosen when the recipient country is empty or US (or batch mode is on) and
		/// recipientCountries entry 0 is empty or US. Example: single mode with recipient country
		/// CA goes international; batch mode with entry 0 DE also goes international. Only entry 0
		/// decides the route for the whole batch.
		/// </summary>
		public void SubmitRateRequest() {
			bool condition = !( PostageProvider == 1 );
			if( !condition ) {
				this.RequestEndiciaRate();
			} else {
				// The first clause checks the single recipient address unless in batch mode; the
				// second checks the first batch country only in batch mode.
				condition = ( multipleRates || ( ( MimeCore.LicenseChecker )this ).TextLength( recipient.CountryCode() ) <= 0 || this.CompareText( recipient.CountryCode(), "US" ) == 0 ) && ( !( multipleRates && this.recipientCountries.Count() > 0 && this.recipientCountries.TextLength( 0 ) > 0 ) || this.CompareText( this.recipientCountries.GetText( 0 ), "US" ) == 0 );
				if( !condition ) {
					this.BuildIntlRateRequest();
				} else {
					this.BuildRateV4Request();
				}
			}
		}
		/// <summary>
		/// Writes one RateV4Request covering every package to send, validating each package as it
		/// goes, then sends it and hands the reply to ParseRateV4Response. A validation failure
		/// throws before anything is sent.
		/// </summary>
		public void BuildRateV4Request() {
			MimeCore.XmlRequestWriter writer;
			int packageCount, index;
			MimeCore.ExportRecord package;
			MimeCore.TextBuffer weight;
			String senderZip, recipientZip;
			bool isMachinable;
			int serviceType, services;
			// An empty UserId is rejected with EngineException 593 before any XML is built.
			bool condition = !( ( ( MimeCore.LicenseChecker )this ).TextLength( Settings.GetUserId() ) == 0 );
			if( !condition ) {
				throw new MimeCore.EngineException( 593, "UserId is a required property." );
			}
			writer = new MimeCore.XmlRequestWriter();
			writer.Append( "<RateV4Request USERID=\"" );
			writer.Append( Settings.GetUserId() );
			writer.Append( "\"" );
			// PASSWORD is added to the root tag only when a password is configured.
			condition = ( ( MimeCore.LicenseChecker )this ).TextLength( Settings.GetPassword() ) <= 0;
			if( !condition ) {
				writer.Append( " PASSWORD=\"" );
				writer.Append( Settings.GetPassword() );
				writer.Append( "\"" );
			}
			writer.Append( ">\r\n" );
			writer.WriteElement( "Revision", "2" );
			// In single mode only package 0 is sent, even if Packages holds more.
			packageCount = multipleRates ? this.Packages.Count() : 1;
			index = 0;
			while( index < packageCount ) {
				// Moving the cursor here makes HasFlagMv, HasFlagMr, HasFlagBnd and HasFlagMy read
				// this package's slots.
				packageIndex = index;
				package = (MimeCore.ExportRecord) this.Packages.GetItem( index );
				weight = new MimeCore.TextBuffer();
				senderZip = this.HasFlagMv();
				recipientZip = this.HasFlagMr();
				isMachinable = this.HasFlagBnd();
				serviceType = this.HasFlagMy();
				services = specialServices.GetInt( packageIndex );
				// Weight is the ounce total from ComputeWeight, with dimensional weight applied
				// when enabled.
				this.ComputeWeight( package, weight );
				condition = !( ( ( MimeCore.LicenseChecker )this ).TextLength( senderZip ) == 0 );
				if( !condition ) {
					throw new MimeCore.EngineException( 593, "Sender ZipCode is a required property." );
				}
				condition = !( ( ( MimeCore.LicenseChecker )this ).TextLength( recipientZip ) == 0 );
				if( !condition ) {
					throw new MimeCore.EngineException( 593, "Recipient ZipCode is a required property." );
				}
				// A zero result from both GetWeightPounds and GetWeightOunces is treated as a
				// missing weight.
				condition = base.GetWeightPounds( weight.Text() ) != 0 || this.GetWeightOunces( weight.Text() ) != 0;
				if( !condition ) {
					throw new MimeCore.EngineException( 593, "You must specify a weight for this package in format \"N lbs N oz\"." );
				}
				writer.Append( "<Package ID=\"" );
				writer.AppendInt( index );
				writer.Append( "\">\r\n" );
				writer.WriteOptionalElement( "Service", this.GetMailServiceName( serviceType ), true );
				// FirstClassMailType is added only for service type 71, using the package's
				// container code.
				condition = !( serviceType == 71 );
				if( !condition ) {
					writer.WriteOptionalElement( "FirstClassMailType", this.GetFirstClassMailType( package.FilingType() ), true );
				}
				writer.WriteOptionalElement( "ZipOrigination", senderZip, true );
				writer.WriteOptionalElement( "ZipDestination", recipientZip, true );
				writer.WriteNumberElement( "Pounds", base.GetWeightPounds( weight.Text() ), true );
				writer.WriteNumberElement( "Ounces", this.GetWeightOunces( weight.Text() ), true );
				writer.WriteOptionalElement( "Container", this.GetContainerName( package.FilingType() ), true );
				writer.WriteOptionalElement( "Size", base.GetSizeName( package.ErrorCount() ), true );
				// Dimensions are written when any of length, width or height is positive or girth
				// is positive. Girth is added only when positive.
				condition = package.LineCount() <= 0 && package.Priority() <= 0 && package.VersionNumber() <= 0 && !( package.SequenceNumber() > 0 );
				if( !condition ) {
					writer.WriteNumber( "Width", package.Priority() );
					writer.WriteNumber( "Length", package.LineCount() );
					writer.WriteNumber( "Height", package.VersionNumber() );
					condition = package.SequenceNumber() <= 0;
					if( !condition ) {
						writer.WriteNumber( "Girth", package.SequenceNumber() );
					}
				} else {
					// With no dimensions, a service type 72 package whose size code is 1 or more
					// is refused.
					condition = serviceType != 72 || package.ErrorCount() < 1;
					if( !condition ) {
						throw new MimeCore.EngineException( 593, "Dimensions are required for large and oversized Priority Mail packages." );
					}
				}
				// The SpecialServices block is omitted when the mask is zero or negative.
				condition = services <= 0;
				if( !condition ) {
					this.WriteSpecialServices( services, writer );
				}
				writer.WriteElement( "Machinable", isMachinable ? "TRUE" : "FALSE" );
				writer.Append( "</Package>\r\n" );
				index++;
			}
			writer.Append( "</RateV4Request>" );
			this.SendXmlRequest( writer.Text(), "RateV4" );
			this.ParseRateV4Response();
		}
		/// <summary>
		/// Rebuilds per-package state from the RateV4 reply: zips, weight, dimensions, flags, zone,
		/// restrictions and one rate list per package. Results, Restrictions, zones and
		/// restrictionTexts are cleared first, so a reply replaces all earlier results. The cursor
		/// ends at 0.
		/// </summary>
		public void ParseRateV4Response() {
			this.Results.Clear();
			this.ResetList( this.zones );
			this.ResetList( this.restrictionTexts );
			this.Restrictions.Clear();
			int packageCount = multipleRates ? this.Packages.Count() : 1;
			int index = 0;
			while( index < packageCount ) {
				packageIndex = index;
				MimeCore.ExportRecord package = (MimeCore.ExportRecord) this.Packages.GetItem( index );
				MimeCore.TextBuffer weight = new MimeCore.TextBuffer();
				this.ThrowFormatted( "/RateV4Response/Package[%i]/Error", index, RequestXml );
				// The returned zips are written back through the mode-aware setters, so single
				// mode updates the addresses.
				this.SetRecipientZip( this.GetXmlValueOf( "/RateV4Response/Package[%i]/ZipDestination", index, RequestXml ) );
				this.ThrowOnErrorAt( this.GetXmlValueOf( "/RateV4Response/Package[%i]/ZipOrigination", index, RequestXml ) );
				// The weight returns in the text form read by ComputeWeight; Pounds 2 and Ounces 5
				// become "2 lbs 5 oz".
				weight.AppendInt( this.GetXmlInt( "/RateV4Response/Package[%i]/Pounds", index, RequestXml ) );
				weight.Append( " lbs " );
				weight.AppendInt( this.GetXmlInt( "/RateV4Response/Package[%i]/Ounces", index, RequestXml ) );
				weight.Append( " oz" );
				package.SetDefaultFormat( weight.Text() );
				package.SetPriority( this.GetXmlInt( "/RateV4Response/Package[%i]/Width", index, RequestXml ) );
				package.SetLineCount( this.GetXmlInt( "/RateV4Response/Package[%i]/Length", index, RequestXml ) );
				package.SetVersionNumber( this.GetXmlInt( "/RateV4Response/Package[%i]/Height", index, RequestXml ) );
				package.SetSequenceNumber( this.GetXmlInt( "/RateV4Response/Package[%i]/Girth", index, RequestXml ) );
				// Anything other than TRUE, including an absent element, stores False.
				bool isMachinable = ( this.CompareText( this.GetXmlValueOf( "/RateV4Response/Package[%i]/Machinable", index, RequestXml ), "TRUE" ) == 0 ) ? true : false;
				this.SetMachinable( isMachinable );
				MimeCore.TextBuffer buffer = new MimeCore.TextBuffer();
				buffer.Assign( this.GetXmlValueOf( "/RateV4Response/Package[%i]/Size", index, RequestXml ) );
				int size = 0;
				// Size codes 0 to 3 are matched by name. The loop does not stop, so the last
				// matching code is kept; with no match, the package keeps its previous code.
				while( size < 4 ) {
					if( buffer.EqualsText( base.GetSizeName( size ) ) ) {
						package.SetErrorCount( size );
					}
					size++;
				}
				buffer.Assign( this.GetXmlValueOf( "/RateV4Response/Package[%i]/Container", index, RequestXml ) );
				int container = 0;
				// Container codes 0 to 44 are tried against GetContainerName. As with size, the
				// last match is kept.
				while( container < 45 ) {
					if( buffer.EqualsText( this.GetContainerName( container ) ) ) {
						package.SetFilingType( container );
					}
					container++;
				}
				buffer.Assign( this.GetXmlValueOf( "/RateV4Response/Package[%i]/FirstClassMailType", index, RequestXml ) );
				// A non-empty FirstClassMailType overrides the container code just found, using
				// ParseFirstClassMailType.
				if( buffer.Length() > 0 ) {
					package.SetFilingType( this.ParseFirstClassMailType( buffer.Text() ) );
				}
				// Both lists are grown before the writes at packageIndex, which matters in batch
				// mode where they were reset to one slot.
				this.EnsureCapacity( this.zones );
				this.EnsureCapacity( this.restrictionTexts );
				this.zones.SetText( packageIndex, this.GetXmlValueOf( "/RateV4Response/Package[%i]/Zone", index, RequestXml ) );
				this.restrictionTexts.SetText( packageIndex, this.GetXmlValueOf( "/RateV4Response/Package[%i]/Restriction/Restrictions", index, RequestXml ) );
				MimeCore.TextBuffer path = new MimeCore.TextBuffer();
				MimeCore.SettingsHolder restrictionHolder = new MimeCore.SettingsHolder();
				// Restriction nodes are collected only when the first one has text. The hand-built
				// paths use index + 1 because XPath positions start at 1.
				if( this.restrictionTexts.TextLength( packageIndex ) > 0 ) {
					int restrictionIndex = 0;
					path.Assign( "/RateV4Response/Package[" );
					path.AppendInt( index + 1 );
					path.Append( "]/Restriction/Restrictions[" );
					path.AppendInt( restrictionIndex + 1 );
					path.Append( "]" );
					while( RequestXml.HasPath( path.Text() ) ) {
						RequestXml.SelectPath( path.Text() );
						restrictionHolder.GetSettings().Append( RequestXml.NodeText() );
						restrictionIndex++;
						path.Assign( "/RateV4Response/Package[" );
						path.AppendInt( index + 1 );
						path.Append( "]/Restriction/Restrictions[" );
						path.AppendInt( restrictionIndex + 1 );
						path.Append( "]" );
					}
				}
				// Added even when empty, so Restrictions keeps one entry per package.
				this.Restrictions.Add( restrictionHolder );
				int postageIndex = 0;
				MimeCore.TextBuffer serviceName = new MimeCore.TextBuffer();
				MimeCore.ItemListHolder rates = new MimeCore.ItemListHolder();
				MimeCore.ObjectList rateList = rates.GetItems();
				path.Assign( "/RateV4Response/Package[" );
				path.AppendInt( index + 1 );
				path.Append( "]/Postage[" );
				path.AppendInt( postageIndex + 1 );
				path.Append( "]" );
				// Each Postage node becomes one CommodityLine; the loop ends at the first missing
				// position.
				while( RequestXml.HasPath( path.Text() ) ) {
					MimeCore.CommodityLine rate = new MimeCore.CommodityLine();
					serviceName.Clear();
					serviceName.Load( this.GetXmlFormatted( "/RateV4Response/Package[%i]/Postage[%i]/MailService", index, postageIndex, RequestXml ) );
					// Removes a sup tag pair but keeps its inner text. The first cut copies the
					// tagged run, including "</sup>" (6 characters), into supTag. The second cut,
					// starting after "<sup>" (5 characters), keeps the inner text, which then
					// replaces the run. For example, "A<sup>x</sup> B" becomes "Ax B".
					if( serviceName.IndexOf( "<sup>" ) >= 0 ) {
						MimeCore.TextBuffer supTag = new MimeCore.TextBuffer();
						buffer.Assign( serviceName.Text() );
						buffer.Substring( buffer.IndexOf( "<sup>" ), buffer.IndexOf( "</sup>" ) + 6 );
						supTag.Assign( buffer.Text() );
						buffer.Substring( buffer.IndexOf( "<sup>" )+5, buffer.IndexOf( "</sup>" ) );
						serviceName.Replace( supTag.Text(), buffer.Text() );
					}
					rate.SetServiceName( serviceName.Text() );
					rate.SetRate( this.GetXmlFormatted( "/RateV4Response/Package[%i]/Postage[%i]/Rate", index, postageIndex, RequestXml ) );
					buffer.Assign( path.Text() );
					buffer.Append( "/CommercialRate" );
					// An absent or empty CommercialRate is stored as 0.00.
					if( RequestXml.HasPath( buffer.Text() ) ) {
						String commercialRate = this.GetXmlValueFrom( buffer.Text(), RequestXml );
						rate.SetCommercialRate( ( ( MimeCore.LicenseChecker )this ).TextLength( commercialRate ) > 0 ? commercialRate : "0.00" );
					} else {
						rate.SetCommercialRate( "0.00" );
					}
					// A first attribute named CLASSID sets the class id and the service type
					// through MapDomesticClassId. Any other attribute, or an exception while
					// reading, leaves service type 0.
					try {
						RequestXml.SelectPath( path.Text() );
						String attributeName = RequestXml.AttributeName( 0 );
						if( attributeName == null ) {
							rate.SetServiceType( 0 );
						}
						if( ( ( MimeCore.LicenseChecker )this ).CompareNoCase( attributeName, "CLASSID" ) == 0 ) {
							rate.SetClassId( ( ( MimeCore.LicenseChecker )this ).ParseInt( RequestXml.AttributeValue( 0 ) ) );
							rate.SetServiceType( this.MapDomesticClassId( rate.ClassId() ) );
						} else {
							rate.SetServiceType( 0 );
						}
					} catch( Exception ) {
						rate.SetServiceType( 0 );
					}
					rateList.Add( rate );
					postageIndex++;
					path.Assign( "/RateV4Response/Package[" );
					path.AppendInt( index + 1 );
					path.Append( "]/Postage[" );
					path.AppendInt( postageIndex + 1 );
					path.Append( "]" );
				}
				// Added after each package, so Results entry i holds package i's rates.
				this.Results.Add( rates );
				index++;
			}
			// Resets the cursor so later per-package getters start at the first package.
			packageIndex = 0;
		}
		/// <summary>
		/// Builds and sends the IntlRateV2Request for every package to send, then parses the reply
		/// into the per-package international lists and Results. Unlike BuildRateV4Request, it
		/// checks neither UserId nor zips before sending.
		/// </summary>
		public void BuildIntlRateRequest() {
			MimeCore.XmlRequestWriter writer = new MimeCore.XmlRequestWriter();
			writer.Append( "<" );
			writer.Append( "IntlRateV2Request" );
			writer.Append( " USERID=\"" );
			writer.Append( Settings.GetUserId() );
			writer.Append( "\"" );
			bool condition = ( ( MimeCore.LicenseChecker )this ).TextLength( Settings.GetPassword() ) <= 0;
			if( !condition ) {
				writer.Append( " PASSWORD=\"" );
				writer.Append( Settings.GetPassword() );
				writer.Append( "\"" );
			}
			writer.Append( ">\r\n" );
			writer.WriteElement( "Revision", "2" );
			int packageCount = multipleRates ? this.Packages.Count() : 1;
			int index = 0;
			while( index < packageCount ) {
				packageIndex = index;
				MimeCore.ExportRecord package = (MimeCore.ExportRecord) this.Packages.GetItem( index );
				MimeCore.TextBuffer weight = new MimeCore.TextBuffer();
				bool isMachinable = this.HasFlagBnd();
				String contentValue = this.GetServiceText();
				// The destination country comes from recipientCountries in batch mode or the
				// recipient address otherwise, and is sent as a name through GetCountryName.
				String country = this.HasFlagMu();
				int services = specialServices.GetInt( index );
				this.ComputeWeight( package, weight );
				writer.Append( "<Package ID=\"" );
				writer.AppendInt( index );
				writer.Append( "\">\r\n" );
				writer.WriteNumberElement( "Pounds", base.GetWeightPounds( weight.Text() ), true );
				writer.WriteNumberElement( "Ounces", this.GetWeightOunces( weight.Text() ), true );
				writer.WriteElement( "Machinable", isMachinable ? "TRUE" : "FALSE" );
				writer.WriteOptionalElement( "MailType", this.GetIntlMailType( package.FilingType() ), true );
				writer.WriteOptionalElement( "ValueOfContents", contentValue, true );
				writer.WriteOptionalElement( "Country", this.GetCountryName( country ), true );
				// The container is sent empty for the REGULAR size. Otherwise code 26 is sent as
				// RECTANGULAR and any other code as NONRECTANGULAR.
				writer.WriteOptionalElement( "Container", this.GetIntlContainer( package.FilingType(), package.ErrorCount() ), true );
				writer.WriteOptionalElement( "Size", base.GetSizeName( package.ErrorCount() ), true );
				// All four dimensions are sent as numbers whether set or not.
				writer.WriteNumberElement( "Width", package.Priority(), true );
				writer.WriteNumberElement( "Length", package.LineCount(), true );
				writer.WriteNumberElement( "Height", package.VersionNumber(), true );
				writer.WriteNumberElement( "Girth", package.SequenceNumber(), true );
				// CommercialFlag Y is added when base.HasFlagMv() is true.
				condition = !base.HasFlagMv();
				if( !condition ) {
					writer.WriteElement( "CommercialFlag", "Y" );
				}
				condition = services <= 0;
				if( !condition ) {
					this.WriteExtraServices( services, writer );
				}
				writer.Append( "</Package>\r\n" );
				index++;
			}
			writer.Append( "</IntlRateV2Request>\r\n" );
			this.SendXmlRequest( writer.Text(), "IntlRateV2" );
			// The reply is parsed only after sending. These lists are reset here, so a reply
			// replaces all earlier international results.
			this.Results.Clear();
			this.ResetList( this.restrictionTexts );
			this.ResetList( this.prohibitions );
			this.ResetList( this.observations );
			this.ResetList( this.customsForms );
			this.ResetList( this.expressMail );
			this.ResetList( this.areasServed );
			// A reply with fewer packages than were sent still runs this loop packageCount times.
			int responseIndex = 0;
			while( responseIndex < packageCount ) {
				packageIndex = responseIndex;
				this.ThrowFormatted( "/IntlRateV2Response/Package[%i]/Error", responseIndex, RequestXml );
				// Each list is grown before its write at responseIndex, which equals packageIndex
				// here.
				this.EnsureCapacity( this.restrictionTexts );
				this.EnsureCapacity( this.prohibitions );
				this.EnsureCapacity( this.observations );
				this.EnsureCapacity( this.customsForms );
				this.EnsureCapacity( this.expressMail );
				this.EnsureCapacity( this.areasServed );
				this.restrictionTexts.SetText( responseIndex, this.GetXmlValueOf( "/IntlRateV2Response/Package[%i]/Restrictions", responseIndex, RequestXml ) );
				this.prohibitions.SetText( responseIndex, this.GetXmlValueOf( "/IntlRateV2Response/Package[%i]/Prohibitions", responseIndex, RequestXml ) );
				this.observations.SetText( responseIndex, this.GetXmlValueOf( "/IntlRateV2Response/Package[%i]/Observations", responseIndex, RequestXml ) );
				this.customsForms.SetText( responseIndex, this.GetXmlValueOf( "/IntlRateV2Response/Package[%i]/CustomsForms", responseIndex, RequestXml ) );
				this.expressMail.SetText( responseIndex, this.GetXmlValueOf( "/IntlRateV2Response/Package[%i]/ExpressMail", responseIndex, RequestXml ) );
				this.areasServed.SetText( responseIndex, this.GetXmlValueOf( "/IntlRateV2Response/Package[%i]/AreasServed", responseIndex, RequestXml ) );
				int serviceIndex = 0;
				MimeCore.TextBuffer path = new MimeCore.TextBuffer();
				path.Assign( "/IntlRateV2Response/Package[" );
				path.AppendInt( responseIndex + 1 );
				path.Append( "]/Service[" );
				path.AppendInt( serviceIndex + 1 );
				path.Append( "]" );
				MimeCore.ItemListHolder rates = new MimeCore.ItemListHolder();
				MimeCore.ObjectList rateList = rates.GetItems();
				MimeCore.TextBuffer buffer = new MimeCore.TextBuffer();
				// Each Service node becomes one CommodityLine; the loop ends at the first missing
				// position.
				while( RequestXml.HasPath( path.Text() ) ) {
					MimeCore.CommodityLine rate = new MimeCore.CommodityLine();
					rate.SetRate( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/Postage", responseIndex, serviceIndex, RequestXml ) );
					rate.SetCommitment( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/SvcCommitments", responseIndex, serviceIndex, RequestXml ) );
					rate.SetServiceName( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/SvcDescription", responseIndex, serviceIndex, RequestXml ) );
					rate.SetMaxDimensions( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/MaxDimensions", responseIndex, serviceIndex, RequestXml ) );
					rate.SetMaxWeight( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/MaxWeight", responseIndex, serviceIndex, RequestXml ) );
					rate.SetMailType( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/MailType", responseIndex, serviceIndex, RequestXml ) );
					rate.SetInsurance( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/Insurance", responseIndex, serviceIndex, RequestXml ) );
					rate.SetInsuranceComment( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/InsComment", responseIndex, serviceIndex, RequestXml ) );
					rate.SetIndemnityCoverage( this.GetXmlFormatted( "/IntlRateV2Response/Package[%i]/Service[%i]/ParcelIndemnityCoverage", responseIndex, serviceIndex, RequestXml ) );
					buffer.Assign( path.Text() );
					buffer.Append( "/CommercialPostage" );
					// An absent or empty CommercialPostage is stored as 0.00.
					if( RequestXml.HasPath( buffer.Text() ) ) {
						String commercialPostage = this.GetXmlValueFrom( buffer.Text(), RequestXml );
						rate.SetCommercialRate( ( ( MimeCore.LicenseChecker )this ).TextLength( commercialPostage ) > 0 ? commercialPostage : "0.00" );
					} else {
						rate.SetCommercialRate( "0.00" );
					}
					// A first attribute named ID sets the service type through MapIntlClassId. Any
					// other attribute, or an exception while reading, leaves service type 0.
					try {
						buffer.Assign( path.Text() );
						RequestXml.SelectPath( buffer.Text() );
						String attributeName = RequestXml.AttributeName( 0 );
						if( attributeName == null ) {
							rate.SetServiceType( 0 );
						}
						if( ( ( MimeCore.LicenseChecker )this ).CompareNoCase( attributeName, "ID" ) == 0 ) {
							rate.SetServiceType( this.MapIntlClassId( ( ( MimeCore.LicenseChecker )this ).ParseInt( RequestXml.AttributeValue( 0 ) ) ) );
						} else {
							rate.SetServiceType( 0 );
						}
					} catch( Exception ) {
						rate.SetServiceType( 0 );
					}
					rateList.Add( rate );
					serviceIndex++;
					path.Assign( "/IntlRateV2Response/Package[" );
					path.AppendInt( responseIndex + 1 );
					path.Append( "]/Service[" );
					path.AppendInt( serviceIndex + 1 );
					path.Append( "]" );
				}
				this.Results.Add( rates );
				responseIndex++;
			}
			// Resets the cursor so later per-package getters start at the first package.
			packageIndex = 0;
		}
		/// <summary>
		/// Prices package 0 only, as a form-posted PostageRateRequest, and replaces the rate list
		/// in Results entry 0 with one rate taken from the reply. It needs a non-zero service type
		/// and at least one package.
		/// </summary>
		private void RequestEndiciaRate() {
			packageIndex = 0;
			int serviceType = this.HasFlagMy();
			bool isMachinable = this.HasFlagBnd();
			int services = specialServices.GetInt( 0 );
			MimeCore.XmlRequestWriter writer;
			MimeCore.ExportRecord package;
			MimeCore.TextBuffer weight;
			MimeCore.ObjectList rates;
			MimeCore.CommodityLine rate;
			bool condition = !( serviceType == 0 );
			if( !condition ) {
				throw new MimeCore.EngineException( 528, "Invalid Service Type.  Endicia requires a specific service type." );
			}
			writer = new MimeCore.XmlRequestWriter();
			// Escaping follows EscapeXml, which ResetState sets to true.
			writer.SetEscape( EscapeXml );
			package = (MimeCore.ExportRecord) this.Packages.GetItem( 0 );
			weight = new MimeCore.TextBuffer();
			this.ComputeWeight( package, weight );
			writer.Assign( "<PostageRateRequest>\r\n" );
			// RequesterID falls back to RequesterId when no UserId is configured.
			condition = ( ( MimeCore.LicenseChecker )this ).TextLength( Settings.GetUserId() ) == 0;
			if( !condition ) {
				writer.WriteElement( "RequesterID", Settings.GetUserId() );
			} else {
				writer.WriteElement( "RequesterID", RequesterId.Text() );
			}
			writer.Append( "<CertifiedIntermediary>\r\n" );
			writer.WriteElement( "AccountID", Settings.GetAccountId() );
			writer.WriteElement( "PassPhrase", Settings.GetPassword() );
			writer.Append( "</CertifiedIntermediary>\r\n" );
			writer.WriteElement( "MailClass", this.GetMailServiceName( serviceType ) );
			writer.WriteElement( "Pricing", rateType.Text() );
			// WeightOz gets the integer ounce total from ComputeWeight, e.g. "40" for a 2 lbs 8 oz
			// package.
			writer.WriteElement( "WeightOz", weight.Text() );
			this.WriteMailpieceShape( writer, package );
			// MailpieceDimensions is written when any of length, width or height is non-zero;
			// girth is never sent here.
			condition = package.LineCount() == 0 && package.Priority() == 0 && package.VersionNumber() == 0;
			if( !condition ) {
				writer.Append( "<MailpieceDimensions>\r\n" );
				writer.WriteNumber( "Length", package.LineCount() );
				writer.WriteNumber( "Width", package.Priority() );
				writer.WriteNumber( "Height", package.VersionNumber() );
				writer.Append( "</MailpieceDimensions>\r\n" );
			}
			writer.WriteElement( "AutomationRate", automationRate ? "TRUE" : "FALSE" );
			writer.WriteElement( "Machinable", isMachinable ? "TRUE" : "FALSE" );
			// For service types 81 and 79, SortType and EntryFacility go through
			// WriteOptionalElement; for other types they go through WriteElement.
			condition = serviceType == 81 || serviceType == 79;
			if( !condition ) {
				writer.WriteElement( "SortType", this.GetSortTypeName( sortType ) );
				writer.WriteElement( "EntryFacility", this.GetEntryFacilityName( entryFacility ) );
			} else {
				writer.WriteOptionalElement( "SortType", this.GetSortTypeName( sortType ), true );
				writer.WriteOptionalElement( "EntryFacility", this.GetEntryFacilityName( entryFacility ), true );
			}
			writer.Append( "<Services>\r\n" );
			// Mask bit 1024 switches CertifiedMail on; bit 2 switches COD on.
			condition = ( services&1024 ) != 0;
			if( !condition ) {
				writer.WriteElement( "CertifiedMail", "OFF" );
			} else {
				writer.WriteElement( "CertifiedMail", "ON" );
			}
			condition = ( services&2 ) != 0;
			if( !condition ) {
				writer.WriteElement( "COD", "OFF" );
			} else {
				writer.WriteElement( "COD", "ON" );
			}
			writer.WriteElement( "InsuredMail", ( ( MimeCore.LicenseChecker )this ).TextLength( package.Destination() ) > 0 ? "ON" : "OFF" );
			condition = ( services&1024 ) == 0;
			if( !condition ) {
				writer.WriteElement( "DeliveryConfirmation", "ON" );
			}
			// An ItemCount of 0 writes DeliveryConfirmation OFF. Any other count writes
			// SignatureConfirmation, which is OFF for count 4 and ON otherwise.
			condition = package.ItemCount() != 0;
			if( !condition ) {
				writer.WriteElement( "DeliveryConfirmation", "OFF" );
			} else{
				writer.WriteElement( "SignatureConfirmation", package.ItemCount() == 4 ? "OFF" : "ON" );
			}
			condition = ( services&128 ) == 0;
			if( !condition ) {
				writer.WriteElement( "ElectronicReturnReceipt", "ON" );
			} else {
				writer.WriteElement( "ElectronicReturnReceipt", "OFF" );
			}
			condition = ( services&4 ) == 0;
			if( !condition ) {
				writer.WriteElement( "InsuredMail", "UspsOnline" );
			} else {
				writer.WriteElement( "InsuredMail", "OFF" );
			}
			// With bit 8 set, ItemCount 1 writes AdultSignatureRestrictedDelivery ON and any other
			// count writes RestrictedDelivery ON. Without bit 8, both are written OFF.
			condition = ( services&8 ) == 0;
			if( !condition ) {
				condition = !( package.ItemCount() == 1 );
				if( !condition ) {
					writer.WriteElement( "AdultSignatureRestrictedDelivery", "ON" );
				} else {
					writer.WriteElement( "RestrictedDelivery", "ON" );
				}
			} else {
				writer.WriteElement( "RestrictedDelivery", "OFF" );
				writer.WriteElement( "AdultSignatureRestrictedDelivery", "OFF" );
			}
			condition = ( services&32 ) == 0;
			if( !condition ) {
				writer.WriteElement( "ReturnReceipt", "ON" );
			} else {
				writer.WriteElement( "ReturnReceipt", "OFF" );
			}
			condition = ( services&2048 ) == 0;
			if( !condition ) {
				writer.WriteElement( "SignatureConfirmation", "ON" );
			} else {
				writer.WriteElement( "SignatureConfirmation", "OFF" );
			}
			condition = !( package.ItemCount() == 1 );
			if( !condition ) {
				writer.WriteElement( "AdultSignature", "ON" );
			} else {
				writer.WriteElement( "AdultSignature", "OFF" );
			}
			writer.Append( "</Services>\r\n" );
			writer.WriteElement( "Value", this.contentValues.GetText( 0 ) );
			writer.WriteElement( "FromPostalCode", sender.PostalCode() );
			writer.WriteElement( "ToPostalCode", recipient.PostalCode() );
			writer.WriteElement( "ToCountry", this.GetCountryName( recipient.CountryCode() ) );
			writer.Append( "</PostageRateRequest>\r\n" );
			// Status and ErrorMessage are the reply paths passed to SendFormRequest alongside the
			// request.
			this.SendFormRequest( "postageRateRequestXML", writer.Text(), "CalculatePostageRateXML", false, "/Status", "/ErrorMessage" );
			// Only slot 0 of zones is set, matching the single package sent.
			this.zones.SetText( 0, this.GetXmlText( "/PostageRateResponse", "/Zone" ) );
			// packageIndex is 0 here, so this is the holder ResetState seeded.
			rates = ( (MimeCore.ItemListHolder) this.Results.GetItem( packageIndex ) ).GetItems();
			rates.Clear();
			rate = new MimeCore.CommodityLine();
			rate.SetServiceName( base.GetXmlValue("/PostageRateResponse/Postage/MailService") );
			// The service type is recovered from the returned MailService text through
			// GetServiceTypeFromName.
			rate.SetServiceType( this.GetServiceTypeFromName( base.GetXmlValue("/PostageRateResponse/Postage/MailService") ) );
			rate.SetRate( base.GetXmlValue( "/PostageRateResponse/Postage/Rate" ) );
			rates.Add( rate );
		}
		/// <summary>
		/// Asks for delivery commitment between the single sender and recipient zips. The request
		/// type follows the current service type: 72, 70, or any other value. The returned zips and
		/// the commitment text are stored back. Provider 1 is refused with EngineException 528.
		/// </summary>
		public void BuildDomesticCommitmentRequest() {
			MimeCore.XmlRequestWriter writer;
			String requestName;
			bool condition = !( PostageProvider == 1 );
			if( !condition ) {
				throw new MimeCore.EngineException( 528, "Endicia does not support this functionality." );
			}
			writer = new MimeCore.XmlRequestWriter();
			requestName = "";
			condition = !( this.HasFlagMy() == 72 );
			if( !condition ) {
				requestName = "PriorityMailRequest";
			} else {
				condition = !( this.HasFlagMy() == 70 );
				if( !condition ) {
					requestName = "ExpressMailCommitmentRequest";
				} else {
					requestName = "StandardBRequest";
				}
			}
			writer.Append( "<" );
			writer.Append( requestName );
			writer.Append( " USERID=\"" );
			writer.Append( Settings.GetUserId() );
			writer.Append( "\" PASSWORD=\"" );
			writer.Append( Settings.GetPassword() );
			writer.Append( "\">" );
			// For service type 70, the element names use ZIP in capitals and an empty Date element
			// is added; the other types use Zip.
			condition = !( this.HasFlagMy() == 70 );
			if( !condition ) {
				writer.WriteElement( "OriginZIP", sender.ZipCode() );
				writer.WriteElement( "DestinationZIP", recipient.ZipCode() );
				writer.Append( "<Date></Date>" );
			} else {
				writer.WriteElement( "OriginZip", sender.ZipCode() );
				writer.WriteElement( "DestinationZip", recipient.ZipCode() );
			}
			writer.CloseTag( requestName );
			condition = !( this.HasFlagMy() == 72 );
			if( !condition ) {
				this.SendXmlRequest( writer.Text(), "PriorityMail" );
			} else {
				condition = !( this.HasFlagMy() == 70 );
				if( !condition ) {
					this.SendXmlRequest( writer.Text(), "ExpressMailCommitment" );
				} else {
					this.SendXmlRequest( writer.Text(), "StandardB" );
				}
			}
			// Service type 70 reads the CommitmentSequence and keeps the substring Substring(2, 3)
			// takes from it. The other types store the Days text as is.
			condition = !( this.HasFlagMy() == 70 );
			if( !condition ) {
				sender.SetZipCode( this.GetXmlText( "", "/OriginZIP" ) );
				recipient.SetZipCode( this.GetXmlText( "", "/DestinationZIP" ) );
				commitmentDays.Assign( this.GetXmlText( "", "/Commitment/CommitmentSequence" ) );
				commitmentDays.Substring( 2, 3 );
			} else {
				sender.SetZipCode( this.GetXmlText( "", "/OriginZip" ) );
				recipient.SetZipCode( this.GetXmlText( "", "/DestinationZip" ) );
				commitmentDays.Assign( this.GetXmlText( "", "/Days" ) );
			}
		}
		/// <summary>
		/// Returns every per-package list to one slot, clears packages, results and restrictions,
		/// and restores the defaults. The defaults are machinable True, service type 0, special
		/// services 0 and recipient country US. Results gets one empty holder, so GetCertify and
		/// RequestEndiciaRate can read entry 0 before any request.
		/// </summary>
		public override void ResetState() {
			this.ResetList( this.areasServed );
			automationRate = false;
			useDimensionalWeight = false;
			multipleRates = false;
			this.ResetList( this.customsForms );
			commitmentDays.Clear();
			this.ResetList( this.expressMail );
			packageIndex = 0;
			this.machinable.Clear();
			this.machinable.Append( "True" );
			this.ResetList( this.observations );
			this.Packages.Clear();
			this.Results.Clear();
			this.ResetList( this.zones );
			this.ResetList( this.prohibitions );
			specialServices.Clear();
			specialServices.AppendInt( 0 );
			recipient.Reset();
			serviceTypes.Clear();
			serviceTypes.AppendInt( 0 );
			this.ResetList( this.restrictionTexts );
			sender.Reset();
			sortType = 0;
			this.ResetList( this.contentValues );
			this.ResetList( senderZips );
			this.ResetList( this.recipientZips );
			this.ResetList( this.recipientCountries );
			// Seeding US keeps SubmitRateRequest on the domestic route in batch mode until a
			// caller sets another country.
			this.recipientCountries.SetText( 0, "US" );
			MimeCore.ItemListHolder holder = new MimeCore.ItemListHolder();
			this.Results.Add( holder );
			this.Restrictions.Clear();
			// EscapeXml is set after the base reset, so this value is the one in force afterwards.
			base.ResetState();
			EscapeXml = true;
		}
		/// <summary>
		/// Turns a service type into the text the chosen provider expects: mixed-case names for
		/// provider 1 and upper-case names otherwise. Types one provider does not use, and unlisted
		/// values, return an empty string.
		/// </summary>
		private String GetMailServiceName( int serviceType ) {
			bool condition;
			switch( serviceType ) {
				case 70:
					condition = !( PostageProvider == 1 );
					if( !condition ) {
						return "Express";
					}
					// For type 70 the checks run in this order. base.HasFlagMq() together with
					// base.HasFlagMv() wins over base.HasFlagBms() with base.HasFlagMv(), which
					// wins over base.HasFlagMv() alone, then HasFlagMq alone, then HasFlagBms
					// alone.
					condition = !base.HasFlagMq() || !base.HasFlagMv();
					if( !condition ) {
						return "EXPRESS SH COMMERCIAL";
					}
					condition = !base.HasFlagBms() || !base.HasFlagMv();
					if( !condition ) {
						return "EXPRESS HFP COMMERCIAL";
					}
					condition = !base.HasFlagMv();
					if( !condition ) {
						return "EXPRESS COMMERCIAL";
					}
					condition = !base.HasFlagMq();
					if( !condition ) {
						return "EXPRESS SH";
					}
					condition = !base.HasFlagBms();
					if( !condition ) {
						return "EXPRESS HFP";
					}
					return "EXPRESS";
				case 72:
					condition = !( PostageProvider == 1 );
					if( !condition ) {
						return "Priority";
					}
					condition = !base.HasFlagMv();
					if( !condition ) {
						return base.HasFlagBms() ? "PRIORITY HFP COMMERCIAL" : "PRIORITY COMMERCIAL";
					}
					return "PRIORITY";
				case 71:
					condition = !( PostageProvider == 1 );
					if( !condition ) {
						return "First";
					}
					condition = !base.HasFlagMv();
					if( !condition ) {
						return base.HasFlagBms() ? "FIRST CLASS HFP COMMERCIAL" : "FIRST CLASS COMMERCIAL";
					}
					return "FIRST CLASS";
				case 73:
					// Type 73 sends STANDARD POST when UseStandardPost is true, else PARCEL.
					return PostageProvider == 1 ? "ParcelPost" : ( UseStandardPost ? "STANDARD POST" : "PARCEL" );
				case 75:
					return PostageProvider == 1 ? "MediaMail" : "MEDIA";
				case 76:
					return PostageProvider == 1 ? "LibraryMail" : "LIBRARY";
				case 0:
					return PostageProvider == 1 ? "" : "ALL";
				case 77:
					return PostageProvider == 1 ? "" : "ONLINE";
				case 79:
					return PostageProvider == 1 ? "ParcelSelect" : "";
				case 80:
					return PostageProvider == 1 ? "CriticalMail" : "";
				case 81:
					return PostageProvider == 1 ? "StandardMail" : "";
				case 82:
					return PostageProvider == 1 ? "ExpressMailInternational" : "";
				case 84:
					return PostageProvider == 1 ? "PriorityMailInternational" : "";
				case 83:
					return PostageProvider == 1 ? "FirstClassMailInternational" : "";
				case 74:
					break;
				case 78:
					break;
			}
			return "";
		}
		/// <summary>
		/// Maps a returned service name to a service type by testing prefixes and substrings in a
		/// fixed order; the first hit wins. For example, any name starting with Priority Mail
		/// returns 72 at the first test. A name matching nothing returns 0.
		/// </summary>
		private int GetServiceTypeFromName( String name ) {
			MimeCore.TextBuffer buffer = new MimeCore.TextBuffer();
			buffer.Assign( name );
			bool condition = !buffer.StartsWith( "Priority Mail" );
			if( !condition ) {
				return 72;
			} else {
				condition = !buffer.StartsWith( "First-Class Mail" );
				if( !condition ) {
					return 71;
				} else {
					condition = !buffer.StartsWith( "Parcel Post" );
					if( !condition ) {
						return 73;
					} else {
						condition = !buffer.StartsWith( "Media Mail" );
						if( !condition ) {
							return 75;
						} else {
							condition = !buffer.StartsWith( "Library Mail" );
							if( !condition ) {
								return 76;
							} else {
								condition = !buffer.StartsWith( "Express Mail" ) && !buffer.StartsWith( "Priority Mail Express" );
								if( !condition ) {
									return 70;
								} else {
									condition = !buffer.Contains( "Express Mail International" ) && !buffer.Contains( "Priority Mail Express International" );
									if( !condition ) {
										return 82;
									} else {
										condition = !buffer.Contains( "Priority Mail International" );
										if( !condition ) {
											return 84;
										} else {
											condition = !buffer.Contains( "First Class Mail International" ) && !buffer.Contains( "First Class Package International" );
											if( !condition ) {
												return 83;
											} else {
												return 0;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Translates a RateV4 CLASSID into this class's service types 70 to 73, 75 or 76; ids not
		/// listed map to 0.
		/// </summary>
		private int MapDomesticClassId( int classId ) {
			switch( classId ) {
				case 0:
					return 71;
				case 1:
					return 72;
				case 2:
					return 70;
				case 3:
					return 70;
				case 4:
					return 73;
				case 6:
					return 75;
				case 7:
					return 76;
				case 12:
					return 71;
				case 13:
					return 70;
				case 16:
					return 72;
				case 17:
					return 72;
				case 18:
					return 72;
				case 19:
					return 71;
				case 22:
					return 72;
				case 23:
					return 70;
				case 25:
					return 70;
				case 27:
					return 70;
				case 28:
					return 72;
				case 29:
					return 72;
				case 30:
					return 72;
				case 31:
					return 72;
				case 32:
					return 72;
				case 33:
					return 72;
				case 34:
					return 72;
				case 35:
					return 72;
				case 36:
					return 72;
				case 37:
					return 72;
				case 38:
					return 72;
				case 39:
					return 72;
				case 40:
					return 72;
				case 41:
					return 72;
				case 42:
					return 72;
				case 43:
					return 72;
				case 44:
					return 72;
				case 45:
					return 72;
				case 46:
					return 72;
				case 47:
					return 72;
				case 48:
					return 72;
				case 49:
					return 72;
				case 50:
					return 72;
				case 53:
					return 71;
				case 55:
					return 70;
				case 56:
					return 70;
				case 57:
					return 70;
				case 58:
					return 72;
				case 59:
					return 72;
				case 61:
					return 71;
				case 62:
					return 70;
				case 63:
					return 70;
				case 64:
					return 70;
				default:
					return 0;
			}
		}
		/// <summary>
		/// Translates an international service ID into service types 78, 82, 83 or 84; ids not
		/// listed map to 0.
		/// </summary>
		private int MapIntlClassId( int classId ) {
			switch( classId ) {
				case 1:
					return 82;
				case 2:
					return 84;
				case 4:
					return 78;
				case 5:
					return 78;
				case 6:
					return 78;
				case 7:
					return 78;
				case 8:
					return 84;
				case 9:
					return 84;
				case 10:
					return 82;
				case 11:
					return 84;
				case 12:
					return 78;
				case 13:
					return 83;
				case 14:
					return 83;
				case 15:
					return 83;
				case 16:
					return 84;
				case 17:
					return 82;
				case 18:
					return 84;
				case 19:
					return 84;
				case 20:
					return 84;
				case 21:
					return 83;
				case 22:
					return 84;
				case 23:
					return 84;
				case 24:
					return 84;
				case 25:
					return 84;
				case 26:
					return 82;
				case 27:
					return 82;
				default:
					return 0;
			}
		}
		/// <summary>
		/// Container code to RateV4 Container text. Code 0 and the codes with no name return an
		/// empty string, which WriteOptionalElement is given as is.
		/// </summary>
		private String GetContainerName( int container ) {
			switch( container ) {
				case 0:
					return "";
				case 31:
					return "VARIABLE";
				case 4:
					return "FLAT RATE ENVELOPE";
				case 5:
					return "LEGAL FLAT RATE ENVELOPE";
				case 6:
					return "PADDED FLAT RATE ENVELOPE";
				case 7:
					return "GIFT CARD FLAT RATE ENVELOPE";
				case 10:
					return "SM FLAT RATE ENVELOPE";
				case 8:
					return "WINDOW FLAT RATE ENVELOPE";
				case 18:
					return "FLAT RATE BOX";
				case 19:
					return "SM FLAT RATE BOX";
				case 20:
					return "MD FLAT RATE BOX";
				case 21:
					return "LG FLAT RATE BOX";
				case 24:
					return "REGIONALRATEBOXA";
				case 25:
					return "REGIONALRATEBOXB";
				case 26:
					return "RECTANGULAR";
				case 27:
					return "NONRECTANGULAR";
				case 1 :
					break;
				case 2 :
					break;
				case 3 :
					break;
				case 9 :
					break;
				case 11 :
					break;
				case 12 :
					break;
				case 13 :
					break;
				case 14 :
					break;
				case 15 :
					break;
				case 16 :
					break;
				case 17 :
					break;
				case 22 :
					break;
				case 23 :
					break;
			}
			return "";
		}
		private String GetIntlContainer( int container, int size ) {
			if( this.CompareText( base.GetSizeName( size ), "REGULAR" ) == 0 )
				return "";
			return container == 26 ? "RECTANGULAR" : "NONRECTANGULAR";
		}
		/// <summary>
		/// Gives the FirstClassMailType text for container codes 2, 31 and 3;
		/// ParseFirstClassMailType maps the same three texts back, so the pair round-trips.
		/// </summary>
		private String GetFirstClassMailType( int container ) {
			switch( container ) {
				case 2:
					return "LETTER";
				case 31:
					return "PARCEL";
				case 3:
					return "FLAT";
			}
			return "";
		}
		/// <summary>
		/// Texts other than the three listed map to 0.
		/// </summary>
		private int ParseFirstClassMailType( String type ) {
			bool condition = !( this.CompareText( type, "LETTER" ) == 0 );
			if( !condition ) {
				return 2;
			} else {
				condition = !( this.CompareText( type, "PARCEL" ) == 0 );
				if( !condition ) {
					return 31;
				} else {
					condition = !( this.CompareText( type, "FLAT" ) == 0 );
					if( !condition ) {
						return 3;
					} else {
						return 0;
					}
				}
			}
		}
		/// <summary>
		/// Container codes 18 to 21 share FlatRate; code 2 and unlisted codes fall through to All.
		/// </summary>
		private String GetIntlMailType( int container ) {
			switch( container ) {
				case 31:
					return "Package";
				case 1:
					return "Postcards or aerogrammes";
				case 3:
					return "LargeEnvelope";
				case 4:
					return "Envelope";
				case 18:
				case 19:
				case 20:
				case 21:
					return "FlatRate";
				case 2 :
					break;
			}
			return "All";
		}
		private String GetSortTypeName( int value ) {
			switch( value ) {
				case 1:
					return "BMC";
				case 2:
					return "FiveDigit";
				case 3:
					return "MixedBMC";
				case 4:
					return "Nonpresorted";
				case 5:
					return "Presorted";
				case 6:
					return "SCF";
				case 7:
					return "SinglePiece";
				case 8:
					return "ThreeDigit";
				default:
					return "";
			}
		}
		private String GetEntryFacilityName( int value ) {
			switch( value ) {
				case 1:
					return "DBMC";
				case 2:
					return "DDU";
				case 3:
					return "DSCF";
				case 4:
					return "OBMC";
				case 5:
					return "Other";
				default:
					return "";
			}
		}
		/// <summary>
		/// Dimensional weight from length times width times height divided by 194, rounded up to a
		/// whole number, then multiplied by 16 for comparison with the ounce total in
		/// ComputeWeight. Example: 12 by 10 by 8 gives 960 / 194 = 4.95, rounded up to 5, returning
		/// 80. Exactly 194 returns 16; any zero dimension returns 0.
		/// </summary>
		private int GetDimensionalWeight( MimeCore.ExportRecord package ) {
			float pounds = (float) package.LineCount() * (float) package.Priority() * package.VersionNumber() / 194f;
			int rounded = (int) pounds;
			if( pounds - rounded > 0f ) {
				rounded++;
			}
			return rounded * 16;
		}
		/// <summary>
		/// Writes the package's ounce total, parsed from its DefaultFormat weight text, into weight
		/// as a bare integer. When useDimensionalWeight is on, the larger of the two is used.
		/// Example: a 40-ounce package with dimensional weight 80 is written as 80.
		/// </summary>
		private void ComputeWeight( MimeCore.ExportRecord package, MimeCore.TextBuffer weight ) {
			weight.Clear();
			int ounces = this.GetTotalOunces( package.DefaultFormat() );
			bool condition = !useDimensionalWeight;
			if( !condition ) {
				int dimensional = this.GetDimensionalWeight( package );
				condition = dimensional <= ounces;
				if( !condition ) {
					ounces = dimensional;
				}
			}
			weight.AppendInt( ounces );
		}
		/// <summary>
		/// Handles this class's named properties, returning their value for a get and storing the
		/// value for a set. Names not listed go to the base class. A set, or a get on a read-only
		/// name, falls through to return an empty string.
		/// </summary>
		protected internal override String ProcessRequest( MimeCore.FieldReader field ) {
			if( field.IsNamed( "CommercialRate" ) ) {
				if( field.IsGet() ) {
					// The rate is chosen by the field's own index within the current package's
					// rate list; an out-of-range index returns 0.00.
					int index = field.Index();
					MimeCore.ObjectList rates = ( (MimeCore.ItemListHolder) this.Results.GetItem( packageIndex ) ).GetItems();
					if( index < 0 || index >= rates.Count() )
						return "0.00";
					MimeCore.CommodityLine rate = (MimeCore.CommodityLine) rates.GetItem( index );
					return rate.CommercialRate();
				}
			} else if( field.IsNamed( "RateType" ) ) {
				if( field.IsGet() ) {
					return rateType.Text();
				}
				rateType.Assign( field.Value() );
			} else if( field.IsNamed( "SortType" ) ) {
				if( field.IsGet() ) {
					return "" + sortType;
				}
				sortType = field.IntValue();
			} else if( field.IsNamed( "EntryFacility" ) ) {
				if( field.IsGet() ) {
					return "" + entryFacility;
				}
				entryFacility = field.IntValue();
			} else if( field.IsNamed( "RatesSpecialServices" ) ) {
				if( field.IsGet() ) {
					// The mask is returned as text through FormatFlags, and a set grows the list
					// first so slot packageIndex exists in batch mode.
					return MimeCore.LicenseChecker.FormatFlags( specialServices.GetInt( packageIndex ) );
				}
				this.EnsureCapacity( specialServices );
				specialServices.SetInt( packageIndex, field.IntValue() );
			} else if( field.IsNamed( "ServiceClassId" ) ) {
				if( field.IsGet() ) {
					MimeCore.ObjectList rates = ( (MimeCore.ItemListHolder) this.Results.GetItem( packageIndex ) ).GetItems();
					return "" + ( (MimeCore.CommodityLine) rates.GetItem( field.Index() ) ).ClassId();
				}
			} else if( field.IsNamed( "DimensionalWeight" ) ) {
				if( field.IsGet() ) {
					// Uses the field's index into Packages, not packageIndex; an out-of-range
					// index returns an empty string.
					int index = field.Index();
					if( index < 0 || index >= this.Packages.Count() )
						return "";
					MimeCore.ExportRecord package = (MimeCore.ExportRecord) this.Packages.GetItem( index );
					return this.GetDimensionalWeight( package ) + "";
				}
			} else if( field.IsNamed( "UseDimensionalWeight" ) ) {
				if( field.IsGet() ) {
					return useDimensionalWeight ? "True" : "False";
				}
				useDimensionalWeight = field.BoolValue();
			} else if( field.IsNamed( "MultipleRates" ) ) {
				if( field.IsGet() ) {
					return multipleRates ? "True" : "False";
				}
				// Changing the mode does not resize existing lists; EnsureCapacity grows them on
				// the next per-package write.
				multipleRates = field.BoolValue();
			} else if( field.IsNamed( "ServicePackageIndex" ) ) {
				if( field.IsGet() ) {
					return "" + packageIndex;
				}
				packageIndex = field.IntValue();
			} else if( field.IsNamed( "SenderZipCode" ) ) {
				// The list is grown before the get as well, so reading a new index in batch mode
				// adds slots.
				this.EnsureCapacity( senderZips );
				if( field.IsGet() ) {
					return senderZips.GetText( packageIndex );
				}
				senderZips.SetText( packageIndex, field.TextValue() );
			} else if( field.IsNamed( "RecipientZipCode" ) ) {
				this.EnsureCapacity( this.recipientZips );
				if( field.IsGet() ) {
					return this.recipientZips.GetText( packageIndex );
				}
				this.recipientZips.SetText( packageIndex, field.TextValue() );
			} else if( field.IsNamed( "RecipientCountryCode" ) ) {
				this.EnsureCapacity( this.recipientCountries );
				if( field.IsGet() ) {
					return this.recipientCountries.GetText( packageIndex );
				}
				this.recipientCountries.SetText( packageIndex, field.TextValue() );
			} else if( field.IsNamed( "RestrictionsCount" ) ) {
				if( field.IsGet() ) {
					// Before any RateV4 reply has been parsed, Restrictions is empty, so the count
					// reads 0.
					if( packageIndex >= this.Restrictions.Count() )
						return "0";
					return "" + ( (MimeCore.SettingsHolder) this.Restrictions.GetItem( packageIndex ) ).GetSettings().Count();
				}
			} else if( field.IsNamed( "Restrictions" ) ) {
				if( field.IsGet() ) {
					if( packageIndex >= this.Restrictions.Count() )
						return "";
					MimeCore.CodeList restrictionList = ( (MimeCore.SettingsHolder) this.Restrictions.GetItem( packageIndex ) ).GetSettings();
					// The field index picks one restriction text of the current package; past the
					// end, an empty string is returned.
					int index = field.Index();
					if( index>=restrictionList.Count() )
						return "";
					return restrictionList.GetText( index );
				}
			} else {
				return base.ProcessRequest( field );
			}
			return "";
		}
	}
}
