/*
 * Data service for the Company table keyed by NCCompanyID.
 */
using AuthorizeNet.Api.Contracts.V1;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class CompanyService : DataServiceNonFields<Company>
    {
        public CompanyService(SessionInfo session) : base(session, "Company", "NCCompanyID", false) { }

        /// <summary>
        /// Returns null, so this service supplies no default filters.
        /// </summary>
        public List<FilterField> DefaultFilters => null;
    }
}
