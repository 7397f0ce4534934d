using NLog;
using System;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using System.Data.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text;

namespace FenneNix
{
    /// <summary>
    /// This should be used if there are any attribtues that need to be rendered in a liquid tag in a report, 
    /// and declared  again in a PDF. This will prevent the need to double set them.
    /// </summary>
    public class NCDocExternalRefColumns : Attribute
    {
        public string IdCol { get; set; }
        public string RefNoCol { get; set; }
        public string SyncDateTimeCol { get; set; }
        public string EditSeqCol { get; set; }
        public string SyncQBCol { get; set; }
        public string JETxnIdCol { get; set; }

        /// <summary>
        /// idCol, refNoCol and syncQBCol are required. editSeqCol and jeTxnCol default to an empty
        /// string. syncDateTimeCol falls back to "ActgSyncDateTime" when it is left out.
        /// </summary>
        public NCDocExternalRefColumns(string idCol, string refNoCol, string syncQBCol, string editSeqCol = "", string jeTxnCol = "", string syncDateTimeCol = "")
        {
            IdCol = idCol;
            RefNoCol = refNoCol;
            SyncQBCol = syncQBCol;
            EditSeqCol = editSeqCol;
            JETxnIdCol = jeTxnCol;
            // Null and empty both select the default, so this column name can never end up blank.
            if (string.IsNullOrEmpty(syncDateTimeCol))
                SyncDateTimeCol = "ActgSyncDateTime";
            else
                SyncDateTimeCol = syncDateTimeCol;
            
        }
        
    }



    public class NCRequiredIfRelatedPropertyIsMissing : Attribute
    {
        public NCRequiredIfRelatedPropertyIsMissing(string propertyName)
        {
            this.PropertyName = propertyName;
        }
        public string PropertyName { get; set; }
    }

    public class NCByPassRequiredOnImport : Attribute
    {
          public NCByPassRequiredOnImport()
          {
          }
    }

    public class NCRequiredConditional : Attribute
    {
        public NCRequiredConditional()
        {
            
        }

        /// <summary>
        /// If this will be required is dependant on another property; such as IsActive!=True => Required.  In that case the prorpety name should be IsActive.
        /// </summary>
        /// <param name="propertyName"></param>
        public NCRequiredConditional(string propertyName)
        {
            PropertyName = propertyName;
        }
        public string PropertyName { get; set; }
        public bool PropertyIsEntityId { get; set; }
    }

    /// <summary>
    /// Used to mark Property as an calculated field. Calculations are diffined by the dev.
    /// </summary>
    public class NCCalculatedField : Attribute
    {

        public NCCalculatedField() { }

        public NCCalculatedField(string formula)
        {
            Formula = formula;
        }

        /// <summary>
        /// Math formula for the calculation. I.e. "NetAmount * MarkupPct"
        /// </summary>
        public string Formula { get; set; }
    }

    /// <summary>
    /// This should be used if there are any attribtues that need to be rendered in a liquid tag in a report, 
    /// and declared  again in a PDF. This will prevent the need to double set them.
    /// </summary>
    public class NCRecordInfoColumns : Attribute
    {
        /// <summary>
        /// Every column name starts as an empty string rather than null, so unset entries can be
        /// tested with string.IsNullOrEmpty.
        /// </summary>
        public NCRecordInfoColumns()
        {
            CreatedBy = string.Empty;
            ModifiedDate = string.Empty;
            CreatedDate = string.Empty;
            ModifiedBy = string.Empty;
        }

        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
    }
    /// <summary>
    /// Describes a SQL join from the decorated property's table to TableName. ConcateAlias starts
    /// true and RunOrder starts at 1.
    /// </summary>
    public class NCJoinField : Attribute
    {
        public NCJoinField()
        {
            this.ConcateAlias = true;
            this.RunOrder = 1;
        }
        public string TableName { get; set; }
        public string PrimaryKey { get; set; }
        public string PrimaryJoinColumn { get; set; }
        public string PrimaryName { get; set; }
        public string PrimaryDesc { get; set; }
        public string ExternalIdCol { get; set; }
        public string ForeignKey { get; set; }
        public JoinTypeEnum Type { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public bool ConcateAlias { get; set; }
        public string PrefixForLineItemSaleTaxCodeRef { get; set; }

        public virtual string TableAlias
        {
            get
            {
                // With ConcateAlias the alias is TableName_ForeignKey, e.g. "KitComponent" and
                // "KitComponentID" give "KitComponent_KitComponentID". This keeps two joins to the
                // same table through different keys apart. With it off, two such joins share one
                // alias.
                if (ConcateAlias)
                    return TableName + "_" + ForeignKey;
                else
                    return TableName;
            }
        }

        /// <summary>
        /// Builds "&lt;type&gt; JOIN [TableName] AS alias ON [foreignTable].ForeignKey=alias.pk",
        /// with TableAlias as the alias. A Cross join gets no ON clause.
        /// </summary>
        public virtual string GetFromSQL(string foreignTable)
        {
             StringBuilder query = new StringBuilder();
             query.AppendLine(GetJoinFirstPart());
            // Only the table name is bracketed here. The alias and column names go in as they are,
            // so they must be valid unquoted identifiers.
            query.AppendLine("[" + TableName + "]  AS " + TableAlias + " ");

            if (Type != JoinTypeEnum.Cross)
            {
                // PrimaryJoinColumn, when set, replaces PrimaryKey as the join target only.
                // AsOrdinalPrimary still uses PrimaryKey.
                var pk = string.IsNullOrEmpty(PrimaryJoinColumn) ? PrimaryKey : PrimaryJoinColumn;
                query.AppendLine(" ON [" + foreignTable + "]." + ForeignKey + "=" + TableAlias + "." + pk + " ");
            }
            return query.ToString();
        }

        /// <summary>
        /// Same output as the overload above, except the caller's alias is used in both the AS and
        /// the ON parts instead of TableAlias.
        /// </summary>
        public virtual string GetFromSQL(string foreignTable, string alias)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine(GetJoinFirstPart());
            query.AppendLine("[" + TableName + "]  AS " + alias + " ");

            if (Type != JoinTypeEnum.Cross)
            {
                var pk = string.IsNullOrEmpty(PrimaryJoinColumn) ? PrimaryKey : PrimaryJoinColumn;
                query.AppendLine(" ON [" + foreignTable + "]." + ForeignKey + "=" + alias + "." + pk + " ");
            }
            return query.ToString();
        }

