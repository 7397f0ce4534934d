/*
 * Manages production centers and their ordered list of steps. The list is stored as
 * ProductionCenterSteps link rows to tblProcess rather than through the base column mapping. Load
 * reads the link rows, ordered by link Id, then fetches the matching steps and sorts them into
 * that link order. Save writes the center, deletes all of its link rows, then creates one link per
 * distinct step name found in tblProcess. LoadSelectionsJson serializes the same Steps list.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class ProductionCenter : AOEntity
    {
        public ProductionCenter()
        {
            // Steps starts as an empty list rather than null.
            Steps = new List<Step>();
        }

        [NCColumn(Name = "ProdCenterID")]
        public override int Id { get; set; }

        [NCColumn(Name = "Name")]
        [Required(AllowEmptyStrings = false,
            ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50,ErrorMessageResourceName = "MaxStringLen",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedDate = "CreatedDate", CreatedBy = "CreatedBy",
        ModifiedBy = "ModifiedBy", ModifiedDate = "ModifiedDate")]
        public override RecordInfoDetail RecordInfo { get; set; }

        [NCColumn(Name = "Capacity")]
        public int Capacity { get; set; }

        /// <summary>
        /// Excluded from the base load and save. The service fills and persists it through link
        /// rows.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<Step> Steps { get; set; }

    }


    public class ProductionCenterService : DataServiceAttributes<ProductionCenter>
    {
        public ProductionCenterService(SessionInfo session) : base(session, "ProductionCenter", "ProdCenterID", RecordTypeEnum.ProductionCenter, true)
        {
        }

        public override ProductionCenter Load(int id)
        {
            var result = base.Load(id);

            ProductionCenterStepService prodCenterStepService = new ProductionCenterStepService(AppSession);
            StepService stepService = new StepService(AppSession);

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField()
            {
                FieldName = "ProductionCenterSteps.ProdCenterID",
                FilterValueArray = id.ToString(),
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "ProdCenterID"
            });

            // The link Id order defines the step order shown to users.
            List<ProductionCenterStep> prodCenterSteps = prodCenterStepService.List(filters).OrderBy(i => i.Id).ToList();

            // With no link rows, no step query is issued and Steps keeps what base.Load left.
            if (prodCenterSteps.Count > 0)
            {
                // Holds the process ids in link order. IndexOf below uses each id's position in
                // this list as a sort key.
                List<int> processIds = (from record in prodCenterSteps select record.ProcessRef.Id).ToList();
                FilterField filter = new FilterField()
                {
                    IsHidden = true,
                    FieldName = "[tblProcess].[ProcessID]",
                    PropertyName = "ProcessID",
                    Operator = FilterOpEnum.ncIn,
                    FilterValueArray = string.Join(",", processIds)
                };

                // Restores link order. For example, links give processIds [7,3,9] and the step
                // query returns 3,7,9; IndexOf yields 1,0,2, so the result is 7,3,9.
                result.Steps = stepService.List(new List<FilterField>() { filter }).OrderBy(i => processIds.IndexOf(i.Id)).ToList();
            }
            return result;
        }

        public override string LoadSelectionsJson(ProductionCenter Data)
        {
            return JsonConvert.SerializeObject(Data.Steps);
        }

        public override ProductionCenter Save(ProductionCenter data)
        {
            // The return value is ignored. The data.Id read below comes from data itself after the
            // call.
            base.Save(data);

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField()
            {
                FieldName = "ProductionCenterSteps.ProdCenterID",
                FilterValueArray = data.Id.ToString(),
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "ProdCenterID",
                FieldType = DataTypeEnum.ncInt
            });

            ProductionCenterStepService prodCenterStepService = new ProductionCenterStepService(AppSession);
            // Shares the context that base.Save used, so the link changes go through the same DB.
            prodCenterStepService.DB = DB;
            // Every existing link is removed first. The save therefore replaces the whole step set
            // with the one in data.Steps.
            prodCenterStepService.List(filters).ForEach(i => prodCenterStepService.Delete(i.Id));

            if (data.Steps.Count > 0)
            {
                // Keeps the first step of each name. For example, [Cut, Sew, Cut] becomes [Cut,
                // Sew], so each name gets at most one link.
                data.Steps = data.Steps.GroupBy(i => i.Name).Select(g => g.FirstOrDefault()).ToList();
                StepService stepService = new StepService(AppSession);

                filters = new List<FilterField>();
                // Steps are matched to tblProcess by name, not by the Ids posted with them.
                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    FieldName = "[tblProcess].[ProcessName]",
                    PropertyName = "Name",
                    Operator = FilterOpEnum.ncIn,
                    FilterValueArray = string.Join(",", data.Steps.Select(i => i.Name).ToList())
                });

                var steps = stepService.List(filters);

                foreach (var step in data.Steps)
                {
                    var existingStep = steps.FirstOrDefault(i => i.Name == step.Name);

                    // A name with no matching tblProcess row is skipped. No step is created for
                    // it.
                    if (existingStep != null)
                    {
                        var prodCenterStep = new ProductionCenterStep()
                        {
                            ProcessRef = new EntityRef() { Id = existingStep.Id },
                            ProductionCenterRef = new EntityRef() { Id = data.Id }
                        };
                        // Links are saved in list order, and Load later reads them back ordered by
                        // link Id.
                        prodCenterStepService.Save(prodCenterStep);
                    }
                }
            }

            return data;
        }
    }
}
