using System.Collections.Generic;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    /// <summary>Marks the edit models of the generic editor family (profile/e, line editors).</summary>
    public interface IEditModelExtention
    {
    }

    /// <summary>Marks the line-item edit models that are edited inline in a document's grid.</summary>
    public interface IInlineModelExtention
    {
    }

    /// <summary>What the generic editor views and helpers use of an edit model (GenericEditorModel&lt;T&gt;).</summary>
    public interface IGenericEditor
    {
        RecordTypeEnum Type { get; set; }
        List<PropertyUnit> PropertyUnits { get; set; }
        List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
        void LoadPropertyUnits(LayoutTypeEnum layoutType = LayoutTypeEnum.Editor);
        void LoadData(int id);
        void LoadLookupLists();
        int SaveData(FormCollection formCollection);
        void ValidateUnique(string textData, int id);
        PropertyUnit GetUnit(string propertyName);
    }

    /// <summary>What the display helpers use of a details page model (NCDisplayModel&lt;T&gt;).</summary>
    public interface IDisplayModel
    {
        RecordTypeEnum Type { get; set; }
    }

    /// <summary>A kit item configured for sale on a document line (page model or its JSON form).</summary>
    public interface IKitItemForSaleModel
    {
        KitItemForSale Data { get; set; }
        RecordTypeEnum TranType { get; set; }
        int DocNo { get; set; }
        int LineId { get; set; }
        int ItemId { get; set; }
        ItemTypeEnum ItemType { get; set; }
        List<PropertyUnit> PropertyUnits { get; set; }
        List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
    }

    /// <summary>Marks the style (item matrix) page models the display helpers treat like editors.</summary>
    public interface IStyleModel
    {
    }

    /// <summary>Marks the style wizard models (page model and its JSON form).</summary>
    public interface IStyleWizardModel
    {
    }
}
