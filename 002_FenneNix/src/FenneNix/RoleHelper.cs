/*
 * Maps role rights to 1-based bit positions in a short rights mask and tests whether a right's bit
 * is set; GetRightsFactor and GetRoleRight translate between rights and positions in opposite
 * directions. It also picks the record types with role exceptions and the property name used for
 * role checks.
 */
using System;

namespace FenneNix
{
    public class RoleHelper
    {
        public static bool HasRight(short rightsFactor, RoleRightsEnum right)
        {
            var rightsFactorPosition = GetRightsFactor(right);
            // Position p selects bit value 2^(p-1); e.g. Edit gives 3, mask 4, so rightsFactor 6
            // (binary 110) has Edit.
            return Convert.ToBoolean(rightsFactor & Convert.ToInt32(Math.Pow(2, rightsFactorPosition - 1)));
        }

        public static bool HasRoleExceptions(RecordTypeEnum rType)
        {
            // Only Transfer, ImportJob, Kit and SavedReport lack role exceptions.
            return !(rType == RecordTypeEnum.Transfer || rType == RecordTypeEnum.ImportJob || rType == RecordTypeEnum.Kit || rType == RecordTypeEnum.SavedReport);
        }

        public static byte GetRightsFactor(RoleRightsEnum right)
        {
            switch (right)
            {
                case RoleRightsEnum.View:
                    return 1;
                case RoleRightsEnum.Create:
                    return 2;
                case RoleRightsEnum.Edit:
                    return 3;
                case RoleRightsEnum.PrintExport:
                    return 4;
                // Any unlisted right, Delete included, takes position 5, bit value 16.
                default:
                    return 5;
            }
        }

        public static RoleRightsEnum GetRoleRight(byte counter)
        {
            switch (counter)
            {
                case 1:
                    return RoleRightsEnum.View;
                case 2:
                    return RoleRightsEnum.Create;
                case 3:
                    return RoleRightsEnum.Edit;
                case 4:
                    return RoleRightsEnum.PrintExport;
                // Every counter outside 1–4, including 0, yields Delete.
                default:
                    return RoleRightsEnum.Delete;
            }
        }

        public static string GetPropertyNameForRole(PropertyUnit unit)
        {
            // Entity references are checked under their parent property's name.
            if (unit.IsEntityRef)
            {
                return unit.ParentProperty;
            }
            else
            {
                return unit.Key;
            }
        }
    }
}
