/*
 * Fills an object's SalesRepRef through reflection from the session's sales rep filter when it is
 * empty. Also exposes a fixed list of six reference property names.
 */
namespace FenneNix{
	public class CustomerBaseHelper{		
		public static void PopulateSalesRepIfNecessary( object data, SessionInfo session )
        {
			// GetProperty returns null when the object has no SalesRepRef property, so such an
			// object makes this line throw.
			var srobj = data.GetType().GetProperty("SalesRepRef").GetValue(data);
			if( srobj == null && session.SalesRefFilter!=null ) {
				//load sales rep
				var svc = new SalesRepService(session);
				// Tries each filter id in order and stops at the first one that loads with a
				// nonzero Id. For example, if the first id loads with Id 0 and the second with Id
				// 7, the reference gets 7.
				for( int i=0; i < session.SalesRefFilter.Length; i++)
                {
					var srid = session.SalesRefFilter[i];
					var sr = svc.Load(srid);
					if( sr!=null && sr.Id != 0 )
                    {
						srobj = new EntityRef { Id = sr.Id, Name = sr.Name };
						data.GetType().GetProperty("SalesRepRef").SetValue(data, srobj);
						break;
                    }
                }
            }
        }

        /// <summary>
        /// A new array is built on each read, so a caller can change it without affecting other
        /// callers.
        /// </summary>
        public static string[] SalesDocCustomerLet { get {return 
                new string[] { "LocationRef", "TermRef", "SalesRepRef", "ClassRef", "CurrencyRef", "ExchangeRate" }; } }
    }
}
