/*
 * Prepares customer records for saving and adjusts card data after loading. SaveData builds a list
 * of property names that it passes to Save as broken rules. It also adds a primary ship address
 * and contact and copies the primary data into the first entry of each list. After saving, it
 * queues the record for sync. HandlePaymentSaveData runs inside SaveData to encrypt a newly typed
 * card number or flag a masked one. HandlePaymentLoadData decrypts the number and, depending on a
 * session preference, masks it.
 */
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using FenneNix.Synchronization;
using Contact=FenneNix.Contact;

namespace ELVODEX
{
    public class CustomerBaseLoadSaveHelper
    {
        public static void SaveData(CustomerBase data, SessionInfo session,
            RecordTypeEnum type, List<string> missingProps = null, bool fromUi = true)
        {
            var brokenRules = new List<string>();
            if (missingProps != null)
            {
                brokenRules.AddRange(missingProps);
            }

            data.AppSession = session;

            // An Id of zero marks a new record. It gets a blank primary address and a sales rep.
            // When the call comes from the UI, "SalesRepRef" is dropped from the broken rules
            // because the sales rep step has just run.
            if (data.Id == 0)
            {
                //add default blank address
                data.ShipAddresses.Add(new CustomerAddress() { IsPrimary = true, Name = "Primary"});

                //populate salesrep if not already
                CustomerBaseHelper.PopulateSalesRepIfNecessary(data, session);

                if (fromUi)
                {
                    brokenRules.RemoveAll(x => x == "SalesRepRef");
                }
            }
            else //need it so that it's the selected address on existing data
            {
                var addrSvc = new AddressService(session);
                data.ShipAddresses.Add(addrSvc.LoadPrimary(data.Id, RecordTypeEnum.ARCustomer));

                //if client doesn't send back readonly rules, remove them
                if (type == RecordTypeEnum.ARCustomer && missingProps == null)
                {
                    brokenRules.AddRange( new List<string>() {"IntegrationRef", "TotalBalance", "ARCurrent",
                        "AR31To60", "AR61To90", "AROver90", "SalesforceId"} );
                }
            }

            // The new address or contact becomes the FirstOrDefault target only if its list was
            // empty. Otherwise an existing first entry receives the copied properties.
            ReflectionHelper.CopyCommonProperties(data.PrimaryShipAddress, data.ShipAddresses.FirstOrDefault());
            
            //need it so that it's the selected address on existing data
            data.Contacts.Add(new Contact() { IsPrimary = true, Name = "Primary"});

            ReflectionHelper.CopyCommonProperties(data.PrimaryContact, data.Contacts.FirstOrDefault());

            var removeMaskedCc = HandlePaymentSaveData(data);
            if (removeMaskedCc)
            {
                brokenRules.Add("CreditCardNo");
            }

            data.Save(brokenRules?.ToArray());

            var sqSvc = new SyncQueueService(session);
            // Only a Customer without a proxy is queued for sync. Any other CustomerBase, or one
            // with HasProxy set, goes to the deletion queue instead.
            if (!data.HasProxy && data is Customer)
            {
                sqSvc.AddToSyncQ(type, data.Id, data);
            }
            else
            {
                sqSvc.AddToSyncQForDeletion(data, type);
            }
        }

        //bool indicates masked credit card number from server (return false if no data)
        public static bool HandlePaymentSaveData(CustomerBase data)
        {
            var removeMaskedCc = false;

            if (data is Customer)
            {
                var cust = (Customer)data;
                if (!string.IsNullOrEmpty(cust.CreditCardNo))
                {
                    //Don't send masked value to server
                    if (cust.CreditCardNo.StartsWith("x"))
                    {
                        removeMaskedCc = true;
                    }
                    else
                    {
                        //encrypt it then send to server
                        cust.CreditCardNo = CryptoHelper.EncryptAOData(cust.CreditCardNo);
                    }
                }
            }

            return removeMaskedCc;
        }

        public static void HandlePaymentLoadData(CustomerBase data, SessionInfo session)
        {
            if (data is Customer)
            {
                var cust = (Customer)data;
                if (!string.IsNullOrEmpty(cust.CreditCardNo))
                {
                    cust.CreditCardNo = CryptoHelper.DecryptAOData(cust.CreditCardNo);

                    //mask the cc
                    dynamic maskValue = SessionHelper.GetPrefValue("CCXXXX", typeof (bool), false, session);
                    if (maskValue)
                    {
                        cust.CreditCardNo = cust.CreditCardNo.MaskInput(4, 'x');
                    }
                }
            }
        }
    }
}
