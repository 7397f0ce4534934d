/*
 * Link kinds, with Add at 0 and each later member one higher. Inserting a member mid-list
 * therefore renumbers every member after it.
 */
using System;

namespace FenneNix
{
    public enum LinkInfoTypeEnum
    {
        Add = 0,
        Edit,
        View,
        Delete,
        AutoComplete,
        AddJson,
        EditJson,
        Clone,
        ChildList,
        ItemsList,
        Action,
        Config,
        Deactivate,
        StartJob,
        Activate,
        /// <summary>
        /// Special case for reports which reload the report!
        /// </summary>
        Re_Run,
        /// <summary>
        /// Re_Run above is 15, so InternalLink takes 16 and the count runs on to InlineLoaded at
        /// 23.
        /// </summary>
        InternalLink,
        Routing,
        RunFunction,
        Editrow,
        Count,
        LinkFromApi,
        Attach,
        InlineLoaded
    }
}
