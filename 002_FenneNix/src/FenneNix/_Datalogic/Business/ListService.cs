using System;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    /*
     * This class was created in order to provide a legitimate database source for UI Components
     * To be used in the drop-down menus in planning and run slips, as originally designed and exported from AO5.
     */

    [System.Obsolete]
    public class ListService
    {
        private SessionInfo _session;
        public ListService(SessionInfo session)
        {
            _session = session;
        }

        /*
         * datalogic.js creates a drop-down when it find a UI Hint, dropdown list and list type (string).
         * i.e. [UIHint("DropDownList"),DisplayRelatedData]
         * i.e. [NCValidValuesTypeAttribute("lista", "listb")] both return the same datasource.
         */
        /*
         * A return value of a datareader with 2 fields 
         * A and B,
         * 'A' Name=the numerical index that maps to "B"
         * 'B' Desc=the value string for said index
         * Custom forms this can be modified but has to be within the JavaScript library's naming convention.
         */
        public SqlDataReader GetList(string name)
        {
            string clause = string.Empty;
            // Matching is case-insensitive because the name is lowercased with the invariant
            // culture. A null name throws before the switch is reached.
            switch(name.ToLowerInvariant()) {
                case "listfortimebaseditems":
                    clause = "exec sp_ComboListForTimeBasedItems";
                    break;
                // Only "listfortimebaseditems" is recognised. Any other list name throws
                // NotImplementedException instead of returning an empty reader.
                default:
                    throw new NotImplementedException();
            }
            // The reader is returned open, so the caller owns it and must dispose it.
            return _session.GetDBContext().ExecReader(clause);
        }
    }
}
