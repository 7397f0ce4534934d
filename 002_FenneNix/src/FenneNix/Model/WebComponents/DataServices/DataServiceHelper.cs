/*
 * Maps a property name on a data object to the SQL table and column that back it, packed into an
 * SQLInfo, by reading attributes on the object's properties. GetSQLInfo is the entry point. A
 * dotted path goes to the custom-field parser or, by the type name of its parent property, to an
 * address, person, record-info or entity-reference parser. A plain name goes to
 * ParseNonNestedProperty, or leaves the result null when it is not a property of data. Table names
 * come back wrapped in square brackets, while calculated fields get an empty table name and a
 * formula whose tokens are filled in using the session.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace FenneNix
{
	public partial class DataServiceHelper
	{
		#region Property Parsing For Data Source

		internal static SQLInfo ParseNonNestedProperty(string propertyName, string tableName, object data, SessionInfo session)
		{
			SQLInfo info = new SQLInfo();
			PropertyInfo prop = data.GetType().GetProperty(propertyName);
			// Attributes are checked in a fixed order: NCColumn gives the column name, then
			// NCJoinFieldExtension, then NCCalculatedField. A property with none of them maps to
			// its own name in the given table.
			if (prop.GetCustomAttributes(typeof(NCColumn), true).Count() > 0)
			{
				var custAttr = (NCColumn) (prop.GetCustomAttributes(typeof(NCColumn), true).FirstOrDefault());
				info.TableName = "[" + tableName + "]";
				info.FieldName = custAttr.Name;
			}
			else if (prop.GetCustomAttributes(typeof(NCJoinFieldExtension), true).Count() > 0)
			{
				var custExtAttr =
					(NCJoinFieldExtension) (prop.GetCustomAttributes(typeof(NCJoinFieldExtension), true).First());
				// The extension names another property on the same object, and that property's
				// NCJoinField supplies the table alias; indexing [0] throws if that attribute is
				// absent.
				var ncAttr = (NCJoinField) (data.GetType().GetProperty(custExtAttr.PropertyName).GetCustomAttributes(
					typeof(NCJoinField), true)[0]);
				info.TableName = "[" + ncAttr.TableAlias + "]";
				info.FieldName = custExtAttr.FieldName;
			}
			else if (prop.GetCustomAttributes(typeof(NCCalculatedField), true).Length > 0 && session != null)
			{
				// Reached only with a non-null session, because token replacement needs it; with a
				// null session a calculated property falls through to the plain-column branch.
				NCCalculatedField cf = (NCCalculatedField)prop.GetCustomAttributes(typeof(NCCalculatedField), true).First();
				info.TableName = String.Empty;
				info.FieldName = ReplaceTokensForCalculatedField(cf, session);
				info.IsCalculatedField = true;
			}
			else
			{
				info.TableName = "[" + tableName + "]";
				info.FieldName = prop.Name;
			}
			return info;
		}

		internal static SQLInfo ParseAddressProperty(string nestedProperty, string tableName, object data)
		{
			SQLInfo info = new SQLInfo();
			// Only the first two segments are used: the parent property on data, whose
			// NCAddressColumns holds the prefixes, and the member name.
			string[] propParts = nestedProperty.Split('.');
			var addrColumns = (NCAddressColumns)data.GetType().GetProperty(propParts[0]).GetCustomAttributes(typeof(NCAddressColumns),true).FirstOrDefault();
			// A member that exists on PhysicalAddress gets the physical prefix and anything else
			// the contact prefix, e.g. prefix "P_" and member "City" give "P_City".
			if (ReflectionHelper.IsProperty(new PhysicalAddress(), propParts[1]))
			{
				info.TableName = "[" + tableName + "]";
				info.FieldName = addrColumns.PrefixPhysical + propParts[1];
			}
			else
			{
				var contact = new AddressContact();
				info.TableName = "[" + tableName + "]";
				info.FieldName = addrColumns.PrefixContact + propParts[1];
			}

			return info;
		}

		internal static SQLInfo GetSQLInfo(string propertyName, string tableName, object data, SessionInfo session)
		{
			SQLInfo info = null;
			if (IsNestedProperty(propertyName))
			{
				if (IsCustomFieldProperty(propertyName))
					info = ParseCustomFieldProperty(propertyName, tableName);
				else
				{
					// Any parent type not listed is treated as a joined entity and must carry an
					// NCJoinField.
					switch (GetNestedPropertyParentType(propertyName, data).Name)
					{
						case "Address":
							info = ParseAddressProperty(propertyName, tableName, data);
							break;
						case "PhysicalAddress":
							info = ParsePhysicalAddressProperty(propertyName, tableName, data);
							break;
						case "Person":
							info = ParsePersonProperty(propertyName, tableName, data);
							break;
						case "RecordInfoDetail":
							info = ParseRecordInfoProperty(propertyName, tableName, data);
							break;
						default:
							info = ParseEntityRefProperty(propertyName, data);
							break;
					}
				}
			}
			else
			{
				if (ReflectionHelper.IsProperty(data, propertyName))
					info = ParseNonNestedProperty(propertyName, tableName, data, session);
			}
			return info;
		}

		internal static string ReplaceTokensForCalculatedField(NCCalculatedField calc, SessionInfo session)
		{
			string formula = calc.Formula;
			// The lazy pattern matches each {!...} token separately rather than spanning from the
			// first to the last brace.
			string tokenPattern = @"{!(.*?)}";
			MatchCollection matches = Regex.Matches(formula, tokenPattern);
			foreach (Match match in matches)
			{
				// PREF tokens have the form {!PREF:name:default}; an empty preference value falls
				// back to the third segment with its brace removed, so "{!PREF:Rate:5}" becomes
				// "5".
				if (match.ToString().Left(6) == "{!PREF")
				{
					CompanyPrefService companyPrefService = new CompanyPrefService(session);
					string[] parts = match.ToString().Split(':');
					string strPrefName = match.ToString().Split(':')[1];
					CompanyPref pref = companyPrefService.Load(strPrefName);
					if (string.IsNullOrEmpty(pref.PreferenceValue))
						pref.PreferenceValue = parts[2].Replace("}", "");
					formula = formula.Replace(match.Value, pref.PreferenceValue);
				}
				else if (!(match.ToString().Left(6) == "{!PROP"))
				{
					// PROP tokens are left in the formula unchanged. SYSVAR tokens become "1" in
					// debug or SaaS mode, otherwise "0".
					if (match.ToString().Left(8) == "{!SYSVAR")
					{
						string[] parts = match.ToString().Split(':');
						string sysvar = match.ToString().Split(':')[1];
						string value = "0";
						if (SystemVariables.IsDebug || SystemVariables.IsSaaS)
							value = "1";
						formula = formula.Replace(match.Value, value);
					}
					else
					{
						// Any other token is replaced with the session's server date as formatted
						// by DBFunc.FixDate. String.Replace changes every copy of the same token
						// at once.
						string strToken = match.Value;
						// added for dates!
						formula = formula.Replace(match.Value, DBFunc.FixDate(session.GetServerDateTime()));
					}
				}
			}
			return formula;
		}

		internal static SQLInfo ParsePhysicalAddressProperty(string nestedProperty, string tableName, object data)
		{
			SQLInfo info = new SQLInfo();
			string[] propParts = nestedProperty.Split('.');
			var addrColumns = (NCAddressColumns)data.GetType().GetProperty(propParts[0]).GetCustomAttributes(typeof(NCAddressColumns),true).FirstOrDefault();
			info.TableName = "[" + tableName + "]";
			info.FieldName = addrColumns.PrefixPhysical + propParts[1];
			return info;
		}

		/// <summary>
		/// Person members are read as columns of the same table, named by the member alone.
		/// </summary>
		internal static SQLInfo ParsePersonProperty(string nestedProperty, string tableName, object data)
		{
			string[] propParts = nestedProperty.Split('.');
			return new SQLInfo()
			{
				TableName = "[" + tableName + "]",
				FieldName = propParts[1]
			};
		}

		internal static SQLInfo ParseEntityRefProperty(string nestedProperty, object data)
		{
			SQLInfo info = new SQLInfo();
			string[] propParts = nestedProperty.Split('.');

			var joinField =
				(NCJoinField) (data.GetType().GetProperty(propParts[0]).GetCustomAttributes(typeof(NCJoinField), true).
					FirstOrDefault());
			info.TableName = "[" + joinField.TableAlias + "]";
			// "Id" maps to the join's primary key and any other member to its name column. The
			// alias joins the foreign key and column with an underscore, e.g. "CustId" and "Name"
			// give "CustId_Name".
			if (propParts[1] == "Id")
			{
				info.FieldName = joinField.PrimaryKey;
				info.Alias = joinField.ForeignKey + "_" + joinField.PrimaryKey;
			}
			else
			{
				info.FieldName = joinField.PrimaryName;
				info.Alias = joinField.ForeignKey + "_" + joinField.PrimaryName;
			}

			return info;
		}

		#endregion
	}
}
