/*
 * Validates an entity-reference property of the object being validated against the record it
 * points to. A reference marked with a paired join attribute is checked with a SQL lookup scoped
 * to another reference property on the same object, and that other property is validated first
 * when it has not been validated already. A reference marked with a plain join attribute is
 * checked through its record type's data service. A reference that cannot be resolved adds a
 * ReferenceCannotBeFound result and comes back as null. A reference resolved by name gets its Id
 * filled in.
 */
using FenneNix;
using FenneNix.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using FenneNix.Resources;

namespace FenneNix
{
    public partial class Validator<T> where T : new()
    {
        /// <summary>
        /// Returns the resolved reference or null. validatedProps records property names already
        /// handled, so the paired property is validated at most once per run. The warning argument
        /// sets the severity for optional properties; required ones are always Critical.
        /// </summary>
        private EntityRef ValidateEntityRef(EntityRef value, List<ValidationResult> results, System.Reflection.PropertyInfo propInfo, PropertyUnit propertyUnit,Dictionary<string,string> validatedProps,ValidationMessageSeverityEnum warning = ValidationMessageSeverityEnum.Warning)
        {

            // An empty reference is returned as null and adds no result.
            if (EntityRefExtensions.IsNothing(value))
            {
                return null;
            }

            if (propInfo.GetCustomAttributes(typeof(NCJoinField), true).Count() != 0 ||
                  propInfo.GetCustomAttributes(typeof(NCParedJoinField), true).Count() != 0)
            {
                // When both attributes are present, the paired join wins, because the plain join
                // is only read if no paired one is found.
                dynamic joinField = (NCParedJoinField)propInfo.GetCustomAttributes(typeof(NCParedJoinField), true).FirstOrDefault();

                if (joinField==null)
                {
                    joinField = (NCJoinField)propInfo.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();
                }

                if (joinField is NCParedJoinField)
                {
                   
                    NCParedJoinField def = (NCParedJoinField)joinField;
                    string pairToErRefName = def.PairedToProperty;
                    PropertyInfo propPair = this.Data.GetType().GetProperty(pairToErRefName);

                    object pairDataValue = propPair.GetValue(this.Data, null);
                    EntityRef pairValue = null;
                    if (pairDataValue != null)
                    {
                        
                        pairValue = (EntityRef)pairDataValue;
                        // The name is registered before HandleDataValue runs, so any later lookup
                        // of this pair skips validating it again.
                        if (validatedProps.Where(s=>s.Key == pairToErRefName).Count() == 0)
                        {
                            validatedProps.Add(pairToErRefName, pairToErRefName);
                             
                            pairValue = (EntityRef)HandleDataValue(pairValue, results, propPair, this._propertyUnits.Where(p=>p.Key==pairToErRefName).FirstOrDefault(), validatedProps, warning);
                        }

                        // A pair that is null or has Id zero after validation counts as missing,
                        // and the reference then fails without any database query.
                        if (EntityRefExtensions.IsNullOrZero(pairValue))
                        {
                            pairValue = null;
                        }
                    }
                    if (pairValue == null)
                    {
                        // The message shows the Name when Id is 0 and the Id otherwise; for
                        // example Id 0 with Name "X" reports "X".
                        results.Add(new ValidationResult() { Severity = propertyUnit.IsRequired ?  ValidationMessageSeverityEnum.Critical : warning,  PropertyName = propertyUnit.Key, Message = string.Format(ValidationErrors.EntityRefCannotBeFound, value.Id == 0 ? value.Name : value.Id.ToString(), propertyUnit.DisplayName), ErrorCode = ErrorCodeEnum.ReferenceCannotBeFound.ToString() });
                        value = null;
                    }
                    else
                    {
                        string TableName = def.TableName;
                        string PrimaryKey = def.PrimaryKey;
                        string SourcePrimaryKey = def.SourcePrimaryKey;
                        string PrimaryName = def.PrimaryName;

                        dynamic serv = DataServiceHelper.GetService(def.RecordType, _session);
                        serv.DB = _session.GetDBContext();

                        // Base query limited to rows whose source key equals the pair's Id; the
                        // checks below add an id or a name condition to it.
                        string sel = string.Format(" select top 1 {0} from {1} where {2}={3} ", PrimaryKey, TableName, SourcePrimaryKey, pairValue.Id);
                        bool resolved = false;

                        //verificare id
                        using (serv.DB.Connection)
                        {
                            // The Id is tried first; the name is used only when the Id is zero or
                            // matched no row.
                            if (value.Id != 0)
                            {
                                object idVal = serv.DB.ExecScalar(sel + string.Format(" and {0}={1}", PrimaryKey, value.Id));
                                if (idVal != null)
                                {
                                    resolved = true;
                                }

                            }


                            if (!resolved && !string.IsNullOrEmpty(value.Name))
                            {
                                // The name goes through DBFunc.FixString before it is placed in
                                // the SQL text.
                                dynamic idVal = serv.DB.ExecScalar(sel + string.Format(" and {0}={1}", PrimaryName, DBFunc.FixString(value.Name, false)));
                                if (idVal != null)
                                {
                                    resolved = true;
                                    // A match by name overwrites value.Id with the key the query
                                    // returned, changing the caller's reference object.
                                    value.Id = Convert.ToInt32(idVal);
                                }


                            }
                        }


                        // A failed lookup gives the same result and severity rule as a missing
                        // pair.
                        if (!resolved)
                        {
                            results.Add(new ValidationResult() { Severity = propertyUnit.IsRequired ? ValidationMessageSeverityEnum.Critical : warning, PropertyName = propertyUnit.Key, Message = string.Format(ValidationErrors.EntityRefCannotBeFound, value.Id == 0 ? value.Name : value.Id.ToString(), propertyUnit.DisplayName), ErrorCode = ErrorCodeEnum.ReferenceCannotBeFound.ToString() });
                            value = null;
                        }
                    }



                }
                else //NCJoin Handle
                {
                    NCJoinField def = (NCJoinField)joinField;
                  
                    dynamic serv = DataServiceHelper.GetService(def.RecordType, _session);
                   

                    bool found = false;
                  
                    // If Exists reports false for a nonzero Id, the else-if branch still runs, so
                    // a reference with a stale Id can still resolve by its Name.
                    if (value.Id != 0 && serv.Exists(value.Id))
                    {
                        found = true;
                    }
                    else if (!string.IsNullOrEmpty(value.Name))
                    {
                        dynamic resolvedId = serv.GetId(new ExternalRefQry() { ListKeyField = def.PrimaryName, ListKey = value.Name });
                        // A returned id of 0 means no record matched the name.
                        if (resolvedId != 0)
                        {
                            found = true;
                            value.Id = resolvedId;
                        }
                    }

                    if (!found)
                    {
                        results.Add(new ValidationResult() { Severity =  propertyUnit.IsRequired ?  ValidationMessageSeverityEnum.Critical : warning , PropertyName = propertyUnit.Key, Message = string.Format(ValidationErrors.EntityRefCannotBeFound, value.Id == 0 ? value.Name : value.Id.ToString(), propertyUnit.DisplayName), ErrorCode = ErrorCodeEnum.ReferenceCannotBeFound.ToString() });
                        value = null;
                    }


                }

                return value;
            }

            // A property with neither join attribute returns null, so its reference is dropped and
            // no result is added.
            return null;

        }
    }
}