        /// <summary>
        /// This is a hack.  When Loading lists we need to run some plain join fields first that have special condition (Parred and Joined)
        /// </summary>
        public int RunOrder { get; set; }

        //Helps me avoid duplicate cut paste code.  The Join and table name are the same; so this simplifies the code that is almost idenical.
        internal string GetJoinFirstPart()
        {
            StringBuilder query = new StringBuilder();
            // Any Type other than Cross, Left or Right falls to INNER. The result spans several
            // lines, which SQL reads as whitespace.
            switch (Type)
            {
                case JoinTypeEnum.Cross:
                    { query.AppendLine(" CROSS"); break; }
                case JoinTypeEnum.Left:
                    { query.AppendLine(" LEFT OUTER"); break; }
                case JoinTypeEnum.Right:
                    { query.AppendLine(" RIGHT OUTER"); break; }
                default:
                    { query.AppendLine(" INNER"); break; }
            }
            query.AppendLine(" JOIN ");
            return query.ToString();
        }

        /// <summary>
        /// Result column names are prefixed with ForeignKey, e.g. "KitComponentID" and
        /// "ComponentName" give "KitComponentID_ComponentName". This way the same column read
        /// through two joins stays distinct.
        /// </summary>
        public virtual string AsOrdinalPrimary { get { return ForeignKey + "_" + PrimaryKey; } }
        public virtual string AsOrdinalName { get { return ForeignKey + "_" + PrimaryName; } }
        public virtual string AsOrdinalDesc { get { return ForeignKey + "_" + PrimaryDesc; } }
        public virtual string AsOrdinalExternalId { get { return ForeignKey + "_" + ExternalIdCol; } }
    }


    /// <summary>
    /// A join matched on two column pairs: the usual ForeignKey/PrimaryKey pair plus
    /// SourceForeignKey/SourcePrimaryKey.
    /// </summary>
    public class NCParedJoinField : NCJoinField
    {
        public NCParedJoinField() 
        {
            this.RunOrder = 1;
        }

        public string SourcePrimaryKey { get; set; }
        public string SourceForeignKey { get; set; }

        public override string GetFromSQL(string foreignTable)
        {


            // The extra pair is appended after the base ON clause as an AND, so it needs that ON
            // clause to exist. Unlike the base, foreignTable is not bracketed here.
            string ret = base.GetFromSQL(foreignTable);

            //Append paird join
            ret += " AND " + foreignTable + "." + SourceForeignKey + "=" + TableAlias + "." + SourcePrimaryKey + " ";
            return ret;
        }
        public string PairedToProperty { get; set; }

        public override string GetFromSQL(string foreignTable, string alias)
        {
            // Same as above, but the second pair is matched against the caller's alias.
            string ret = base.GetFromSQL(foreignTable,alias); 

            //Append paird join
            ret += " AND " + foreignTable + "." + SourceForeignKey + "=" + alias + "." + SourcePrimaryKey + " ";
            return ret;
        }

    }

