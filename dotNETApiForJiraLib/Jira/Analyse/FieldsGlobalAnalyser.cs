/*
 * Builds a FieldsGlobal from the XML that JsonStreamToXml makes of a JSON field list. Analyse
 * walks each data element under the root, and AnalyseField copies id, name and flags into a Field.
 * AnalyseSchema then fills the field's schema and picks a ValuePrototype. A static table of custom
 * type keys decides which custom fields are complex and which selection mode they get.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    static class FieldsGlobalAnalyser
    {
        /// <summary>
        /// Pairs a custom schema key with the selection mode given to fields of that kind.
        /// </summary>
        class CustomValueTypesForComplex
        {
            public string JiraClass;
            public FieldSchema.SelectionMode Selection;
        }
        /// <summary>
        /// Lookup table for AnalyseSchema. Keys are compared exactly and the first match wins; any
        /// custom key not listed falls through to the plain type checks.
        /// </summary>
        static CustomValueTypesForComplex[] _jiraCustomValueTypesForComplex = new CustomValueTypesForComplex[]
        {
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:select", Selection = FieldSchema.SelectionMode.Single },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:radiobuttons", Selection = FieldSchema.SelectionMode.Single },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:multiuserpicker", Selection = FieldSchema.SelectionMode.Multiple },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:multiversion", Selection = FieldSchema.SelectionMode.Multiple },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:multigrouppicker", Selection = FieldSchema.SelectionMode.Multiple },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:labels", Selection = FieldSchema.SelectionMode.Multiple },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:userpicker", Selection= FieldSchema.SelectionMode.None },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:multiselect", Selection = FieldSchema.SelectionMode.Multiple },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:multicheckboxes", Selection = FieldSchema.SelectionMode.Multiple },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:cascadingselect", Selection = FieldSchema.SelectionMode.Multiple },
            new CustomValueTypesForComplex { JiraClass = "com.atlassian.jira.plugin.system.customfieldtypes:url", Selection = FieldSchema.SelectionMode.None }
        };


        public static FieldsGlobal Analyse(XDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentException("doc");
            }

            FieldsGlobal result = new FieldsGlobal();
            Field f;
            // Each item of a top-level JSON array arrives as a repeated data element, while a
            // single object gives only one.
            foreach (XElement xelt in doc.Root.Elements("data"))
            {
                f = AnalyseField(xelt);
                // Elements lacking id or name are skipped rather than stopping the analysis.
                if (f != null)
                {
                    result.AddField(f);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when id or name is missing. Flags are optional and keep their defaults when
        /// absent, but a present flag whose text is not a JSON boolean throws from
        /// JsonRetrieve.ToBool.
        /// </summary>
        private static Field AnalyseField(XElement fieldXml)
        {
            XElement xelt;

            Field result = new Field();

            xelt = fieldXml.Element("id");
            if (xelt == null) { return null; }
            result.Id = xelt.Value;

            xelt = fieldXml.Element("name");
            if (xelt == null) { return null; }
            result.DisplayName = xelt.Value;

            xelt = fieldXml.Element("custom");
            if (xelt != null) { result.Custom = JsonRetrieve.ToBool(xelt.Value); }

            xelt = fieldXml.Element("orderable");
            if (xelt != null) { result.Orderable = JsonRetrieve.ToBool(xelt.Value); }

            xelt = fieldXml.Element("navigable");
            if (xelt != null) { result.Navigable = JsonRetrieve.ToBool(xelt.Value); }

            xelt = fieldXml.Element("searchable");
            if (xelt != null) { result.Searchable = JsonRetrieve.ToBool(xelt.Value); }

            // Without a schema element the field gets neither a schema nor a value prototype.
            xelt = fieldXml.Element("schema");
            if (xelt != null)
            {
                AnalyseSchema(result, xelt);
            }

            return result;
        }

        private static void AnalyseSchema(Field field, XElement schemaXml)
        {
            string valueTypeInJira;
            XElement xeltType;
            XElement xeltItems;

            // A schema without a type is ignored entirely, so Field.Schema stays unset.
            xeltType = schemaXml.Element("type");
            if (xeltType == null)
            {
                return;
            }
            // Items, when present, names the element type of an array and later marks a complex
            // field as an array.
            xeltItems = schemaXml.Element("items");

            valueTypeInJira = xeltType.Value;

            FieldSchema schema = new FieldSchema();
            xeltType = schemaXml.Element("custom");
            if (xeltType != null) { schema.Custom = xeltType.Value; }
            xeltType = schemaXml.Element("customId");
            if (xeltType != null) { schema.CustomId = xeltType.Value; }
            if (xeltItems != null) { schema.Items = xeltItems.Value; }
            xeltType = schemaXml.Element("system");
            if (xeltType != null) { schema.System = xeltType.Value; }

            schema.ValueTypeByJira = valueTypeInJira;

            // Order of checks: listed custom keys first, then number, string, date or datetime,
            // and anything else, arrays included, becomes complex. A custom select field is
            // complex with Single selection whatever its type, while type number gives a double
            // 0.0 prototype.
            bool isComplex = false;
            CustomValueTypesForComplex customFind = null;
            if (!String.IsNullOrWhiteSpace(schema.Custom))
            {
                customFind = _jiraCustomValueTypesForComplex.Where(c => c.JiraClass == schema.Custom).FirstOrDefault();
            }
            else
            {
                customFind = null;
            }
            if (customFind != null)
            {
                isComplex = true;
                schema.Selection = customFind.Selection;
            }
            else if (valueTypeInJira == "number")
            {
                field.ValuePrototype = 0.0d;
            }
            else if (valueTypeInJira == "string")
            {
                field.ValuePrototype = String.Empty;
            }
            else if (valueTypeInJira == "date" || valueTypeInJira == "datetime")
            {
                field.ValuePrototype = default(DateTime);
            }
            else if (valueTypeInJira == "array")
            {
                //array of complex types
                isComplex = true;
            }
            else
            {
                isComplex = true;
            }

            // Complex fields get a FieldComplex prototype named by items when present, which also
            // sets Array, and by the type otherwise. For example, type array with items user gives
            // Array true and NameByJira user. Array is set only on this path, so a simple type
            // never marks the field as an array.
            if (isComplex)
            {
                //remark, ComplexType analysis is mainly Field, no schema injection is possible
                FieldComplex cpxType = new FieldComplex();
                if (xeltItems != null)
                {
                    field.Array = true;
                    cpxType.NameByJira = xeltItems.Value;
                }
                else
                {
                    cpxType.NameByJira = valueTypeInJira;
                }
                field.ValuePrototype = cpxType;
            }

            // The Jira type name is stored on both the field and its schema.
            field.ValueTypeByJira = valueTypeInJira;
            field.Schema = schema;
        }
    }
}
