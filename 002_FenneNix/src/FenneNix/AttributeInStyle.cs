/*
 * Maps a link between a style and an attribute, with its display order. Both references are inner
 * joins that fetch the style name from tblStyle and the attribute name from tblAttribute.
 */
using System;

namespace FenneNix
{
    public class AttributeInStyle : IAORecord
    {
        public int Id { get; set; }

        [NCJoinField(TableName = "tblStyle", ForeignKey = "StyleID", PrimaryKey = "StyleID", PrimaryName = "StyleName", Type = JoinTypeEnum.Inner)]
        public EntityRef StyleRef { get; set; }

        [NCJoinField(TableName = "tblAttribute", ForeignKey = "AttributeId", PrimaryKey = "AttrID", PrimaryName = "AttrName", Type = JoinTypeEnum.Inner)]
        public EntityRef StyleAttributeRef { get; set; }

        public short DisplayOrder { get; set; }
    }
}
