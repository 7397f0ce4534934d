/*
 * Maps named configuration settings onto this builder's per-gateway state, and turns payment
 * operations into dispatched transactions. RenderField walks a chain of name tests, and a match
 * either reads or writes one stored value. A few names instead check the gateway code, set a
 * temporary flag or a Keys slot, call DispatchTransaction, and restore the flag or slot in a
 * finally block. The public operations each store a transaction type code, plus any transaction
 * id, amount or auth code they are given, and then call DispatchTransaction, so the settings they
 * rely on must be written first. BuildTxnXml reads the last gateway response and the card fields
 * back into an XML summary held in the shared diagnostics buffer.
 */
using System;
using System.Text;
namespace PaymentGateway {
internal partial class GatewayRequestBuilder : GatewayConfigurator {
	/// <summary>
	/// Handles one configuration request: request.Is picks the setting by name and IsWrite picks
	/// the direction. Reads return the stored value as text, with booleans as True or False and
	/// integers built by string concatenation. Writes store the parsed value and return an empty
	/// string. Names are tested in a fixed order and the first match wins. A name that matches no
	/// branch here, and a write to QBXMLAggregate, goes to base.RenderField, so settings handled by
	/// the base class still work.
	/// </summary>
	protected internal override string RenderField(PropertyRequest request) {
		// Each test stores the negated condition in flag, so !flag means the name matched or the
		// request is a write, and the else branch is the path to the next test.
		bool flag = !request.Is("AllowPartialAuths");
		if (!flag) {
			flag = !request.IsWrite();
			if (!flag) {
				return this.GetAllowPartialAuths() ? "True" : "False";
			} else {
				this.SetAllowPartialAuths(request.GetBool());
				return "";
			}
		} else {
			flag = !request.Is("ApplePayData");
			if (!flag) {
				flag = !request.IsWrite();
				if (!flag) {
					return this.GetApplePayData();
				} else {
					this.SetApplePayData(request.GetString());
					return "";
				}
			} else {
				flag = !request.Is("ApplePayDescriptor");
				if (!flag) {
					flag = !request.IsWrite();
					if (!flag) {
						return this.GetApplePayDescriptor();
					} else {
						this.SetApplePayDescriptor(request.GetString());
						return "";
					}
				} else {
					flag = !request.Is("AuthenticationStatus");
					if (!flag) {
						flag = !request.IsWrite();
						if (!flag) {
							return this.GetAuthenticationStatus();
						} else {
							this.SetAuthenticationStatus(request.GetString());
							return "";
						}
					} else {
						flag = !request.Is("CardholderPresentCode");
						if (!flag) {
							flag = !request.IsWrite();
							if (!flag) {
								return this.GetCardholderPresentCode();
							} else {
								this.SetCardholderPresentCode(request.GetString());
								return "";
							}
						} else {
							flag = !request.Is("CardIssueNumber");
							if (!flag) {
								flag = !request.IsWrite();
								if (!flag) {
									return this.GetCardIssueNumber();
								} else {
									this.SetCardIssueNumber(request.GetString());
									return "";
								}
							} else {
								flag = !request.Is("CardStartMonth");
								if (!flag) {
									flag = !request.IsWrite();
									if (!flag) {
										return this.GetCardStartMonth();
									} else {
										this.SetCardStartMonth(request.GetString());
										return "";
									}
								} else {
									flag = !request.Is("CardStartYear");
									if (!flag) {
										flag = !request.IsWrite();
										if (!flag) {
											return this.GetCardStartYear();
										} else {
											this.SetCardStartYear(request.GetString());
											return "";
										}
									} else {
										flag = !request.Is("CAVV");
										if (!flag) {
											flag = !request.IsWrite();
											if (!flag) {
												return this.GetCavv();
											} else {
												this.SetCavv(request.GetString());
												return "";
											}
										} else {
											flag = !request.Is("CAVVResponse");
											if (!flag) {
												flag = !request.IsWrite();
												if (!flag) {
													return this.GetCavvResponse();
												} else {
													// CAVVResponse has no setter, so a write is accepted
													// and discarded: it returns an empty string and
													// raises no error.
													return "";
												}
											} else {
												flag = !request.Is("ConvenienceFee");
												if (!flag) {
													flag = !request.IsWrite();
													if (!flag) {
														return this.GetConvenienceFee();
													} else {
														this.SetConvenienceFee(request.GetString());
														return "";
													}
												} else {
													flag = !request.Is("DynamicDescriptor");
													if (!flag) {
														flag = !request.IsWrite();
														if (!flag) {
															return this.GetDynamicDescriptor();
														} else {
															this.SetDynamicDescriptor(request.GetString());
															return "";
														}
													} else {
														flag = !request.Is("ECI");
														if (!flag) {
															flag = !request.IsWrite();
															if (!flag) {
																return this.GetEci();
															} else {
																this.SetEci(request.GetString());
																return "";
															}
														} else {
															flag = !request.Is("MerchantCode");
															if (!flag) {
																flag = !request.IsWrite();
																if (!flag) {
																	return this.GetMerchantCode();
																} else {
																	this.SetMerchantCode(request.GetString());
																	return "";
																}
															} else {
																flag = !request.Is("QBXMLAggregate");
																if (!flag) {
																	// Only reads are handled here. A write to
																	// QBXMLAggregate has no branch, skips the else block
																	// below, and falls through to base.RenderField at
																	// the end.
																	flag = !request.IsWrite();
																	if (!flag) {
																		// The aggregate is rebuilt from the current response
																		// and card fields on every read; no earlier result
																		// is kept.
																		return this.BuildTxnXml();
																	}
																} else {
																	// From here on, each branch returns from inside its
																	// own if, so a name that does not match drops
																	// straight to the next test instead of nesting
																	// deeper.
																	flag = !request.Is("UserId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetUserId();
																		}
																		this.SetMyVirtualMerchantUserId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("ValidateCardNumber");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			// This setting is the inverse of CardData's disabled
																			// flag: a read returns True while validation is
																			// enabled.
																			return CardData.IsValidationDisabled() ? "False" : "True";
																		}
																		// Writing True clears the disabled flag, turning
																		// validation on, and writing False sets it, turning
																		// validation off.
																		flag = request.GetBool();
																		if (!flag)	CardData.SetValidationDisabled(true); else CardData.SetValidationDisabled(false);
																		return "";
																	}
																	flag = !request.Is("XID");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetXid();
																		}
																		this.SetXid(request.GetString());
																		return "";
																	}
																	flag = !request.Is("AuthNetCIMProfileId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetAuthNetCimProfileId();
																		}
																		this.SetAuthNetCimProfileId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("AuthNetCIMPaymentProfileId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetAuthNetCimPaymentProfileId();
																		}
																		this.SetAuthNetCimPaymentProfileId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("AuthNetCIMShippingAddressId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetAuthNetCimShippingAddressId();
																		}
																		this.SetAuthNetCimShippingAddressId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("BarclayKeepTransactionOpen");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetBarclayKeepTransactionOpen() ? "True" : "False";
																		}
																		this.SetBarclayKeepTransactionOpen(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("BarclayPartialRefund");
																	if (!flag) {
																		// Only gateway codes 69 and 29 accept this setting.
																		// Any other gateway throws error 593 on both read
																		// and write, because the check runs before IsWrite.
																		flag = ((PaymentGatewayBase)this).GetGatewayCode() == 69 || ((PaymentGatewayBase)this).GetGatewayCode() == 29;
																		if (!flag) throw new EngineException(593, "The BarclayPartialRefund configuration setting is only available for the Barclay and Ogone gateways.");
																		flag = !request.IsWrite();
																		if (!flag) {
																			// A read reports True only when Keys slot 3 equals
																			// RFD, compared without regard to case. Any other
																			// value, RFS included, reads as False.
																			flag = !(this.CompareNoCase(base.Keys.GetItem(3), "RFD") == 0);
																			if (!flag) {
																				return "True";
																			}
																			return "False";
																		}
																		flag = !request.GetBool();
																		// Writing True stores RFD in Keys slot 3 and writing
																		// False stores RFS. SagePayRepeat and its finally
																		// block also write this slot, so it holds whichever
																		// value was written last.
																		if (!flag)	base.Keys.SetItem(3, "RFD"); else base.Keys.SetItem(3, "RFS");
																		return "";
																	}
																	flag = !request.Is("CyberSourceAuthToken");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetCyberSourceAuthToken();
																		}
																		this.SetCyberSourceAuthToken(request.GetString());
																		return "";
																	}
																	flag = !request.Is("CyberSourceProfileID");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetCyberSourceProfileId();
																		}
																		this.SetCyberSourceProfileId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("CyberSourceVoidMode");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			// isVoidRequest is reported as Reverse when true and
																			// as Void when false.
																			return isVoidRequest ? "Reverse" : "Void";
																		}
																		// Only Reverse or Void, matched without regard to
																		// case, are accepted. Any other text throws error
																		// 593 and leaves isVoidRequest as it was. For
																		// example, writing reverse sets it to true and
																		// writing VOID sets it to false.
																		flag = !(this.CompareNoCase(request.GetString(), "Reverse") == 0);
																		if (!flag) isVoidRequest = true; else {
                                                                            flag = !(this.CompareNoCase(request.GetString(), "Void") == 0);
                                                                            if (!flag) isVoidRequest = false; else throw new EngineException(593, "Unknown config setting.");
                                                                        }
																		return "";
																	}
																	flag = !request.Is("CyberSourceXMLEscape");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetCyberSourceXmlEscape() ? "True" : "False";
																		}
																		this.SetCyberSourceXmlEscape(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("DataCash3DSCardholderRegistered");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetDataCash3DSCardholderRegistered();
																		}
																		this.SetDataCash3DSCardholderRegistered(request.GetString());
																		return "";
																	}
																	flag = !request.Is("DataCashAuthOnlyFinality");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetDataCashAuthOnlyFinality();
																		}
																		// An empty write resets the setter's value to an
																		// empty string. Any other text goes through GetBool
																		// and is stored as lowercase true or false; for
																		// example, writing True stores true. A read returns
																		// the getter's text as is, not converted to True or
																		// False.
																		flag = !(this.GetLength(request.GetString()) == 0);
																		if (!flag) this.SetDataCashAuthOnlyFinality(""); else this.SetDataCashAuthOnlyFinality(request.GetBool() ? "true" : "false");
																		return "";
																	}
																	flag = !request.Is("DataCashExtendedPolicyAggregate");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetDataCashExtendedPolicyAggregate();
																		}
																		this.SetDataCashExtendedPolicyAggregate(request.GetString());
																		return "";
																	}
																	flag = !request.Is("FDMSCurrentBalance");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetFdmsCurrentBalance();
																		}
																		// FDMSCurrentBalance is read-only here: a write is
																		// ignored and returns an empty string.
																		return "";
																	}
																	flag = !request.Is("FDMSGiftCardTransactionType");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			// Integer settings are read back as decimal text by
																			// concatenating with an empty string; for example, 3
																			// becomes "3".
																			return "" + this.GetFdmsGiftCardTransactionType();
																		}
																		this.SetFdmsGiftCardTransactionType(request.GetInt());
																		return "";
																	}
																	flag = !request.Is("FDMSKeyID");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetFdmsKeyId();
																		}
																		this.SetFdmsKeyId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("FDMSProcessGiftCard");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetFdmsProcessGiftCard() ? "True" : "False";
																		}
																		this.SetFdmsProcessGiftCard(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("FDMSTransArmorToken");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetFdmsTransArmorToken();
																		}
																		this.SetFdmsTransArmorToken(request.GetString());
																		return "";
																	}
																    flag = !request.Is("GlobalIrisRefundPassword");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetGlobalIrisRefundPassword();
																		}
																		this.SetGlobalIrisRefundPassword(request.GetString());
																		return "";
																	}
																	flag = !request.Is("GoEMerchantUseGatewayId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetGoEMerchantUseGatewayId() ? "True" : "False";
																		}
																		this.SetGoEMerchantUseGatewayId(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("HeartlandDeveloperId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandDeveloperId();
																		}
																		this.SetHeartlandDeveloperId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("HeartlandDeviceId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandDeviceId();
																		}
																		this.SetHeartlandDeviceId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("HeartlandLicenseId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandLicenseId();
																		}
																		this.SetHeartlandLicenseId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("HeartlandReversalAmount");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandReversalAmount();
																		}
																		this.SetHeartlandReversalAmount(request.GetString());
																		return "";
																	}
																	flag = !request.Is("HeartlandShipDay");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return "" + this.GetHeartlandShipDay();
																		}
																		this.SetHeartlandShipDay(request.GetInt());
																		return "";
																	}
																	flag = !request.Is("HeartlandShipMonth");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return "" + this.GetHeartlandShipMonth();
																		}
																		this.SetHeartlandShipMonth(request.GetInt());
																		return "";
																	}
																	flag = !request.Is("HeartlandSiteId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandSiteId();
																		}
																		this.SetHeartlandSiteId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("HeartlandSiteTrace");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandSiteTrace();
																		}
																		this.SetHeartlandSiteTrace(request.GetString());
																		return "";
																	}
																	flag = !request.Is("HeartlandTokenMapping");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return "" + this.GetHeartlandTokenMapping();
																		}
																		this.SetHeartlandTokenMapping(request.GetInt());
																		return "";
																	}
																	flag = !request.Is("HeartlandTokenValue");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandTokenValue();
																		}
																		this.SetHeartlandTokenValue(request.GetString());
																		return "";
																	}
																	flag = !request.Is("HeartlandVersionNumber");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetHeartlandVersionNumber();
																		}
																		this.SetHeartlandVersionNumber(request.GetString());
																		return "";
																	}
																	flag = !request.Is("LitleCustomBillingAggregate");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetLitleCustomBillingAggregate();
																		}
																		this.SetLitleCustomBillingAggregate(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MerchantPartnersLast4Digits");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMerchantPartnersLast4Digits();
																		}
																		this.SetMerchantPartnersLast4Digits(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MerchantPartnersProfileId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMerchantPartnersProfileId();
																		}
																		this.SetMerchantPartnersProfileId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MerchantPartnersReaderType");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return "" + this.GetMerchantPartnersReaderType();
																		}
																		this.SetMerchantPartnersReaderType(request.GetInt());
																		return "";
																	}
																	flag = !request.Is("MITAESSeedId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMitAesSeedId();
																		}
																		this.SetMitAesSeedId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MITBranchID");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMitBranchId();
																		}
																		this.SetMitBranchId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MITCompanyID");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMitCompanyId();
																		}
																		this.SetMitCompanyId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MITCountry");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMitCountry();
																		}
																		this.SetMitCountry(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MITEncryptionAlgorithm");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return "" + this.GetMitEncryptionAlgorithm();
																		}
																		this.SetMitEncryptionAlgorithm(request.GetInt());
																		return "";
																	}
																	flag = !request.Is("MITEncryptionKey");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMitEncryptionKey();
																		}
																		this.SetMitEncryptionKey(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MITRecurring");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMitRecurring() ? "True" : "False";
																		}
																		this.SetMitRecurring(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("MITTPOperation");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMitTpOperation();
																		}
																		this.SetMitTpOperation(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MonerisNVPAPI");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMonerisNvpApi() ? "True" : "False";
																		}
																		// A write, whether true or false, first remaps the
																		// gateway code: 25 becomes 1025 and 52 becomes 1052.
																		// Any other code throws error 593. Reads skip this
																		// check and only report the stored flag.
																		flag = !(((PaymentGatewayBase)this).GetGatewayCode() == 25);
																		if (!flag) {
																			this.SetGatewayCode(1025);
																		} else {
                                                                            flag = !(((PaymentGatewayBase)this).GetGatewayCode() == 52);
                                                                            if (!flag) {
                                                                                this.SetGatewayCode(1052);
                                                                            } else {
                                                                                throw new EngineException(593, "MonerisNVPAPI is only available for Moneris and MonerisUSA gateways.");
                                                                            }
                                                                        }
																		// The flag is stored only after the remap succeeds,
																		// so a rejected gateway leaves both the code and the
																		// flag unchanged.
																		this.SetMonerisNvpApi(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("MonerisParseNVPResponse");
																	if (!flag) {
																		// Accepted only for gateway codes 25 and 52. There
																		// is no IsWrite test, so both a read and a write
																		// pass the request text to ParseMonerisNvpResponse
																		// and return an empty string.
																		flag = ((PaymentGatewayBase)this).GetGatewayCode() == 25 || ((PaymentGatewayBase)this).GetGatewayCode() == 52;
																		if (!flag)	throw new EngineException(593, "MonerisParseNVPResponse is only available for Moneris and MonerisUSA gateways.");
																		this.ParseMonerisNvpResponse(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MyVirtualMerchantTransactionType");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMyVirtualMerchantTransactionType();
																		}
																		this.SetMyVirtualMerchantTransactionType(request.GetString());
																		return "";
																	}
																	flag = !request.Is("MyVirtualMerchantUserId");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetMyVirtualMerchantUserId();
																		}
																		this.SetMyVirtualMerchantUserId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("NetbanxAccountNumber");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetNetbanxAccountNumber();
																		}
																		this.SetNetbanxAccountNumber(request.GetString());
																		return "";
																	}
																	flag = !request.Is("NetBillingVersion");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetNetBillingVersion();
																		}
																		this.SetNetBillingVersion(request.GetString());
																		return "";
																	}
																	flag = !request.Is("OrbitalAuthReversal");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetOrbitalAuthReversal() ? "True" : "False";
																		}
																		this.SetOrbitalAuthReversal(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("OrbitalConnectionPassword");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetOrbitalConnectionPassword();
																		}
																		this.SetOrbitalConnectionPassword(request.GetString());
																		return "";
																	}
																	flag = !request.Is("OrbitalConnectionUsername");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetOrbitalConnectionUsername();
																		}
																		this.SetOrbitalConnectionUsername(request.GetString());
																		return "";
																	}
																	flag = !request.Is("OrbitalCustomerProfileFromOrderInd");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetOrbitalCustomerProfileFromOrderInd();
																		}
																		this.SetOrbitalCustomerProfileFromOrderInd(request.GetString());
																		return "";
																	}
																	flag = !request.Is("OrbitalCustomerProfileOrderOverrideInd");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetOrbitalCustomerProfileOrderOverrideInd();
																		}
																		this.SetOrbitalCustomerProfileOrderOverrideInd(request.GetString());
																		return "";
																	}
																	flag = !request.Is("OrbitalTxRefIdx");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetOrbitalTxRefIdx();
																		}
																		this.SetOrbitalTxRefIdx(request.GetString());
																		return "";
																	}
																	flag = !request.Is("OrbitalVoidAdjustedAmount");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetOrbitalVoidAdjustedAmount();
																		}
																		this.SetOrbitalVoidAdjustedAmount(request.GetString());
																		return "";
																	}
																	// This name shares the ConvenienceFee getter and
																	// setter, so writing either name changes what both
																	// names read.
																	flag = !request.Is("PayDirectConvenienceFee");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetConvenienceFee();
																		}
																		this.SetConvenienceFee(request.GetString());
																		return "";
																	}
																	flag = !request.Is("PayDirectMerchantAmount");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPayDirectMerchantAmount();
																		}
																		this.SetPayDirectMerchantAmount(request.GetString());
																		return "";
																	}
																	flag = !request.Is("PayDirectSettleMerchantCode");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPayDirectSettleMerchantCode();
																		}
																		this.SetPayDirectSettleMerchantCode(request.GetString());
																		return "";
																	}
																	flag = !request.Is("PayFlowProToken");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPayFlowProToken();
																		}
																		this.SetPayFlowProToken(request.GetString());
																		return "";
																	}
																	flag = !request.Is("PayFlowProInquiry");
																	if (!flag) {
																		// This name runs an operation rather than holding a
																		// value. It requires gateway code 6; any other
																		// gateway throws error 593 before any state changes.
																		flag = ((PaymentGatewayBase)this).GetGatewayCode() == 6;
																		if (!flag) throw new EngineException(593, "The PayFlowProInquiry configuration setting is only available for the PayFlowPro gateway.");
																		try {
																			// IsRecurringDisabled stays true only for this
																			// dispatch. The finally block clears it even if
																			// DispatchTransaction throws.
																			IsRecurringDisabled = true;
																			// The request text becomes the transaction id only
																			// when the request is not a write and the text is
																			// non-empty. Otherwise the dispatch uses whatever
																			// transaction id was set before.
																			flag = request.IsWrite() || !(this.GetLength(request.GetString()) > 0);
																			if (!flag) {
																				this.SetTransactionId(request.GetString());
																			}
																			this.DispatchTransaction();
																		} finally {
																			IsRecurringDisabled = false;
																		}
																		return "";
																	}
																	flag = !request.Is("PayFlowProUpload");
																	if (!flag) {
																		flag = ((PaymentGatewayBase)this).GetGatewayCode() == 6;
																		if (!flag)
																			throw new EngineException(593, "The PayFlowProUpload configuration setting is only available for the PayFlowPro gateway.");
																		try {
																			// AllowAnyTransactionType is raised only for this
																			// dispatch and reset in finally, so later calls see
																			// it false again. The request text is never read;
																			// the dispatch uses the transaction type and id
																			// already stored.
																			AllowAnyTransactionType = true;
																			this.DispatchTransaction();
																		} finally {
																			AllowAnyTransactionType = false;
																		}
																		return "";
																	}
																	flag = !request.Is("PayJunctionUpdateAmount");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPayJunctionUpdateAmount() ? "True" : "False";
																		}
																		this.SetPayJunctionUpdateAmount(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("PaymentWorkSuiteClientCode");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPaymentWorkSuiteClientCode();
																		}
																		this.SetPaymentWorkSuiteClientCode(request.GetString());
																		return "";
																	}
																	flag = !request.Is("PaymentWorkSuiteLocationCode");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPaymentWorkSuiteLocationCode();
																		}
																		this.SetPaymentWorkSuiteLocationCode(request.GetString());
																		return "";
																	}
																	flag = !request.Is("PaymentWorkSuiteMerchantCode");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPaymentWorkSuiteMerchantCode();
																		}
																		this.SetPaymentWorkSuiteMerchantCode(request.GetString());
																		return "";
																	}
																	flag = !request.Is("PayPointFreedomAPI");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPayPointFreedomApi() ? "True" : "False";
																		}
																		// A write maps gateway code 58 to 1058 and 47 to
																		// 1047, and throws error 593 for any other code
																		// before the flag is stored. Reads only report the
																		// flag.
																		flag = !(((PaymentGatewayBase)this).GetGatewayCode() == 58);
																		if (!flag) {
																			this.SetGatewayCode(1058);
																		} else {
                                                                            flag = !(((PaymentGatewayBase)this).GetGatewayCode() == 47);
                                                                            if (!flag) {
                                                                                this.SetGatewayCode(1047);
                                                                            } else {
                                                                                throw new EngineException(593, "PayPointAPI is only available for PayPoint and SECPay gateways.");
                                                                            }
                                                                        }
																		this.SetPayPointFreedomApi(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("PayTraceAddPurchaseCardData");
																	if (!flag) {
																		// Requires gateway code 70. A non-empty value on a
																		// request that is not a write becomes the
																		// transaction id; a write, or empty text, throws
																		// error 593. That throw happens inside the try, so
																		// the finally still resets isStandardProcessing.
																		flag = ((PaymentGatewayBase)this).GetGatewayCode() == 70;
																		if (!flag) throw new EngineException(593, "The PayTraceAddPurchaseCardData configuration setting is only available for the PayTrace gateway.");
																		try {
																			isStandardProcessing = true;
																			flag = request.IsWrite() || !(this.GetLength(request.GetString()) > 0);
																			if (!flag) {
																				this.SetTransactionId(request.GetString());
																			} else {
																				throw new EngineException(593, "The PayTraceAddPurchaseCardData configuration setting requires that you specify a TransactionID value.");
																			}
																			this.DispatchTransaction();
																		} finally {
																			isStandardProcessing = false;
																		}
																		return "";
																	}
																	flag = !request.Is("PayTraceIntegratorID");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetPayTraceIntegratorId();
																		}
																		this.SetPayTraceIntegratorId(request.GetString());
																		return "";
																	}
																	flag = !request.Is("SagePayCreateToken");
																	if (!flag) {
																		try {
																			// This branch has no gateway check and no IsWrite
																			// test, so any request with this name dispatches a
																			// transaction. reserved5 is 1 during the dispatch
																			// and returns to 0 in finally. sagePayFlag is set to
																			// -1 and is not restored here.
																			reserved5 = 1;
																			sagePayFlag = -1;
																			this.DispatchTransaction();
																		} finally {
																			reserved5 = 0;
																		}
																		return "";
																	}
																	flag = !request.Is("SagePayRemoveToken");
																	if (!flag) {
																		try {
																			// Removal uses reserved5 value 2, where creation
																			// uses 1. CardData.Clear runs before the dispatch,
																			// so the card details are gone after this call even
																			// if the dispatch throws.
																			reserved5 = 2;
																			sagePayFlag = -1;
																			CardData.Clear();
																			this.DispatchTransaction();
																		} finally {
																			reserved5 = 0;
																		}
																		return "";
																	}
																	flag = !request.Is("SagePayRequestToken");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetSagePayRequestToken() ? "True" : "False";
																		}
																		this.SetSagePayRequestToken(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("SagePayStoreToken");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetSagePayStoreToken() ? "True" : "False";
																		}
																		this.SetSagePayStoreToken(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("SagePayToken");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetSagePayToken();
																		}
																		this.SetSagePayToken(request.GetString());
																		return "";
																	}
																	flag = !request.Is("SagePayRepeat");
																	if (!flag) {
																		// Requires gateway code 55 and a non-empty previous
																		// transaction id. Both are checked before Keys slot
																		// 3 is touched.
																		flag = ((PaymentGatewayBase)this).GetGatewayCode() == 55;
																		if (!flag) throw new EngineException(593, "The SagePayRepeat configuration setting is only available for the SagePay gateway.");
																		flag = !(this.GetLength(request.GetString()) == 0);
																		if (!flag)	throw new EngineException(593, "SagePayRepeat requires a previous TransactionID value to be specified.");
																		// Keys slot 3 holds REPEAT only while Refund runs.
																		// The finally block then writes REFUND, even if
																		// Refund fails and whatever the slot held before.
																		base.Keys.SetItem(3, "REPEAT");
																		try {
																			// The request text becomes the transaction id, and
																			// the GetCurrencyExponent result is passed as
																			// Refund's second argument, which Refund hands to
																			// FindCurrencyCode.
																			this.Refund(request.GetString(), this.GetCurrencyExponent());
																		} finally {
																			base.Keys.SetItem(3, "REFUND");
																		}
																		return "";
																	}
																	flag = !request.Is("SagePayUseAbort");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetSagePayUseAbort() ? "True" : "False";
																		}
																		this.SetSagePayUseAbort(request.GetBool());
																		return "";
																	}
																	flag = !request.Is("USAEPayPerformVoidRelease");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			// Reads compare Keys slot 5 with void:release
																			// without regard to case. Writes store void:release
																			// for True and void for False.
																			flag = !(this.CompareNoCase(base.Keys.GetItem(5), "void:release") == 0);
																			if (!flag) {
																				return "True";
																			}
																			return "False";
																		}
																		flag = !request.GetBool();
																		if (!flag) {
																			base.Keys.SetItem(5, "void:release");
																		} else {
																			base.Keys.SetItem(5, "void");
																		}
																		return "";
																	}
																	flag = !request.Is("WorldPayXMLSession");
																	if (!flag) {
																		flag = !request.IsWrite();
																		if (!flag) {
																			return this.GetWorldPayXmlSession();
																		}
																		this.SetWorldPayXmlSession(request.GetString());
																		return "";
																	}
																}
																// Reached by every name not handled above, and by a
																// write to QBXMLAggregate.
																return base.RenderField(request);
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
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts with an empty request-pair list: it creates the list on first use and clears it on
	/// later calls, so pairs from an earlier call do not carry over. The result is whatever
	/// GetRequestKey returns for the current gatewayCode field.
	/// </summary>
	public int ProcessTransaction() {
		if (requestPairs == null)
			requestPairs = new BundleList();
		else
			requestPairs.Clear();
		return this.GetRequestKey(((PaymentGatewayBase)this).gatewayCode);
	}

	/// <summary>
	/// The operations below use these transaction type codes: Sale 0, Authorize 1, AddRequestPair
	/// 2, Refund 3, Capture 4, Void 5, ForceCapture 6, Inquire 7. Authorize sets type 1 and
	/// dispatches with whatever card data, amount and settings are already stored. result is never
	/// changed, so every one of these methods returns 0.
	/// </summary>
	public int Authorize() {
		int result = 0;
		this.SetTransactionType(1);
		this.DispatchTransaction();
		return result;
	}

	/// <summary>
	/// Inquire takes no transaction id, so any id the inquiry needs must be set before the call.
	/// </summary>
	public int Inquire() {
		int result = 0;
		this.SetTransactionType(7);
		this.DispatchTransaction();
		return result;
	}

	/// <summary>
	/// Follows the same steps as Refund but with transaction type 2. It stores the transaction id,
	/// passes amount to FindCurrencyCode, and then dispatches.
	/// </summary>
	public int AddRequestPair(string transactionId, string amount) {
		int result = 0;
		this.SetTransactionType(2);
		this.SetTransactionId(transactionId);
		this.FindCurrencyCode(amount);
		this.DispatchTransaction();
		return result;
	}

	/// <summary>
	/// Capture sets type 4 only, so the transaction id and amount must already be stored.
	/// </summary>
	public int Capture() {
		int result = 0;
		this.SetTransactionType(4);
		this.DispatchTransaction();
		return result;
	}

	public int ForceCapture(string authCode) {
		int result = 0;
		// This check runs first, so an empty auth code throws error 593 before the transaction
		// type or auth code changes.
		if (this.GetLength(authCode) == 0) throw new EngineException(593, "Force transactions require an AuthCode.");
		this.SetTransactionType(6);
		this.SetAuthCode(authCode);
		this.DispatchTransaction();
		return result;
	}

	public int Refund(string transactionId, string amount) {
		int result = 0;
		// Sets type 3, stores transactionId and hands amount to FindCurrencyCode before
		// dispatching. SagePayRepeat reuses this method while Keys slot 3 is set to REPEAT.
		this.SetTransactionType(3);
		this.SetTransactionId(transactionId);
		this.FindCurrencyCode(amount);
		this.DispatchTransaction();
		return result;
	}

	public int Sale() {
		int result = 0;
		// Sale sets type 0 and relies on card, amount and settings stored beforehand.
		this.SetTransactionType(0);
		this.DispatchTransaction();
		return result;
	}

	public int Void(string transactionId) {
		int result = 0;
		// Void sets type 5 and stores the id of the transaction to void before dispatching.
		this.SetTransactionType(5);
		this.SetTransactionId(transactionId);
		this.DispatchTransaction();
		return result;
	}

	/// <summary>
	/// Builds the credit card transaction XML that a QBXMLAggregate read returns. It first turns
	/// the raw AVS result into separate street and zip verdicts of Pass, Fail or NotAvailable. It
	/// then writes the input and result fields as elements. The text lives in the shared
	/// diagnostics buffer, which is cleared first, so each call replaces the previous output.
	/// </summary>
	public string BuildTxnXml() {
		TextBuilder street = new TextBuilder();
		TextBuilder zip = new TextBuilder();
		TextBuilder text = new TextBuilder();
		text.Set(gatewayResponse.GetAvsResult());
		// Gateway code 43 reads a four-character AVS result by position. Every other gateway uses
		// the single letter in the first character.
		bool skip = !(((PaymentGatewayBase)this).GetGatewayCode() == 43);
		if (!skip) {
			// If a code-43 result is not exactly four characters, neither builder is ever set, and
			// both are written with no text assigned.
			skip = !(text.GetLength() == 4);
			if (!skip) {
				// Both verdicts start as Fail and are upgraded by position: the second character
				// decides zip and the third decides street. A 0 or 1 gives NotAvailable and a 2 or
				// 8 gives Pass. For example, A21B gives zip Pass and street NotAvailable, while
				// A35B leaves both as Fail.
				zip.Set("Fail");
				street.Set("Fail");
				skip = text.CharAt(1) != '0' && !(text.CharAt(1) == '1');
				if (!skip) zip.Set("NotAvailable");
				skip = text.CharAt(1) != '2' && !(text.CharAt(1) == '8');
				if (!skip) zip.Set("Pass");
				skip = text.CharAt(2) != '0' && !(text.CharAt(2) == '1');
				if (!skip) street.Set("NotAvailable");
				skip = text.CharAt(2) != '2' && !(text.CharAt(2) == '8');
				if (!skip) street.Set("Pass");
			}
		} else {
			// The first character sets both verdicts. For example, Z gives street Fail and zip
			// Pass, X or Y give Pass for both, and any character not listed, lowercase letters
			// included, gives Fail for both.
			switch (text.CharAt(0)) {
			case 'A':
				street.Set("Pass");
				zip.Set("Fail");
				break;
			case 'E':
				street.Set("NotAvailable");
				zip.Set("NotAvailable");
				break;
			case 'N':
				street.Set("Fail");
				zip.Set("Fail");
				break;
			case 'P':
				street.Set("NotAvailable");
				zip.Set("NotAvailable");
				break;
			case 'R':
				street.Set("NotAvailable");
				zip.Set("NotAvailable");
				break;
			case 'S':
				street.Set("NotAvailable");
				zip.Set("NotAvailable");
				break;
			case 'U':
				street.Set("NotAvailable");
				zip.Set("NotAvailable");
				break;
			case 'W':
				street.Set("Fail");
				zip.Set("Pass");
				break;
			case 'X':
				street.Set("Pass");
				zip.Set("Pass");
				break;
			case 'Y':
				street.Set("Pass");
				zip.Set("Pass");
				break;
			case 'Z':
				street.Set("Fail");
				zip.Set("Pass");
				break;
			default:
				street.Set("Fail");
				zip.Set("Fail");
				break;
			}
		}
		// Clearing here ensures no text from an earlier call stays ahead of the new XML.
		this.diagnostics.Clear();
		this.diagnostics.Append("<CreditCardTxnInfo><CreditCardTxnInputInfo>");
		XmlFieldWriter.WriteElement(this.diagnostics, "CreditCardNumber", CardData.GetCardNumber(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "ExpirationMonth", this.GetFieldValue(2), true);
		text.Clear();
		// The year is written as 20 followed by the stored field, so a stored 25 becomes 2025. The
		// prefix is added to whatever the field holds.
		text.Set("20");
		text.Append(this.GetFieldValue(3));
		XmlFieldWriter.WriteElement(this.diagnostics, "ExpirationYear", text.GetText(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "NameOnCard", this.GetFieldValue(7), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "CreditCardAddress", AddressInfo.GetAddress(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "CreditCardPostalCode", AddressInfo.GetZip(), true);
		// CommercialCardCode, ReconBatchId, PaymentGroupingCode and the two authorization time
		// elements are always written with empty text, so the set of elements stays fixed.
		XmlFieldWriter.WriteElement(this.diagnostics, "CommercialCardCode", "", true);
		this.diagnostics.Append("</CreditCardTxnInputInfo><CreditCardTxnResultInfo>");
		XmlFieldWriter.WriteElement(this.diagnostics, "ResultCode", gatewayResponse.GetResultCode(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "ResultMessage", gatewayResponse.GetResultMessage(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "CreditCardTransId", gatewayResponse.GetTransactionId(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "MerchantAccountNumber", base.GetAuthorisationCode(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "AuthorizationCode", gatewayResponse.GetAuthCode(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "AVSStreet", street.GetText(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "AVSZip", zip.GetText(), true);
		XmlFieldWriter.WriteElement(this.diagnostics, "ReconBatchId", "", true);
		XmlFieldWriter.WriteElement(this.diagnostics, "PaymentGroupingCode", "", true);
		// A response that is not approved is reported as Unknown rather than given a failure
		// status.
		XmlFieldWriter.WriteElement(this.diagnostics, "PaymentStatus", gatewayResponse.IsApproved() ? "Completed" : "Unknown", true);
		XmlFieldWriter.WriteElement(this.diagnostics, "TxnAuthorizationTime", "", true);
		XmlFieldWriter.WriteElement(this.diagnostics, "TxnAuthorizationStamp", "", true);
		this.diagnostics.Append("</CreditCardTxnResultInfo></CreditCardTxnInfo>");
		return this.diagnostics.GetText();
	}
}
} // namespace PaymentGateway
