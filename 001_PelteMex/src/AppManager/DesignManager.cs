/*
 * Holds the design-mode state: one DesignTool per DesignToolType, a clipboard of copied atoms, and
 * the grid, ruler, selection and spray preferences. The constructor builds a tool for every enum
 * value and applies tool settings from an embedded XML resource. It then forces placement op types
 * for the symbol and gadget tools and clones the Button tool for each enum member marked with
 * ShapeToolAttribute. LoadPrefsFromSettings reads user preferences and SaveUserSettings writes
 * them, both through LWDataManager.DesignSettings. Spray spacing is kept in static UiArrayOp
 * fields rather than in this class. Setters for grid visibility, grid size, rulers and ruler units
 * redraw the open windows.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;
using System.Linq;
using PelteMex.Atom;
using Microsoft.Extensions.Logging;
using PelteMex.Rubicon;
namespace PelteMex.AppManager
{
    public class DesignManager
    {
        #region Private Data
        /// <summary>
        /// Element names compared case-insensitively while parsing the tool configuration,
        /// attribute names read from it, and keys into LWDataManager.DesignSettings.
        /// </summary>
        private const string keyDesignMode = "DesignMode";
        private const string keyUserPrefs = "UserPrefs";
        private const string keyToolGroups = "ToolGroups";
        private const string keyTool = "Tool";
        private const string keyselectionType = "selectionType";
        private const string keyCurrentTool = "currentTool";
        private const string keyDefaultTool = "defaultTool";
        private const string keyRevertToSelectorTool = "revertToSelectorTool";
        private const string keyGridVisible = "GridVisible";
        private const string keyGridSnap = "SnapToGrid";
        private const string keyGridSize = "GridSpacing";
        private const string keySpraySpacing = "SpraySpacing";
        private const string keyRulersVisible = "ShowRulers";
        private const string keyRulerUnitType = "DisplayUnits";
        private const string keyGroup = "group";
        private const string keyParent = "parent";
        private const string keyOp = "op";
        private const string keyName = "name";
        private const string keyDescription = "description";
        private const string keyIcon = "icon";
        private const string keyRepeatable = "repeatable";
        private const string keyDraggable = "draggable";
        private const string keyIsPowerUser = "isPowerUser";
        private const string keyDefault = "default";
        private const string keyAtomChanged = "atomChanged";
        private const string keyToolAtom = "ToolAtom";
        private const string keyClass = "class";
        private const string keyKey = "key";
        private const string keyValue = "value";
        private const string keyHighlight = "highlight";
        private const string keyType = "type";
        private const string keyVersion = "version";
        private const string keyAddToContentPane = "addtocontentpane";
        private const string keyAuthor = "author";
        private const string keyDateCreated = "dateCreated";
        /// <summary>
        /// Filled by the constructor with a fresh DesignTool for each DesignToolType; LoadTool
        /// edits these entries in place, and GenerateShapeTools replaces the shape-tool entries.
        /// </summary>
        private readonly Dictionary<DesignToolType, DesignTool> _toolList;
        private readonly List<ClipboardItem> _clipboardList;
        /// <summary>
        /// Starts as Selector. LoadPrefsFromSettings falls back to Selector for an unknown name,
        /// and SaveUserSettings stores DynamicSelector as Selector.
        /// </summary>
        private DesignToolType _defaultTool;

        private readonly IAppMngr _appMngr;
        private readonly ILogger _logger;
        #endregion

        #region Public Properties
        public Dictionary<DesignToolType, DesignTool> ToolList => _toolList;
        public DesignToolType DefaultTool { get { return _defaultTool; } set { _defaultTool = value; } }
        public SelectionType SelectionType => _selectionType;
        public const int CopyPasteOffset = 10;

        // Revert to selector tool after placing symbol by default
        public bool RevertToSelectorTool { get; set; } = true;

        public List<ClipboardItem> ClipboardList => _clipboardList;
        public AtomStyle ClipboardStyle { get; set; }
        #endregion
        #region Protected Data
        /// <summary>
        /// Crossing is also the fallback LoadPrefsFromSettings uses when the stored name is not a
        /// defined member.
        /// </summary>
        protected SelectionType _selectionType = SelectionType.Crossing;
        protected UnitType _rulerUnitType { get; set; }
        protected bool _gridVisible { get; set; } = false;
        protected bool _gridSnap { get; set; } = false;
        protected int _gridSize { get; set; }

        #endregion

        // Tell open windows that they must redraw
        public void InvalidateOpenWindows()
        {
            // With no window collection there is nothing to redraw.
            if (_appMngr.AppUI.OpenWindows == null)
            {
                return;
            }
            foreach (IMainWindowHost w in _appMngr.AppUI.OpenWindows)
            {
                w.MainWindow.Invalidate();
            }
        }

        /// <summary>
        /// LoadPrefsFromSettings writes the backing property directly, so loading preferences does
        /// not trigger this redraw.
        /// </summary>
        public bool GridVisible
        {
            get { return _gridVisible; }
            set
            {
                _gridVisible = value;
                InvalidateOpenWindows();
            }
        }

        /// <summary>
        /// Unlike the other grid setters, this one does not invalidate the open windows.
        /// </summary>
        public bool GridSnap
        {
            get { return _gridSnap; }
            set { _gridSnap = value; }
        }

        public int GridSize
        {
            get { return _gridSize; }
            set
            {
                // The value is clamped to 1..300 before storing: setting 0 stores 1 and setting
                // 500 stores 300. LoadPrefsFromSettings bypasses this clamp, and SaveUserSettings
                // applies it again before writing.
                if (value < 1)
                { value = 1; }
                if (value > 300)
                { value = 300; }
                _gridSize = value;
                InvalidateOpenWindows();
            }
        }

        protected bool _rulersVisible { get; set; } = false;

        public bool RulersVisible
        {
            get { return _rulersVisible; }
            set
            {
                _rulersVisible = value;
                InvalidateOpenWindows();
            }
        }

        public UnitType RulerUnitType
        {
            get { return _rulerUnitType; }
            set
            {
                _rulerUnitType = value;
                InvalidateOpenWindows();
            }
        }

        /// <summary>
        /// Passes through to a static UiArrayOp field, so the value is shared with everything that
        /// reads UiArrayOp, not held per DesignManager.
        /// </summary>
        public int SprayToolSpacingX
        {
            get { return UiArrayOp.SpraySpacingX; }
            set { UiArrayOp.SpraySpacingX = value; }
        }

        public int SprayToolSpacingY
        {
            get { return UiArrayOp.SpraySpacingY; }
            set { UiArrayOp.SpraySpacingY = value; }
        }

        //
        // Constructor
        //
        public DesignManager(IAppMngr appMngr, ILogger logger)
        {
            _appMngr = appMngr;
            _logger = logger;
            _defaultTool = DesignToolType.Selector;

            // The dictionary must exist before LoadConfigFile runs, because LoadTool looks tools
            // up by type in it.
            _toolList = Enum.GetValues<DesignToolType>()
                .ToDictionary(designToolType => designToolType, designToolType => new DesignTool(designToolType));

            _clipboardList = new List<ClipboardItem>();

            // Order matters here. The two OpType assignments come after the XML load, so they
            // override whatever the configuration set for those tools. GenerateShapeTools runs
            // last, so its clones copy the Button tool as already configured.
            LoadConfigFile();
            _toolList[DesignToolType.SymbolTool].OpType = DesignOpType.GenericPlacement;
            _toolList[DesignToolType.Gadget].OpType = DesignOpType.GenericPlacement;
            GenerateShapeTools();
        }

        private void GenerateShapeTools()
        {
            var button = _toolList[DesignToolType.Button];
            // Reflection over the enum's fields keeps only members whose ShapeToolAttribute yields
            // a ShapeType, pairing each shape with its DesignToolType value. Fields without the
            // attribute, or whose attribute gives a null ShapeType, are skipped.
            foreach (var shapeTool in typeof(DesignToolType).GetFields()
                         .Select(f => new { ShapeType = f.GetCustomAttribute<ShapeToolAttribute>()?.ShapeType, f })
                         .Where(x => x.ShapeType.HasValue)
                         .Select(x => new { ShapeType = x.ShapeType.Value, ToolType = (DesignToolType)x.f.GetValue(null) }))
            {
                // Replaces the entry with a copy of the Button tool's definition, class, key, op
                // type and repeatability, but never a default or power-user tool. Each foreach
                // iteration captures its own shapeTool, so every lambda applies its own shape.
                _toolList[shapeTool.ToolType] = new DesignTool(shapeTool.ToolType)
                {
                    AtomDefinition = button.AtomDefinition,
                    IsRepeatable = button.IsRepeatable,
                    Class = button.Class,
                    IsDefaultTool = false,
                    IsPowerUser = false,
                    Key = button.Key,
                    OpType = button.OpType,
                    ConfigureCreatedAtom = atom =>
                    {
                        // Atoms that are not a Button are left unchanged.
                        if (atom is Button modifiedButton)
                        {
                            modifiedButton.Shape = shapeTool.ShapeType;
                        }
                    }
                };
            }
        }

        public bool ClipboardCanPaste()
        {
            // True when at least one item is held.
            return (_clipboardList.Count > 0 ? true : false);
        }

        public void ClipboardClear()
        {
            // DisposeAtoms
            for (int i = 0; i < _clipboardList.Count; ++i)
            {
                // The clipboard disposes the atoms it holds before dropping them.
                _clipboardList[i].Atom.Dispose();
            }
            _clipboardList.Clear();
        }
        public void ClipboardClear(MainWindow mainWnd)
        {
            // A null window removes nothing.
            if (mainWnd == null)
            { return; }
            // Iterates backwards so removing the current item does not shift items not yet
            // visited.
            for (int i = _clipboardList.Count - 1; i >= 0; --i)
            {
                if (_clipboardList[i].Atom.MainWindow == mainWnd)
                {
                    _clipboardList[i].Atom.Dispose();
                    _clipboardList.Remove(_clipboardList[i]);
                }
            }
        }

        private void LoadConfigFile()
        {
            // Any failure, such as a missing resource or malformed XML, is logged and swallowed.
            // Construction then continues with the default tools plus the op-type overrides and
            // shape clones.
            try
            {

                using Stream embeddedXmlFileStream = GetType().Assembly
                    .GetManifestResourceStream("PelteMex.Rubicon.Design.DesignToolConfig.xml") ?? throw new FileNotFoundException("Embedded resource 'PelteMex.Rubicon.Design.DesignToolConfig.xml' was not found.");
                using var reader = new StreamReader(embeddedXmlFileStream);
                XDocument designConfigXDoc = XDocument.Load(reader);
                Load(designConfigXDoc.Root);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DesignManager: Failed to load design mode configuration file.");
            }
        }

        protected void Load(XElement rootElement)
        {
            ArgumentNullException.ThrowIfNull(rootElement, nameof(rootElement));
            // Only direct children of the root named Tool, in any letter case, are read; all other
            // elements are ignored.
            foreach (XElement childElement in rootElement.Elements().Where(childElement => string.Equals(childElement.Name.LocalName, keyTool, StringComparison.OrdinalIgnoreCase)))
            {
                LoadTool(childElement);
            }
        }

        /// <summary>
        /// Enum.IsDefined with a string needs an exact, case-sensitive member name. For example, a
        /// stored "crossing" fails the check and falls back to Crossing. Backing fields are written
        /// directly, so grid size is not clamped here and no windows are redrawn.
        /// </summary>
        public void LoadPrefsFromSettings()
        {
            // Selection type
            string type = LWDataManager.DesignSettings.GetString(keyselectionType, "Crossing");
            if (Enum.IsDefined(typeof(SelectionType), type))
            {
                _selectionType = Enum.Parse<SelectionType>(type);
            }
            else
            {
                _selectionType = SelectionType.Crossing;
            }

            // Default tool
            type = LWDataManager.DesignSettings.GetString(keyDefaultTool, "Selector");
            if (Enum.IsDefined(typeof(DesignToolType), type))
            {
                _defaultTool = Enum.Parse<DesignToolType>(type);
            }
            else
            {
                _defaultTool = DesignToolType.Selector;
            }
            RevertToSelectorTool = LWDataManager.DesignSettings.GetBoolean(keyRevertToSelectorTool, true);
            _gridVisible = LWDataManager.DesignSettings.GetBoolean(keyGridVisible, false);
            _gridSnap = LWDataManager.DesignSettings.GetBoolean(keyGridSnap, false);
            _gridSize = LWDataManager.DesignSettings.GetInteger(keyGridSize, 5);
            int spraySpacing = LWDataManager.DesignSettings.GetInteger(keySpraySpacing, 5);
            // A single stored spacing is applied to both axes.
            UiArrayOp.SpraySpacingX = spraySpacing;
            UiArrayOp.SpraySpacingY = spraySpacing;
            _rulersVisible = LWDataManager.DesignSettings.GetBoolean(keyRulersVisible, false);
            string unitString = LWDataManager.DesignSettings.GetString(keyRulerUnitType);
            // A missing or unparsable unit leaves the current ruler unit unchanged.
            if (unitString != null && Enum.TryParse(unitString, out UnitType unit))
            {
                _rulerUnitType = unit;
            }
        }

        protected void LoadTool(XElement element)
        {
            // The value attribute names the tool type. A missing attribute becomes an empty
            // string, which fails to parse and is logged.
            string typeValue = element.Attribute(keyValue)?.Value ?? string.Empty;
            if (!Enum.TryParse(typeValue, out DesignToolType type))
            {
                _logger.LogWarning("LoadTool: Unknown tool type '{ToolTypeValue}'.", typeValue);
                return;
            }

            DesignTool tool = this._toolList[type];

            // Children are matched case-insensitively by name. An invalid value is logged and
            // leaves the earlier setting in place. Unrecognised children are ignored, and a
            // repeated child overrides an earlier one.
            foreach (XElement childElement in element.Elements())
            {
                string name = childElement.Name.LocalName;
                string value = childElement.Attribute(keyValue)?.Value ?? string.Empty;

                if (string.Equals(name, keyOp, StringComparison.OrdinalIgnoreCase))
                {
                    if (Enum.TryParse(value, out DesignOpType opType))
                    {
                        tool.OpType = opType;
                    }
                    else
                    {
                        _logger.LogWarning("LoadTool: Invalid op type '{OpType}' for tool '{ToolType}'.", value, type);
                    }
                }
                else if (string.Equals(name, keyRepeatable, StringComparison.OrdinalIgnoreCase))
                {
                    if (bool.TryParse(value, out bool repeatable))
                    {
                        tool.IsRepeatable = repeatable;
                    }
                    else
                    {
                        _logger.LogWarning("LoadTool: Invalid repeatable value '{Value}' for tool '{ToolType}'.", value, type);
                    }
                }
                else if (string.Equals(name, keyIsPowerUser, StringComparison.OrdinalIgnoreCase))
                {
                    if (bool.TryParse(value, out bool isPowerUser))
                    {
                        tool.IsPowerUser = isPowerUser;
                    }
                    else
                    {
                        _logger.LogWarning("LoadTool: Invalid isPowerUser value '{Value}' for tool '{ToolType}'.", value, type);
                    }
                }
                else if (string.Equals(name, keyDefault, StringComparison.OrdinalIgnoreCase))
                {
                    if (bool.TryParse(value, out bool isDefaultTool))
                    {
                        tool.IsDefaultTool = isDefaultTool;
                    }
                    else
                    {
                        _logger.LogWarning("LoadTool: Invalid default value '{Value}' for tool '{ToolType}'.", value, type);
                    }
                }
                else if (string.Equals(name, keyToolAtom, StringComparison.OrdinalIgnoreCase))
                {
                    LoadToolAtom(childElement, tool, type);
                }
            }
        }

        protected void LoadToolAtom(XElement element, DesignTool tool, DesignToolType toolType)
        {
            // Class and key are assigned before validation. If validation fails, the tool keeps
            // these empty or partial values and its previous AtomDefinition.
            tool.Class = element.Attribute(keyClass)?.Value ?? string.Empty;
            tool.Key = element.Attribute(keyKey)?.Value ?? string.Empty;

            if (tool.Class.Length == 0 || tool.Key.Length == 0)
            {
                _logger.LogWarning("LoadToolAtom: Missing class/key for tool '{ToolType}'.", toolType);
                return;
            }

            // The key names a child element holding the atom's XML. For key="Button", the child
            // <Button .../> is looked up.
            XElement atomXml = element.Element(tool.Key);
            if (atomXml is null)
            {
                _logger.LogWarning("LoadToolAtom: Missing element '{ToolKey}' for tool '{ToolType}'.", tool.Key, toolType);
                return;
            }

            // The whole element, tags included, is stored as text.
            tool.AtomDefinition = atomXml.ToString();
        }

        public void SaveUserSettings()
        {
            LWDataManager.DesignSettings.SetString(keyselectionType, _selectionType.ToString());
            // DynamicSelector is never saved as the default. It is replaced with Selector in
            // memory as well as in settings.
            if (_defaultTool == DesignToolType.DynamicSelector)
            {
                _defaultTool = DesignToolType.Selector;
            }
            LWDataManager.DesignSettings.SetString(keyDefaultTool, _defaultTool.ToString());
            LWDataManager.DesignSettings.SetBoolean(keyRevertToSelectorTool, RevertToSelectorTool);
            LWDataManager.DesignSettings.SetBoolean(keyGridVisible, _gridVisible);
            LWDataManager.DesignSettings.SetBoolean(keyGridSnap, _gridSnap);
            // Reapplies the GridSize clamp, because LoadPrefsFromSettings can store an
            // out-of-range size directly. The field itself is corrected, not just the saved value.
            if (_gridSize < 1)
            { _gridSize = 1; }
            if (_gridSize > 300)
            { _gridSize = 300; }
            LWDataManager.DesignSettings.SetInteger(keyGridSize, _gridSize);
            // Only the X spacing is saved, since loading applies the one stored value to both
            // axes.
            LWDataManager.DesignSettings.SetInteger(keySpraySpacing, UiArrayOp.SpraySpacingX);
            LWDataManager.DesignSettings.SetBoolean(keyRulersVisible, _rulersVisible);
            LWDataManager.DesignSettings.SetString(keyRulerUnitType, _rulerUnitType.ToString());
        }
    }
}
