/*
 * Document lot or serial record displayed by its Id, dated today on creation.
 */
using System;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id")]
    public class DocFillLotOrSerialCustom : DocFillLotOrSerial
    {
        public DocFillLotOrSerialCustom()
        {
            ExpirationDate = DateTime.Now.Date;
        }
    }
}
