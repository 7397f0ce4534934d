/*
 * A disassembly work order that starts with an empty step list and Waiting status, built on
 * WorkOrderBase with a null first argument.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class Disassembly : WorkOrderBase
    {
        public Disassembly() : base(null, RecordTypeEnum.Disassembly)
        {
            Steps = new List<WorkOrderStep>();
            WOStatus = StatusTypeEnum.Waiting;
        }
    }
}
