/*
 * Loads the actions from an action store into a name-sorted list, then builds the derived views:
 * per-category groups of same-named overloads, a map from category-group names to category names
 * read from enum attributes, favorite flags from design settings, and code snippets from an XML
 * file in the user design folder. The constructor runs all of that through InitActions, so the
 * category dictionaries, tag manager and snippet list exist only after construction finishes.
 * SaveActions writes favorites and snippets back. Documentation writers walk the category groups
 * to emit text, CSV, HTML or XHTML, or build an editor auto-complete file and merge a language
 * definition. As a registered search provider it returns category folders and actions that match,
 * with name hits weighted above description hits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.Interfaces;
using PelteMex.LWData;
using System.Text;
using PelteMex.AseCore.Base;
using PelteMex.AseCore;

namespace PelteMex.AseActions
{
    /// <summary>
    /// Owns the action catalogue and the views derived from it. It is also the ISearchable source
    /// that returns category folders and actions to the search helper.
    /// </summary>
    public class AseActionManager : ISearchable
    {
        /// <summary>
        /// Source of the actions; it is enumerated once, in the constructor.
        /// </summary>
        protected IActionStore _actionStore;
        /// <summary>
        /// Every enumerated action, sorted by name with culture-sensitive String.Compare. Lookups
        /// by name, UID and search text scan it linearly.
        /// </summary>
        protected List<AseAction> _actionList;

        /// <summary>
        /// Category name to its groups; each group gathers the overloads that share one exact name
        /// and has a primary Action chosen by SetPrimaryGroupAction.
        /// </summary>
        protected Dictionary<String, List<AseActionGroup>> _categoryLists;
        /// <summary>
        /// Group display name to category display names; a group whose enum member has no
        /// categories keeps a null value.
        /// </summary>
        protected Dictionary<String, List<String>> _categoryGroups;
        /// <summary>
        /// Tag store holding one folder record per category under its root, with each action tagged
        /// to its category names.
        /// </summary>
        protected TagManager _categoryMngr;
        protected List<AseSnippet> _snippets;
        /// <summary>
        /// Set when the snippets file exists but reading it threw, so that SaveSnippets does not
        /// overwrite that file with a partial list.
        /// </summary>
        private bool _snippetsLoadFailed;

        /// <summary>
        /// Identifier passed to TagManager.Open to select the store that holds the category
        /// folders.
        /// </summary>
        const string RootActionFolder = "298464FA-B3A4-4b89-8F9B-025BB7D0853A";

        /// <summary>
        /// Read-only wrapper, so callers cannot reorder or resize the sorted list that the category
        /// building and searches rely on.
        /// </summary>
        public ReadOnlyCollection<AseAction> ActionList
        {
            get { return _actionList.AsReadOnly(); }
        }
        /// <summary>
        /// Returns the live dictionary, not a copy; changes made by callers are seen by the
        /// documentation writers.
        /// </summary>
        public Dictionary<String, List<AseActionGroup>> CategoryLists
        {
            get { return _categoryLists; }
        }
        public Dictionary<String, List<String>> CategoryGroups
        {
            get { return _categoryGroups; }
        }
        /// <summary>
        /// Live list; edits made through it are what SaveSnippets later persists.
        /// </summary>
        public List<AseSnippet> Snippets
        {
            get { return _snippets; }
        }
        public TagManager CategoryManager
        {
            get { return _categoryMngr; }
        }

        /// <summary>
        /// Enumerates the store, sorts the result, then runs InitActions. The store is filtered
        /// with LWDataManager.IsPowerUser.
        /// </summary>
        public AseActionManager(IActionStore actionStore, bool isPowerUser)
        {
            _actionStore = actionStore;
            _actionList = new List<AseAction>();

            // Registers this instance under the "Action Browser" label for action searches, so
            // GetMatches and GetDirectories are reached through SearchHelper.
            SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, SearchType.Actions, "Action Browser", false));

            // Save all of the actions into a managed list for faster sorts and searches
            actionStore.EnumActions(delegate(string name, string description, string prototype, string uid, ActionCategory categories, ActionFlags flags, object tag)
            {
                // Each action keeps a back-reference to this manager along with the store's raw
                // fields.
                _actionList.Add(new AseAction(this, name, description, prototype, uid, categories, flags, tag));
            }, LWDataManager.IsPowerUser);

            _actionList.Sort(delegate(AseAction action1, AseAction action2)
            {
                return String.Compare(action1.Name, action2.Name);
            });

            // Must come after the list is filled and sorted, because category building, favorites
            // and UID lookup all read _actionList.
            InitActions();
        }
        /// <summary>
        /// Linear scan with ordinal ignore-case comparison, so "loop" matches an action named
        /// "LOOP"; an empty list gives false.
        /// </summary>
        public bool HasAction(string name)
        {
            foreach (AseAction action in _actionList)
            {
                if (String.Equals(name, action.Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces any current snippets with five built-in templates whose bodies use "\n" between
        /// lines. LoadSnippets also uses it when no snippets file exists.
        /// </summary>
        public void SetDefaultSnippets()
        {
            _snippets.Clear();

            _snippets.Add(new AseSnippet("IF / END", "", "IF\nEND"));
            _snippets.Add(new AseSnippet("IF / ELSE / END", "", "IF\nELSE\nEND"));
            _snippets.Add(new AseSnippet("RANDOM / END", "", "RANDOM\nEND"));
            _snippets.Add(new AseSnippet("LOOP / END", "", "LOOP þ FROM þ TO þ STEP þ\nEND"));
            _snippets.Add(new AseSnippet("LOOP WHILE / END", "", "LOOP WHILE\nEND"));
        }

        public enum ActionDocFormat { Text, CSV, HTML, XHTML }
        /// <summary>
        /// File.CreateText creates or truncates the file. Within each category, groups whose
        /// primary action has the LH flag are listed first under "Actions". Groups whose primary
        /// action lacks LH but has RH follow under "Functions". A group with neither flag is left
        /// out, and a group with both appears only in the first pass.
        /// </summary>
        public void WriteActionDescriptions(string filename, ActionDocFormat format, bool detailed)
        {
            using (StreamWriter writer = File.CreateText(filename))
            {
                // Only HTML and XHTML get a document header and footer; text and CSV start
                // directly with the first category.
                if (format == ActionDocFormat.HTML)
                {
                    writer.WriteLine("<html>");
                    writer.WriteLine("\t<head>");
                    writer.WriteLine("\t</head>");
                    writer.WriteLine("\t<body>");
                }
                else if (format == ActionDocFormat.XHTML)
                {
                    writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    writer.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"dtd\">");
                    writer.WriteLine("<html xmlns = \"http://www.w3.org/1999/xhtml\">");
                    writer.WriteLine("<head>");
                    writer.WriteLine("<title></title>");
                    writer.WriteLine("</head>");
                    writer.WriteLine("<body>");
                }

                foreach (KeyValuePair<String, List<AseActionGroup>> pair in _categoryLists)
                {
                    // One category heading per format; only the XHTML heading passes through
                    // HtmlAmpersand.
                    if (format == ActionDocFormat.CSV)
                        writer.WriteLine("\"Category\",\"" + pair.Key + "\"");
                    else if (format == ActionDocFormat.HTML)
                        writer.WriteLine("\t\t<h1>" + pair.Key + "</h1>");
                    else if (format == ActionDocFormat.XHTML)
                        writer.WriteLine("<h1>" + Core.TextConverter.HtmlAmpersand(pair.Key) + "</h1>");
                    else
                    {
                        writer.WriteLine("============================================================");
                        writer.WriteLine("Category: " + pair.Key);
                    }

                    // Text and CSV separate the heading from the first action with a blank line.
                    if (format != ActionDocFormat.HTML && format != ActionDocFormat.XHTML)
                        writer.WriteLine();

                    List<AseActionGroup> groups = pair.Value;
                    bool first;

                    // Reset per section so each category gets its own "Actions" or "Functions"
                    // sub-heading, written once before the first overload in that section.
                    first = false;
                    foreach (AseActionGroup group in groups)
                    {
                        // The section is decided by the flags of the group's primary action alone,
                        // and all overloads of the group follow it.
                        if ((group.Action.Flags & ActionFlags.LH) != 0)
                        {
                            first = WriteActionGroup(format, detailed, writer, group, first, "Actions");
                        };
                    }

                    first = false;
                    foreach (AseActionGroup group in groups)
                    {
                        if ((group.Action.Flags & ActionFlags.LH) == 0 && (group.Action.Flags & ActionFlags.RH) != 0)
                        {
                            first = WriteActionGroup(format, detailed, writer, group, first, "Functions");
                        };
                    }
                }

                if (format == ActionDocFormat.HTML)
                {
                    writer.WriteLine("\t</body>");
                    writer.WriteLine("</html>");
                }
                else if (format == ActionDocFormat.XHTML)
                {
                    writer.WriteLine("</body>");
                    writer.WriteLine("</html>");
                }
            }
        }

        /// <summary>
        /// Writes every overload of the group through WriteAction. It returns true once any
        /// overload was visited, so the caller carries the flag across groups and the heading
        /// appears only once. For example, groups Abs (1 overload) and Max (2 overloads) produce
        /// one "Functions" heading before Abs. The heading is emitted only for HTML and XHTML.
        /// </summary>
        private bool WriteActionGroup(ActionDocFormat format, bool detailed, StreamWriter writer, AseActionGroup group, bool first, string heading)
        {
            List<AseAction> overloads = group.OverLoads;
            if (overloads != null)
            {
                foreach (AseAction action in overloads)
                {
                    if (first == false && format == ActionDocFormat.HTML)
                        writer.WriteLine("\t\t<h2>" + heading + "</h2>");
                    else if (first == false && format == ActionDocFormat.XHTML)
                        writer.WriteLine("<h2>" + heading + "</h2>");
                    // Set even for an overload that WriteAction skips for lacking function info.
                    first = true;

                    WriteAction(writer, action, format, detailed);
                }
            }
            return first;
        }
        /// <summary>
        /// Produces two outputs: an auto-complete XML listing one KeyWord per function-backed
        /// action in the given directory, and a user language definition whose function keyword
        /// list is merged into the given user file. Any existing entry of the same fixed name in
        /// that file is replaced, not duplicated.
        /// </summary>
        public void WriteActionDescriptionsNotepadPlusPlus(
            DirectoryInfo pathToPluginApiDirectory,
            FileInfo userDefineLangXmlFile)
        {
            var settings = new XmlWriterSettings();

            settings.Encoding = Encoding.Default;
            settings.Indent = true;
            // A copy is sorted ordinal ignore-case, so the field's own culture-sensitive order is
            // left as it is.
            List<AseAction> actions = new List<AseAction>(_actionList);
            actions.Sort((a1, a2) => string.Compare(a1.Name, a2.Name, StringComparison.OrdinalIgnoreCase));

            List<string> functionNames = new();
            using (XmlWriter writer = XmlWriter.Create(Path.Combine(pathToPluginApiDirectory.FullName, "BoardmakerStud.xml"), settings))
            {
                writer.WriteStartElement("NotepadPlus");
                writer.WriteStartElement("AutoComplete");
                writer.WriteAttributeString("language", "BoardMakerS1.3");
                writer.WriteStartElement("Environment");
                writer.WriteAttributeString("ignoreCase", "no");
                {
                    writer.WriteAttributeString("startFunc", "(");
                    writer.WriteAttributeString("stopFunc", ")");
                    writer.WriteAttributeString("paramSeparator", ",");
                }
                writer.WriteEndElement(); // End Environment.
                foreach (AseAction action in actions)
                {
                    AseFunctionInfo functionInfo = action.DataTag as AseFunctionInfo;
                    // Only actions backed by AseFunctionInfo have the return type and parameter
                    // data needed for an entry.
                    if (functionInfo == null) continue;
                    string funcDescr = action.Description;
                    // Empty names, single-character names and names containing a space are traced
                    // and skipped.
                    if (String.IsNullOrEmpty(action.Name) || action.Name.Length == 1 || action.Name.Contains(" "))
                    {
                        Trace.WriteLine("Ignoring action: " + action.Name);
                        continue;
                    }
                    // Constants become plain keywords with func="no" and no Overload element. They
                    // are also kept out of the function-name list used for the language keywords.
                    bool isConstant = ((long)action.CategoryFlags & (long)ActionCategory.IsConst) > 0;
                    writer.WriteStartElement("KeyWord");
                    {
                        writer.WriteAttributeString("name", action.Name);
                        if (!isConstant)
                        {
                            // Overloads share a name, so this check lists each name once in the
                            // keyword list even though a KeyWord element is written per overload.
                            if (!functionNames.Contains(action.Name))
                                functionNames.Add(action.Name);
                        }

                        if (isConstant)
                        {
                            writer.WriteAttributeString("func", "no");
                        }
                        else
                        {
                            writer.WriteAttributeString("func", "yes");
                            writer.WriteStartElement("Overload");
                            {
                                // The return text is the return attribute's DescriptionKey in
                                // braces when there is one, else the return type name in braces
                                // (for example "{Int32}"), else empty.
                                string retVal = "";
                                if (functionInfo.ReturnParam != null && functionInfo.ReturnParam.Attribute != null)
                                {
                                    retVal = '{' + functionInfo.ReturnParam.Attribute.DescriptionKey + '}';
                                }
                                else if (functionInfo.ReturnParam != null)
                                {
                                    retVal = '{' + functionInfo.ReturnParam.Type.Name + '}';
                                }

                                writer.WriteAttributeString("retVal", retVal);
                                writer.WriteAttributeString("descr", funcDescr);

                                // A context function hides one implicit parameter: index 1 when
                                // ImplicitThis is set, else index 0. For example, three params
                                // with ImplicitThis give paramCount 2 and skip index 1, so indices
                                // 0 and 2 are written. For non-context functions the index stays
                                // -1 and matches nothing.
                                int allParams = functionInfo.Params.Length;
                                int paramCount = allParams;
                                int implicitThisParamIndex = -1;
                                if (functionInfo.IsContextFunc)
                                {
                                    paramCount--;
                                    implicitThisParamIndex = functionInfo.ImplicitThis ? 1 : 0;
                                }
                                if (paramCount > 0)
                                {
                                    for (int i = 0; i < allParams; i++)
                                    {
                                        if (i == implicitThisParamIndex) continue;
                                        AseParamInfo param = functionInfo.Params[i];
                                        // Verbose parameters are omitted from the tooltip.
                                        if (param.Attribute != null &&
                                            param.Attribute.ParamType == ActionParamType.Verbose)
                                        {
                                            continue;
                                        }
                                        writer.WriteStartElement("Param");
                                        {
                                            writer.WriteStartAttribute("name");
                                            // WriteRaw puts an unescaped newline character
                                            // reference and four spaces at the start of the
                                            // attribute, so each parameter shows on its own line.
                                            // The value then reads like "count [{Int32}Number of
                                            // items]".
                                            writer.WriteRaw("&#x0a;    ");
                                            writer.WriteValue($"{param.Name} [{{{param.Type.Name}}}{param.Description}]");
                                            writer.WriteEndAttribute();
                                        }
                                        writer.WriteEndElement();
                                    }
                                }
                            }
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement(); // End AutoComplete.
                writer.WriteEndElement(); // End NotepadPlus
            }

            // Joins the names with single spaces and drops the trailing one, e.g. Abs and Max give
            // "Abs Max". No functions give an empty string.
            var sb = new StringBuilder();

            foreach (string name in functionNames)
            {
                sb.Append(name);
                sb.Append(' ');
            }
            if (sb.Length > 0) sb.Length--;     // trim trailing space.

            XmlDocument langXmlDoc = new();
            // The language template is an embedded resource string of this assembly. Its Words2
            // keyword list is replaced with the joined function names.
            ResourceManager resource = new("PelteMex.AseCore.Engine.AseBuiltins", GetType().Assembly);
            string langXmlTemplate = resource.GetString("_NotepadPlusPlusLangTemplate");
            langXmlDoc.LoadXml(langXmlTemplate);
            var functionsNode = langXmlDoc.SelectSingleNode("NotepadPlus/UserLang/KeywordLists/Keywords[@name='Words2']");
            functionsNode.InnerText = sb.ToString();
            // A missing user file gets the whole template. Otherwise the file is loaded, the old
            // UserLang entry of the fixed name is removed if present, and the new UserLang is
            // appended so other languages in the file are kept.
            if (!userDefineLangXmlFile.Exists)
            {
                langXmlDoc.Save(userDefineLangXmlFile.FullName);
            }
            else
            {
                XmlDocument currentLangXml = new XmlDocument();
                currentLangXml.Load(userDefineLangXmlFile.FullName);

                var existingNode = currentLangXml.SelectSingleNode("NotepadPlus/UserLang[@name='BoardmakerStud']");
                if (existingNode != null)
                    existingNode.ParentNode.RemoveChild(existingNode);
                // ImportNode makes a deep copy owned by the target document; a node from
                // langXmlDoc cannot be appended to currentLangXml directly.
                var importNode = currentLangXml.ImportNode(langXmlDoc.SelectSingleNode("NotepadPlus/UserLang"), true);
                {
                    currentLangXml.SelectSingleNode("NotepadPlus").AppendChild(importNode);
                    currentLangXml.Save(userDefineLangXmlFile.FullName);
                }
            }
        }
        /// <summary>
        /// The containers are created and the tag manager opened before CreateCategoryList adds
        /// records to it. _snippets must exist before LoadSnippets or SetDefaultSnippets fill it.
        /// </summary>
        private void InitActions()
        {
            _categoryLists = new Dictionary<string, List<AseActionGroup>>();
            _snippets = new List<AseSnippet>();
            _categoryGroups = new Dictionary<String, List<String>>();
            _categoryMngr = new TagManager();
            _categoryMngr.Open(RootActionFolder);

            CreateCategoryList();
            CreateCategoryGroupList();
            LoadFavorites();
            LoadSnippets();
        }
        /// <summary>
        /// Persists favorites to design settings and snippets to the user file. The snippets are
        /// skipped when loading them failed.
        /// </summary>
        public void SaveActions()
        {
            SaveFavorites();
            SaveSnippets();
        }
        ////////////////////////////////////////////////////////////////////////////////
        #region Helper methods
        private void WriteAction(StreamWriter sw, AseAction action, ActionDocFormat format, bool detailed)
        {
            // Actions without AseFunctionInfo write nothing. Otherwise the prototype and
            // description come first, then a parameter list in the same format. Text and CSV
            // entries end with a blank line.
            AseFunctionInfo functionInfo = action.DataTag as AseFunctionInfo;
            if (functionInfo == null)
                return;

            // Used only by the CSV row; a null or empty key becomes "".
            string descr = (functionInfo.DescriptionKey != null) && (functionInfo.DescriptionKey.Length > 0) ?
                functionInfo.DescriptionKey : "";

            if (format == ActionDocFormat.CSV)
            {
                string flags = "";
                // The flag column is "A/F" when both LH and RH are set, "A" for LH alone and "F"
                // otherwise. For example, LH|RH gives "A/F".
                if ((action.Flags & ActionFlags.LH) != 0) flags = (action.Flags & ActionFlags.RH) != 0 ? "A/F" : "A";
                else flags = "F";
                // The leading empty column places the row one cell right of the "Category" row,
                // giving ,"F","Name","prototype","description".
                sw.WriteLine(",\"{0}\",\"{1}\",\"{2}\",\"{3}\"",
                    flags, functionInfo.Name, functionInfo.GetPrototypeString(detailed), descr);

                // Detailed CSV adds an "Owner" row with the owner type's full name, or "" when
                // there is none.
                if (detailed == true)
                {
                    string owner = functionInfo.OwnerType != null ? functionInfo.OwnerType.FullName : "";
                    sw.WriteLine(",,\"Owner\",\"{0}\"", owner);
                }
            }
            else if (format == ActionDocFormat.HTML)
            {
                sw.WriteLine("\t\t<h3>" + functionInfo.GetPrototypeString(detailed) + "</h3>");
                sw.WriteLine("\t\t<h4><p>" + action.Description + "</p></h4>");
            }
            else if (format == ActionDocFormat.XHTML)
            {
                sw.WriteLine("<h3>" + functionInfo.GetPrototypeString(detailed) + "</h3>");
                if (!string.IsNullOrEmpty(action.Description))
                {
                    sw.WriteLine("<p>" + Core.TextConverter.HtmlAmpersand(action.Description) + "</p>");
                }
            }
            else
            {
                sw.WriteLine("-----------------------------------------");
                sw.WriteLine(functionInfo.GetPrototypeString(detailed));
                sw.WriteLine("\t" + action.Description);
            }


            // Same implicit-parameter rule as the auto-complete export, so both outputs hide the
            // same parameter of a context function.
            int allParams = functionInfo.Params.Length;
            int paramCount = allParams;
            int implicitThisParamIndex = -1;
            if (functionInfo.IsContextFunc)
            {
                paramCount--;
                implicitThisParamIndex = functionInfo.ImplicitThis ? 1 : 0;
            }
            // The parameter table or list is written only when at least one non-implicit parameter
            // exists.
            if (paramCount > 0)
            {
                if (format == ActionDocFormat.HTML)
                {
                    sw.WriteLine("\t\t\t<table>");
                    sw.WriteLine("\t\t\t\t<tr>");
                    sw.WriteLine("\t\t\t\t\t<h5><td>Parameters</td></h5>");
                    sw.WriteLine("\t\t\t\t</tr>");
                }
                else if (format == ActionDocFormat.XHTML)
                {
                    sw.WriteLine("<h4>Parameters</h4>");
                    sw.WriteLine("<table>");
                    sw.WriteLine("<tbody>");
                }
                for (int i = 0; i < allParams; i++)
                {
                    if (i == implicitThisParamIndex) continue;
                    AseParamInfo param = functionInfo.Params[i];
                    if (param.Attribute != null && param.Attribute.ParamType == ActionParamType.Verbose)
                    {
                        continue;
                    }
                    // In CSV, parameters are listed only in detailed mode.
                    if (format == ActionDocFormat.CSV)
                    {
                        if (detailed == true)
                            sw.WriteLine(",,\"Param\",\"{0}\",\"{1}\"", param.Name, param.Description);
                    }
                    else if (format == ActionDocFormat.HTML)
                    {
                        sw.WriteLine("\t\t\t\t<tr>");
                        sw.WriteLine("\t\t\t\t\t<h6><td>" + param.Name + "</td></h6>");
                        sw.WriteLine("\t\t\t\t\t<h7><td>" + param.Description + "</td></h7>");
                        sw.WriteLine("\t\t\t\t</tr>");
                    }
                    else if (format == ActionDocFormat.XHTML)
                    {
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td width=\"93\">" + param.Name + "</td>");
                        sw.WriteLine("<td width=\"321\">" + param.Description + "</td>");
                        sw.WriteLine("</tr>");
                    }
                    else
                    {
                        sw.WriteLine("\t- " + param.Name + ": " +
                            param.Description);
                    }
                }
                if (format == ActionDocFormat.HTML)
                {
                    sw.WriteLine("\t\t\t</table>");
                }
                else if (format == ActionDocFormat.XHTML)
                {
                    sw.WriteLine("</tbody>");
                    sw.WriteLine("</table>");
                }
            }
            if (format != ActionDocFormat.HTML && format != ActionDocFormat.XHTML)
                sw.WriteLine();
        }

        /// <summary>
        /// Picks group.Action. An overload whose function info Tag carries ActionFlags.Default wins
        /// at once. Otherwise the one with the fewest parameters wins, not counting a context
        /// function's implicit one, and the strict less-than keeps the first on ties. For example,
        /// counts 3, 1, 1 choose the second overload.
        /// </summary>
        void SetPrimaryGroupAction(AseActionGroup group)
        {
            // The grouping loop calls this before any group exists, so a null group is ignored.
            if (group == null)
                return;

            // Any real parameter count below 1000 replaces this starting value.
            int minParamCnt = 1000;
            AseAction minFunc = null;

            foreach (AseAction action in group.OverLoads)
            {
                AseFunctionInfo functionInfo = action.DataTag as AseFunctionInfo;
                if (functionInfo == null)
                {
                    continue;
                }

                if (functionInfo.Tag != null && ((ActionFlags)functionInfo.Tag & ActionFlags.Default) != 0)
                {
                    group.Action = action;
                    // Cleared so that the minimum-count choice below does not override the Default
                    // overload.
                    minFunc = null;
                    break;
                }
                int paramCount = functionInfo.Params.Length;
                if (functionInfo.IsContextFunc)
                {
                    paramCount--;
                }
                if (paramCount < minParamCnt)
                {
                    minParamCnt = paramCount;
                    minFunc = action;
                }
            }

            if (minFunc != null)
            {
                group.Action = minFunc;
            }
            else if (group.Action == null)
            {
                if (group.OverLoads.Count > 0)
                {
                    group.Action = group.OverLoads[0];
                }
            }

            if (group.Action != null)
            {
                // Links the primary action back to its group.
                group.Action._group = group;
            }
        }
        /// <summary>
        /// Runs in two phases. First, each category name on each action gets a tag record under the
        /// root the first time it is seen, the action is tagged with it, and the action is
        /// collected for that category. Then each category's list is sorted by name and split into
        /// groups of consecutive equal names.
        /// </summary>
        private void CreateCategoryList()
        {
            Dictionary<string, List<AseAction>> actionLists = new Dictionary<string, List<AseAction>>();

            TagRecord catRec = _categoryMngr.Root;

            TagRecord inFolder;
            for (int i = 0; i < _actionList.Count; i++)
            {
                AseAction action = _actionList[i];

                if (action.Categories != null)
                {
                    foreach (string catName in action.Categories)
                    {
                        bool wasAdded;

                        // wasAdded is true only on the first sight of a name, so the folder is
                        // linked under the root and its action list created exactly once.
                        inFolder = _categoryMngr.AddTagRecord(catName, out wasAdded);
                        if (wasAdded)
                        {
                            catRec.AddChild(inFolder.Id);
                            inFolder.AddParent(catRec.Id);
                            actionLists[catName] = new List<AseAction>();
                        }

                        _categoryMngr.AddQuickly(catName, TagRefType.ActionTag, action);

                        actionLists[catName].Add(action);
                    }
                }
            }

            foreach (KeyValuePair<String, List<AseAction>> keyPair in actionLists)
            {
                // Sorting puts equal names next to each other, which the grouping pass below
                // depends on.
                keyPair.Value.Sort(delegate(AseAction action1, AseAction action2)
                {
                    return string.Compare(action1.Name, action2.Name);
                });
            }

            foreach (KeyValuePair<String, List<AseAction>> keyPair in actionLists)
            {
                String key = keyPair.Key;
                List<AseAction> list = keyPair.Value;

                List<AseActionGroup> groupList = new List<AseActionGroup>();
                AseActionGroup group = null;
                String lastString = null;

                for (int i = 0; i < list.Count; i++)
                {
                    // We're looking for actions that have the same name
                    if (!String.Equals(list[i].Name, lastString))
                    {
                        SetPrimaryGroupAction(group);
                        lastString = list[i].Name;
                        group = new AseActionGroup();
                        groupList.Add(group);
                    }
                    group.OverLoads.Add(list[i]);
                }
                // Closes the final group, since the loop closes groups only on a change of name.
                SetPrimaryGroupAction(group);
                _categoryLists.Add(key, groupList);
            }
        }
        /// <summary>
        /// The first pass registers each CategoryGroup member that has a CategoryGroupAttr, using
        /// its resource name as key and null as value. The second pass adds each ActionCategory
        /// member with a CategoryAttr to the list of its group's resource name, without duplicates.
        /// Keys are resolved resource strings, so two members that resolve to the same text share
        /// one entry.
        /// </summary>
        private void CreateCategoryGroupList()
        {
            Type catGroupType = typeof(CategoryGroup);
            foreach (CategoryGroup value in Enum.GetValues(catGroupType))
            {
                FieldInfo catInfo = catGroupType.GetField(Enum.GetName(typeof(CategoryGroup), value));
                if (catInfo != null)
                {
                    CategoryGroupAttr[] attribs = (CategoryGroupAttr[])catInfo.GetCustomAttributes(typeof(CategoryGroupAttr), false);
                    if (attribs != null && attribs.Length > 0)
                    {
                        string groupKey = CategoryConverter.GetResourceString(attribs[0].NameKey, null);
                        // A null placeholder keeps empty groups present as keys.
                        _categoryGroups[groupKey] = null;
                    }
                }
            }

            Type catType = typeof(ActionCategory);
            foreach (ActionCategory value in Enum.GetValues(catType))
            {
                FieldInfo catInfo = catType.GetField(Enum.GetName(typeof(ActionCategory), value));
                if (catInfo != null)
                {
                    CategoryAttr[] attribs = (CategoryAttr[])catInfo.GetCustomAttributes(typeof(CategoryAttr), false);
                    if (attribs != null && attribs.Length > 0)
                    {
                        string catName = CategoryConverter.GetResourceString(attribs[0].NameKey, null);
                        string groupKey = CategoryConverter.GetResourceString(attribs[0].GroupKey, null);
                        List<string> catList = null;
                        // A group key not registered in the first pass is created here, along with
                        // its list.
                        _categoryGroups.TryGetValue(groupKey, out catList);
                        if (catList == null)
                        {
                            catList = new List<String>();
                            catList.Add(catName);
                            _categoryGroups[groupKey] = catList;
                        }
                        else
                        {
                            if (!catList.Contains(catName))
                                catList.Add(catName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty id. Otherwise it returns the first action whose UID
        /// matches ignoring case, or null.
        /// </summary>
        private AseAction FindActionUID(string id)
        {
            if (id == null || id.Length <= 0)
                return null;

            foreach (AseAction action in _actionList)
            {
                if (action.UID.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            return null;
        }
        const string FavoritesSetting = "ActionFavorites";
        /// <summary>
        /// Reads a comma-separated UID list such as "a,b". UIDs with no matching action are
        /// ignored. Flags are only set, never cleared.
        /// </summary>
        private void LoadFavorites()
        {
            string favorites = LWDataManager.DesignSettings.GetString(FavoritesSetting);
            if (string.IsNullOrEmpty(favorites))
                return;

            string[] guids = favorites.Split(',');
            if (guids == null)
                return;

            for (int i = 0; i < guids.Length; i++)
            {
                AseAction action = FindActionUID(guids[i]);
                if (action != null)
                {
                    action.IsFavorite = true;
                }
            }
        }
        /// <summary>
        /// Joins the UIDs of favorite actions in list order with commas, skipping actions without a
        /// UID. With no favorites the setting becomes "", which LoadFavorites treats as nothing to
        /// load.
        /// </summary>
        private void SaveFavorites()
        {
            string favorites = "";
            foreach (AseAction action in _actionList)
            {
                if (action.IsFavorite && !string.IsNullOrEmpty(action.UID))
                {
                    if (!string.IsNullOrEmpty(favorites))
                        favorites += ",";
                    favorites += action.UID;
                }
            }
            LWDataManager.DesignSettings.SetString(FavoritesSetting, favorites);
        }

        public const string XmlNode_ActionTags = "actionTags";
        public const string XmlNode_MacroTags = "macroTags";
        public const string XmlNode_Action = "action";
        public const string XmlNode_Tag = "tag";
        public const string XmlAttr_ID = "ID";
        const string SnippetsFileName = "Snippets.Data";
        public const string XmlNode_Snippets = "snippets";
        /// <summary>
        /// A missing file gives the defaults. Otherwise the children of the root "snippets" element
        /// that are named "snippet" (any case) are read, and ones with an empty name are dropped. A
        /// file without that root leaves the list empty. Any exception marks the load as failed,
        /// and snippets added before it stay.
        /// </summary>
        private void LoadSnippets()
        {
            string filename = Path.Combine(LWDataManager.DesignUserPath, SnippetsFileName);
            if (!File.Exists(filename))
            {
                SetDefaultSnippets();
                return;
            }
            FileStream stream = null;
            try
            {
                stream = new FileStream(filename, FileMode.Open, FileAccess.Read);

                XPathDocument doc = new XPathDocument(stream);
                // Navigation starts at the document, so this path matches only a root element
                // named "snippets".
                XPathNavigator navSnippets = doc.CreateNavigator().SelectSingleNode(AseActionManager.XmlNode_Snippets);
                if (navSnippets == null)
                    return;

                XPathNodeIterator itAction = navSnippets.SelectChildren(XPathNodeType.Element);
                while (itAction.MoveNext())
                {
                    if (itAction.Current.Name.Equals("snippet", StringComparison.OrdinalIgnoreCase))
                    {
                        AseSnippet newSnippet = new AseSnippet(itAction.Current);
                        if (newSnippet.Name != null && newSnippet.Name.Length > 0)
                            _snippets.Add(newSnippet);
                    }
                }
                return;
            }
            catch { _snippetsLoadFailed = true; }
            finally
            {
                // Runs on the success path, the early return and the failure path alike.
                if (stream != null) stream.Dispose();
            }
        }
        /// <summary>
        /// Overwrites the snippets file under a root "snippets" element; each snippet writes its
        /// own element. The file is left untouched if it could not be read at load.
        /// </summary>
        private void SaveSnippets()
        {
            string filename = Path.Combine(LWDataManager.DesignUserPath, SnippetsFileName);
            if (_snippetsLoadFailed)
                return;

            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "  ";

            // XmlWriter.Create replaces any existing file, so the file holds exactly the current
            // _snippets list.
            using (XmlWriter writer = XmlWriter.Create(filename, xmlSettings))
            {
                if (writer == null)
                    return;

                writer.WriteStartElement(XmlNode_Snippets);
                foreach (AseSnippet snippet in _snippets)
                {
                    snippet.Save(writer);
                }
                writer.WriteEndElement();
            }
        }

        #endregion

        ////////////////////////////////////////////////////////////////////////////////
        #region ISearch methods
        public TagRefType GetTagRefType()
        {
            return TagRefType.ActionTag;
        }

        public enum SubSearchType { Actions, ActionGroups }
        /// <summary>
        /// Actions returns every action. ActionGroups returns only primary actions, one per
        /// overload group.
        /// </summary>
        public SubSearchType ActionResultType = AseActionManager.SubSearchType.Actions;

        /// <summary>
        /// Null never counts. Otherwise membership depends only on ActionResultType and, for
        /// groups, on IsPrimaryAction.
        /// </summary>
        public bool InActiveSet(AseAction action)
        {
            if (action != null)
            {
                if ((ActionResultType == SubSearchType.Actions) ||
                    (ActionResultType == SubSearchType.ActionGroups && action.IsPrimaryAction))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The category tag root is returned as an opaque object and comes back later as startDir.
        /// </summary>
        public object GetRootDirectory()
        {
            return _categoryMngr.Root;
        }

        public void GetDirectories(List<SearchResult> resultList, object startDir, bool getFiles, bool recurseFiles, Comparison<SearchResult> CompareResults)
        {
            // startDir is cast to TagRecord with as, and the flags are forwarded in the tag
            // manager's own argument order.
            _categoryMngr.GetDirectories(resultList, startDir as TagRecord, CompareResults, getFiles, recurseFiles, SearchResultType.Action);
        }

        /// <summary>
        /// Category folders are searched first unless the entry suppresses them. Then each action
        /// in the active set is matched on its lower-cased "name description " text. Matches score
        /// twice the name score plus the description score; name 0.5 and description 0.3 give 1.3.
        /// </summary>
        public void GetMatches(
            List<SearchResult> resultList,
            SearchEntry searchEntry,
            IsSearchMatchDelegate IsSearchMatch,
            ScoreTextDelegate ScoreText,
            Comparison<SearchResult> CompareResults)
        {
            if (!searchEntry.SuppressFolders)
            {
                _categoryMngr.SearchTags(resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults, SearchResultType.Folder);
            }

            for (int i = 0; i < _actionList.Count; i++)
            {
                AseAction action = _actionList[i];
                if (InActiveSet(action))
                {
                    string buffer =
                        ((action.Name != null) ? action.Name + " " : "") +
                        ((action.Description != null) ? action.Description + " " : "");
                    // IsSearchMatch sees invariant lower-case text, while ScoreText gets both the
                    // lower-case and original forms.
                    buffer = buffer.ToLowerInvariant();

                    if (IsSearchMatch(buffer, searchEntry))
                    {
                        SearchResult result = new SearchResult(action, SearchResultType.Action);
                        result.ResultOrigin = ResultOriginEnum.NameMatch;
                        double actionNameScore = 0;
                        if (action.Name != null)
                            actionNameScore = ScoreText(action.Name.ToLowerInvariant(), action.Name, searchEntry.SearchTerm, searchEntry.SearchTerm);
                        double actionDescriptionScore = 0;
                        if (action.Description != null)
                            actionDescriptionScore = ScoreText(action.Description.ToLowerInvariant(), action.Description, searchEntry.SearchTerm, searchEntry.SearchTerm);

                        // Name hits weigh double, so an action named for the term ranks above one
                        // that only mentions it.
                        result.MatchScore = 2 * actionNameScore + actionDescriptionScore;
                        result.BestString = action.Name;
                        SearchHelper.AddResult(resultList, result, false, CompareResults);
                    }
                }
            }
        }
        #endregion
    }
}
