/*
 * Describes one run of a reorder analysis: which analysis it belongs to, when it started and
 * finished, and the user who created it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class ReorderAnalysisResult : IAORecord
    {
        public int Id { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ReorderAnalysis", ForeignKey = "ROAId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.ReorderAnalysis)]
        public EntityRef ReorderAnalysisRef { get; set; }

        public DateTime? StartedDateTime { get; set; }

        public DateTime? FinishedDateTime { get; set; }

        public string UserCreated { get; set; }
    }
}