    public class NCJoinedJoinField : NCJoinField
    {
        //This class indicated join to a table previously jonied.
        //Like if Customer is joined to Contact; the contact IU is valuable but not Id, so as to join to Contact IU.

        public NCJoinedJoinField()
        {
            // RunOrder 2 makes this join run after the order-1 joins, whose aliases its foreign
            // table may be.
            this.RunOrder = 2;
        }
        public string SourceProperty { get; set; }

        public override string TableAlias
        {//Becasue foreign table could be a joined table, like Customer_TitleRef
            // Adds SourceProperty to the alias, giving TableName_ForeignKey_SourceProperty. The
            // same table can then be joined again through a different earlier join.
            get { return base.TableAlias + "_" + SourceProperty; }
        }
        /// <summary>
        /// Given the same suffix as the alias, so the ordinal name stays unique in step with it.
        /// </summary>
        public override string AsOrdinalPrimary { get { return base.AsOrdinalPrimary + "_" + SourceProperty; } }
    }

    public class NCParedJoinedJoinField : NCParedJoinField
    {
        //This class indicated join to a table previously jonied.
        //Like if Customer is joined to Contact; the contact IU is valuable but not Id, so as to join to Contact IU.
        public NCParedJoinedJoinField()
        {
            // Paired variant of the joined join. It also runs at order 2 because it depends on an
            // earlier alias.
            this.RunOrder = 2;
        }
        public string SourceProperty { get; set; }

        public override string TableAlias
        {//Becasue foreign table could be a joined table, like Customer_TitleRef
            get { return base.TableAlias + "_" + SourceProperty; }
        }
        public override string AsOrdinalPrimary { get { return base.AsOrdinalPrimary + "_" + SourceProperty; } }
    }
    
    public class NCExcludeFromSave : Attribute
    {
        public NCExcludeFromSave()
        {
        }
    }

    public class NCSalesTaxInfoFields:Attribute
    {
        public NCSalesTaxInfoFields()
        {
            TaxableAmountField = string.Empty;
            TaxAmountField = string.Empty;
        }

        public string TaxableAmountField { get; set; }
        public string TaxAmountField { get; set; }
    }

    public class NCDisplayHint : Attribute
    {
        public string ValueProperty { get; set; }
        public string TextProperty { get; set; }

        /// <summary>
        /// If this is a reference to a reference.  For Example; if the field is ShipTo; we want to show only shiptos on the customer.
        /// The shipto references customer and the customer ID is available; GetByChild(Column = "CustomerId", Type== typeof(Customer)) 
        /// should be used.
        /// </summary>
        public string ChildOfProperty { get; set; }
        public bool RequiresIdForUpdate { get; set; }
        public bool ByPassNameUniquenessCheck { get; set; }
        /// <summary>
        /// Import determines if field is required by first checking if Id is required.  If related 
        /// property is missing, it check name is required.  This is here because some controls display a 
        /// required field and need to be changed.
        /// </summary>
        public string[] AlternateImportRequiredProperties { get; set; }

        public RecordTypeEnum[] AlternateRecordTypesToCheckForRequired { get; set; }

        // <summary>
        // Property to determine if NCDisplayHint attribute applying to a model is actually a line item.
        // </summary>
        public bool IsLineItem { get; set; }

        public NCDisplayHint()
        {
            
        }
    }

    public class NCContactColumns : Attribute
    {
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }

