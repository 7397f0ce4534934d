/*
 * Builds the action and navigation links a generic record list shows, chosen by the kind of record
 * in the list. NCListModel<T> is a partial page model. Its LoadLinks method reads Type and, inside
 * some cases, ParentId, ParentType, LayoutType, LayoutSubType and Data. It fills Links with
 * LinkInfo entries: edit, delete, add, clone, routing, row-edit, cell links and client function
 * hooks. Afterwards it removes entries by LinkInfoTypeEnum, using the current role's rights from
 * SessionHelper, or removes every editing kind when UIHelper reports the type as view-only. Those
 * properties must be set before LoadLinks runs, because each URL and route value is built from
 * them at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq;
using System.Web;
using System.ComponentModel.DataAnnotations;

using FenneNix;

namespace ELVODEX
{
    public partial class NCListModel<T> : AppPageModel, INCList where T : new()
    {
        #region Private methods

        /// <summary>
        /// Rebuilds Links for the record type in Type. Each case adds LinkInfo objects whose Uri
        /// strings join fixed paths, ParentId and enum numbers computed now. Tokens such as #Id# or
        /// #ItemRef.Id# are written in as they stand; nothing in this method replaces them.
        /// Example: with Type = Contact, LayoutType = FullList and ParentId = 42, the add link's
        /// Uri is "~/contact/Edit" and the routing entry's RouteValues are nameId = 42, id = 0. The
        /// rights pass after the switch runs for every Type, including one that no case matches.
        /// </summary>
        private void LoadLinks()
        {
            #region Links

            // A new list replaces whatever Links held before, so a second call after changing Type
            // or ParentId rebuilds the list instead of adding to it. A Type with no matching case
            // leaves the list empty, and each RemoveAll at the end then finds nothing to remove.
            Links = new List<LinkInfo>();
            // Only Type picks the case. ParentType, LayoutType and LayoutSubType are tested inside
            // some cases to change which links are added. Enum values enter URLs in two forms:
            // (int)Type gives the member's number, and Type.ToString().ToLower() gives the
            // lowercase member name, so RecordTypeEnum.SalesOrder becomes the path segment
            // "salesorder".
            switch (Type) {
                // Request-for-quote rows get one link, a delete through the shared
                // lists/deleteRecord endpoint. Its DisplayOrder is 1, where many delete links
                // below use 2.
                case RecordTypeEnum.RequestForQuote:
                    // The label comes from formatting the DeleteRecord resource with the record
                    // type's display name from EnumHelper. Edit labels below use the same pattern
                    // with EditRecord.
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // MRP transaction and PTR rows get only a cell link: the ItemRef.Name column opens
                // the item details page for the row's ItemRef.Id. InternalLink is not among the
                // kinds the rights pass removes, so this link stays for every role and for
                // view-only types.
                case RecordTypeEnum.MrpTransaction:
                case RecordTypeEnum.MrpPtr:
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    break;
                // Payment-style rows that belong to a parent document. All three links carry the
                // parent: doc or docNo is ParentId and trantype is (int)ParentType. With ParentId
                // 42 and a parent type numbered 7, the edit Uri begins
                // "~/payment/Edit?doc=42&trantype=7". The payment's id and type come from the row
                // through #PaymentRef.Id# and #PaymentTranType#.
                case RecordTypeEnum.VendPayDocument:
                case RecordTypeEnum.CustomerLedgerAppliedPayment:
                case RecordTypeEnum.CustomerLedgerOrderLinkPayment:
                    // The labels use the display name of RecordTypeEnum.Payment, not of Type, so
                    // all three case labels show the same wording.
                    Links.Add(new LinkInfo() {
                        Uri = "~/payment/Edit?doc=" + ParentId + "&trantype=" + (int)ParentType + "&PaymentId=#PaymentRef.Id#&pmtType=#PaymentTranType#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Payment))
                    });
                    // The delete query carries the list row (type and #Id#), the payment it points
                    // to (pmtid and pmtType from the row) and the same parent keys as the edit
                    // link. DisplayOrder 2 places it after edit.
                    Links.Add(new LinkInfo() {
                        Uri = "~/payment/delete?type=" + (int)Type + "&id=#Id#&pmtid=#PaymentRef.Id#&pmtType=#PaymentTranType#&docNo=" + ParentId + "&trantype=" + (int)ParentType,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Payment))
                    });
                    // This Routing entry has no Uri and Placement None. It names controller and
                    // action with route values: the parent in doc and tranType, paymentId 0 and
                    // pmtType fixed to the Payment number. Row-level link fields such as LinkText
                    // and DisplayOrder are not set.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "payment",
                            Action = "Edit",
                            RouteValues = new { doc = ParentId, tranType = (int)ParentType, paymentId = 0, pmtType = (int)RecordTypeEnum.Payment }
                        }
                    });
                    break;
                // Refund rows follow the payment case, but they read the row's RefundRef.Id and
                // fix pmtType to (int)RecordTypeEnum.Refund in all three links. The type is not
                // taken from the row.
                case RecordTypeEnum.RecPayDocument:
                    Links.Add(new LinkInfo() {
                        Uri = "~/payment/Edit?doc=" + ParentId + "&trantype=" + (int)ParentType + "&PaymentId=#RefundRef.Id#&pmtType=" + (int)RecordTypeEnum.Refund,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Refund))
                    });
                    // Delete for a refund: type and #Id# identify the list row, pmtid is the
                    // refund id from the row, and docNo and trantype repeat the parent.
                    Links.Add(new LinkInfo() {
                        Uri = "~/payment/delete?type=" + (int)Type + "&id=#Id#&pmtid=#RefundRef.Id#&pmtType=" + (int)RecordTypeEnum.Refund + "&docNo=" + ParentId + "&trantype=" + (int)ParentType,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Refund))
                    });
                    // Routing to payment/Edit with paymentId 0 and pmtType set to the Refund
                    // number. This is the only value that differs from the payment routing entry.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "payment",
                            Action = "Edit",
                            RouteValues = new { doc = ParentId, tranType = (int)ParentType, paymentId = 0, pmtType = (int)RecordTypeEnum.Refund }
                        }
                    });
                    break;

                // Label rows, the LFX record kinds and resultant lots share two links: a generic
                // delete with DisplayOrder 2, and a RunFunction on Id.
                case RecordTypeEnum.Label:
                case RecordTypeEnum.LfxData:
                case RecordTypeEnum.LfxDataDetail:
                case RecordTypeEnum.LfxFile:
                case RecordTypeEnum.ResultantLot:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // RunFunction entries have no Uri. PropertyName names the row property the
                    // function works on, and Placement is Both instead of the DoNotUse or Only
                    // used by row and cell links.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "Id",
                        Type = LinkInfoTypeEnum.RunFunction
                    });
                    break;
                // Kit and kit-selection rows edit through kit/EditKitSelection. nameId is ParentId
                // and id comes from #Id#, so ParentId 42 gives
                // "~/kit/EditKitSelection?nameId=42&id=#Id#".
                case RecordTypeEnum.Kit:
                case RecordTypeEnum.KitSelection: // a component's selections (kit/ChildList): the list these links edit
                    Links.Add(new LinkInfo() {
                        Uri = "~/kit/EditKitSelection?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The delete link is held in li2 so that a show condition can be set on it
                    // when the list is a BOM configuration.
                    LinkInfo li2 = new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    };
                    Links.Add(li2);
                    // Only in the BomConfiguration sub-layout does the delete link get a
                    // condition: property IsDefault, value true. In any other sub-layout this
                    // method gives it no condition list.
                    if (LayoutSubType == LayoutSubTypeEnum.BomConfiguration) {
                        li2.ShowConditions = new List<LinkInfoShowCondition>();
                        li2.ShowConditions.Add(new LinkInfoShowCondition() {
                            PropertyName = "IsDefault",
                            Condition = true
                        });
                    }
                    // The Routing and Editrow entries carry identical route values (nameId =
                    // ParentId, id = 0). The rights pass removes them under different checks:
                    // Routing goes with Add and Clone when UserCanAddOrEdit with true fails, and
                    // Editrow goes with Edit when the call with false fails.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "kit",
                            Action = "EditKitSelection",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "kit",
                            Action = "EditKitSelection",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // Attribute rows get a link only when the parent is a LabelItem: a RunFunction on
                // Id. For any other parent this case adds nothing, and Links stays empty.
                case RecordTypeEnum.Attributes:
                    if (ParentType == RecordTypeEnum.LabelItem) {
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "Id",
                            Type = LinkInfoTypeEnum.RunFunction
                        });
                    }
                    break;
                // Tasks get delete and edit links only in the FullList layout. In any other layout
                // a task list has no links at all.
                case RecordTypeEnum.Task:
                    if (LayoutType == LayoutTypeEnum.FullList) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                        // Task editing goes to the activity editor, passing the row's BaseType as
                        // actType next to the id.
                        Links.Add(new LinkInfo() {
                            Uri = "~/activity/Edit?id=#Id#&actType=#BaseType#",
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    break;
                // Lot or serial rows: delete and edit are added only in the FullList layout. The
                // two cell links after the if block, on LotOrSerialNo and ItemRef.Name, are added
                // in every layout.
                case RecordTypeEnum.LotOrSerial:
                    if (LayoutType == LayoutTypeEnum.FullList) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                        // The edit target uses the query form lotorserial/Edit?id=#Id#, not the
                        // id-in-path form used by several other cases.
                        Links.Add(new LinkInfo() {
                            Uri = "~/lotorserial/Edit?id=#Id#",
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    // These details links also pass the id as a query string (Details/?id=).
                    // Several other cases here put it in the path instead.
                    Links.Add(new LinkInfo() {
                        Uri = "~/lotorserial/Details/?id=#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "LotOrSerialNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/?id=#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    break;
                // The Uri holds a literal {0} before /Details/ next to the #DocNo# token. This
                // method never formats it, so the string reaches Links with the placeholder
                // unfilled.
                case RecordTypeEnum.PoOwnerGrouping:
                    Links.Add(new LinkInfo() {
                        Uri = "~/{0}/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    // The Email hook's CustomAttribute joins ParentId and the parent type's number
                    // with a dash. ParentId 42 and a parent type numbered 7 give "42-7". Several
                    // RunFunction links below use the same two-part form.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "DocNo",
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.Email,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    break;
                // Unit-of-measure rows get a single cell link on UomRef.Name whose Uri is only
                // "#", a bare fragment with no page path.
                case RecordTypeEnum.ItemUom:
                    Links.Add(new LinkInfo() {
                        Uri = "#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "UomRef.Name"
                    });
                    break;
                // PO stager rows get only the DocNo cell link, with the same unformatted {0}
                // segment as the PO owner grouping case.
                case RecordTypeEnum.PoStager:
                    Links.Add(new LinkInfo() {
                        Uri = "~/{0}/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    break;
                // Contacts vary by layout. FullList gets an add link, a page edit link and a
                // customer cell link. Any other layout gets one edit link to contact/childEdit
                // with the parent in nameId. Delete, Routing, Editrow and the Name details link
                // follow in every layout.
                case RecordTypeEnum.Contact:
                    if (LayoutType == LayoutTypeEnum.FullList) {
                        // The Uri is built from the enum name, so for Contact it is
                        // "~/contact/Edit" with no id. The add link has Placement None and
                        // DisplayOrder 1.
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/Edit",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None,
                        });
                        Links.Add(new LinkInfo() {
                            Uri = "~/contact/Edit?id=#Id#",
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                        // The customer column links to customer/CustomerOrLead using the row's
                        // CustomerRef.Id. Sales orders, quotes, ship documents and repair orders
                        // use the same target.
                        Links.Add(new LinkInfo() {
                            Uri = "~/customer/CustomerOrLead/#CustomerRef.Id#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "CustomerRef.Name"
                        });
                    }
                    else {
                        // The child edit URL joins the parent and row ids, so ParentId 42 gives
                        // "~/contact/childEdit?nameId=42&id=#Id#".
                        Links.Add(new LinkInfo() {
                            Uri = "~/contact/childEdit?nameId=" + ParentId.ToString() + "&id=#Id#",
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    // Generic delete, added in every layout after the if/else. Its query is type =
                    // (int)Type plus the row's #Id#.
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Routing and Editrow both target contact/childEdit with nameId = ParentId and
                    // id = 0. In FullList, where ParentId may not point to a parent record, the
                    // same values are still used.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "contact",
                            Action = "childEdit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "contact",
                            Action = "childEdit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    // The contact's Name column opens contact/Details with the id in the query
                    // string. It is added in every layout.
                    Links.Add(new LinkInfo() {
                        Uri = "~/contact/Details/?id=#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Name"
                    });
                    break;
                case RecordTypeEnum.ItemVendor: // the item vendors (ItemVendor) an item's Vendors tab lists
                    // Item vendor links carry three keys: parentType as the parent's enum number,
                    // nameId as ParentId, and the row id. ParentId 42 with a parent numbered 7
                    // gives "~/itemvendor/Edit?parentType=7&nameId=42&id=#Id#".
                    Links.Add(new LinkInfo() {
                        Uri = "~/itemvendor/Edit?parentType=" + (int)ParentType + "&nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Routing and Editrow repeat parentType and nameId with id 0, so both targets
                    // receive the same parent context as the edit link.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "itemvendor",
                            Action = "Edit",
                            RouteValues = new { parentType = (int)ParentType, nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "itemvendor",
                            Action = "Edit",
                            RouteValues = new { parentType = (int)ParentType, nameId = ParentId, id = 0 }
                        }
                    });
                    // Both sides of the item-vendor pair are clickable: ItemRef.Name opens the
                    // item and VendorRef.Name opens the vendor.
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/vendor/Details/#VendorRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "VendorRef.Name"
                    });
                    break;
                // Item customer rows follow the child-record pattern: edit with nameId = ParentId,
                // generic delete, then Routing and Editrow sharing route values with id 0.
                case RecordTypeEnum.ItemCustomer:
                    Links.Add(new LinkInfo() {
                        Uri = "~/itemcustomer/Edit?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "itemcustomer",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "itemcustomer",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // Item relations follow the same pattern but add no Editrow entry. When the edit
                // check fails, only the Edit link is removed here.
                case RecordTypeEnum.ItemRelation:
                    Links.Add(new LinkInfo() {
                        Uri = "~/itemrelation/Edit?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "itemrelation",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // Package rows belong to a document. Edit passes docno = ParentId, the row id and
                // trantype = (int)ParentType. This edit link sets no DisplayOrder, so it keeps the
                // default from LinkInfo.
                case RecordTypeEnum.Package:
                    Links.Add(new LinkInfo() {
                        Uri = "~/package/Edit?docno=" + ParentId + "&id=#Id#&trantype=" + (int)ParentType,
                        Type = LinkInfoTypeEnum.Edit,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Package deletion goes to package/deleteRecord with the parent's type and id,
                    // not to the shared lists endpoint.
                    Links.Add(new LinkInfo() {
                        Uri = "~/package/deleteRecord?parentType=" + (int)ParentType + "&parentId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The routing route values use the same three keys as the edit URL (docno, id,
                    // trantype), with id fixed at 0.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "package",
                            Action = "Edit",
                            RouteValues = new { docno = ParentId, id = 0, trantype = (int)ParentType }
                        }
                    });
                    break;
                // Ship document statuses get only a delete link, with DisplayOrder 6.
                case RecordTypeEnum.ShipDocStatus:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 6,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // Alerts edit at profile/e/Alert/#Id#. The add link below uses the same path with
                // a fixed 0 in place of the id, and the delete link uses the shared endpoint.
                case RecordTypeEnum.Alert:
                    Links.Add(new LinkInfo() {
                        Uri = "~/profile/e/Alert/#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))),
                    });
                    // This add link sets no DisplayOrder, unlike the other add links with
                    // DisplayOrder 1.
                    Links.Add(new LinkInfo() {
                        Uri = "~/profile/e/Alert/0",
                        Type = LinkInfoTypeEnum.Add,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                case RecordTypeEnum.QuoteRFQ: // the requests for quotes (QuoteRfq, RFQItem: one list, QuoteRFQService's)
                    // Request-for-quote lines are keyed by the row's DocNo, not Id, in both edit
                    // and delete. Edit also passes the parent document as docno and trantype.
                    Links.Add(new LinkInfo() {
                        Uri = "~/quoterfq/Edit?docno=" + ParentId + "&id=#DocNo#&trantype=" + (int)ParentType,
                        Type = LinkInfoTypeEnum.Edit,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The vendor column opens vendor/Details with the id in the query string.
                    Links.Add(new LinkInfo() {
                        Uri = "~/vendor/Details?id=#VendorRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "VendorRef.Name"
                    });
                    // The routing entry uses the keys transId, pkgId and tranType, with pkgId
                    // fixed at 0 and the parent in the other two.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "quoterfq",
                            Action = "Edit",
                            RouteValues = new { transId = ParentId, pkgId = 0, tranType = (int)ParentType }
                        }
                    });
                    // An Email hook on the Email property, with the same ParentId-ParentType
                    // attribute as the PO owner grouping case.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "Email",
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.Email,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    break;

                // Customer addresses take the owner id from the row (#CustomerRef.Id#), not from
                // ParentId. Both links go to the address controller with a fixed parentType
                // literal in the query.
                case RecordTypeEnum.CustomerAddress:
                    Links.Add(new LinkInfo() {
                        Uri = "~/address/Edit?parentType=120&nameId=#CustomerRef.Id#&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/address/deleteRecord?parentType=120&nameId=#CustomerRef.Id#&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // Vendor addresses follow the customer case, using #VendorRef.Id# and a different
                // fixed parentType literal.
                case RecordTypeEnum.VendorAddress:
                    Links.Add(new LinkInfo() {
                        Uri = "~/address/Edit?parentType=130&nameId=#VendorRef.Id#&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/address/deleteRecord?parentType=130&nameId=#VendorRef.Id#&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // Bins edit with nameId = ParentId, but the delete link below takes nameId from
                // the row's LocationRef.Id, so the delete URL depends only on the row.
                case RecordTypeEnum.Bin:
                    Links.Add(new LinkInfo() {
                        Uri = "~/bins/Edit?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/bins/deleteRecord?nameId=#LocationRef.Id#&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Only a Routing entry is added here, with no Editrow, so the edit check
                    // affects only the Edit link.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "bins",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // Items listed under an LfxDataDetail parent get only a RunFunction on Id. Any
                // other item list gets edit, delete, details, API link, add and a conditional
                // clone.
                case RecordTypeEnum.Item:
                    if (ParentType == RecordTypeEnum.LfxDataDetail) {
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "Id",
                            Type = LinkInfoTypeEnum.RunFunction
                        });
                    }
                    else {
                        // The edit target puts the id in the path: item/Edit/#Id#.
                        Links.Add(new LinkInfo() {
                            Uri = "~/item/Edit/#Id#",
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                        // The delete query uses the literal type=100, not (int)Type.
                        Links.Add(new LinkInfo() {
                            Uri = "~/lists/deleteRecord?type=100&id=#Id#",
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                        // The FullName column opens item/Details for the row.
                        Links.Add(new LinkInfo() {
                            Uri = "~/item/Details/#Id#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "FullName"
                        });
                        // LinkFromApi keeps a literal {0} in the Uri and sets no Placement.
                        // Nothing in this method fills that placeholder.
                        Links.Add(new LinkInfo() {
                            Uri = "~/item/Details/{0}",
                            Type = LinkInfoTypeEnum.LinkFromApi,
                        });
                        // The add link goes to item/Add with no id and Placement None.
                        Links.Add(new LinkInfo() {
                            Uri = "~/item/Add",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                        // The clone link is held in li5 so a condition can be set on it. Its label
                        // joins the Clone resource and the Item class name with one space, through
                        // the "{0} {1}" format.
                        LinkInfo li5 = new LinkInfo() {
                            Uri = "~/item/Clone/#Id#",
                            Type = LinkInfoTypeEnum.Clone,
                            DisplayOrder = 3,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format("{0} {1}", Resources.UIMsgs.Clone, FenneNix.Resources.ClassNames.Item)
                        };
                        li5.ShowConditions = new List<LinkInfoShowCondition>();
                        // The condition compares the row's ItemGroupRef.Id with
                        // SystemConsts.StyleItemGroupId. Sales order, quote and purchase order
                        // clones below use the same test.
                        li5.ShowConditions.Add(new LinkInfoShowCondition() { PropertyName = "ItemGroupRef.Id", Condition = SystemConsts.StyleItemGroupId });
                        Links.Add(li5);
                    }
                    break;
                // Open shipping documents: item and DocNo cell links, plus an AddToOpenDoc
                // RunFunction on DocNo with the ParentId-ParentType attribute.
                case RecordTypeEnum.OpenShipDoc:
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/shipdoc/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "DocNo",
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.AddToOpenDoc,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    break;
                // Material transaction rows send DocNo through utils/redirectThroughLink. The type
                // comes from each row's TranType and the id from its DocNo, so the target varies
                // per row.
                case RecordTypeEnum.MatTrans:
                case RecordTypeEnum.MatTran:
                case RecordTypeEnum.MatTranDetail:
                    Links.Add(new LinkInfo() {
                        Uri = "~/utils/redirectThroughLink?type=#TranType#&id=#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    break;
                // The check RunFunction is added only when all four tests pass:
                // GetRecordTypeEnumForRole(ParentType) is not Item, and ParentType is not
                // Location, None or LotOrSerial. A list with no parent (None) skips it. The item
                // and location cell links after the if block are added in every case.
                case RecordTypeEnum.InventoryAtLocation:
                    if (DataServiceHelper.GetRecordTypeEnumForRole(ParentType) != RecordTypeEnum.Item &&
                        ParentType != RecordTypeEnum.Location &&
                        ParentType != RecordTypeEnum.None &&
                        ParentType != RecordTypeEnum.LotOrSerial) {
                        Links.Add(new LinkInfo() {
                            Type = LinkInfoTypeEnum.RunFunction,
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "check"
                        });
                    }
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    // The location column opens location/Details for the row's LocationRef.Id.
                    Links.Add(new LinkInfo() {
                        Uri = "~/location/Details/#LocationRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "LocationRef.Name"
                    });
                    break;
                // Roles edit and clone through the lowercase enum name, which gives
                // "~/role/Edit/#Id#" and "~/role/Clone/#Id#".
                case RecordTypeEnum.Role:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    LinkInfo li3 = new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Clone/#Id#",
                        Type = LinkInfoTypeEnum.Clone,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format("{0} {1}", Resources.UIMsgs.Clone, FenneNix.Resources.ClassNames.Role)
                    };
                    li3.ShowConditions = new List<LinkInfoShowCondition>();
                    // The clone link carries one condition: property Id, value
                    // SystemConsts.AdminRoleId. Its DisplayOrder is 2, so the delete link below
                    // moves to 3.
                    li3.ShowConditions.Add(new LinkInfoShowCondition(){ PropertyName = "Id", Condition = SystemConsts.AdminRoleId });
                    Links.Add(li3);
                    LinkInfo li4 = new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 3,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    };
                    li4.ShowConditions = new List<LinkInfoShowCondition>();
                    // The delete link carries a condition on IsCustom with value false. Message
                    // templates use the same condition.
                    li4.ShowConditions.Add(new LinkInfoShowCondition(){ PropertyName="IsCustom", Condition = false });
                    Links.Add(li4);
                    break;
                // All three template kinds go to one templates controller, passing the row's
                // TemplateType and Id, so one set of links serves every kind.
                case RecordTypeEnum.MessageTemplatePart:
                case RecordTypeEnum.MessageTemplate:
                case RecordTypeEnum.MessageTemplatePage:
                    Links.Add(new LinkInfo() {
                        Uri = "~/templates/Edit?type=#TemplateType#&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The clone label uses the enum member name "MessageTemplate" from ToString,
                    // not the localised display value, for all three kinds. This clone link has no
                    // condition.
                    LinkInfo li6 = new LinkInfo() {
                        Uri = "~/templates/Clone/?type=#TemplateType#&id=#Id#",
                        Type = LinkInfoTypeEnum.Clone,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format("{0} {1}", Resources.UIMsgs.Clone, RecordTypeEnum.MessageTemplate.ToString())
                    };
                    Links.Add(li6);
                    LinkInfo li7 = new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 3,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    };
                    li7.ShowConditions = new List<LinkInfoShowCondition>();
                    // The delete link gets the IsCustom = false condition and DisplayOrder 3,
                    // after clone.
                    li7.ShowConditions.Add(new LinkInfoShowCondition() { PropertyName = "IsCustom", Condition = false });
                    Links.Add(li7);
                    break;
                // Packing slips get only edit and add links, both built from the lowercase name:
                // "~/packingslip/Edit/#Id#" and "~/packingslip/Edit".
                case RecordTypeEnum.PackingSlip:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None,
                    });
                    break;
                // E-commerce integration parameters get edit, deactivate, activate, start job and
                // add links. Deactivate, Activate and StartJob are not among the kinds the rights
                // pass removes, so they stay even when editing is denied or the type is view-only.
                case RecordTypeEnum.EcommerceIntegrationParam:
                    Links.Add(new LinkInfo() {
                        Uri = "~/ecommerceintegration/Edit/#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    LinkInfo li18 = new LinkInfo() {
                        Uri = "~/ecommerceintegration/deactivate/#Id#",
                        Type = LinkInfoTypeEnum.Deactivate,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    };
                    li18.ShowConditions = new List<LinkInfoShowCondition>();
                    // Deactivate carries the IsActive condition with false, and Activate below
                    // carries it with true. Both have DisplayOrder 2, so the pair differs only in
                    // Uri, type and condition value.
                    li18.ShowConditions.Add(new LinkInfoShowCondition() { PropertyName = "IsActive", Condition = false });
                    Links.Add(li18);
                    LinkInfo li20 = new LinkInfo() {
                        Uri = "~/ecommerceintegration/activate/#Id#",
                        Type = LinkInfoTypeEnum.Activate,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    };
                    li20.ShowConditions = new List<LinkInfoShowCondition>();
                    li20.ShowConditions.Add(new LinkInfoShowCondition() { PropertyName = "IsActive", Condition = true });
                    Links.Add(li20);
                    // Start job goes to ecommerceintegration/startjob for the row, with
                    // DisplayOrder 3.
                    Links.Add(new LinkInfo() {
                        Uri = "~/ecommerceintegration/startjob/#Id#",
                        Type = LinkInfoTypeEnum.StartJob,
                        DisplayOrder = 3,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The add link is the edit path with no id.
                    Links.Add(new LinkInfo() {
                        Uri = "~/ecommerceintegration/Edit",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None,
                    });
                    break;
                // E-commerce sales rows link the ErrorCount column to
                // ecommerceintegration/ErrorList with AddTargetBlank set. No edit or delete links
                // are added.
                case RecordTypeEnum.EcommerceSales:
                    Links.Add(new LinkInfo() {
                        Uri = "~/ecommerceintegration/ErrorList/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ErrorCount",
                        AddTargetBlank = true
                    });
                    break;
                // Kit components start with a Count entry on Name whose Uri is a single space. The
                // child edit, delete, Routing and Editrow links for kit/EditKitComponent follow.
                case RecordTypeEnum.KitComponent:
                    Links.Add(new LinkInfo() {
                        Uri = " ",
                        Type = LinkInfoTypeEnum.Count,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/kit/EditKitComponent?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Routing and Editrow share nameId = ParentId and id = 0. With ParentId 42
                    // both hold { nameId = 42, id = 0 }.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "kit",
                            Action = "EditKitComponent",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "kit",
                            Action = "EditKitComponent",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // BOM components get an Edit entry to bom/Detail for the row's item, with
                // PropertyName ItemRef.Id and no LinkText, and an item cell link. There is no
                // delete.
                case RecordTypeEnum.BomComponent:
                    Links.Add(new LinkInfo() {
                        Uri = "~/bom/Detail/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        DisplayOrder = 1,
                        PropertyName = "ItemRef.Id",
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    break;
                // BOM component compositions use the child pattern with bom/EditBOMComponent and
                // nameId = ParentId.
                case RecordTypeEnum.BomComponentComp:
                    Links.Add(new LinkInfo() {
                        Uri = "~/bom/EditBOMComponent?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The Config link opens bomcomponentstylealternate/config keyed by the row's
                    // KitComponentRef.Id, with DisplayOrder 3. Config is not a kind the rights
                    // pass removes.
                    Links.Add(new LinkInfo() {
                        Uri = "~/bomcomponentstylealternate/config?id=#KitComponentRef.Id#",
                        Type = LinkInfoTypeEnum.Config,
                        DisplayOrder = 3,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.Config, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "bom",
                            Action = "EditBOMComponent",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "bom",
                            Action = "EditBOMComponent",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // BOM steps follow the kit component shape: a Count entry on StepRef.Name, then
                // edit, delete, Routing and Editrow for the step editor with nameId = ParentId.
                case RecordTypeEnum.BomStep:
                    Links.Add(new LinkInfo() {
                        Uri = " ",
                        Type = LinkInfoTypeEnum.Count,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "StepRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/bom/EditBOMStep?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "bom",
                            Action = "EditBomStep",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "bom",
                            Action = "EditBomStep",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // Import jobs: FileName links to import/startImport, Errors opens
                // import/ViewErrors with AddTargetBlank, and the add link goes to
                // import/CreateJob. No edit or delete links are added.
                case RecordTypeEnum.ImportJob:
                    Links.Add(new LinkInfo() {
                        Uri = "~/import/startImport/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "FileName"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/import/ViewErrors/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Errors",
                        AddTargetBlank = true
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/import/CreateJob",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    break;
                // Sales orders and quotes are keyed by DocNo. Their URLs use the lowercase enum
                // name, so a quote row's edit link is "~/quote/Edit/#DocNo#" and its delete passes
                // the quote's type number.
                case RecordTypeEnum.SalesOrder:
                case RecordTypeEnum.Quote:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The DocNo column opens the document's details page. The customer column
                    // below uses the row's CustomerRef.Id.
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/customer/CustomerOrLead/#CustomerRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "CustomerRef.Name"
                    });
                    // FullList gets a plain add link and a conditional clone. Any other layout
                    // gets AddFromCustomer with custId = ParentId instead, so ParentId 42 on a
                    // sales order list gives "~/salesorder/AddFromCustomer?custId=42".
                    if (LayoutType == LayoutTypeEnum.FullList) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/Add",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                        // The clone path and label choose salesorder or quote by comparing Type
                        // with SalesOrder. Any Type in this case other than SalesOrder gets the
                        // quote path and the Quote class name.
                        LinkInfo li9 = new LinkInfo() {
                            Uri = "~/" + (Type == RecordTypeEnum.SalesOrder ? "salesorder" : "quote") + "/Clone/#DocNo#",
                            Type = LinkInfoTypeEnum.Clone,
                            DisplayOrder = 3,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format("{0} {1}", Resources.UIMsgs.Clone, Type == RecordTypeEnum.SalesOrder ? FenneNix.Resources.ClassNames.SalesOrder : FenneNix.Resources.ClassNames.Quote)
                        };
                        li9.ShowConditions = new List<LinkInfoShowCondition>();
                        li9.ShowConditions.Add(new LinkInfoShowCondition() { PropertyName = "ItemGroupRef.Id", Condition = SystemConsts.StyleItemGroupId });
                        Links.Add(li9);
                    }
                    else {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/AddFromCustomer?custId=" + ParentId,
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    break;
                // Purchase orders follow the sales order pattern, with a vendor cell link instead
                // of a customer link.
                case RecordTypeEnum.PurchaseOrder:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/vendor/details/#VendorRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "VendorRef.Name"
                    });
                    if (LayoutType == LayoutTypeEnum.FullList) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/Add",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                        // Here the clone path is the fixed literal purchaseorder/Clone, and the
                        // label uses the PurchaseOrder class name. The condition is the same
                        // ItemGroupRef.Id test as for items.
                        LinkInfo li1 = new LinkInfo() {
                            Uri = "~/purchaseorder/Clone/#DocNo#",
                            Type = LinkInfoTypeEnum.Clone,
                            DisplayOrder = 3,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format("{0} {1}", Resources.UIMsgs.Clone, FenneNix.Resources.ClassNames.PurchaseOrder)
                        };
                        li1.ShowConditions = new List<LinkInfoShowCondition>();
                        li1.ShowConditions.Add(new LinkInfoShowCondition() { PropertyName = "ItemGroupRef.Id", Condition = SystemConsts.StyleItemGroupId });
                        Links.Add(li1);
                    }
                    else {
                        // Outside FullList the add link is AddFromVendor, passing ParentId as
                        // vendId.
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/AddFromVendor?vendId=" + ParentId,
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    break;
                // Journal entries are served by the valueadjustment controller, not by a path
                // built from Type. Only FullList gets the add link.
                case RecordTypeEnum.JournalEntry:
                    if (LayoutType == LayoutTypeEnum.FullList) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/valueadjustment/Edit",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    // The details, edit and delete links are keyed by the row's DocNo, in every
                    // layout.
                    Links.Add(new LinkInfo() {
                        Uri = "~/valueadjustment/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/valueadjustment/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // Count items: child pattern with countitem/Edit and nameId = ParentId, plus
                // Routing and Editrow with id 0.
                case RecordTypeEnum.CountItem:
                    Links.Add(new LinkInfo() {
                        Uri = "~/countitem/Edit?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "countitem",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "countitem",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // RMA lines edit and delete through the shared lineitem controller. lineId comes
                // from the row, and tranType and docNo come from the parent, so ParentId 42 gives
                // docNo=42 in both URLs.
                case RecordTypeEnum.RmaLine:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/Edit/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/DeleteLine/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The item column opens item/Details for the row's ItemRef.Id.
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    break;
                // Work-order step rows: a Count entry on StepRef.Name, a step edit that passes
                // tranType, nameId and id, and a deleteStep link keyed by parent type and
                // document.
                case RecordTypeEnum.WOStep:
                    Links.Add(new LinkInfo() {
                        Uri = " ",
                        Type = LinkInfoTypeEnum.Count,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "StepRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/workorder/EditWorkOrderStep?tranType=" + (int)ParentType + "&nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/workorder/deleteStep?&id=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The allocate link is added only under a WorkOrder parent. It is typed Clone,
                    // so the rights pass treats it as a clone: it is removed when UserCanAddOrEdit
                    // with true fails, and again below when the role lacks the Quantity right on
                    // WorkOrderStep.
                    if (ParentType == RecordTypeEnum.WorkOrder) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/workorder/allocate?tranType=" + (int)ParentType + "&docNo=" + ParentId + "&stepId=#Id#",
                            Type = LinkInfoTypeEnum.Clone,
                            DisplayOrder = 3,
                            JsClass = "allocate",
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            Caption = Resources.MiscLabels.Allocate,
                            LinkText = string.Format("{0} {1}", Resources.MiscLabels.Allocate, FenneNix.Resources.ClassNames.Inventory)
                        });
                    }
                    // Routing to EditWorkOrderStep with nameId = ParentId, id 0 and the parent
                    // type's number. No Editrow is added for this type.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "workorder",
                            Action = "EditWorkOrderStep",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)ParentType }
                        }
                    });
                    break;
                // Activities vary most by layout. FullList and Calendar get related-document,
                // subject, related-entity, edit and add links. Every other layout gets routing to
                // activity/ChildEdit. ChildList also gets the edit and routing entries from the
                // block further below. Delete is added in every layout except Calendar.
                case RecordTypeEnum.Activity:
                    if ((LayoutType == LayoutTypeEnum.FullList) || (LayoutType == LayoutTypeEnum.Calendar)) {
                        // Both the related-document and the related-entity links go through
                        // utils/redirectThroughLink, each with its own type and id tokens from the
                        // row.
                        Links.Add(new LinkInfo() {
                            Uri = "~/utils/redirectThroughLink?type=#RelatedToDocType#&id=#RelatedToDocNo#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "RelatedToDocNo"
                        });
                        Links.Add(new LinkInfo() {
                            Uri = "~/activity/Edit?id=#Id#&actType=#BaseType#",
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                        // The Subject column opens activity/Details, passing the row's Id and
                        // BaseType. Alarms below use the same target.
                        Links.Add(new LinkInfo() {
                            Uri = "~/activity/Details/?id=#Id#&actType=#BaseType#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "Subject"
                        });
                        Links.Add(new LinkInfo() {
                            Uri = "~/utils/redirectThroughLink?type=#RelatedToEntityType#&id=#RelatedToEntityRef.Id#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "RelatedToEntityRef.Name"
                        });
                        // The add link opens activity/Edit with id=0 and a fixed actType=2.
                        Links.Add(new LinkInfo() {
                            Uri = "~/activity/Edit?id=0&actType=2",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    else {
                        // In this block the edit link is added only for ChildList. The Routing
                        // entry after it is added for every layout that is neither FullList nor
                        // Calendar. modelType is (int)Type turned into a string.
                        if (LayoutType == LayoutTypeEnum.ChildList) {
                            Links.Add(new LinkInfo() {
                                Uri = "~/activity/childEdit?nameId=" + ParentId + "&id=#Id#&tranType=" + (int)ParentType + "&actType=#BaseType#&modelType=" + ((int)Type).ToString(),
                                Type = LinkInfoTypeEnum.Edit,
                                DisplayOrder = 1,
                                Placement = LinkInfoPlacementEnum.DoNotUse,
                                LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                            });
                        }
                        // Route values: id 0, the parent in nameId and tranType, actType 2, and
                        // modelType as the number of Type.
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.None,
                            Type = LinkInfoTypeEnum.Routing,
                            Routing = new RouteInfo() {
                                Controller = "activity",
                                Action = "ChildEdit",
                                RouteValues = new { id = 0, nameId = ParentId, tranType = (int)ParentType, actType = 2, modelType = (int)Type }
                            }
                        });
                    }
                    // In the ChildList layout this adds a second Edit link and a second Routing
                    // entry next to the ones from the block above. This edit URL takes nameId and
                    // tranType from the row's related entity instead of ParentId and ParentType,
                    // and its routing fixes modelType to the Activity number.
                    if (LayoutType == LayoutTypeEnum.ChildList) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/activity/childEdit?nameId=#RelatedToEntityRef.Id#&id=#Id#&tranType=#RelatedToEntityType#&actType=#BaseType#&modelType=" + ((int)Type).ToString(),
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.None,
                            Type = LinkInfoTypeEnum.Routing,
                            Routing = new RouteInfo() {
                                Controller = "activity",
                                Action = "childEdit",
                                RouteValues = new { nameId = ParentId, id = 0, tranType = (int)ParentType, actType = 2, modelType = (int)RecordTypeEnum.Activity },
                            }
                        });
                    }
                    // Calendar is the only layout without a delete link. A layout that matches
                    // none of the named ones still gets delete.
                    if (!(LayoutType == LayoutTypeEnum.Calendar)) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    break;
                // Logs use the activity child editor: edit with modelType = (int)Type, a generic
                // delete, and routing whose actType is the literal 4 instead of the 2 used for
                // activities.
                case RecordTypeEnum.Log:
                    Links.Add(new LinkInfo() {
                        Uri = "~/activity/childEdit?nameId=" + ParentId + "&id=#Id#&tranType=" + (int)ParentType + "&actType=#BaseType#&modelType=" + ((int)Type).ToString(),
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "activity",
                            Action = "ChildEdit",
                            RouteValues = new { id = 0, nameId = ParentId, tranType = (int)ParentType, actType = 4, modelType = (int)Type }
                        }
                    });
                    break;
                // Alarms get three RunFunction hooks named dismiss, dismissAll and snooze, each
                // labelled from MiscLabels, plus a subject link. The rights pass removes none of
                // these kinds.
                case RecordTypeEnum.Alarm:
                    Links.Add(new LinkInfo() {
                        Type = LinkInfoTypeEnum.RunFunction,
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "dismiss",
                        LinkText = Resources.MiscLabels.Dismiss
                    });
                    Links.Add(new LinkInfo() {
                        Type = LinkInfoTypeEnum.RunFunction,
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "dismissAll",
                        LinkText = Resources.MiscLabels.DismissAll
                    });
                    Links.Add(new LinkInfo() {
                        Type = LinkInfoTypeEnum.RunFunction,
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "snooze",
                        LinkText = Resources.MiscLabels.Snooze
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/activity/Details/?id=#Id#&actType=#BaseType#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Subject"
                    });
                    break;
                // Item images use child edit with nameId = ParentId. Delete goes to
                // itemimage/deleteRecord with the row's ItemRef.Id.
                case RecordTypeEnum.ItemImage:
                    Links.Add(new LinkInfo() {
                        Uri = "~/itemimage/Edit?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/itemimage/deleteRecord?nameId=#ItemRef.Id#&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The Name column opens the stored file by the row's FileGuid, not by its Id.
                    Links.Add(new LinkInfo() {
                        Uri = "~/itemimage/OpenFile?fileGuid=#FileGuid#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Name"
                    });
                    // Routing and Editrow both target itemimage/Edit with nameId = ParentId and id
                    // 0.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "itemimage",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "itemimage",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // Shipping documents and RMAs share edit, delete, details and customer links built
                // from the lowercase name, for example "~/shipdoc/Edit/#DocNo#" and
                // "~/rma/Edit/#DocNo#".
                case RecordTypeEnum.ShipDoc:
                case RecordTypeEnum.Rma:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Only shipping documents get the SONo column link. Its path comes from
                    // SalesOrder's name, which gives "~/salesorder/Details/#SONo#".
                    if (Type == RecordTypeEnum.ShipDoc) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + RecordTypeEnum.SalesOrder.ToString().ToLower() + "/Details/#SONo#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "SONo"
                        });
                    }
                    // Under a SalesOrder parent, a ship document is deleted through
                    // salesorder/DeleteShipDoc with the parent as salesdocNo. RMAs, and ship
                    // documents under any other parent, use the shared lists endpoint.
                    if (Type == RecordTypeEnum.ShipDoc && ParentType == RecordTypeEnum.SalesOrder) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/salesorder/DeleteShipDoc?type=" + (int)Type + "&id=#DocNo#&salesdocNo=" + ParentId,
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    else {
                        Links.Add(new LinkInfo() {
                            Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/customer/CustomerOrLead/#CustomerRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "CustomerRef.Name"
                    });
                    // A ChildList under a Lead or Customer gets AddFromCustomer with custId =
                    // ParentId. The break then leaves the switch, so the FullList block after it
                    // never runs for that list.
                    if (LayoutType == LayoutTypeEnum.ChildList) {
                        if (ParentType == RecordTypeEnum.Lead || ParentType == RecordTypeEnum.Customer) {
                            Links.Add(new LinkInfo() {
                                Uri = "~/" + Type.ToString().ToLower() + "/AddFromCustomer?custId=" + ParentId,
                                Type = LinkInfoTypeEnum.Add,
                                DisplayOrder = 1,
                                Placement = LinkInfoPlacementEnum.None
                            });
                            break;
                        }
                    }
                    // Only a FullList of ship documents gets the plain add link and the
                    // ChangeStatus RunFunction. An RMA FullList gets neither, and a ChildList
                    // under any other parent gets no add link.
                    if (LayoutType == LayoutTypeEnum.FullList && Type == RecordTypeEnum.ShipDoc) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/Add",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                        // ChangeStatus works on the Status property and carries the
                        // ParentId-ParentType attribute. In a full list that is whatever ParentId
                        // and ParentType hold.
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "Status",
                            Type = LinkInfoTypeEnum.RunFunction,
                            LinkText = Resources.MiscLabels.ChangeStatus,
                            CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                        });
                    }
                    break;
                // Related documents get one DocNo link through redirectThroughLink, using the
                // row's TranType.
                case RecordTypeEnum.RelatedDocument:
                    Links.Add(new LinkInfo() {
                        Uri = "~/utils/redirectThroughLink/?id=#DocNo#&type=#TranType#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    break;
                // Receivers and vendor returns share edit, delete, details, vendor and add links
                // built from the lowercase name.
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.VendorReturn:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    if (Type == RecordTypeEnum.ShipDoc && ParentType == RecordTypeEnum.SalesOrder) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/purchaseorder/DeleteReceiver?type=" + (int)Type + "&id=#DocNo#&purchaseDocNo=" + ParentId,
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    else {
                        Links.Add(new LinkInfo() {
                            Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                            Type = LinkInfoTypeEnum.Delete,
                            DisplayOrder = 2,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    // The DocNo column opens the document's own details page, and the vendor
                    // column opens vendor/Details.
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/vendor/Details/#VendorRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "VendorRef.Name"
                    });
                    // Only receivers get the PONo column link, whose path comes from
                    // PurchaseOrder's name: "~/purchaseorder/Details/#PONo#".
                    if (Type == RecordTypeEnum.Receiver) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + RecordTypeEnum.PurchaseOrder.ToString().ToLower() + "/Details/#PONo#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "PONo"
                        });
                    }
                    // The condition amounts to: add the link unless the layout is ChildList and
                    // the parent is a PurchaseOrder. A full list, or a child list under any other
                    // parent, gets "~/receiver/Add" or "~/vendorreturn/Add".
                    if (LayoutType != LayoutTypeEnum.ChildList || (LayoutType == LayoutTypeEnum.ChildList && ParentType != RecordTypeEnum.PurchaseOrder)) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/Add",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    break;
                // Mixed receiver and vendor-return lists add edit, delete and details twice, once
                // for each target controller. Each copy has one show condition on the row's
                // TranType, and the two copies of a pair hold opposite values.
                case RecordTypeEnum.ReceiverOrVendorReturn:
                    Links.Add(new LinkInfo() {
                        Uri = "~/receiver/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type)),
                        ShowConditions = new List<LinkInfoShowCondition>() { new LinkInfoShowCondition() { Condition = RecordTypeEnum.VendorReturn, PropertyName = "TranType" } }
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/vendorreturn/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type)),
                        ShowConditions = new List<LinkInfoShowCondition>() { new LinkInfoShowCondition() { Condition = RecordTypeEnum.Receiver, PropertyName = "TranType" } }
                    });
                    // The delete pair uses the type number of Receiver or VendorReturn, not
                    // (int)Type, because Type here is the combined kind.
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)RecordTypeEnum.Receiver + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type)),
                        ShowConditions = new List<LinkInfoShowCondition>() { new LinkInfoShowCondition() { Condition = RecordTypeEnum.VendorReturn, PropertyName = "TranType" } }
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)RecordTypeEnum.VendorReturn + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type)),
                        ShowConditions = new List<LinkInfoShowCondition>() { new LinkInfoShowCondition() { Condition = RecordTypeEnum.Receiver, PropertyName = "TranType" } }
                    });
                    // The details pair likewise splits by TranType between receiver/Details and
                    // vendorreturn/Details. The vendor link that follows has no condition.
                    Links.Add(new LinkInfo() {
                        Uri = "~/receiver/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo",
                        ShowConditions = new List<LinkInfoShowCondition>() { new LinkInfoShowCondition() { Condition = RecordTypeEnum.VendorReturn, PropertyName = "TranType" } }
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/vendorreturn/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo",
                        ShowConditions = new List<LinkInfoShowCondition>() { new LinkInfoShowCondition() { Condition = RecordTypeEnum.Receiver, PropertyName = "TranType" } }
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/vendor/Details/#VendorRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "VendorRef.Name"
                    });
                    // Both add links go to receiver/AddFromVendor with vendId = ParentId and a
                    // type number. Their PropertyName holds a NewSomething label formatted with
                    // the enum member name.
                    Links.Add(new LinkInfo() {
                        Uri = "~/receiver/AddFromVendor?vendId=" + ParentId + "&type=" + (int)RecordTypeEnum.Receiver,
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None,
                        PropertyName = string.Format(Resources.MiscLabels.NewSomething, RecordTypeEnum.Receiver.ToString())
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/receiver/AddFromVendor?vendId=" + ParentId + "&type=" + (int)RecordTypeEnum.VendorReturn,
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None,
                        PropertyName = string.Format(Resources.MiscLabels.NewSomething, RecordTypeEnum.VendorReturn.ToString())
                    });
                    break;
                // Transfers: details, edit and delete keyed by DocNo, and an add link that is the
                // edit path with no number, "~/transfer/Edit".
                case RecordTypeEnum.Transfer:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    break;
                // Adjustments use the same four links as transfers, in a different order, with
                // paths from the lowercase name "adjustment".
                case RecordTypeEnum.Adjustment:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    break;
                // Counts add an AdjustmentDocNo column that opens adjustment/Details for that
                // number, next to the count's own DocNo link.
                case RecordTypeEnum.Count:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/adjustment/Details/#AdjustmentDocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "AdjustmentDocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    break;
                // Attachments: edit passes nameId = ParentId, the row id and trantype. Delete goes
                // to attachment/deleteRecord with type and #Id#.
                case RecordTypeEnum.Attachment:
                    Links.Add(new LinkInfo() {
                        Uri = "~/attachment/Edit?nameId=" + ParentId + "&id=#Id#&trantype=" + (int)ParentType,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/attachment/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The Name column opens the file by FileGuid, and the path comes from the
                    // lowercase name "attachment".
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/OpenFile?fileGuid=#FileGuid#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Name"
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "attachment",
                            Action = "Edit",
                            RouteValues = new { nameId = ParentId, id = 0, trantype = (int)ParentType }
                        }
                    });
                    // Routing and Editrow target the same action with different route value keys:
                    // nameId, id and trantype for Routing, transId, attachId and tranType for
                    // Editrow.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "attachment",
                            Action = "Edit",
                            RouteValues = new { transId = ParentId, attachId = 0, tranType = (int)ParentType }
                        }
                    });
                    break;
                // UsedIn rows link AttachmentRef.Name to attachment/OpenFile, with no token in the
                // Uri.
                case RecordTypeEnum.UsedIn:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + RecordTypeEnum.Attachment.ToString().ToLower() + "/OpenFile",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "AttachmentRef.Name"
                    });
                    break;
                // Work orders and assemblies: edit and details use #DocNo#, while delete passes
                // #Id#. Every layout gets the add link.
                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.Assembly:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Add",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    break;
                // Promise-date history for sales order lines. tranType is fixed to the
                // SalesOrderLineItem number, and nameId is ParentId.
                case RecordTypeEnum.SalesOrderLineItemShipDate:
                    Links.Add(new LinkInfo() {
                        Uri = "~/orderlineitemdate/EditPromiseDate?nameId=" + ParentId + "&id=#Id#&tranType=" + (int)RecordTypeEnum.SalesOrderLineItem,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Routing and Editrow pass lineType as the number of LayoutSubType and set
                    // PreventRenderAction. No other routing entries in this method set that flag
                    // except the value-layer, pegging and bin cases.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "orderlineitemdate",
                            Action = "EditPromiseDate",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)RecordTypeEnum.SalesOrderLineItem, lineType = (int)LayoutSubType }
                        },
                        PreventRenderAction = true
                    });
                    // Delete takes docNo and tranType from the row and the parent line from
                    // ParentId.
                    Links.Add(new LinkInfo() {
                        Uri = "~/orderlineitemdate/deletePromiseDate?&parentId=" + ParentId + "&id=#Id#&docNo=#DocNo#&tranType=#TranType#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "orderlineitemdate",
                            Action = "EditPromiseDate",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)RecordTypeEnum.SalesOrderLineItem, lineType = (int)LayoutSubType }
                        },
                        PreventRenderAction = true
                    });
                    break;
                // RMA line promise dates use the same shape, with tranType fixed to the RmaLine
                // number.
                case RecordTypeEnum.RmaLinePromiseDateHistory:
                    Links.Add(new LinkInfo() {
                        Uri = "~/orderlineitemdate/EditPromiseDate?nameId=" + ParentId + "&id=#Id#&tranType=" + (int)RecordTypeEnum.RmaLine,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "orderlineitemdate",
                            Action = "EditPromiseDate",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)RecordTypeEnum.RmaLine, lineType = (int)LayoutSubType }
                        },
                        PreventRenderAction = true
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/orderlineitemdate/deletePromiseDate?&parentId=" + ParentId + "&id=#Id#&docNo=#DocNo#&tranType=#TranType#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "orderlineitemdate",
                            Action = "EditPromiseDate",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)RecordTypeEnum.RmaLine, lineType = (int)LayoutSubType }
                        },
                        PreventRenderAction = true
                    });
                    break;
                // Customers, vendors, locations and leads share edit, delete, details and
                // LinkFromApi links keyed by Id and built from the lowercase name, for example
                // "~/vendor/Edit/#Id#".
                case RecordTypeEnum.Customer:
                case RecordTypeEnum.Vendor:
                case RecordTypeEnum.Location:
                case RecordTypeEnum.Lead:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#Id#",
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type)),
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type)),
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse
                    });
                    // Vendors and locations label the details link on Name, and customers and
                    // leads on FullName.
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = (Type == RecordTypeEnum.Vendor || Type == RecordTypeEnum.Location) ? "Name" : "FullName"
                    });
                    // As for items, LinkFromApi keeps an unfilled {0} and sets no Placement.
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/{0}",
                        Type = LinkInfoTypeEnum.LinkFromApi
                    });
                    // The add link depends on the type: customers and leads use Edit/0, and
                    // vendors and locations use Edit with no id.
                    if (Type == RecordTypeEnum.Customer || Type == RecordTypeEnum.Lead) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/Edit/0",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    else if (Type == RecordTypeEnum.Vendor) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/vendor/Edit",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    else if (Type == RecordTypeEnum.Location) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/location/Edit",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    break;
                // Material transaction summaries: DocNo through redirectThroughLink, and an Email
                // hook with the ParentId-ParentType attribute.
                case RecordTypeEnum.MatTranSummary:
                    Links.Add(new LinkInfo() {
                        Uri = "~/utils/redirectThroughLink?type=#TranType#&id=#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.Both,
                        PropertyName = "Email",
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.Email,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    break;
                // MRP pegging rows get a delete link and an item link.
                case RecordTypeEnum.MrpPegging:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    // Both ends of a peg are linked. SourceInfo.DocNo and TargetInfo.DocNo each go
                    // through redirectThroughLink with their own TranType token.
                    Links.Add(new LinkInfo() {
                        Uri = "~/utils/redirectThroughLink?type=#SourceInfo.TranType#&id=#SourceInfo.DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "SourceInfo.DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/utils/redirectThroughLink?type=#TargetInfo.TranType#&id=#TargetInfo.DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "TargetInfo.DocNo"
                    });
                    // This Routing entry has the caption Associate. Its controller, action and
                    // route values match the RMA line promise-date routing: tranType is the
                    // RmaLine number and lineType comes from LayoutSubType.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Caption = Resources.MiscLabels.Associate,
                        Routing = new RouteInfo() {
                            Controller = "orderlineitemdate",
                            Action = "EditPromiseDate",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)RecordTypeEnum.RmaLine, lineType = (int)LayoutSubType }
                        },
                        PreventRenderAction = true
                    });
                    break;
                // Value layers use Data. The delete Uri casts it to int for docNo and passes
                // ParentId as lineId.
                case RecordTypeEnum.ItemValueLayers:
                    Links.Add(new LinkInfo() {
                        Uri = "~/valueadjustment/deleteEntry?docNo=" + ((int)Data) + "&lineId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The routing entry passes Data unchanged as refId, ParentId as transId and
                    // entryId 0, and sets PreventRenderAction.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "valueadjustment",
                            Action = "getEntry",
                            RouteValues = new { transId = ParentId, refId = Data, entryId = 0 }
                        },
                        PreventRenderAction = true
                    });
                    break;
                // Time entries: edit and Editrow pass docNo = ParentId, the id and trantype. There
                // is no Routing entry, so only the check with false affects row editing here.
                case RecordTypeEnum.TimeEntry:
                    Links.Add(new LinkInfo() {
                        Uri = "~/timeentry/Edit?docNo=" + ParentId + "&id=#Id#&trantype=" + (int)ParentType,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "timeentry",
                            Action = "Edit",
                            RouteValues = new { docNo = ParentId, id = 0, trantype = (int)ParentType }
                        }
                    });
                    break;
                // Work-order step lines edit and delete through lineitem. Delete adds
                // lineType=WorkOrderComponent as a literal name.
                case RecordTypeEnum.WorkOrderStep:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/Edit/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/DeleteLine/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId + "&lineType=WorkOrderComponent",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    break;
                // Repair orders follow the sales order pattern, including AddFromCustomer with
                // custId = ParentId outside FullList.
                case RecordTypeEnum.RepairOrder:
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Edit/#DocNo#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#DocNo#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/" + Type.ToString().ToLower() + "/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/customer/CustomerOrLead/#CustomerRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "CustomerRef.Name"
                    });
                    if (LayoutType == LayoutTypeEnum.FullList) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/Add",
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    else {
                        Links.Add(new LinkInfo() {
                            Uri = "~/" + Type.ToString().ToLower() + "/AddFromCustomer?custId=" + ParentId,
                            Type = LinkInfoTypeEnum.Add,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.None
                        });
                    }
                    break;
                // Repair order line items: a Count entry on ItemRef.Name, edit and routing to
                // EditRepairOrderItem, and a delete that passes the RepairOrder number and the
                // row's DocNo.
                case RecordTypeEnum.RepairOrderLineItem:
                    Links.Add(new LinkInfo() {
                        Uri = " ",
                        Type = LinkInfoTypeEnum.Count,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/repairorder/EditRepairOrderItem?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/repairorder/deleteRepairOrderItem?tranType=" + (int)RecordTypeEnum.RepairOrder + "&docNo=#DocNo#&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "repairorder",
                            Action = "EditRepairOrderItem",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    // The allocate link is typed Clone and added with no condition, so it is
                    // removed whenever UserCanAddOrEdit with true fails. Unlike work-order steps
                    // there is no extra Quantity test.
                    Links.Add(new LinkInfo() {
                        Uri = "~/repairorder/allocate?tranType=" + (int)RecordTypeEnum.RepairOrder + "&docNo=" + ParentId + "&roiId=#Id#",
                        Type = LinkInfoTypeEnum.Clone,
                        DisplayOrder = 3,
                        JsClass = "allocate",
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        Caption = Resources.MiscLabels.Allocate,
                        LinkText = string.Format("{0} {1}", Resources.MiscLabels.Allocate, FenneNix.Resources.ClassNames.Inventory)
                    });
                    break;
                // Repair order item lines get only the lineitem edit and delete links, keyed by
                // parent type and number.
                case RecordTypeEnum.RepairOrderItemLine:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/Edit/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/DeleteLine/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // Problem codes: a Count entry on ProblemCodeRef.Name, edit, delete and Routing,
                // with no Editrow.
                case RecordTypeEnum.RepairOrderItemProblemCode:
                    Links.Add(new LinkInfo() {
                        Uri = " ",
                        Type = LinkInfoTypeEnum.Count,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ProblemCodeRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/repairorder/EditRepairOrderItemProblemCode?nameId=" + ParentId + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "repairorder",
                            Action = "EditRepairOrderItemProblemCode",
                            RouteValues = new { nameId = ParentId, id = 0 }
                        }
                    });
                    break;
                // Summaries get only the DocNo and customer cell links, and the rights pass never
                // removes those kinds.
                case RecordTypeEnum.RepairOrderSummary:
                    Links.Add(new LinkInfo() {
                        Uri = "~/repairorder/Details/#DocNo#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "DocNo"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/customer/CustomerOrLead/#CustomerRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "CustomerRef.Name"
                    });
                    break;

                // Order, receiver and return lines, and ship assemblies, edit and delete through
                // lineitem with the parent's type and number. ParentId 42 gives "docNo=42" in both
                // URLs.
                case RecordTypeEnum.SalesOrderLineItem:
                case RecordTypeEnum.PurchaseOrderLineItem:
                case RecordTypeEnum.ReceiverLine:
                case RecordTypeEnum.ReturnLine:
                case RecordTypeEnum.ShipAssembly:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/Edit/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/DeleteLine/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    // Receiver lines and purchase order lines also link to their linked document
                    // through LinkedInfo.TranType and LinkedInfo.DocNo.
                    if (Type == RecordTypeEnum.ReceiverLine || Type == RecordTypeEnum.PurchaseOrderLineItem) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/utils/redirectThroughLink?type=#LinkedInfo.TranType#&id=#LinkedInfo.DocNo#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "LinkedInfo.DocNo"
                        });
                    }
                    // Sales order lines under a Quote parent can get an ApplyMargin entry on
                    // MarginPercent, but only if the SORFQEnabled preference is true.
                    if (Type == RecordTypeEnum.SalesOrderLineItem && ParentType == RecordTypeEnum.Quote) {
                        // The preference is read with type bool and a default of false into a
                        // dynamic, so the if below is bound at run time to whatever value comes
                        // back.
                        dynamic sorfqEnabled = SessionHelper.GetPrefValue("SORFQEnabled", typeof(bool), false);
                        if (sorfqEnabled) {
                            // This entry sets no Type, so it keeps the LinkInfo default. Its
                            // CustomAttribute has three parts, for example "42-7-MarginPercent"
                            // for ParentId 42 and a parent type numbered 7.
                            Links.Add(new LinkInfo() {
                                Placement = LinkInfoPlacementEnum.Both,
                                PropertyName = "MarginPercent",
                                LinkText = Resources.UIMsgs.ApplyMargin,
                                CustomAttribute = string.Format("{0}-{1}-{2}", ParentId, (int)ParentType, "MarginPercent")
                            });
                        }
                    }
                    break;
                // Returned-quantity rows get four RunFunction hooks, two on IsSelected and two on
                // IsIncluded, labelled select all, select none, include all and include none. All
                // carry the ParentId-ParentType attribute.
                case RecordTypeEnum.QtyReturned:
                    Links.Add(new LinkInfo() {
                        PropertyName = "IsSelected",
                        Placement = LinkInfoPlacementEnum.Both,
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.batchactionSelectAll,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    Links.Add(new LinkInfo() {
                        PropertyName = "IsSelected",
                        Placement = LinkInfoPlacementEnum.Both,
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.batchactionSelectNon,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    Links.Add(new LinkInfo() {
                        PropertyName = "IsIncluded",
                        Placement = LinkInfoPlacementEnum.Both,
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.batchactionIncludeall,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    Links.Add(new LinkInfo() {
                        PropertyName = "IsIncluded",
                        Placement = LinkInfoPlacementEnum.Both,
                        Type = LinkInfoTypeEnum.RunFunction,
                        LinkText = Resources.MiscLabels.batchactionIncludeNon,
                        CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType)
                    });
                    break;
                // Ship document lines get only a delete through lineitem/DeleteBin. lineId is
                // ParentId, lineType is the parent type's number and subLayoutType is the number
                // of LayoutSubType.
                case RecordTypeEnum.ShipDocLine:
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/DeleteBin?lineId=" + ParentId + "&id=#Id#&tranType=#TranType#&docNo=#DocNo#&lineType=" + (int)ParentType + "&subLayoutType=" + (int)LayoutSubType,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // Assembly and repair components edit through lineitem/EditBin. Under a
                // ShipAssembly parent the edit URL also carries subLayoutType, and under any other
                // parent it does not.
                case RecordTypeEnum.AssemblyComp:
                case RecordTypeEnum.RepairComp:
                    if (ParentType == RecordTypeEnum.ShipAssembly) {
                        Links.Add(new LinkInfo() {
                            Uri = "~/lineitem/EditBin?nameId=" + ParentId + "&id=#Id#&tranType=" + (int)ParentType + "&subLayoutType=" + (int)LayoutSubType,
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    else {
                        Links.Add(new LinkInfo() {
                            Uri = "~/lineitem/EditBin?nameId=" + ParentId + "&id=#Id#&tranType=" + (int)ParentType,
                            Type = LinkInfoTypeEnum.Edit,
                            DisplayOrder = 1,
                            Placement = LinkInfoPlacementEnum.DoNotUse,
                            LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                        });
                    }
                    // Delete goes through lineitem/DeleteBin with the same keys as for ship
                    // document lines.
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/DeleteBin?lineId=" + ParentId + "&id=#Id#&tranType=#TranType#&docNo=#DocNo#&lineType=" + (int)ParentType + "&subLayoutType=" + (int)LayoutSubType,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Routing and Editrow pass lineType = (int)LayoutSubType and set
                    // PreventRenderAction.
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Routing,
                        Routing = new RouteInfo() {
                            Controller = "lineitem",
                            Action = "EditBin",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)ParentType, lineType = (int)LayoutSubType }
                        },
                        PreventRenderAction = true
                    });
                    Links.Add(new LinkInfo() {
                        Placement = LinkInfoPlacementEnum.None,
                        Type = LinkInfoTypeEnum.Editrow,
                        Routing = new RouteInfo() {
                            Controller = "lineitem",
                            Action = "EditBin",
                            RouteValues = new { nameId = ParentId, id = 0, tranType = (int)ParentType, lineType = (int)LayoutSubType }
                        },
                        PreventRenderAction = true
                    });
                    break;
                // Return line components: an item link, then lineitem edit and delete keyed by
                // parent type and number.
                case RecordTypeEnum.ReturnLineComponent:
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/Edit/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Edit,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/lineitem/DeleteLine/?lineId=#Id#&tranType=" + (int)ParentType + "&docNo=" + ParentId,
                        Type = LinkInfoTypeEnum.Delete,
                        DisplayOrder = 2,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
                // Sync jobs: an add link to syncjob/createJob, an Id column that opens the job's
                // queue, and an Errors column that opens the error view with AddTargetBlank.
                case RecordTypeEnum.SyncJob:
                    Links.Add(new LinkInfo() {
                        Uri = "~/syncjob/createJob",
                        Type = LinkInfoTypeEnum.Add,
                        DisplayOrder = 1,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/syncjob/viewqueue?syncJobId=#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Id"
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/syncjob/ViewErrors/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Errors",
                        AddTargetBlank = true
                    });
                    break;
                // Reorder analyses: edit, delete, Re_Run and details by Id, and two add links with
                // id=0 and rType set to the WorkOrder or PurchaseOrder number.
                case RecordTypeEnum.ReorderAnalysis:
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 1,
                        Uri = "~/reorderanalysis/Edit/?id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 2,
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // Re_Run has DisplayOrder 3 and is not a kind the rights pass removes.
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 3,
                        Uri = "~/reorderanalysis/Re_Run/?id=#Id#",
                        Type = LinkInfoTypeEnum.Re_Run,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.ReRun, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    // The Production add link has DisplayOrder 5 and the Purchasing one has 4.
                    // Each sets Caption instead of LinkText.
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 5,
                        Uri = "~/reorderanalysis/Edit/?id=0&rType=" + ((int)RecordTypeEnum.WorkOrder).ToString(),
                        Type = LinkInfoTypeEnum.Add,
                        Placement = LinkInfoPlacementEnum.None,
                        Caption = Resources.MiscLabels.Production
                    });
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 4,
                        Uri = "~/reorderanalysis/Edit/?id=0&rType=" + ((int)RecordTypeEnum.PurchaseOrder).ToString(),
                        Type = LinkInfoTypeEnum.Add,
                        Placement = LinkInfoPlacementEnum.None,
                        Caption = Resources.MiscLabels.Purchasing
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/reorderanalysis/Details/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Name"
                    });
                    break;
                // Suggestions, history and parameters share a delete with DisplayOrder 1 and an
                // item link. Suggestions add CreateOrders and a DocNo link, and parameters add
                // four RunFunction hooks.
                case RecordTypeEnum.ReorderSuggestion:
                case RecordTypeEnum.ReorderHistory:
                case RecordTypeEnum.ReorderParameter:
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 1,
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    if (Type == RecordTypeEnum.ReorderSuggestion) {
                        // CreateOrders carries the ParentId-ParentType attribute and sets
                        // RecordTypeForLinkText to ReorderSuggestion.
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "CreateOrders",
                            Type = LinkInfoTypeEnum.RunFunction,
                            LinkText = Resources.MiscLabels.CreateOrders,
                            CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType),
                            RecordTypeForLinkText = RecordTypeEnum.ReorderSuggestion
                        });
                        Links.Add(new LinkInfo() {
                            Uri = "~/utils/redirectThroughLink?type=#TranType#&id=#DocNo#",
                            Type = LinkInfoTypeEnum.InternalLink,
                            Placement = LinkInfoPlacementEnum.Only,
                            PropertyName = "DocNo"
                        });
                    }
                    else if (Type == RecordTypeEnum.ReorderParameter) {
                        // Each parameter hook names its column in PropertyName (LeadTime,
                        // ReorderPoint, MaxQuantity, All) and sets RecordTypeForLinkText to
                        // ReorderParameter.
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "LeadTime",
                            Type = LinkInfoTypeEnum.RunFunction,
                            LinkText = Resources.MiscLabels.LeadTime,
                            CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType),
                            RecordTypeForLinkText = RecordTypeEnum.ReorderParameter
                        });
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "ReorderPoint",
                            Type = LinkInfoTypeEnum.RunFunction,
                            LinkText = Resources.MiscLabels.ReorderPoint,
                            CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType),
                            RecordTypeForLinkText = RecordTypeEnum.ReorderParameter
                        });
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "MaxQuantity",
                            Type = LinkInfoTypeEnum.RunFunction,
                            LinkText = Resources.MiscLabels.MaxQty,
                            CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType),
                            RecordTypeForLinkText = RecordTypeEnum.ReorderParameter
                        });
                        Links.Add(new LinkInfo() {
                            Placement = LinkInfoPlacementEnum.Both,
                            PropertyName = "All",
                            Type = LinkInfoTypeEnum.RunFunction,
                            LinkText = Resources.MiscLabels.ROAAll,
                            CustomAttribute = string.Format("{0}-{1}", ParentId, (int)ParentType),
                            RecordTypeForLinkText = RecordTypeEnum.ReorderParameter
                        });
                    }
                    break;
                // Fulfillment batches link both the Id and Name columns to the same details page.
                // They also get edit, delete, and an add with id=0 and DisplayOrder 4.
                case RecordTypeEnum.FulfillmentBatch:
                    Links.Add(new LinkInfo() {
                        Uri = "~/fulfillmentbatch/Details/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Id"
                    });
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 1,
                        Uri = "~/fulfillmentbatch/Edit/?id=#Id#",
                        Type = LinkInfoTypeEnum.Edit,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.EditRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 2,
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    Links.Add(new LinkInfo() {
                        Uri = "~/fulfillmentbatch/Details/#Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "Name"
                    });
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 4,
                        Uri = "~/fulfillmentbatch/Edit/?id=0",
                        Type = LinkInfoTypeEnum.Add,
                        Placement = LinkInfoPlacementEnum.None
                    });
                    break;
                // Item log rows get an item link and a delete with DisplayOrder 5.
                case RecordTypeEnum.ItemLog:
                    Links.Add(new LinkInfo() {
                        Uri = "~/item/Details/#ItemRef.Id#",
                        Type = LinkInfoTypeEnum.InternalLink,
                        Placement = LinkInfoPlacementEnum.Only,
                        PropertyName = "ItemRef.Name"
                    });
                    Links.Add(new LinkInfo() {
                        DisplayOrder = 5,
                        Uri = "~/lists/deleteRecord?type=" + (int)Type + "&id=#Id#",
                        Type = LinkInfoTypeEnum.Delete,
                        Placement = LinkInfoPlacementEnum.DoNotUse,
                        LinkText = string.Format(Resources.UIMsgs.DeleteRecord, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type))
                    });
                    break;
            }
        

            // Rights pass. If UIHelper reports Type as view-only, all Delete, Add, Routing, Edit
            // and Editrow links are removed whatever the role. Clone, InternalLink, RunFunction
            // and the other kinds stay. Otherwise a kind is removed only when the role in
            // AppSession.RoleId fails the check for it.
            if (!UIHelper.IsViewOnlyEnabled(Type)) {
                // process delete links and rights
                if (!SessionHelper.UserCanDelete(AppSession.RoleId, Type)) {
                    // Delete links are removed when UserCanDelete fails for the role and Type.
                    Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Delete);
                }
                // When UserCanAddOrEdit with true fails, Add, Routing and Clone links are removed
                // together. Allocate links, which are typed Clone, go with them.
                if (!SessionHelper.UserCanAddOrEdit(AppSession.RoleId, true, Type)) {
                    Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Add);
                    Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Routing);
                    Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Clone);
                }
                // When the call with false fails, Edit and Editrow links are removed. Routing
                // entries survive this check.
                if (!SessionHelper.UserCanAddOrEdit(AppSession.RoleId, false, Type)) {
                    Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Edit);
                    Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Editrow);
                }
                // allocate only allowed if user has rights to quantity on subrecord
                if (Type == RecordTypeEnum.WOStep) {
                    // For WOStep lists, the allocate link also needs the role's EditRowAdd right
                    // on the Quantity field. GetHasRight is asked about WorkOrderStep, not about
                    // WOStep.
                    if (!SessionHelper.GetRole(AppSession.RoleId).GetHasRight(RecordTypeEnum.WorkOrderStep, RoleRightsEnum.EditRowAdd, "Quantity")) {
                        Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Clone);
                    }
                }
            }
            else {
                // In view-only mode Clone is not removed, so clone and allocate links stay here,
                // although the branch above can remove them.
                Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Delete);
                Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Add);
                Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Routing);
                Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Edit);
                Links.RemoveAll(i => i.Type == LinkInfoTypeEnum.Editrow);
            }

            #endregion
        }

        #endregion    
}
}
