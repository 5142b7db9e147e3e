/*
 * Maps database rows onto Model subclasses through reflection. Public instance properties that
 * carry ModelAttribute are the mapped columns; GetModelAttributeProperties finds them and pairs
 * each with its attribute as a ModelInfoItem, and every other helper works from that list.
 * SetDataFrom reads a SqlDataReader row into those properties, converting the value where the
 * column type differs from the property type. CopyFrom copies the properties between two models,
 * and IsModelDataEqual compares them value by value. The property list is rebuilt by reflection on
 * every call rather than cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Runtime;

namespace Belmeto.Data
{
    /// <summary>
    /// Marks a property as a mapped column; Name overrides the column name, IsIdField picks the key
    /// property and SkipCompare leaves the property out of IsModelDataEqual.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    internal sealed class ModelAttribute : Attribute
    {
        string _name;

        public bool IsIdField { [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] get; [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] set; }

        public bool IsNameSetExplicit { [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] get; private set; }

        public bool IsRequired { [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] get; [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] set; }

        /// <summary>
        /// Assigning Name, even null, also sets IsNameSetExplicit to true.
        /// </summary>
        public string Name { [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] get { return _name; } set { _name = value; IsNameSetExplicit = true; } }

        public bool SkipCompare { [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] get; [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")] set; }
    }

    internal static class ModelExtensions
    {
        /// <summary>
        /// Copies every mapped property of source onto target, reading and writing through
        /// reflection; a null for either argument throws.
        /// </summary>
        public static void CopyFrom<T>(this T target, T source)
            where T : Model
        {
            if (target == null || source == null)
            {
                throw new ArgumentNullException("source");
            }
            foreach (ModelInfoItem mInfo in source.GetModelProperties())
            {
                object value = mInfo.Property.GetValue(source, null);
                mInfo.Property.SetValue(target, value, null);
            }
        }

        public static List<ModelInfoItem> GetModelAttributeProperties(Type info)
        {
            var result = new List<ModelInfoItem>();
            // Only properties with a ModelAttribute are returned, each paired with its first
            // attribute; inherited attributes are included because the lookup passes true.
            foreach (PropertyInfo property in info.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetField))
            {
                var attributes = property.GetCustomAttributes(typeof (ModelAttribute), true) as ModelAttribute[];
                if (attributes != null && attributes.Length > 0)
                {
                    result.Add(new ModelInfoItem(property, attributes[0]));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first mapped property with IsIdField set, or null when none is marked.
        /// </summary>
        public static ModelInfoItem GetModelId(this Model model)
        {
            return model.GetModelProperties().FirstOrDefault(modelInfo => modelInfo.Attribute.IsIdField);
        }

        public static ModelInfoItem GetModelId(Type type)
        {
            return GetModelAttributeProperties(type).FirstOrDefault(modelInfo => modelInfo.Attribute.IsIdField);
        }

        public static List<ModelInfoItem> GetModelProperties(this Model model)
        {
            return GetModelAttributeProperties(model.GetType());
        }

        public static bool IsModelDataEqual(this Model modelA, Model modelB)
        {
            // Both null, or Equals already true, means equal without looking at any properties.
            if (Equals(modelA, modelB))
            {
                return true;
            }

            if (modelA == null || modelB == null)
            {
                return false;
            }

            List<ModelInfoItem> mInfoAList = modelA.GetModelProperties();
            List<ModelInfoItem> mInfoBList = modelB.GetModelProperties();
            // Models with a different number of mapped properties never match.
            if (mInfoAList.Count != mInfoBList.Count)
            {
                return false;
            }

            foreach (ModelInfoItem miA in mInfoAList)
            {
                // Properties are paired by name; a name in A with no match in B makes the models
                // differ.
                ModelInfoItem miB = mInfoBList.FirstOrDefault(mi => miA.Property.Name.Equals(mi.Property.Name));

                if (miA == null || miB == null)
                {
                    return false;
                }

                // SkipCompare is read from A's attribute only.
                var attribute = miA.Property.GetCustomAttributes(typeof (ModelAttribute), true).FirstOrDefault() as ModelAttribute;
                if (attribute != null && attribute.SkipCompare)
                {
                    continue;
                }

                object valueA = miA.Property.GetValue(modelA, null);
                // Read through B's own PropertyInfo, so a model of another type compares by name.
                object valueB = miB.Property.GetValue(modelB, null);
                if (Equals(valueA, valueB))
                {
                    continue;
                }

                if (valueA == null || valueB == null)
                {
                    return false;
                }

                // Comparable values such as strings, numbers and dates are decided by CompareTo
                // alone, with zero meaning equal.
                if (valueA is IComparable)
                {
                    if ((valueA as IComparable).CompareTo(valueB) == 0)
                    {
                        continue;
                    }

                    return false;
                }

                Type propertyTypeA = valueA.GetType();
                Type propertyTypeB = valueB.GetType();

                // From here on both values must have the same runtime type.
                if (propertyTypeA != propertyTypeB)
                {
                    return false;
                }

                if (propertyTypeA.IsPrimitive)
                {
                    return false;
                }

                if (propertyTypeA == typeof (DBNull) && propertyTypeB == typeof (DBNull))
                {
                    continue;
                }

                if (propertyTypeA == typeof (DBNull) || propertyTypeB == typeof (DBNull))
                {
                    return false;
                }

                // SqlXml values match when both are SQL null or when their XML text is equal as
                // strings; one null and one not differ.
                if (propertyTypeA == typeof (SqlXml))
                {
                    var xmlA = valueA as SqlXml;
                    var xmlB = valueB as SqlXml;

                    if (Equals(xmlA, xmlB))
                    {
                        continue;
                    }

                    if (xmlA == null || xmlB == null)
                    {
                        return false;
                    }

                    if (xmlA.IsNull && xmlB.IsNull)
                    {
                        continue;
                    }

                    if (xmlA.IsNull || xmlB.IsNull)
                    {
                        return false;
                    }

                    valueA = xmlA.Value;
                    valueB = xmlB.Value;
                    if (Equals(valueA, valueB))
                    {
                        continue;
                    }

                    return false;
                }

                // Byte arrays, such as binary columns, are equal only when their bytes are.
                if (valueA is byte[] bytesA)
                {
                    // Types were matched above, so valueB is a byte array here too; for example
                    // {1,2} against {1,2} continues, while {1,2} against {1,3} returns false.
                    if (bytesA.SequenceEqual((byte[])valueB))
                    {
                        continue;
                    }

                    return false;
                }
            }

            return true;
        }

        public static void SetDataFrom(this Model model, SqlDataReader row)
        {
            // The flag is true while the row is being copied and is reset in finally, so it clears
            // even if a column read throws.
            model.IsModelBatchUpdating = true;
            try
            {
                int count = row.FieldCount;

                foreach (ModelInfoItem mInfo in model.GetModelProperties())
                {
                    SetData(row, mInfo.Attribute, mInfo.Property, model);
                }
            }
            finally
            {
                model.IsModelBatchUpdating = false;
            }
        }

        private static void SetData(SqlDataReader row, ModelAttribute attribute, PropertyInfo property, object target)
        {
            // The column name is the attribute's Name unless that is null or whitespace, otherwise
            // the property name; with [Model(Name = "ID")] on UserId, the column read is ID.
            string name = string.IsNullOrWhiteSpace(attribute.Name) ? property.Name : attribute.Name;
            Type propertyType = property.PropertyType;
            int ordinal = row.GetOrdinal(name);
            if (ordinal < 0)
            {
                Global.Log.Warn($"Column not found! {name} ({ordinal})");
            }

            object columnValue;
            // SqlXml and SqlBinary properties are read with the typed getters, so the column value
            // already has the property's type.
            if (propertyType == typeof(SqlXml))
            {
                columnValue = row.GetSqlXml(ordinal);
            }
            else if (propertyType == typeof(SqlBinary))
            {
                columnValue = row.GetSqlBinary(ordinal);
            }
            else
            {
                columnValue = row.GetValue(ordinal);
            }

            // A DBNull column sets the property to null; a value whose runtime type differs from
            // the property type goes through SetValue for conversion; otherwise the value is
            // assigned as is.
            var columnType = columnValue.GetType();
            if (columnType == typeof (DBNull))
            {
                property.SetValue(target, null, null);
            }
            else if (columnType != propertyType)
            {
                SetValue(target, property, columnValue);
            }
            else
            {
                property.SetValue(target, columnValue, null);
            }
        }

        private static void SetValue(object target, PropertyInfo oProp, object value)
        {
            Type propertyType = oProp.PropertyType;
            // For a Nullable<T> property the conversion targets T: a long column value 5 for an
            // int? property differs in type, so it arrives here and is converted to int 5 before
            // being assigned.
            if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (value == null)
                {
                    oProp.SetValue(target, null, null);
                    return;
                }
                propertyType = new NullableConverter(oProp.PropertyType).UnderlyingType;
            }

            // Convert.ChangeType throws when the value cannot be converted, for example a
            // non-numeric string into an int property.
            oProp.SetValue(target, Convert.ChangeType(value, propertyType), null);
        }
    }

    /// <summary>
    /// Pairs a mapped property with its ModelAttribute so callers need not look the attribute up
    /// again.
    /// </summary>
    internal class ModelInfoItem
    {
        public ModelInfoItem(PropertyInfo property, ModelAttribute attribute)
        {
            Property = property;
            Attribute = attribute;
        }

        public ModelAttribute Attribute { get; }

        public PropertyInfo Property { get; }
    }
}
