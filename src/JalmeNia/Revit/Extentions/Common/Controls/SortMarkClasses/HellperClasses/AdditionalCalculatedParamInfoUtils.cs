/*
 * Defines three fixed GUID strings that mark special entries in parameter lists and builds
 * ParamInfo items for them with translated captions. It also adds string extension checks, so
 * callers can tell these entries apart from real parameters by uid.
 */
using JalmeNia.BimCore.Enums;
using JalmeNia.BimCore.Models.Parameters;
using JalmeNia.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;

namespace JalmeNia.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses
{
    public static class AdditionalCalculatedParamInfoUtils
    {
        public static string ByConfigParamGuid = "6D0E0173-3C21-4896-B996-9FB0F8EF743B";


        public static string CreateSharedParamGuid = "9F2B2CB6-2F4E-4915-B0DB-F47B31083911";


        public static string CalculatedSortMarkParamGuid = "954C61B0-1066-4FE2-89EE-4832D32C8857";


        public static ParamInfo ConstructByConfigurationParamInfo()
        {
            return new ParamInfo(uid: ByConfigParamGuid,
                                       name: TranslationUtilities.GetText("globalCaptionParameterByConfiguration", "<Select Predefined Configuration with Parameter>"));
        }

        public static ParamInfo ConstructCreateSharedParamParamInfo()
        {
            return new ParamInfo(uid: CreateSharedParamGuid,
                                       name: TranslationUtilities.GetText("globalCaptionCreateNewSharedParameterItem", "<Create New Shared Parameter>"));
        }

        /// <summary>
        /// Unlike the two menu entries, this entry carries full metadata as a read-only integer
        /// family parameter, so it can sit beside real parameters.
        /// </summary>
        public static ParamInfo ConstructSortMarkNumberParameterData()
        {
            return new ParamInfo()
            {
                Uid = CalculatedSortMarkParamGuid,
                Name = TranslationUtilities.GetText("globalCaptionSortMarkNumber", "Sort Mark Number"),
                Source = ParameterSource.Family,
                ParamStorageType = StorageType.Integer,
                IsReadOnly = true

            };
        }

        /// <summary>
        /// The == comparison is ordinal and case-sensitive, so a lowercase or brace-wrapped form of
        /// the same GUID returns false, and a null uid also returns false.
        /// </summary>
        public static bool IsByConfigParam(this string uid)
        {
            return uid == ByConfigParamGuid;
        }

        public static bool IsCreateSharedParamGuid(this string uid)
        {
            return uid == CreateSharedParamGuid;
        }

        public static bool IsCalculatedSortMarkParamGuid(this string uid)
        {
            return uid == CalculatedSortMarkParamGuid;
        }

    }
}
