// Stand-in for SharePoint Server 2013 (fields, field links and typed field values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8, Number = 9,
        Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14, MultiChoice = 15, GridChoice = 16, Calculated = 17,
        File = 18, Attachments = 19, User = 20, Recurrence = 21, CrossProjectLink = 22, ModStat = 23, Error = 24, ContentTypeId = 25,
        PageSeparator = 26, ThreadIndex = 27, WorkflowStatus = 28, AllDayEvent = 29, WorkflowEventType = 30, Geolocation = 31,
        OutcomeChoice = 32, MaxItems = 33
    }
    [Flags]
    public enum SPAddFieldOptions { Default = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4, AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16, AddFieldCheckDisplayName = 32 }

    public static class SPBuiltInFieldId
    {
        public static readonly Guid ID = new Guid("25495791-9393-411d-a9bc-383e0107aa71");
        public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");
        public static readonly Guid Author = new Guid("1df5e554-ec7e-46a6-901d-d85a3881cb18");
        public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");
        public static readonly Guid Editor = new Guid("d31655d1-1d5b-4511-95a1-7a09e9b75bf2");
        public static readonly Guid Modified = new Guid("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f");
        public static readonly Guid _UIVersion = new Guid("7841bf41-43d0-4434-9f50-a673baef7631");
        public static readonly Guid ContentTypeId = new Guid("8a8a7129-252b-4f80-8f96-ba453db14311");
        public static readonly Guid ContentType = new Guid("0c53b00d-4c71-4d29-a3ce-c8b6013a5eef");
        public static readonly Guid FileLeafRef = new Guid("b0f12540-e9eb-43d0-ae0d-544d9b5abd54");
        public static readonly Guid FileDirRef = new Guid("4c443975-8249-4307-8fb5-1a67328b6435");
        public static readonly Guid FileRef = new Guid("847aafd7-80d2-4622-a630-f8e504457763");
        public static readonly Guid FSObjType = new Guid("397f272f-5401-4693-af1e-7d3731c17e50");
        public static readonly Guid UniqueId = new Guid("a03fc202-01eb-4229-97cd-c7815de1397f");
        public static readonly Guid URL = new Guid("c29e077d-f466-4d8e-8bbe-72b66c5f205c");
        public static readonly Guid FileSizeDisplay = new Guid("8fca95c0-9b7d-456f-8dae-b41ee2728b85");
        public static readonly Guid InstanceID = new Guid("63bf479d-61cc-4603-909c-92248bd24fac");
        public static readonly Guid TaskDueDate = new Guid("eae58a17-e39d-4cc1-8e2c-3da1a0c43331");
        public static readonly Guid TaskStatus = new Guid("79c43aa7-db2a-4e5d-a702-d977f1cce9d2");
    }

    /// <summary>A column, defined by its schema XML.</summary>
    public class SPField
    {
        internal SPField(XmlElement schema)
        {
            Schema = schema;
            Id = schema.HasAttribute("ID") ? new Guid(schema.GetAttribute("ID")) : Guid.NewGuid();
            InternalName = schema.GetAttribute("Name");
            StaticName = schema.HasAttribute("StaticName") ? schema.GetAttribute("StaticName") : InternalName;
            Title = schema.HasAttribute("DisplayName") ? schema.GetAttribute("DisplayName") : InternalName;
            Description = schema.GetAttribute("Description");
            Group = schema.GetAttribute("Group");
            TypeAsString = schema.GetAttribute("Type");
            SPFieldType type;
            Type = Enum.TryParse(TypeAsString == "UserMulti" ? "User" : TypeAsString == "LookupMulti" ? "Lookup" : TypeAsString, out type) ? type : SPFieldType.Text;
            Required = IsTrue(schema.GetAttribute("Required"));
            Hidden = IsTrue(schema.GetAttribute("Hidden"));
            ReadOnlyField = IsTrue(schema.GetAttribute("ReadOnly"));
            Indexed = IsTrue(schema.GetAttribute("Indexed"));
            var def = schema.SelectSingleNode("Default");
            DefaultValue = def != null ? def.InnerText : null;
        }
        internal static bool IsTrue(string value) { return string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase); }
        internal XmlElement Schema;

        internal static SPField Create(string schemaXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(schemaXml.Trim());
            var element = doc.DocumentElement;
            switch (element.GetAttribute("Type"))
            {
                case "Calculated": return new SPFieldCalculated(element);
                case "Lookup": case "LookupMulti": return new SPFieldLookup(element);
                case "User": case "UserMulti": return new SPFieldUser(element);
                case "MultiChoice": return new SPFieldMultiChoice(element);
                default: return new SPField(element);
            }
        }
        internal SPField Copy(SPFieldCollection owner)
        {
            var copy = Create(SchemaXml);
            copy.Title = Title; copy.Description = Description; copy.Required = Required; copy.Hidden = Hidden;
            copy.Collection = owner;
            return copy;
        }

        public Guid Id { get; private set; }
        public string InternalName { get; private set; }
        public string StaticName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public SPFieldType Type { get; set; }
        public string TypeAsString { get; private set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnlyField { get; set; }
        public bool Indexed { get; set; }
        public bool Indexable { get { return Type != SPFieldType.Note && Type != SPFieldType.Calculated; } }
        public bool CanToggleHidden { get { return IsTrue(Schema.GetAttribute("CanToggleHidden")); } }
        public bool? ShowInDisplayForm { get; set; }
        public bool? ShowInEditForm { get; set; }
        public bool? ShowInNewForm { get; set; }
        public bool? ShowInListSettings { get; set; }
        public bool? ShowInViewForms { get; set; }
        public bool? ShowInVersionHistory { get; set; }
        public string DefaultValue { get; set; }
        public bool Sealed { get; set; }
        internal SPFieldCollection Collection;
        public SPList ParentList { get { return Collection == null ? null : Collection.List; } }
        public string SchemaXml
        {
            get
            {
                var copy = (XmlElement)Schema.CloneNode(true);
                copy.SetAttribute("ID", Id.ToString("B"));
                copy.SetAttribute("DisplayName", Title);
                copy.SetAttribute("Required", Required ? "TRUE" : "FALSE");
                copy.SetAttribute("Hidden", Hidden ? "TRUE" : "FALSE");
                if (Description != null) copy.SetAttribute("Description", Description);
                return copy.OuterXml;
            }
            // Only the stored schema is replaced here. Id, Title, Required, Hidden and Description
            // keep their old values, and the getter writes them back over the new XML, so a
            // DisplayName or Required given this way does not show. SharePoint reads these
            // properties from the schema that is assigned.
            set { Schema = Create(value).Schema; }
        }
        /// <summary>
        /// Returns the same XML as SchemaXml. AddFieldAsXml has already resolved any resource
        /// tokens into the texts, so this stub never gives back the $Resources tokens that
        /// SharePoint keeps in this property.
        /// </summary>
        public string SchemaXmlWithResourceTokens { get { return SchemaXml; } }

        /// <summary>The type of the values GetFieldValue returns.</summary>
        public virtual Type FieldValueType
        {
            get
            {
                switch (Type)
                {
                    case SPFieldType.URL: return typeof(SPFieldUrlValue);
                    case SPFieldType.Number: case SPFieldType.Currency: return typeof(double);
                    case SPFieldType.Integer: case SPFieldType.Counter: return typeof(int);
                    case SPFieldType.Boolean: return typeof(bool);
                    case SPFieldType.DateTime: return typeof(DateTime);
                    case SPFieldType.Guid: return typeof(Guid);
                    default: return typeof(string);
                }
            }
        }

        /// <summary>Turns a stored value into its typed value object.</summary>
        public virtual object GetFieldValue(string value)
        {
            if (value == null) return null;
            switch (Type)
            {
                case SPFieldType.URL: return value.Length == 0 ? null : new SPFieldUrlValue(value);
                case SPFieldType.Number: case SPFieldType.Currency: return value.Length == 0 ? (object)null : double.Parse(value, CultureInfo.InvariantCulture);
                case SPFieldType.Integer: case SPFieldType.Counter: return value.Length == 0 ? (object)null : int.Parse(value, CultureInfo.InvariantCulture);
                case SPFieldType.Boolean: return value.Length == 0 ? (object)null : value == "1" || IsTrue(value);
                case SPFieldType.DateTime: return value.Length == 0 ? (object)null : DateTime.Parse(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }
        public virtual string GetFieldValueAsText(object value) { return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture); }
        public virtual string GetFieldValueAsHtml(object value) { return System.Web.HttpUtility.HtmlEncode(GetFieldValueAsText(value)); }

        /// <summary>The value kept in an item for what code assigns.</summary>
        internal virtual object ToStored(object value)
        {
            if (value == null) return null;
            string text = value as string;
            switch (Type)
            {
                case SPFieldType.Number: case SPFieldType.Currency:
                    return text != null ? (text.Length == 0 ? null : (object)double.Parse(text, CultureInfo.InvariantCulture)) : Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case SPFieldType.Integer: case SPFieldType.Counter:
                    return text != null ? (text.Length == 0 ? null : (object)int.Parse(text, CultureInfo.InvariantCulture)) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case SPFieldType.Boolean:
                    return text != null ? (text.Length == 0 ? null : (object)(text == "1" || IsTrue(text))) : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case SPFieldType.DateTime:
                    return text != null ? (text.Length == 0 ? null : (object)DateTime.Parse(text, CultureInfo.InvariantCulture)) : (DateTime)value;
                case SPFieldType.ContentTypeId:
                    return value is SPContentTypeId ? value : new SPContentTypeId(text);
                default:
                    return value is string ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Has an empty body in this stub, because property changes already act on the in-memory
        /// object. In SharePoint, Update() is what saves the field's changes to the database.
        /// </summary>
        public virtual void Update() { }
        /// <summary>
        /// Copies only Title, Description, Required and Hidden into list columns with the same Id,
        /// in this web and the webs below it. SharePoint pushes the whole changed field definition
        /// to the lists that use it. With false, or for a collection with no web, nothing happens
        /// at all.
        /// </summary>
        public void Update(bool pushChangesToLists)
        {
            if (!pushChangesToLists || Collection == null || Collection.WebData == null) return;
            foreach (var web in Collection.WebData.Descendants())
                foreach (var list in web.Lists)
                {
                    var listField = list.Fields.FirstOrDefault(f => f.Id == Id);
                    if (listField != null) { listField.Title = Title; listField.Description = Description; listField.Required = Required; listField.Hidden = Hidden; }
                }
        }
        public void Delete() { if (Collection != null) Collection.Remove(this); }

        internal static void AddBuiltInSiteColumns(SPFieldCollection fields)
        {
            Action<Guid, string, string, string> add = (id, name, title, type) =>
                fields.Attach(Create(string.Format("<Field ID='{0}' Name='{1}' DisplayName='{2}' Type='{3}' Group='_Hidden' />", id, name, title, type)));
            add(SPBuiltInFieldId.ID, "ID", "ID", "Counter");
            add(SPBuiltInFieldId.Title, "Title", "Title", "Text");
            add(SPBuiltInFieldId.ContentTypeId, "ContentTypeId", "Content Type ID", "ContentTypeId");
            add(SPBuiltInFieldId.ContentType, "ContentType", "Content Type", "Computed");
            add(SPBuiltInFieldId.Author, "Author", "Created By", "User");
            add(SPBuiltInFieldId.Editor, "Editor", "Modified By", "User");
            add(SPBuiltInFieldId.Created, "Created", "Created", "DateTime");
            add(SPBuiltInFieldId.Modified, "Modified", "Modified", "DateTime");
            add(SPBuiltInFieldId._UIVersion, "_UIVersion", "UI Version", "Integer");
            add(SPBuiltInFieldId.FileLeafRef, "FileLeafRef", "Name", "File");
            add(SPBuiltInFieldId.FileDirRef, "FileDirRef", "Path", "Lookup");
            add(SPBuiltInFieldId.FileRef, "FileRef", "URL Path", "Lookup");
            add(SPBuiltInFieldId.FSObjType, "FSObjType", "Item Type", "Lookup");
            add(SPBuiltInFieldId.UniqueId, "UniqueId", "Unique Id", "Lookup");
            add(SPBuiltInFieldId.URL, "URL", "URL", "URL");
            add(SPBuiltInFieldId.FileSizeDisplay, "FileSizeDisplay", "File Size", "Computed");
            add(SPBuiltInFieldId.InstanceID, "InstanceID", "Instance ID", "Integer");
            add(SPBuiltInFieldId.TaskDueDate, "TaskDueDate", "Due Date", "DateTime");
            add(SPBuiltInFieldId.TaskStatus, "TaskStatus", "Task Status", "Choice");
        }
        /// <summary>The built-in columns every list has.</summary>
        internal static readonly Guid[] ListBaseFields =
        {
            SPBuiltInFieldId.ID, SPBuiltInFieldId.Title, SPBuiltInFieldId.ContentTypeId, SPBuiltInFieldId.ContentType, SPBuiltInFieldId.Author,
            SPBuiltInFieldId.Editor, SPBuiltInFieldId.Created, SPBuiltInFieldId.Modified, SPBuiltInFieldId._UIVersion, SPBuiltInFieldId.FileLeafRef,
            SPBuiltInFieldId.FileDirRef, SPBuiltInFieldId.FileRef, SPBuiltInFieldId.FSObjType, SPBuiltInFieldId.UniqueId, SPBuiltInFieldId.FileSizeDisplay
        };
    }

    /// <summary>A formula column. The stand-in evaluates the formulas the parts write (see SPFormula).</summary>
    public class SPFieldCalculated : SPField
    {
        internal SPFieldCalculated(XmlElement schema) : base(schema)
        {
            var formula = schema.SelectSingleNode("Formula");
            Formula = formula != null ? formula.InnerText : string.Empty;
            SPFieldType type;
            OutputType = Enum.TryParse(schema.GetAttribute("ResultType"), out type) ? type : SPFieldType.Text;
        }
        public string Formula { get; set; }
        public SPFieldType OutputType { get; set; }
    }

    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(XmlElement schema) : base(schema)
        {
            LookupList = schema.GetAttribute("List");
            LookupField = schema.HasAttribute("ShowField") ? schema.GetAttribute("ShowField") : "Title";
            Guid webId;
            LookupWebId = Guid.TryParse(schema.GetAttribute("WebId"), out webId) ? webId : Guid.Empty;
            AllowMultipleValues = schema.GetAttribute("Type").EndsWith("Multi") || IsTrue(schema.GetAttribute("Mult"));
        }
        public string LookupList { get; set; }
        public string LookupField { get; set; }
        public Guid LookupWebId { get; set; }
        public bool AllowMultipleValues { get; set; }
        /// <summary>Sets an attribute of the schema, as SharePoint's internal member of this name does; "List" is the lookup list.</summary>
        internal void SetFieldAttributeValue(string name, string value) { Schema.SetAttribute(name, value); if (name == "List") LookupList = value; }
        public override Type FieldValueType { get { return AllowMultipleValues ? typeof(SPFieldLookupValueCollection) : typeof(SPFieldLookupValue); } }
        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            int id;
            // a value that is neither "id;#value" nor an id, such as a file's FileRef, is not a lookup value
            if (!value.Contains(";#") && !int.TryParse(value, out id)) throw new ArgumentException("Value does not fall within the expected range.", "value");
            return AllowMultipleValues ? (object)new SPFieldLookupValueCollection(value) : new SPFieldLookupValue(value);
        }
    }

    public class SPFieldUser : SPFieldLookup
    {
        internal SPFieldUser(XmlElement schema) : base(schema) { }
        public override Type FieldValueType { get { return AllowMultipleValues ? typeof(SPFieldUserValueCollection) : typeof(SPFieldUserValue); } }
        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            var web = Collection != null && Collection.List != null ? Collection.List.ParentWeb : null;
            return AllowMultipleValues ? (object)new SPFieldUserValueCollection(web, value) : new SPFieldUserValue(web, value);
        }
    }

    public class SPFieldMultiChoice : SPField
    {
        internal SPFieldMultiChoice(XmlElement schema) : base(schema) { }
        public override Type FieldValueType { get { return typeof(SPFieldMultiChoiceValue); } }
        public override object GetFieldValue(string value) { return string.IsNullOrEmpty(value) ? null : new SPFieldMultiChoiceValue(value); }
    }

    /// <summary>The columns of a web, a list or a content type.</summary>
    public class SPFieldCollection : IEnumerable<SPField>
    {
        private readonly List<SPField> fields = new List<SPField>();
        internal readonly SPListData ListData;
        internal readonly SPWebData WebData;
        internal SPList ListContext;
        internal SPContentType ContentType;

        internal SPFieldCollection(SPListData list, SPWebData web) { ListData = list; WebData = web; }

        internal SPList List { get { return ListContext; } }
        public SPWeb Web { get { return ListContext != null ? ListContext.ParentWeb : WebData != null ? new SPWeb(new SPSite(WebData.Site, null), WebData) : null; } }
        public int Count { get { return Items.Count; } }
        private List<SPField> Items { get { return ContentType != null ? ContentType.ResolveFields() : fields; } }

        internal void Attach(SPField field) { field.Collection = field.Collection ?? this; fields.Add(field); }
        internal void Remove(SPField field) { fields.Remove(field); }

        public SPField this[Guid id]
        {
            get
            {
                var f = Items.FirstOrDefault(x => x.Id == id);
                if (f == null) throw new ArgumentException("Value does not fall within the expected range.");
                return f;
            }
        }
        public SPField this[int index] { get { return Items[index]; } }
        /// <summary>
        /// Falls back to the internal name when no title matches. SharePoint's string indexer
        /// matches the display name only; its GetField is the method that also accepts an internal
        /// name.
        /// </summary>
        public SPField this[string displayName]
        {
            get
            {
                var f = Items.FirstOrDefault(x => x.Title == displayName) ?? Items.FirstOrDefault(x => x.InternalName == displayName);
                if (f == null) throw new ArgumentException("Value does not fall within the expected range.");
                return f;
            }
        }
        public bool Contains(Guid id) { return Items.Any(x => x.Id == id); }
        public bool ContainsField(string fieldName) { return Items.Any(x => x.InternalName == fieldName || x.Title == fieldName); }
        public bool ContainsFieldWithStaticName(string staticName) { return Items.Any(x => x.StaticName == staticName || x.InternalName == staticName); }
        public SPField GetField(string strName) { return this[strName]; }
        public SPField GetFieldByInternalName(string strName)
        {
            var f = Items.FirstOrDefault(x => x.InternalName == strName);
            if (f == null) throw new ArgumentException("Field '" + strName + "' does not exist.");
            return f;
        }
        public bool TryGetFieldByStaticName(string staticName, out SPField field)
        {
            field = Items.FirstOrDefault(x => x.StaticName == staticName || x.InternalName == staticName);
            return field != null;
        }
        public SPField TryGetFieldByStaticName(string staticName) { SPField f; TryGetFieldByStaticName(staticName, out f); return f; }

        public string AddFieldAsXml(string strXml) { return AddFieldAsXml(strXml, false, SPAddFieldOptions.Default); }
        /// <summary>Creates a column from its schema, resolving resource tokens in its texts; returns its internal name.</summary>
        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            var field = SPField.Create(schemaXml);
            if (Items.Any(x => x.Id == field.Id || x.InternalName == field.InternalName))
                throw new SPException("A duplicate field name \"" + field.InternalName + "\" was found.");
            uint lcid = WebData != null ? WebData.Language : ListData != null ? ListData.Web.Language : 1033;
            field.Title = SPUtility.GetLocalizedString(field.Title, null, lcid);
            field.Description = SPUtility.GetLocalizedString(field.Description, null, lcid);
            field.Group = SPUtility.GetLocalizedString(field.Group, null, lcid);
            field.Collection = this;
            fields.Add(field);
            if (ListData != null)
            {
                // Only AddToAllContentTypes and AddFieldToDefaultView have any effect here. In
                // SharePoint, Default acts as AddToDefaultContentType and adds the column to the
                // list's default content type; in this stub, neither adds a field link.
                // AddFieldInternalNameHint is ignored as well: the internal name always comes from
                // the Name attribute, whereas SharePoint takes it from the DisplayName unless that
                // flag is set.
                if ((op & SPAddFieldOptions.AddToAllContentTypes) != 0)
                    foreach (var ct in ListData.ContentTypes) ct.FieldLinks.Add(new SPFieldLink(field));
                if (addToDefaultView || (op & SPAddFieldOptions.AddFieldToDefaultView) != 0)
                {
                    var view = ListData.Views.FirstOrDefault(v => v.DefaultView);
                    if (view != null) view.ViewFields.Add(field.InternalName);
                }
            }
            return field.InternalName;
        }
        /// <summary>Adds a site column to a list (as a copy) or a content type (as a field link); returns its internal name.</summary>
        public string Add(SPField field)
        {
            if (ContentType != null) { ContentType.FieldLinks.Add(new SPFieldLink(field)); return field.InternalName; }
            if (!Contains(field.Id)) fields.Add(ListData != null ? field.Copy(this) : field);
            return field.InternalName;
        }
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            return AddFieldAsXml(string.Format("<Field Name='{0}' DisplayName='{0}' Type='{1}' Required='{2}' />", strDisplayName, type, bRequired ? "TRUE" : "FALSE"));
        }
        public void Delete(string strName) { fields.RemoveAll(x => x.InternalName == strName); }
        public IEnumerator<SPField> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A content type's reference to a column.</summary>
    public class SPFieldLink
    {
        public SPFieldLink(SPField field) { Id = field.Id; Name = field.InternalName; DisplayName = field.Title; Required = field.Required; Hidden = field.Hidden; }
        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
    }
    public class SPFieldLinkCollection : IEnumerable<SPFieldLink>
    {
        private readonly List<SPFieldLink> links = new List<SPFieldLink>();
        public int Count { get { return links.Count; } }
        public SPFieldLink this[Guid id] { get { return links.FirstOrDefault(l => l.Id == id); } }
        public SPFieldLink this[string name] { get { return links.FirstOrDefault(l => l.Name == name); } }
        public SPFieldLink this[int index] { get { return links[index]; } }
        public void Add(SPFieldLink fieldLink) { if (this[fieldLink.Id] == null) links.Add(fieldLink); }
        public void Delete(Guid id) { links.RemoveAll(l => l.Id == id); }
        public void Delete(string name) { links.RemoveAll(l => l.Name == name); }
        /// <summary>
        /// Has an empty body, so the links keep the order in which they were added. SharePoint
        /// reorders the field links to match the given internal names.
        /// </summary>
        public void Reorder(string[] internalNames) { }
        public IEnumerator<SPFieldLink> GetEnumerator() { return links.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
