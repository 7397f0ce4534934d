/*
 * Builds the named objects a template is filled from, then loads the template itself. The
 * constructor adds the current user and company to Objects, then the record chosen by recordType
 * and recordId. When that record is a transaction document that names a customer or vendor, that
 * party is added too. Last, a Contact is found through the record's ContactRef property by
 * reflection. Dictionary.Add throws on a repeated key, so each name can be added only once.
 */
using FenneNix;
using System.Collections.Generic;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        public TemplateProcessorModel(TemplateTypeEnum templateType, int templateId, RecordTypeEnum recordType, int recordId, int contactId = 0, bool forJason = false) : base(forJason)
        {
            Objects = new Dictionary<string, object>();

            // Both are dynamic so one variable can hold whichever service or record each step
            // needs, with member calls bound at run time.
            dynamic serv;
            dynamic entity; // type can vary

            #region Objects: User & Company
            serv = new UserService(AppSession);
            Objects.Add("User", serv.Load(AppSession.AOId));

            serv = new CompanyService(AppSession);
            Objects.Add("Company", serv.Load(SystemConsts.CompanyId));
            #endregion

            #region Objects: Documents/Trans
            int customerId = 0;
            int vendorId = 0;
            // Work orders count as transactions here but skip this branch, so they fall to the
            // plain Load in the else branch.
            if (UIHelper.GetTranType(recordType).IsTxn && recordType != RecordTypeEnum.WorkOrder)
            {
                switch (recordType)
                {
                    case RecordTypeEnum.SalesInvoice:
                    case RecordTypeEnum.ServiceInvoice:
                        // Invoices are loaded by the doc id WorkOrderHelper derives from recordId,
                        // yet stored under the invoice's own record type name.
                        int docId = WorkOrderHelper.GetDocId(AppSession, recordId, recordType);
                        serv = DataServiceHelper.GetService(recordType, AppSession);
                        Objects.Add(recordType.ToString(), serv.LoadAll(docId, true));
                        break;
                    case RecordTypeEnum.SalesOrder:
                    case RecordTypeEnum.Quote:
                        serv = DataServiceHelper.GetService(recordType, AppSession);
                        entity = serv.LoadAll(recordId);
                        Objects.Add(recordType.ToString(), entity);
                        // The cast throws if the service returns something other than a SalesDoc;
                        // only these cases and the default set customerId.
                        customerId = ((SalesDoc)entity).CustomerRef.Id;
                        break;
                    case RecordTypeEnum.PurchaseOrder:
                    case RecordTypeEnum.PurchaseQuote:
                        serv = DataServiceHelper.GetService(recordType, AppSession);
                        entity = serv.LoadAll(recordId);
                        Objects.Add(recordType.ToString(), entity);
                        vendorId = ((PurchaseDoc)entity).VendorRef.Id;
                        break;
                    case RecordTypeEnum.Payment:
                        serv = DataServiceHelper.GetService(recordType, AppSession);
                        Objects.Add(recordType.ToString(), serv.LoadAll(recordId));
                        break;
                    case RecordTypeEnum.Task:
                        serv = DataServiceHelper.GetService(recordType, AppSession);
                        Objects.Add(recordType.ToString(), serv.LoadAll(recordId));
                        break;
                    default:
                        serv = DataServiceHelper.GetService(recordType, AppSession);
                        entity = serv.LoadAll(recordId, true);
                        Objects.Add(recordType.ToString(), entity);
                        // For other transaction types the entity's runtime type decides the party:
                        // a SalesDoc yields a customer, a PurchaseDoc a vendor, anything else
                        // neither.
                        if (entity is SalesDoc)
                            customerId = ((SalesDoc)entity).CustomerRef.Id;
                        else if (entity is PurchaseDoc)
                            vendorId = ((PurchaseDoc)entity).VendorRef.Id;
                        break;
                }

                // Zero means no linked party was found, so the Customer or Vendor entry is added
                // only for a nonzero id.
                if (customerId != 0)
                {
                    var data = new Customer { AppSession = AppSession };
                    data.Load(customerId, true);
                    Objects.Add(RecordTypeEnum.Customer.ToString(), data);
                }

                if (vendorId != 0)
                {
                    serv = new VendorService(AppSession);
                    Objects.Add(RecordTypeEnum.Vendor.ToString(), serv.Load(vendorId));
                }

            }
            else
            {
                serv = DataServiceHelper.GetService(recordType, AppSession);
                Objects.Add(recordType.ToString(), serv.Load(recordId));
            }
            #endregion

            #region Objects: Contact
            // Reads back the entry just stored under recordType's name; every branch above adds
            // that key.
            entity = Objects[recordType.ToString()];
            // Reflection is used because the record's type varies; only a ContactRef property
            // typed exactly as EntityRef qualifies.
            if (entity.GetType().GetProperty("ContactRef") != null)
            {
                var contactRefProp = entity.GetType().GetProperty("ContactRef");
                if (contactRefProp.PropertyType == typeof(EntityRef))
                {
                    var getter = contactRefProp.GetGetMethod();
                    if (getter.ReturnType == typeof(EntityRef))
                    {
                        var contactRef = getter.Invoke(entity, null);
                        // When ContactRef is null an empty Contact is stored, so the "Contact" key
                        // still exists for any record with such a property.
                        Contact contact = new Contact();
                        if (contactRef != null)
                        {
                            var idProp = contactRef.GetType().GetProperty("Id");
                            serv = new ContactService(AppSession);
                            // The Id value is read by reflection and converted to int through its
                            // string form.
                            contact = serv.Load(System.Convert.ToInt32(idProp.GetGetMethod().Invoke(contactRef, null).ToString()));
                        }
                        Objects.Add("Contact", contact);
                    }
                }
            }
            #endregion


            // Email templates come from the MailTemplate service; every other template type uses
            // FormTemplate.
            serv = DataServiceHelper.GetService(templateType == TemplateTypeEnum.Email ? RecordTypeEnum.MailTemplate : RecordTypeEnum.FormTemplate, AppSession);

            Template = serv.Load(templateId);
        }
    }
}
