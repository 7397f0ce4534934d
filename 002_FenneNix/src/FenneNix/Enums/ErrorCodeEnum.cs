/*
 * Enumerates error codes as fixed integers from 0 to 19, with None at 0 meaning no error.
 */
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    //ErrorCodeEnum.cs
    /// <summary>
    /// The following numbers must match the FenneNix StandardError numbers
    /// 
    /// </summary>
    public enum ErrorCodeEnum
    {
        /// <summary>
        /// None is 0, the default of an unset field, so a fresh value reads as no error.
        /// </summary>
        None = 0,
        RequiredField =                       1,
        InvalidValue =                        2,
        IdCannotBeFound =                     3,
        ReferenceCannotBeFound =              4,
        RangeInvalid =                        5,
        MaxStringLen =                        6,
        FullNameUnique =                      7,
        AuthenticationRequired =              8,
        LicenseExpired =                      9,
        ManualEntryRequired =                 10,
        ZeroInventory =                       11,
        InsufficientInventory =               12,
        /// <summary>
        /// WarningNegativeInventory sits in the same numbered list as the failures, between
        /// InsufficientInventory and TrialExpired.
        /// </summary>
        WarningNegativeInventory =            13,
        TrialExpired =                        14,
        NoQtyForValuation =                   15,
        AccessDenied =                        16,
        ApiAccessFail =                       17,
        InitFail =                            18,
        /// <summary>
        /// Add new codes after 19, since renumbering any member would break the required match with
        /// the StandardError numbers.
        /// </summary>
        BinOrLotSerialIsRequired =            19
    }
}