        public NCContactColumns()
        { }
    }

    public class NCDisplayOrder : Attribute
    {
        public int Order { get; set; }

        public NCDisplayOrder()
        {

        }
    }

    /// <summary>
    /// This is here to avoid embeding contact info in pdfs.  By adding this attribute; all rendered references will exclude contact info.
    /// </summary>
    public class NCAddressColumns : Attribute
    {
        public string PrefixPhysical { get; set; }
        public string PrefixContact { get; set; }
        public bool ExcludePhysical { get; set; }
        public bool ExcludeContact { get; set; }

        public NCAddressColumns()
        {
 
        }

    }

    public class NCExcludeFromLoad : Attribute
    {
        public NCExcludeFromLoad()
        { }
    }

    public class NCExcludeFromLayout:Attribute 
    {
        public NCExcludeFromLayout()
        {}
    }

    /// <summary>
    /// Used to extend a property; example is CustomFields. Properties that are marked for custom fields
    /// will be account for custom fields in building sql.
    /// </summary>
    public class NCJoinFieldExtension:Attribute
    {
        public string PropertyName { get; set; }
        public string FieldName { get; set; }
    }
    /// <summary>
    /// Indicated that an address will be embeded as a value.
    /// </summary>
    public class NCJoinAddressExt : Attribute
    {
        public string PropertyName { get; set; }
        public Type ObjectType { get; set; }
    }

    public class NCImportIncludeOverride:Attribute
    {
        public NCImportIncludeOverride()
        {}

    }

    public class NCPropetiesExt : Attribute
    {
        public string TableName { get; set; }
        public string PrimaryValueProperty { get; set; }
        public string SecondaryValueProperty { get; set; }
    }

    public class NCDocRef : Attribute
    {
        public string TranType { get; set; }
        public string DocNo { get; set; }
    }

    public class NCDocLineItemRef : NCDocRef
    {
        public string LineNo { get; set; }
        public string PromiseDate { get; set; }
        public string ShipToId { get; set; }
    }

    public class EmailAttribute : RegularExpressionAttribute
    {
        /// <summary>
        /// The local part is word characters and the listed symbols, split by single dots. The
        /// domain is either dotted labels ending in two or more letters, or four dot-separated
        /// groups of one to three digits each.
        /// </summary>
        public EmailAttribute() : base("^[\\w!#$%&'*+\\-/=?\\^_`{|}~]+(\\.[\\w!#$%&'*+\\-/=?\\^_`{|}~]+)*@((([\\-\\w]+\\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\\.){3}[0-9]{1,3}))$")
        {
        }
    }

    public class UrlAttribute : RegularExpressionAttribute
    {
        /// <summary>
        /// Only the http and https schemes match. The path after the host is optional.
        /// </summary>
        public UrlAttribute()
            : base("^http(s)?://([\\w-]+.)+[\\w-]+(/[\\w- ./?%&=]*)?$")
        {
        }
    }

    /// <summary>
    /// This is ment for fields that may not be loaded in a professional services entities load. by default not all the properties need to be loaded
    /// and the UI should use Object.GetProperty(propertyName) to display a joined record. If the joined fields do not contain that property, it can 
    /// be here read the joined properties using an entity.GetProperty.
    /// </summary>
    public class NCJoinedCustomFields : Attribute
    {
        public NCJoinedCustomFields() {}

        public NCJoinedCustomFields(string[] props)
        {
            this.Properties = props;
        }

        public string[] Properties { get; set; }
    }


    public class NCSPColumn : Attribute
    {
        public NCSPColumn()
        {
            NameCol = string.Empty;
            FilterParam = string.Empty;
            SortParam = string.Empty;
        }
        public string NameCol { get; set; }
        public string FilterParam { get; set; }
        public string SortParam { get; set; }


    }

    public class NCSPJoinedColumn : NCSPColumn
    {
        public NCSPJoinedColumn() 
        {
            IdCol = string.Empty;
            FilterByProp = string.Empty;
            SortByProp = string.Empty;
        }
        public string IdCol { get; set; }
        public string FilterByProp { get; set; }
        public string SortByProp { get; set; }
        public RecordTypeEnum RecordType { get; set; }
    }

    /// <summary>
    /// This give the ability to remap the context enum values.
    /// </summary>
    public class NCComplexEnumValue : Attribute
    {
        public double ComplexValue { get; set; }
    }

    public class NCReportField : Attribute
    {
        /// <summary>
        /// Report fields are included by default; Formula starts empty rather than null.
        /// </summary>
        public NCReportField() { Include = true; Formula = string.Empty; }
        public bool Include { get; set; }
        public string Formula { get; set; }
    }

    public class NCReadOnly : Attribute
    {
        public NCReadOnly()
        { }
    }

    /// <summary>
    /// Some controls are aware of inline editing.  IE range checker knows enough to swap error messages.
    /// </summary>
    public class NCInlineEditDirective : Attribute
    {
        public NCInlineEditDirective()
        {
            // Without an argument the directive is none.
            Directive = InlineEditDirectiveEnum.none;
        }

        public NCInlineEditDirective(InlineEditDirectiveEnum directive)
        {
            Directive = directive;
        }

        public InlineEditDirectiveEnum Directive { get; set; }
    }

    public class CustomRange : Attribute
    {
        public object Minimum { get; set; }
        public object Maximum { get; set; }
        public string PropertyName { get; set; }
    }
    public class CustomDisplay : Attribute
    {
        public Type ResourceType { get; set; }
        public string PrimaryResourceName { get; set; }
        public string SecondaryResourceName { get; set; }
    }

    public class NCExcludeFromImport : Attribute
    {
        public RecordTypeEnum[] Exceptions { get; set; }
    }

    public class NCExcludeFromParentRendering : Attribute
    {
    }

    public class NCCompositeClass : Attribute
    {
        public RecordTypeEnum ChildType { get; set; }
        public string[] JoinedOn { get; set; }

    }

    public class NCExcludeFromRole : Attribute
    {
    }

    public class ConditionalRequired : Attribute
    {
        public string PropertyName { get; set; }
    }
}
